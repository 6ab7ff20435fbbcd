/*
 * Holds tuning values for the game as a Unity component, and converts gear scores into player
 * levels, enemy levels, scaled enemy stats and difficulty bands. The static conversions do not
 * read this instance's fields directly; they go through GameData (its min and max car gear score
 * and its GenericGameData instance), so that data must be in place before they are called.
 * AdjustEnemyStatByGearScores and GetDifficulty share one rule: they divide the gap between two
 * gear scores by gearScorePlayerEnemyDivisor, evaluated at the player's score, before acting on
 * it. The nested PowerUp and ProcDeliveriesSettings classes are serializable settings blocks
 * stored on this component.
 */
using UnityEngine;

[AddComponentMenu("Game Data/GenericGameData")]
public class GenericGameData : BaseData
{
	public int GameDataVersion = 0;
	
	public int minCarGearScore = 0;
	public int maxCarGearScore;
	
    public string UpgradeURL = "http://portal.example/store/iphone.jsp?t=carszombies&src=carszombies&p=iphone";
    public string RateMeURL = "http://portal.example/store/iphone.jsp?t=carszombies&src=carszombies&p=iphone&page=review";

    /// <summary>
    /// Marked NonSerialized, so Unity does not save these fields and they keep their initializer
    /// values. enemyLevelMax therefore always starts at Profile.MaxPlayerLevel.
    /// GearScoreToEnemyLevel reads these two fields through GameData.GenericGameData as its output
    /// range.
    /// </summary>
    [System.NonSerialized]
    public int enemyLevelMin = 1;
    [System.NonSerialized]
    public int enemyLevelMax = Profile.MaxPlayerLevel;

    public EnemyTrickleScript.SettingsTunable trickleSpawnDefaultSettings;

    public ProcDeliveriesSettings procLevelDeliveriesSettings;

    #region Gameplay Data
    /// <summary>
    /// Base of the power in AdjustEnemyStatByGearScores. With base 2, each whole unit of scaled gap
    /// doubles the stat.
    /// </summary>
    public float gearScoreLogBase = 2;
    [System.NonSerialized]
    public int gearScoreClampRange = 800;
    /// <summary>
    /// Evaluated at the player's gear score, it turns a raw gap into scaled units. For example, if
    /// it returns 50 there, a gap of 100 becomes 2.
    /// </summary>
    public AnimationCurve gearScorePlayerEnemyDivisor = CreateCurve(50, 50);
    public float gearScoreToLevelScale = 50;
    public Tunable extraPlayerCarHealth = new Tunable(0, 100);
	public float garageCam_orbitViewYOffset = 0.0f;
	
    public float enemyIndicatorY = 0.8f;
    public float enemyIndicatorForwardOffset = 1f;
    public float enemyIndicatorDistFromCar = 1f;
    public float enemyIndicatorFarDist = 250;
    public float enemyIndicatorFarScale = 1.5f;
    public float enemyIndicatorNearDist = 30;
    public float enemyIndicatorNearScale = 0.333f;

    public float heroCam_LookAheadTime = 0.275f;
    public float heroCam_TimeBetweenLightHits = 15.0f;
    public float heroCam_LightHitThreshold = 3f;
    public float heroCam_TimeBetweenHeavyHits = 5.0f;
    public float heroCam_HeavyHitThreshold = 7f;

    public string Game_FailMessage_Generic = "LevelFail_message_generic";
    public string Game_FailMessage_Died = "LevelFail_message_died";
    public string Game_FailMessage_TimeOut = "LevelFail_message_time_out";
    public string Game_FailMessage_Defense = "LevelFail_message_defense";
    public float garageCam_loadoutViewFocusPercentForward = 0.15f;
    public float garageCam_loadoutViewFocusYOffset = -0.5f;
    public float garageCam_loadoutViewCamYOffset = -0.5f;
    public float garageCam_loadoutExtraCamDist = 3f;
    public float garageCam_loadoutShift = 1.8f;
    public float garageCam_orbitViewCamXOffset = 1.0f;
    public float garageCam_orbitViewCamYOffset = 0.5f;
    public float garageCam_orbitSideDistScale = 0.75f;
    public float garageCam_orbitExtraCamDist = 2f;
    public float garageCam_orbitShift = -1f;
    public float garageCam_orbit_yawOffset = 45f;
    public float garageCam_orbit_viewAngle = 15f;
    public float garageCam_loadout_yawOffset = 45f;
    public float garageCam_loadout_viewAngle = 15f;

    /// <summary>
    /// Starts as an empty array rather than null.
    /// </summary>
    public string[] CrawlStrings = new string[] { };

    public bool Game_enableFodderCars;
    public bool Game_useDelayedDamageText;
    public bool Game_useWeakDamageText;

