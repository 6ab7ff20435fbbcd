/*
 * Holds the data shared by upgradeable cards and works out their sell value, level-up cost and XP
 * figures from per-level Tunables. Each getter evaluates a Tunable at the given level, with
 * numLevels as the top of the range. The XP getters also call the virtual ItemScore, so a
 * subclass's scoring, such as CarData's or ItemData's, sets how much XP a card needs and how much
 * it gives.
 */
using UnityEngine;

public class CardData : CollectibleData
{
	public int					flurryID;
	public int					numLevels = 5;
	public float itemScoreFudgeFactor;
	public string reloadReviveText;

	[SerializeField] private Tunable xpCoefficient = new Tunable( 1.0f, 1.5f );
	[SerializeField] private Tunable xpBurnCoefficient = new Tunable( 0.1f, 0.25f );
	[SerializeField] private Tunable sellValue = new Tunable( 50.0f, 1000.0f );
	[SerializeField] private Tunable costToLevelUp = new Tunable( 100.0f, 1000.0f );

	public enum PackType
	{
		Original,
		Back_To_School,
		Halloween,
		Thanksgiving,
		Christmas,
		New_Year,
		None,
	}

	public PackType packType;
	public int collectorsNumber;

	public int GetSellValue( int level )
	{
		return (int) sellValue.Evaluate( 1, numLevels, level, 0.0f );
	}

	public int GetXPNeededToLevelUp( int level )
	{
		return (int) ( ItemScore( level ) * xpCoefficient.Evaluate( 1, numLevels, level, 0.0f ) );
	}
	
	public int GetBurnXPAtLevel( int level )
	{
		return (int) ( ItemScore( level ) * xpBurnCoefficient.Evaluate( 1, numLevels, level, 0.0f ) );
	}

	public int GetUpgradeCost( int level )
	{
		return GetUpgradeCost( level, false );
	}

	/// <summary>
	/// Passing true only logs a warning at or past numLevels; the cost is still evaluated and
	/// returned.
	/// </summary>
	public int GetUpgradeCost( int level, bool validateAndWarn )
	{
		if( validateAndWarn && level >= numLevels )
		{
			L.LogWarning( "WARNING: GetUpgradeCost shouldn't be called for level 'numLevels,' as there are no more upgrades!" );
		}

		return (int) costToLevelUp.Evaluate( 1, numLevels, level, 0.0f );
	}
}
