/*
 * Holds a car's tuning values and turns some of them into one integer power score for a given
 * level. HasSlot maps an ItemSlot to one of four bool flags, and SlotCount and ItemScore build on
 * it. ItemScore adds slot and fattie bonuses to the speed, handling and armor sub-scores. It then
 * reshapes the total with exponents, a rarity factor and fudge terms. Every weight is read from
 * GameData.GenericGameData, so a car's score moves whenever those shared settings change.
 */
using UnityEngine;

[AddComponentMenu("Game Data/Car")]
public class CarData : CardData
{
	/// <summary>
	/// HideInInspector only hides these public fields from the default Inspector; Unity still
	/// serializes them, so stored values are kept even though they cannot be edited there.
	/// </summary>
	[HideInInspector]
	public AssetLink prefab;
	public bool CanSplatFatties;
    [HideInInspector]
	public float garageCam_loadoutExtraCamDist;
	[HideInInspector]
	public float garageCam_loadoutExtraDistForward;
	[HideInInspector]
	public float garageCam_loadoutViewFocusYOffset;
	[HideInInspector]
	public float garageCam_loadoutViewCamYOffset;

	[HideInInspector]
	public float garageCam_orbitViewYOffset;
	[HideInInspector]
	public float garageCam_orbitViewCamYOffset;
	[HideInInspector]
	public float garageCam_orbitSideDistScale;
	[HideInInspector]
	public float garageCam_orbitExtraCamDist;

	[HideInInspector]
	public float garageCam_startPos_yawOffset;
	[HideInInspector]
	public float garageCam_startPos_viewAngle;

	/// <summary>
	/// Only some of these Tunables feed the scores below: forward and reverse speed and low-speed
	/// acceleration, brake, turn rate and its acceleration, health, wall damage and speed loss per
	/// hit.
	/// </summary>
	public Tunable ForwardAccelLowSpeed			= new Tunable( 40.0f, 40.0f );
	public Tunable ForwardAccelHighSpeed		= new Tunable( 0.0f, 0.0f );


	public Tunable MaxSpeedForward				= new Tunable( 50.0f, 50.0f );
	public Tunable MaxSpeedReverse				= new Tunable( 40.0f, 40.0f );


	public Tunable BrakeAccel					= new Tunable( 30.0f, 30.0f );

	public Tunable ReverseAccelLowSpeed			= new Tunable( 15.0f, 15.0f );
	public Tunable ReverseAccelHighSpeed		= new Tunable( 0.0f, 0.0f );

	public Tunable SideAccel					= new Tunable( 50.0f, 50.0f );
	public Tunable StartSlideSpeed				= new Tunable( 0.5f, 0.5f );

	public Tunable TurnRate						= new Tunable( 7.0f, 7.0f );
	public Tunable TurnRateAccel				= new Tunable( 550.0f, 550.0f );
	public Tunable TurnRateAccel_Tilt			= new Tunable( 550.0f, 550.0f );
	public Tunable TurnRateAccelLetGo			= new Tunable( 300.0f, 300.0f );
	public Tunable TurnRateAccelLetGo_Tilt	    = new Tunable( 300.0f, 300.0f );
	public Tunable TurnRateAccelChangeDir		= new Tunable( 1300.0f, 1300.0f );
	public Tunable MaxTurnRate					= new Tunable( 200.0f, 200.0f );
	public Tunable SCopsTurnRateSpeed			= new Tunable( 3.0f, 3.0f );
	
	public Tunable SpeedLossPctPerHit			= new Tunable( 0.3f, 0.3f );
	public Tunable Health						= new Tunable( 100.0f, 200.0f);
	public Tunable Energy						= new Tunable( 100.0f, 100.0f);
	public Tunable MaxLeanAngleLR				= new Tunable( 25.0f, 25.0f);
	public Tunable MaxLeanAngleFB				= new Tunable( 15.0f, 15.0f);
	public Tunable MaxAccelSide					= new Tunable( 50.0f, 50.0f);

	public Tunable StickySlowDownMag				= new Tunable( 0.3f, 0.6f);
	public Tunable MaxAccelFrontBkwd				= new Tunable( 20.0f, 20.0f);
	
	public Tunable SolidHitVelocity					= new Tunable( 15.0f, 15.0f);
	public Tunable SolidHitSlideVelocity			= new Tunable( 15.0f, 15.0f);
	public Tunable HitWallDamage					= new Tunable( 20.0f, 20.0f);
	public Tunable HitWallDamageVelMin				= new Tunable( 15.0f, 15.0f);
	public Tunable HitWallDamageVelMax				= new Tunable( 25.0f, 25.0f );
	public Tunable MinKnockZombieOffSpeed			= new Tunable( 15.0f, 15.0f );