    public bool FrontEnd_showCrawl = true;
    public bool HUD_showActualLootIcons = true;
    public bool HUD_enableTimeWarning = true;
    public bool HUD_enableHealthWarning = true;
    public float HUD_warningTimeThreshold = 20;
    public float HUD_warningHealthThreshold = 0.2f;

	public bool Game_easyModeRevive = true;
	public int Initial_HardCurrency;
	public int Initial_SoftCurrency;
    public bool Game_enableBonusEffects = true;
    public float Game_bonusEffectOdds = .5f;
    public bool Game_showFakeZombieDamage = true;
    public float Game_baseFakeKnockback = 5f;
    public float Game_maxFakeKnockback = 10f;
    public bool Game_allowCriticalDamage = true;
    public bool Game_allowDamageVariance = true;

    public bool Game_showDamageText = true;
    public bool Game_useNegativeDamageText = true;
    public int Game_maxDamageText = 999;

    public bool Game_enableArmor = true;
    public float Game_armorCoefficient = 0.1f;
    public float Game_impactDamageCoefficient = 0.25f;
    public float Game_impactDamageCoefficientWithGrill = 0.1f;

    public float Game_reviveDifficultyScaler = 0.5f;
    public float Game_reviveDamageScaleMaxHealth = 1.5f;
    public float Game_reviveDamageScaleMinHealth = 0.5f;

    public float Nav_sumOffset = 50;
    public float Nav_sumRange = 50;
    public float Nav_pathChangeThreshold = 10;
    public float Nav_straightLineThreshold = 25;
    public float Nav_alphaFadeThreshold = 40;
    public float Nav_maxStraightLineThresold = 100;

	public float Loot_rollScaler = .5f;
    public bool Loot_hardCurrencyTreasures = true;

    public StoreData LoseReviveOption_Low;
    public StoreData LoseReviveOption_High;

    #region CarScoreData
    public float CarScore_StatExponent = 1.3f;
    public float CarScore_SumExponent = 0.75f;

    public float CarScore_FrontSlot = 170;
    public float CarScore_HoodSlot = 340;
    public float CarScore_SideSlot = 70;
    public float CarScore_TopSlot = 680;

    public float CarScore_CommonFactor = 1f;
    public float CarScore_UncommonFactor = 1.15f;
    public float CarScore_SuperiorFactor = 1.4f;
    public float CarScore_EpicFactor = 1.75f;
    public float CarScore_LegendaryFactor = 2.25f;

    public float CarScore_ForwardAccelLowSpeed = 6;
    public float CarScore_MaxSpeedForward = 8;
    public float CarScore_MaxSpeedReverse = 0.5f;
    public float CarScore_BrakeAccel = 0.3f;
    public float CarScore_ReverseAccelLowSpeed = 0.25f;
    public float CarScore_TurnRate = 4;
    public float CarScore_TurnRateAccel = 0.2f;

    public float CarScore_SpeedLossPctPerHit = 2;

    public float CarScore_Health = 0.8f;
    public float CarScore_HitWallDamage = -0.5f;
    public float CarScore_CanSplatFatties = 225f;
    public float CarScore_Speed = 0.75f;
    public float CarScore_Handling = 0.8f;
    public float CarScore_Armor = 1.3f;

    public float CarScore_SpeedDisplayModifier = 0.02f;
    public float CarScore_HandlingDisplayModifier = 0.05f;
    public float CarScore_ArmorDisplayModifier = 0.07f;

    public float CarScore_FudgeFactor = 1;
    public float CarScore_FudgeScaler = 0.5f;
    #endregion

    #region ItemScoreData
    public float ItemScore_StatExponent = 1.3f;
    public float ItemScore_SumExponent = 0.75f;

    public float ItemScore_FrontSlot = 15;
    public float ItemScore_HoodSlot = 30;
    public float ItemScore_SideSlot = 1;
    public float ItemScore_TopSlot = 45;

    public float ItemScore_Damage = 0.4f;
    public float ItemScore_FireRate = 0.5f;
    public float ItemScore_ShootRange = 0.1f;
    public float ItemScore_SpreadAngle = 0.1f;
    public float ItemScore_SplashRadius = 1;

    public float ItemScore_ActiveTime = 0.3f;
    public float ItemScore_CoolDownTime = 2;

    public float ItemScore_CommonFactor = 1f;
    public float ItemScore_UncommonFactor = 1.15f;
    public float ItemScore_SuperiorFactor = 1.4f;
    public float ItemScore_EpicFactor = 1.75f;
    public float ItemScore_LegendaryFactor = 2.25f;

    public float ItemScore_FudgeFactor = 1;
    public float ItemScore_FudgeScaler = 3;
    #endregion

    public bool disablePowerUps;
    public float powerupDropDecayRate = 0.2f;
    #endregion

    #region methods

