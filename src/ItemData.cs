/*
 * Describes a weapon card and computes its power score for a level. ItemScore sums a slot bonus,
 * curved per-stat terms from the TunableScore helpers and an inverse cool-down term. It raises
 * that sum to ItemScore_SumExponent, then applies rarity, level and fudge adjustments from
 * GameData.GenericGameData before truncating to an int. PrefabInfo and CollisionExtent are
 * serializable holders that Unity stores inline with the item.
 */
using UnityEngine;
using System;

[AddComponentMenu("Game Data/Item")]
public class ItemData : CardData {

	public static readonly int NumSlots = 4;

	public WeaponType				weaponScriptType;
	[HideInInspector]
	public bool						alwaysTwinWeapons;
	[HideInInspector]
	public PrefabInfo				prefab1; 
	[HideInInspector]
	public PrefabInfo				prefab2;
	public ItemSlot					itemSlot;
	public int						power;
	public string[]					stats;

	public Tunable					Damage;
	public Tunable					FireRate;
	public Tunable					ShootRange;
	public Tunable					ShootSpeed;
	public Tunable					DistToFrontOfProjectile;
	public CollisionExtent			collisionExtent;
	public Tunable					TurnAccelaration 			= new Tunable( 360.0f, 360.0f );
	public Tunable					DetectionAngle 				= new Tunable( 180.0f, 180.0f );
	public Tunable					TriggerTime = new Tunable(0, 0);

	public Tunable					AccuracyPercent 			= new Tunable( 100.0f, 100.0f );
	public Tunable					SpreadAngle 				= new Tunable( 40.0f, 40.0f );
	public Tunable					SplashRadius 				= new Tunable( 5.0f, 5.0f );
	public Tunable					ActiveTime 					= new Tunable( 1.0f, 1.0f);
	public Tunable					CoolDownTime 				= new Tunable( 1.0f, 1.0f);
	public Tunable					Accelaration 				= new Tunable( 50.0f, 50.0f);
	public Tunable					RandomSpread;
	public Tunable					DamageVariance 				= new Tunable(10, 10);
	public Tunable					CriticalChance 				= new Tunable(10, 10);
	public Tunable					EffectScale;
	
	public enum WeaponType
	{
		NotSet,
		Grill,
		MachineGun,
		SideBlade,
		SideFlameThrower,
		Laser,
		RocketLauncher,
		ShotGun,
	}

	public override int ItemScore( int level )
	{
		float itemScore = 0.0f;

		// Only the item's own slot adds a bonus; a slot value outside these four adds nothing.
		if( itemSlot == ItemSlot.Front )
		{
			itemScore += GameData.GenericGameData.ItemScore_FrontSlot * GameData.GenericGameData.ItemScore_StatExponent;
		}
		else if( itemSlot == ItemSlot.Hood )
		{
			itemScore += GameData.GenericGameData.ItemScore_HoodSlot * GameData.GenericGameData.ItemScore_StatExponent;
		}
		else if( itemSlot == ItemSlot.Side )
		{
			itemScore += GameData.GenericGameData.ItemScore_SideSlot * GameData.GenericGameData.ItemScore_StatExponent;
		}
		else if( itemSlot == ItemSlot.Top )
		{
			itemScore += GameData.GenericGameData.ItemScore_TopSlot * GameData.GenericGameData.ItemScore_StatExponent;
		}

		itemScore += TunableScore( Damage, level, GameData.GenericGameData.ItemScore_Damage );
		itemScore += TunableScore( FireRate, level, GameData.GenericGameData.ItemScore_FireRate );
		itemScore += TunableScore( ShootRange, level, GameData.GenericGameData.ItemScore_ShootRange );
		itemScore += TunableScore( SpreadAngle, level, GameData.GenericGameData.ItemScore_SpreadAngle );
		itemScore += TunableScore( SplashRadius, level, GameData.GenericGameData.ItemScore_SplashRadius );
		itemScore += TunableScore( ActiveTime, level, GameData.GenericGameData.ItemScore_ActiveTime );
		
		// Cool-down is scored by its reciprocal and added without the stat exponent, so a shorter
		// cool-down scores more: 0.5 seconds gives 2 before the weight. A zero is skipped to avoid
		// dividing by zero.
		float coolDownTime = CoolDownTime.Evaluate( 1, numLevels, level, 0.0f );

		if( coolDownTime != 0.0f )
		{
			float t1 = 1.0f / coolDownTime;
			itemScore += t1 * GameData.GenericGameData.ItemScore_CoolDownTime;
		}
		
		// The sum is curved before the rarity multiplier: with a SumExponent of 0.5, a sum of 400
		// becomes 20 and only then is multiplied.
		itemScore = Mathf.Pow( itemScore, GameData.GenericGameData.ItemScore_SumExponent );

		// A rarity outside these five leaves the score unscaled.
		if( rarity == Rarity.Common )
		{
			itemScore *= GameData.GenericGameData.ItemScore_CommonFactor;
		}
		else if( rarity == Rarity.Uncommon )
		{
			itemScore *= GameData.GenericGameData.ItemScore_UncommonFactor;
		}
		else if( rarity == Rarity.Superior )
		{
			itemScore *= GameData.GenericGameData.ItemScore_SuperiorFactor;
		}
		else if( rarity == Rarity.Epic )
		{
			itemScore *= GameData.GenericGameData.ItemScore_EpicFactor;
		}
		else if( rarity == Rarity.Legendary )
		{
			itemScore *= GameData.GenericGameData.ItemScore_LegendaryFactor;
		}

		itemScore += level * GameData.GenericGameData.ItemScore_FudgeFactor;

		// Zero, which an unset field holds, or any negative value turns the per-item multiplier
		// off.
		if( itemScoreFudgeFactor > 0.0f ) // if you want to diverge some item's power as compared to other items of the same type, you can provide a fudge factor 
		{
			itemScore *= itemScoreFudgeFactor;
		}

		// The cast truncates toward zero after scaling.
		return (int) ( itemScore * GameData.GenericGameData.ItemScore_FudgeScaler );
	}
	
	/// <summary>
	/// Evaluates the Tunable with 1 and numLevels as the level range and 0 as the fallback, then
	/// curves it through the float overload.
	/// </summary>
	private float TunableScore( Tunable t, int level, float modifier )
	{
		return TunableScore( t.Evaluate( 1, numLevels, level, 0.0f ), modifier );
	}
	
	/// <summary>
	/// Each stat is weighted first and then raised to ItemScore_StatExponent: damage 10 with weight
	/// 2 and exponent 0.5 gives √20 ≈ 4.47.
	/// </summary>
	private float TunableScore( float f, float modifier )
	{
		return Mathf.Pow( f * modifier, GameData.GenericGameData.ItemScore_StatExponent );
	}
	
	[Serializable]
	public class PrefabInfo
	{
		public AssetLink prefab;
		public ItemMountLocation attachPointName;
	}

	[Serializable]
	public class CollisionExtent
	{
		public float x;
		public float y;
		public float z;
	}
}