	public Tunable EBrakeStartSpinScale				= new Tunable(1.0f, 1.0f);
	public Tunable EBrakeMaxTurnRate				= new Tunable(200.0f, 200.0f);
	public Tunable EBrakeSkidControl				= new Tunable(10.0f, 10.0f);
	public Tunable EBrakeDecelRate					= new Tunable( 7.0f, 7.0f );
	public Tunable EBrakeGasDecelRate				= new Tunable( 20.0f, 20.0f );
	
	public Tunable EngineThrottleSmoothSpeed		= new Tunable( 1.70f, 1.70f);
	public Tunable EngineThrottleAccelMag			= new Tunable( 3.0f, 3.0f );
	public Tunable EngineThrottleAccelSmoothSpeed	= new Tunable( 2.0f, 2.0f );
	
	public Tunable SkidLoopMinSpeedMag				= new Tunable( 0.2f, 0.2f );
	public Tunable SkidLoopMaxSpeedMag				= new Tunable( 0.50f, 0.50f );
	
	public Tunable CarSpeedMagWithRunners			= new Tunable( 0.17f, 0.17f );

	public Tunable ImpactDamageBase					= new Tunable( 5.0f, 5.0f );
	public Tunable ImpactDamageVelocityFactor		= new Tunable( 1.0f, 1.0f );

	/// <summary>
	/// The slot flags default to true, so a new car offers all four mount points until one is
	/// switched off.
	/// </summary>
	public bool FrontSlot 							= true;
	public bool HoodSlot 							= true;
	public bool TopSlot 							= true;
	public bool SideSlot 							= true;
	

	/// <summary>
	/// Any ItemSlot value other than the four checked here reports false.
	/// </summary>
	public bool HasSlot( ItemSlot slot )
	{
		if( slot == ItemSlot.Front )
		{
			return FrontSlot;
		}
		else if( slot == ItemSlot.Hood)
		{
			return HoodSlot;
		}
		else if( slot == ItemSlot.Top)
		{
			return TopSlot;
		}
		else if( slot == ItemSlot.Side)
		{
			return SideSlot;
		}
		
		
		return false;
	}
	
	/// <summary>
	/// Adds four weighted speed stats, then raises the total times CarScore_Speed to
	/// CarScore_StatExponent.
	/// </summary>
	public float SpeedScore( int level )
	{
		float itemScore = 0.0f;
		
		itemScore += TunableScore( ForwardAccelLowSpeed, level, GameData.GenericGameData.CarScore_ForwardAccelLowSpeed );
		itemScore += TunableScore( MaxSpeedForward, level,      GameData.GenericGameData.CarScore_MaxSpeedForward );
		itemScore += TunableScore( MaxSpeedReverse, level,      GameData.GenericGameData.CarScore_MaxSpeedReverse );
		itemScore += TunableScore( ReverseAccelLowSpeed, level, GameData.GenericGameData.CarScore_ReverseAccelLowSpeed );
		
		return Mathf.Pow( itemScore * GameData.GenericGameData.CarScore_Speed , GameData.GenericGameData.CarScore_StatExponent );		
	}
	
	public float HandlingScore( int level )
	{
		float itemScore = 0.0f;

		itemScore += TunableScore( BrakeAccel, level, GameData.GenericGameData.CarScore_BrakeAccel );
		itemScore += TunableScore( TurnRate, level,   GameData.GenericGameData.CarScore_TurnRate );
		itemScore += TunableScore( TurnRateAccel, level, GameData.GenericGameData.CarScore_TurnRateAccel );
		
		return  Mathf.Pow( itemScore * GameData.GenericGameData.CarScore_Handling, GameData.GenericGameData.CarScore_StatExponent );

	}
	
	/// <summary>
	/// Health is read with a fallback of 100 where the other stats fall back to 0, and it is
	/// weighted inline with the same arithmetic as TunableScore.
	/// </summary>
	public float ArmorScore( int level )
	{
		float itemScore = 0.0f;
		
		itemScore += Health.Evaluate( 1, numLevels, level, 100.0f ) * GameData.GenericGameData.CarScore_Health * GameData.GenericGameData.CarScore_StatExponent;
		itemScore += TunableScore( HitWallDamage, level, GameData.GenericGameData.CarScore_HitWallDamage );

		// Speed loss per hit is scored by its reciprocal, so losing less speed scores higher: 0.3
		// gives 1 / 0.3 ≈ 3.33 before the weight. A zero is skipped rather than divided by, so it
		// adds nothing.
		float speedLossPctPerHit = SpeedLossPctPerHit.Evaluate( 1, numLevels, level, 0.0f );

		if( speedLossPctPerHit != 0.0f )
		{
			float t1 = 1.0f / speedLossPctPerHit;
			itemScore += t1 * GameData.GenericGameData.CarScore_SpeedLossPctPerHit;
		}
		
		return Mathf.Pow( itemScore * GameData.GenericGameData.CarScore_Armor, GameData.GenericGameData.CarScore_StatExponent );
	}