    /// <summary>
    /// Works in two steps. The gear score is scaled against the GameData min and max car gear score
    /// to a 0..1 fraction, and that fraction is then scaled onto 1..Profile.MaxPlayerLevel. The
    /// result is a float and is not rounded to a whole level.
    /// </summary>
    public static float CarGearScoreToPlayerLevel(float gearScore)
    {
        float relative = MathUtil.ClampScale(gearScore, GameData.minCarGearScore, GameData.maxCarGearScore, 0, 1);
        float playerLevel = MathUtil.ClampScale(relative, 0, 1, 1, Profile.MaxPlayerLevel);
        return playerLevel;
    }

    /// <summary>
    /// Unlike CarGearScoreToPlayerLevel, this maps the gear score in one step, straight onto the
    /// enemyLevelMin..enemyLevelMax range.
    /// </summary>
    public static float GearScoreToEnemyLevel(float gearScore)
    {
        return MathUtil.ClampScale(gearScore, GameData.minCarGearScore, GameData.maxCarGearScore, GameData.GenericGameData.enemyLevelMin, GameData.GenericGameData.enemyLevelMax);
    }

    /// <summary>
    /// Scales an enemy stat by gearScoreLogBase raised to the scaled gap between the enemy's gear
    /// score and the player's car.
    /// </summary>
    public static float AdjustEnemyStatByGearScores(float value, int gearScore)
    {
        // When CarControl.get() gives nothing, the player's score is taken as 1.
        float myGearScore = CarControl.get() ? CarControl.get().GetGearScore() : 1;
        float gearScoreDelta = gearScore - myGearScore;

        // An enemy at or below the player's gear score gets its value back unchanged, so only
        // stronger enemies are scaled up.
        if (gearScoreDelta <= 0)
            return value;

        // adjust for difference
        gearScoreDelta = Mathf.Clamp(gearScoreDelta, -GameData.GenericGameData.gearScoreClampRange, GameData.GenericGameData.gearScoreClampRange);
        gearScoreDelta /= GameData.GenericGameData.gearScorePlayerEnemyDivisor.Evaluate(myGearScore);
        if (gearScoreDelta > 0)
        {
            value *= Mathf.Pow(GameData.GenericGameData.gearScoreLogBase, gearScoreDelta);
        }
        else
        {
            value /= Mathf.Pow(GameData.GenericGameData.gearScoreLogBase, -gearScoreDelta);
        }
        return value;
    }

    /// <summary>
    /// Uses Profile.GearScore as the player's score.
    /// </summary>
    public Difficulty GetDifficulty(int targetGearScore)
    {
        return GetDifficulty(Profile.GearScore, targetGearScore);
    }

    /// <summary>
    /// The gap is not clamped here, and it is negative when the target is below gearScore. A
    /// negative gap lands in Easy.
    /// </summary>
    public Difficulty GetDifficulty(int gearScore, int targetGearScore)
    {
        float gearScoreDelta = targetGearScore - gearScore;

        // adjust for difference
        gearScoreDelta /= GameData.GenericGameData.gearScorePlayerEnemyDivisor.Evaluate(gearScore);

        // The bands, in scaled units, are below 0.5 for Easy, below 1.5 for Medium, below 2.5 for
        // Hard, and anything else for Impossible. For example, with divisor 50, a target 100 above
        // the player scales to 2 and gives Hard.
        if (gearScoreDelta < .5f)
            return Difficulty.Easy;
        else if (gearScoreDelta < 1.5f)
            return Difficulty.Medium;
        else if (gearScoreDelta < 2.5f)
            return Difficulty.Hard;
        else
            return Difficulty.Impossible;
    }

    #endregion



    #region subclasses

    /// <summary>
    /// Values rise with difficulty, from Easy = 0 to Impossible = 3, matching the order
    /// GetDifficulty tests its bands.
    /// </summary>
    public enum Difficulty
    {
        Easy = 0,
        Medium,
        Hard,
        Impossible
    }
    [System.Serializable]
    public class PowerUp
    {
        public PowerUpData type;
        public float proportionalOdds;
        public float proportionalOddsIncreasePerLevel = 10;
        public float[] percentGainPerFailure = new float[4];

        /// <summary>
        /// The odds grow linearly with the player's level for this power-up type. For example, base
        /// odds 5 at level 2 give 5 + 10 × 2 = 25.
        /// </summary>
        public float GetAdjustedProportionalOdds()
        {
            return proportionalOdds + proportionalOddsIncreasePerLevel * Profile.GetPowerUpLevel(type.type);
        }
    }

    [System.Serializable]
    public class ProcDeliveriesSettings
    {
        /// <summary>
        /// Tunable built from 3 and 8, the setting for how many drop points procedural delivery
        /// levels use.
        /// </summary>
        public Tunable numDropPoints = new Tunable(3, 8);
    }
    #endregion

    /// <summary>
    /// Power-up entries configured on this component. Each one's odds come from
    /// PowerUp.GetAdjustedProportionalOdds.
    /// </summary>
    public GenericGameData.PowerUp[] powerUps;
}
