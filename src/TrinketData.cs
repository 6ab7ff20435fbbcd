using UnityEngine;

/// <summary>
/// A trinket: loot that pays soft currency. A zombie drop writes the zombie's level onto the data
/// (PickupManager), and the payout grows with it as health drops do: currencyValue times
/// 1 + level / enemyLevelMax. Level -1 (table rolls, never dropped) pays currencyValue.
/// </summary>
[AddComponentMenu("Game Data/Trinket")]
public class TrinketData : CollectibleData
{
	public int currencyValue = 0;

	[System.NonSerialized]
	public int level = -1;

	public int CurrencyValue
	{
		get
		{
			if( level < 0 )
			{
				return currencyValue;
			}
			return (int)( currencyValue * ( 1.0f + (float)level / (float)GameData.GenericGameData.enemyLevelMax ) );
		}
	}
}