	/// <summary>
	/// Counts the enabled mount points, from 0 to 4; the result depends only on the four slot
	/// flags.
	/// </summary>
	public int SlotCount( int level )
	{
		int tally = 0;
		
		if ( HasSlot(ItemSlot.Front))
		{
			tally++;
		}
		
		if ( HasSlot(ItemSlot.Hood))
		{
			tally++;
		}
		
		if( HasSlot( ItemSlot.Side ))
		{
			tally++;
		}
		
		if ( HasSlot(ItemSlot.Top))
		{
			tally++;
		}
		
		return tally;
	}
	
	/// <summary>
	/// The slot and fattie bonuses are multiplied by CarScore_StatExponent rather than raised to
	/// it, while the three sub-scores arrive already raised to it; all of them are summed before
	/// the CarScore_SumExponent step.
	/// </summary>
	public override int ItemScore( int level )
	{
		float itemScore = 0.0f;
		
		if ( HasSlot(ItemSlot.Front))
		{
			itemScore += GameData.GenericGameData.CarScore_FrontSlot * GameData.GenericGameData.CarScore_StatExponent;
		}
		
		if ( HasSlot(ItemSlot.Hood))
		{
			itemScore += GameData.GenericGameData.CarScore_HoodSlot * GameData.GenericGameData.CarScore_StatExponent;
		}
		
		if( HasSlot( ItemSlot.Side ))
		{
			itemScore += GameData.GenericGameData.CarScore_SideSlot * GameData.GenericGameData.CarScore_StatExponent;
		}
		
		if ( HasSlot(ItemSlot.Top))
		{
			itemScore += GameData.GenericGameData.CarScore_TopSlot * GameData.GenericGameData.CarScore_StatExponent;
		}



		if( CanSplatFatties == true )
		{
			itemScore += GameData.GenericGameData.CarScore_CanSplatFatties * GameData.GenericGameData.CarScore_StatExponent;
		}

		itemScore += SpeedScore( level );
		itemScore += HandlingScore( level );
		itemScore += ArmorScore( level );

		itemScore =  Mathf.Pow( itemScore, GameData.GenericGameData.CarScore_SumExponent );
		
		// Curving comes before this multiplier, so rarity scales the curved value; a rarity
		// outside these five leaves it unchanged.
		if( rarity == Rarity.Common )
		{
			itemScore *= GameData.GenericGameData.CarScore_CommonFactor;
		}
		else if( rarity == Rarity.Uncommon )
		{
			itemScore *= GameData.GenericGameData.CarScore_UncommonFactor;
		}
		else if( rarity == Rarity.Superior )
		{
			itemScore *= GameData.GenericGameData.CarScore_SuperiorFactor;
		}
		else if( rarity == Rarity.Epic )
		{
			itemScore *= GameData.GenericGameData.CarScore_EpicFactor;
		}
		else if( rarity == Rarity.Legendary )
		{
			itemScore *= GameData.GenericGameData.CarScore_LegendaryFactor;
		}

		// Level adds a linear bonus after the rarity step: with a CarScore_FudgeFactor of 2, level
		// 3 adds 6.
		itemScore += level * GameData.GenericGameData.CarScore_FudgeFactor;

		// Zero, which an unset field holds, or any negative value turns the per-car multiplier
		// off.
		if( itemScoreFudgeFactor > 0.0f ) // if you want to diverge some car's power as compared to other cars of the same type, you can provide a fudge factor
		{
			itemScore *= itemScoreFudgeFactor;
		}

		// The final scaler is applied before the cast, which truncates toward zero, so 12.9
		// becomes 12.
		return (int) ( itemScore * GameData.GenericGameData.CarScore_FudgeScaler );
	}
	
	/// <summary>
	/// Reads the Tunable with 1 and numLevels as the level range and 0 as the fallback, and weights
	/// it linearly; ItemData's helper of the same name raises to the stat exponent instead of
	/// multiplying by it.
	/// </summary>
	private float TunableScore( Tunable t, int level, float modifier )
	{
		return t.Evaluate( 1, numLevels, level, 0.0f ) * modifier * GameData.GenericGameData.CarScore_StatExponent;
	}
}
