/*
 * Drives the player's car: each FixedUpdate it reads input from one of several sources, turns it
 * into forces and yaw, and runs either normal driving or an e-brake slide. Input can come from an
 * injected delegate, Unity input axes, HUD touch buttons or device tilt. Damage arrives through
 * the AttackableObject callback, collisions and zombie hits, and all of it passes through
 * TakeDamage and SetHealth, which push health fractions to the HUD and add or remove smoke
 * effects. Death runs Kill_private, then DoDelayedLevelExit, then DisablePlayer. Runner zombies
 * held at side attach points lower top speed and are thrown off by wall scrapes and slides. Update
 * runs the power-up timer, the enemy-indicator arrow that follows a nav path, engine sound and
 * debug hooks; InitFromCarData fills the tuning fields that Start and the physics code read, so it
 * has to run before Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CarControl : MonoBehaviour
{
	/// <summary>
	/// When set, UpdateInput calls this once per FixedUpdate and copies every field of the returned
	/// InputControl, in place of device or HUD input.
	/// </summary>
	public delegate CarControl.InputControl UpdateInputDelegate();

	/// <summary>
	/// One step of input. Side and forward values are used as steering and throttle in the same
	/// units as Unity's input axes. driveDirection is read by the slide steering and by the control
	/// scheme behind s_useSCopsControls.
	/// </summary>
	public class InputControl
	{
		public float sideInputRaw;

		public float forwardInputRaw;

		public bool eBrakeButtonDown;

		public bool fireButtonDown;

		public bool redLightningButtonDown;

		public Vector3 driveDirection;
	}

	/// <summary>
	/// Blood tuning: each IncrementBloodSplattage call adds 0.1 and is capped at 0.5. After 0.5 s
	/// without a new splat the level falls by 0.2 per second. For example, five quick hits reach
	/// the 0.5 cap, which then clears in 2.5 s once decay starts.
	/// </summary>
	private const float m_bloodSplatAddRate = 0.1f;

	private const float m_bloodSplatDecayRate = 0.2f;

	private const float m_bloodDecayDelayTime = 0.5f;

	private const float m_maxBloodLevel = 0.5f;

	/// <summary>
	/// Tilt in degrees that gives full steering. UpdateInputTilt divides it by 90 to compare with
	/// accelerometer y, so phones reach full lock at about 0.367 and tablets at about 0.311.
	/// </summary>
	private const float s_tiltOuterAngle_phone = 33f;

	private const float s_tiltOuterAngle_pad = 28f;

	/// <summary>
	/// Path endpoints are lifted to this height so the raycasts between them run above the ground.
	/// </summary>
	private const float DefaultPathHeight = 1f;

	/// <summary>
	/// A bit mask with only layer 0 set (Unity's Default layer), so the path raycasts only see
	/// objects on that layer.
	/// </summary>
	private const int RaycastLayerMask = 1;

	/// <summary>
	/// Source of every tuning curve evaluated in InitFromCarData. GetGearScore and OnZombieKilled
	/// also read it.
	/// </summary>
	public CarData carData;

	public int carLevel;

	/// <summary>
	/// The private tuning fields below are sampled once from carData curves in InitFromCarData, at
	/// the car's level mapped to 0..1. They stay zero until then.
	/// </summary>
	private float ForwardAccelLowSpeed;

	private float ForwardAccelHighSpeed;

	/// <summary>
	/// Top forward speed. FixedUpdate caps flat speed at 1.2 times this value, and sound, lean and
	/// skid code divide by it to get speed fractions.
	/// </summary>
	public float MaxSpeedForward
	{
		get;
		private set;
	}

	private float MaxSpeedReverse;

	private float BrakeAccel;

	private float ReverseAccelLowSpeed;

	private float ReverseAccelHighSpeed;

	private float SideAccel;

	private float SlideStartSpeed;

	private float TurnRate;

	private float TurnRateAccel;

	private float TurnRateAccelLetGo;

	private float TurnRateAccelChangeDir;

	private float SCopsTurnRateSpeed;

	private float MaxTurnRate;

	private float SpeedLossPctPerHit;

	/// <summary>
	/// OnHitZombie compares squared speed against the square of this value (25), so zombies are
	/// splattered only above 5 units per second.
	/// </summary>
	public static readonly float MIN_SPLAT_SPEED = 5f;

	/// <summary>
	/// Start takes this much off the trigger box's x and z sizes. It never takes a size below 0.05.
	/// </summary>
	public static readonly float TRIGGER_SHRINK_AMOUNT = 0.6f;

	/// <summary>
	/// Copied from carData in InitFromCarData.
	/// </summary>
	public bool CanSplatFatties
	{
		get;
		private set;
	}

	/// <summary>
	/// Maximum health: carData's health curve plus a bonus from the player level. m_health holds
	/// the current value.
	/// </summary>
	private float Health;

	/// <summary>
	/// Maximum energy. m_energy holds the current value, and SetEnergy clamps it to this.
	/// </summary>
	private float Energy;

	public UnityEngine.Object CarExplodeFX;

	private float MaxLeanAngleLR;

	private float MaxLeanAngleFB;

	private float MaxAccelSide;

	private float StickySlowDownMag;

	public float GearScore_PlayerLevel
	{
		get
		{
			return this.GetGearScore_PlayerLevel();
		}
	}

	public float GearScore
	{
		get
		{
			return this.GetGearScore();
		}
	}

	private float gearScore_PlayerLevel;

	private float gearScore;

	private float ImpactDamageBase;

	private float ImpactDamageVelocityFactor;

	private float SolidHitVelocity;

	private float HitWallDamage;

	private float HitWallDamageVelMin;

	private float HitWallDamageVelMax;

	private float m_lastHitWallTime;

	/// <summary>
	/// Closing speed at or above this knocks attached zombies off both sides in OnCollisionEnter.
	/// Kills made that way are not counted as scrapes.
	/// </summary>
	private float MinKnockZombieOffSpeed;

	/// <summary>
	/// Recounted from the attach lists on every Update by UpdateNumAttachedRunners.
	/// </summary>
	public int numAttachedZombiesLeft
	{
		get;
		private set;
	}

	public int numAttachedZombiesRight
	{
		get;
		private set;
	}

	/// <summary>
	/// Grows by Time.deltaTime while any zombie is attached and drops to 0 as soon as none is.
	/// </summary>
	public float zombiesAttachedToCarTime
	{
		get;
		private set;
	}

	/// <summary>
	/// Fraction of top speed kept when every attach point is taken. InitFromCarData never lets it
	/// go below 0.7, and UpdateNormalDriving uses it to slow the car.
	/// </summary>
	private float CarSpeedMagWithRunners;

	/// <summary>
	/// Total number of attach points on both sides. It is recounted with the attached counts and is
	/// the root used in the slowdown formula.
	/// </summary>
	private int numAttachZombiePoints;

	/// <summary>
	/// Counts down 1.25 s after a red lightning attack starts. When it runs out, input is turned
	/// back on once.
	/// </summary>
	private float m_redLightningInputDisabledTimer;

	private RedLightningAttack m_redLightningAttack;

	/// <summary>
	/// Optional input source that takes priority over every device path in UpdateInput.
	/// </summary>
	public CarControl.UpdateInputDelegate updateInputDelegate;

	/// <summary>
	/// A nesting counter rather than a flag: each false decrements it, and each true increments it
	/// but never above 1. Input is on only at exactly 1. For example, two disables leave -1, one
	/// enable gives 0 (still off), and a second enable restores 1.
	/// </summary>
	private int m_inputEnabled = 1;

	public bool inputEnabled
	{
		get
		{
			return this.m_inputEnabled == 1;
		}
		set
		{
			if (value)
			{
				this.m_inputEnabled = Mathf.Min(1, ++this.m_inputEnabled);
			}
			else
			{
				this.m_inputEnabled--;
			}
		}
	}

	/// <summary>
	/// Raw throttle for this step. FixedUpdate resets it to 0 before reading input, so a step with
	/// input disabled reads as no throttle.
	/// </summary>
	private float m_forwardInputRaw;

	public float currentForwardInputRaw
	{
		get
		{
			return this.m_forwardInputRaw;
		}
	}

	/// <summary>
	/// Throttle actually applied. It copies the raw value but is zeroed while the car is higher
	/// than 0.5.
	/// </summary>
	private float m_forwardInput;

	public float currentForwardInput
	{
		get
		{
			return this.m_forwardInput;
		}
	}

	private float m_sideInputRaw;

	/// <summary>
	/// Forward speed divided by MaxSpeedForward. It is negative when reversing and can reach 1.2 at
	/// the speed cap.
	/// </summary>
	public float currentSpeedNormalized
	{
		get;
		private set;
	}

	/// <summary>
	/// Rises by 0.35 per second with no upper bound. SetInputLimiterMag knocks it back to -0.25,
	/// and m_inputLimiterMag is its value clamped to 0..1.
	/// </summary>
	private float m_inputLimiterMag_Raw = 1f;

	private float m_inputLimiterMag = 1f;

	/// <summary>
	/// Public target for m_speedLimiterMag, which moves toward it at 5 per second. FixedUpdate
	/// resets it to 1 at the end of every step, so a caller such as DoStickySlowDown has to set it
	/// again each step to keep the car slowed.
	/// </summary>
	public float speedLimiterMag = 1f;

	private float m_speedLimiterMag = 1f;

	/// <summary>
	/// Scales the sideways speed that the side-friction step removes. TryStartSpin sets it to 0 so
	/// the car drifts freely, and the end of a slide eases it back to 1 over 0.5 s.
	/// </summary>
	private MathUtil.InterpFloat m_sideSkateMag = new MathUtil.InterpFloat(1f);

	/// <summary>
	/// Smoothed tilt steering. The change since last step (the Last field) turns the car directly
	/// when the immediate-joystick option is on. Touch input forces it to 0.
	/// </summary>
	private float m_tiltSideInputRawDampened;

	private float m_tiltSideInputRawDampenedLast;

	/// <summary>
	/// Yaw rate in degrees per second used by the new turn controls. It moves toward its target at
	/// one of three acceleration rates.
	/// </summary>
	private float m_currentTurnRate;

	/// <summary>
	/// Steering smoothed toward the raw side input. UpdateWheelSpin turns it into a front-wheel yaw
	/// of up to 50 degrees.
	/// </summary>
	private float m_frontWheelsTurnDirection;

	private Vector3 m_driveDirection;

	/// <summary>
	/// Index 0 holds the newest drive direction and index 1 the previous one. TryStartSpin compares
	/// their headings to pick a spin direction.
	/// </summary>
	private Vector3[] m_driveDirectionHistory = new Vector3[2];

	private DeviceOrientation m_deviceOrientation;

	/// <summary>
	/// -1 means no touch or mouse drag is being tracked. The mouse path uses 0 as its ID.
	/// </summary>
	private int m_moveFingerID = -1;

	/// <summary>
	/// The last three tracked screen positions, newest first. Their average speed on release
	/// decides whether the release counts as a flick.
	/// </summary>
	private Vector2[] m_fingerPosHistory = new Vector2[3];

	private bool m_eBrakeButtonDown;

	/// <summary>
	/// Last step's e-brake state, used to count a power-slide attempt only on the step the button
	/// goes down.
	/// </summary>
	private bool m_eBrakeButtonDownLast;

	public bool IsDoingEBrakeMove
	{
		get
		{
			return this.m_doingEBrakeMove;
		}
	}

	private float EBrakeStartSpinScale;

	private float EBrakeMaxTurnRate;

	private float EBrakeSkidControl;

	/// <summary>
	/// While true, FixedUpdate runs UpdateEBrakeMove instead of UpdateNormalDriving.
	/// </summary>
	private bool m_doingEBrakeMove;

	/// <summary>
	/// A slide only ends on button release once speed is below this. The default 1000 lets a
	/// release end the slide at any speed under 1000.
	/// </summary>
	private float m_eBrakeReleaseSpeed = 1000f;

	/// <summary>
	/// Speed when the slide started. Slide steering authority scales with current speed divided by
	/// this.
	/// </summary>
	private float m_eBrakeOriginalSpeed;

	private float m_eBrakeMoveStartTime;

	private float EBrakeDecelRate;

	private float EBrakeGasDecelRate;

	private bool m_eBrakeDidResetCamera;

	/// <summary>
	/// Extra yaw rate in radians per second that UpdateEBrakeMove adds in slices over ApplyTime,
	/// counted down by ApplyTimer.
	/// </summary>
	private float m_eBrakeAdditionalRotation;

	private float m_eBrakeAdditionalRotation_ApplyTime;

	private float m_eBrakeAdditionalRotation_ApplyTimer;

	private Color m_lastTireSkidColor = Color.black;

	/// <summary>
	/// Remaining skid emit time. IsDoingTireSkid is true while it is above 0.
	/// </summary>
	private float m_doingSkidTimer;

	/// <summary>
	/// Kind of skid that is running. Only CORNERING skids are stopped automatically by UpdateLean.
	/// </summary>
	private CarControl.ESkidLevel m_skidLevel;

	/// <summary>
	/// Acceleration added each step for 0.5 s after a slide ends, to push the car along its new
	/// facing.
	/// </summary>
	private Vector3 m_additionalTimedAccel = Vector3.zero;

	private float m_additionalTimedAccelTimer;

	/// <summary>
	/// The enemy-indicator fields below are shared by SetEnemyIndicatorTarget_, which creates the
	/// arrow, and UpdateEnemyIndicator, which moves and fades it every frame.
	/// </summary>
	private bool m_enemyIndicatorEnabled;

	private GameObject m_enemyIndicatorTarget;

	private GameObject m_lastEnemyIndicatorTarget;

	private Renderer m_enemyIndicatorTargetRenderer;

	private float m_enemyIndicatorAlphaDest = 1f;

	private GameObject m_enemyIndicator;

	private Renderer[] m_enemyIndicatorRenderers;

	private AnimationState m_enemyIndicatorAnimState;

	/// <summary>
	/// Null until a path is computed. SetEnemyIndicatorTarget_ clears it when the target changes.
	/// </summary>
	private List<Vector3> m_enemyIndicatorPath;

	/// <summary>
	/// First point of the path that was last accepted. A new path is taken only if its start moved
	/// farther than Nav_pathChangeThreshold.
	/// </summary>
	private Vector3 m_enemyIndicatorPathStart = Vector3.zero;

	/// <summary>
	/// Smoothed world point the arrow aims at, eased toward the path goal each frame.
	/// </summary>
	private Vector3 m_enemyIndicatorGoalTween = Vector3.zero;

	/// <summary>
	/// When true, the indicator path is just a straight line from the car to the target, with no
	/// nav lookup.
	/// </summary>
	public static bool simpleNavigation
	{
		get;
		set;
	}

	/// <summary>
	/// Singleton returned by get(). Each Awake overwrites it, so the most recently woken car wins.
	/// </summary>
	private static CarControl s_this;

	private bool m_fireButtonDown;

	private bool m_redLightningButtonDown;

	private bool m_pauseMenuButtonDown;

	/// <summary>
	/// Makes DoDelayedLevelExit run only once. Restart clears it.
	/// </summary>
	private bool m_doDelayedLevelExitCalled;

	private bool m_invincible;

	/// <summary>
	/// Remaining timed invincibility, counted down in UpdateInvincible.
	/// </summary>
	private float m_invincibleTime;

	public UnityEngine.Object CarDamagedEffect;

	/// <summary>
	/// Current health and energy. Health and Energy are their maxima.
	/// </summary>
	private float m_health;

	private float m_energy;

	/// <summary>
	/// When false, UpdateInput zeroes throttle, steering and drive direction, but buttons still
	/// pass through.
	/// </summary>
	private bool m_allowControl = true;

	private bool m_hasFailed;

	/// <summary>
	/// True during timed invincibility or while the flag is set. The debug invincible option is
	/// checked separately.
	/// </summary>
	public bool Invincible
	{
		get
		{
			return this.m_invincibleTime > 0f || this.m_invincible;
		}
		set
		{
			this.m_invincible = value;
		}
	}

	public bool AllowControl
	{
		get
		{
			return this.m_allowControl;
		}
		set
		{
			this.m_allowControl = value;
		}
	}

	/// <summary>
	/// Factor applied to MaxSpeedForward to get the hard speed cap in FixedUpdate and on knockback.
	/// </summary>
	private const float MAX_SPEED_FORWARD_MAG = 1.2f;

	private static DebugStat s_debugStat_mph = new DebugStat("Speed:", 0);

	private static DebugStat s_debugStat_Position = new DebugStat("Position:", 0);

	private static DebugStat s_debugStat_Lean = new DebugStat("Lean:", 0);

	/// <summary>
	/// Up to three smoke effects, added at lower and lower health thresholds by SetHealth.
	/// </summary>
	private GameObject[] m_carDamagedEffect = new GameObject[3];

	private float m_currentTireRotXFront;

	/// <summary>
	/// Order is front-left, front-right, rear-left, rear-right, matched by name suffix in Start.
	/// Indices 2 and 3 carry skid trails and smoke.
	/// </summary>
	private GameObject[] m_wheels = new GameObject[4];

	/// <summary>
	/// Sized for four wheels, but StartTireSkids only fills the rear slots 2 and 3.
	/// </summary>
	private TrailFX[] m_skidFX = new TrailFX[4];

	private ParticleSystem[] m_skidSmoke = new ParticleSystem[2];

	/// <summary>
	/// Acceleration limits smoothed toward per-mode values. UpdateLean maps clamped acceleration
	/// against them to lean angles.
	/// </summary>
	private float m_maxAccelFB;

	private float m_maxAccelLR;

	/// <summary>
	/// Smoothed forward and sideways acceleration. Lean, skid sound and peel-out sound all read
	/// them.
	/// </summary>
	private float m_calculatedAccelFront;

	private float m_calculatedAccelSide;

	[HideInInspector]
	public float m_currentCarLeanLR;

	private WeaponManagerScript m_weaponManager;

	public bool equippedWithFrontWeapon
	{
		get
		{
			return this.m_weaponManager.equippedWithFrontWeapon;
		}
	}

	[HideInInspector]
	public GameObject m_carBody;

	[HideInInspector]
	public Vector3 spawnLocation;

	[HideInInspector]
	public AttackableObject attackableObject;

	/// <summary>
	/// Velocity read at the start of the previous FixedUpdate, after any upward component was
	/// forced down. UpdateLean takes its acceleration from the change since then.
	/// </summary>
	[HideInInspector]
	public Vector3 m_lastVelocity;

	/// <summary>
	/// Absolute forward speed, not the full velocity magnitude.
	/// </summary>
	[HideInInspector]
	public float m_lastVelocityMag;

	private Quaternion m_lastRotation;

	private Vector3 m_lastForwardAxis;

	/// <summary>
	/// Starts at 0 so the HUD callback keeps updating it. A negative value would stop those
	/// updates.
	/// </summary>
	private float m_timeOfLastMessageDone;

	/// <summary>
	/// Cached on the first GetCollisionDims call. A value of 0 means it has not been measured yet.
	/// </summary>
	private float m_collisionHalfWidth;

	private float m_collisionHalfLength;

	public NavToGoalScript navToGoalScript;

	/// <summary>
	/// Awake sets this 5 s after the car wakes.
	/// </summary>
	[NonSerialized]
	public float timeOfNextCartWheel;

	/// <summary>
	/// Built in Start from the children of ZombieAttachPointsLeft and ZombieAttachPointsRight. A
	/// slot is free when its zombie is null.
	/// </summary>
	private List<CarControl.ZombieAttachToCarInfo> zombieAttachPointsLeft = new List<CarControl.ZombieAttachToCarInfo>();

	private List<CarControl.ZombieAttachToCarInfo> zombieAttachPointsRight = new List<CarControl.ZombieAttachToCarInfo>();

	/// <summary>
	/// Replaced on every OnCollisionStay with the contact normals whose y is below 0.2. It is null
	/// when there are none.
	/// </summary>
	private List<Vector3> m_horizontalContactNormals = new List<Vector3>();

	/// <summary>
	/// Copy of the shrunk trigger that FixedUpdate moves ahead of the car along its velocity.
	/// </summary>
	private GameObject HeroLookAheadTrigger;

	public UnityEngine.Object EngineSoundsPrefab;

	private MotorSFX[] m_engineSFX;

	private MotorDSP m_engineDSP;

	/// <summary>
	/// The engine sound follows m_engineThrottleCurrent, which is smoothed toward the Dest value
	/// set by the driving code. Its rate of change drives the DSP factor.
	/// </summary>
	private float m_engineThrottleDest;

	private float m_engineThrottleCurrent;

	private float m_engineThrottleLast;

	private float EngineThrottleSmoothSpeed;

	private float m_engineThrottleAccel;

	private float EngineThrottleAccelMag;

	private float EngineThrottleAccelSmoothSpeed;

	public SoundThemePlayer soundThemePlayer;

	public UnityEngine.Object EBrakeSoundPrefab;

	private MotorSFX[] m_eBrakeSFX;

	public UnityEngine.Object SkidLoopSoundPrefab;

	private MotorSFX[] m_skidLoopSFX;

	/// <summary>
	/// Speed window, as fractions of MaxSpeedForward, over which the skid loop fades in.
	/// </summary>
	public float SkidLoopMinSpeedMag;

	public float SkidLoopMaxSpeedMag;

	public UnityEngine.Object BrakeSkidSoundPrefab;

	private SoundThemePlayer m_brakeSkidSoundTheme;

	private AudioSource m_brakeSkidSound;

	public UnityEngine.Object PeelOutSmallPrefab;

	private SoundThemePlayer m_peelOutSoundTheme;

	private AudioSource m_peelOutSound;

	public UnityEngine.Object HitZombieSoundsPrefab;

	private SoundThemePlayer m_hitZombieSoundTheme;

	public UnityEngine.Object HitWallTheme;

	private SoundThemePlayer m_hitWallSoundTheme;

	/// <summary>
	/// Current blood level and the value last written to materials, so the _Cutoff property is set
	/// only when the level changes.
	/// </summary>
	private float m_bloodLevel;

	private float m_bloodLevelLast;

	private float m_bloodDecayDelayTimer = 0.25f;

	/// <summary>
	/// Built lazily on the first UpdateBloodSplattage call.
	/// </summary>
	private List<Material> m_bloodMaterials;

	private int numZombiesKilledByPowerSliding;

	private int numZombiesKilledByScrapingOff;

	/// <summary>
	/// Time of the last hit that did positive damage. Hit sounds are skipped within 0.15 s of it.
	/// </summary>
	private float lastTakeDamageTime;

	[NonSerialized]
	public int[] killsByCollision = new int[Character.ECharacterType_Last + 1];

	[NonSerialized]
	public int[] killsByCollision_powerSlide = new int[Character.ECharacterType_Last + 1];

	[NonSerialized]
	public int[,] killsByWeapon = new int[Character.ECharacterType_Last + 1, ItemData.NumSlots];

	[HideInInspector]
	public float healthCollected;

	/// <summary>
	/// Damage taken, indexed by DamageInfo.ESource. Each entry is capped by the health left when
	/// the hit landed.
	/// </summary>
	[NonSerialized]
	public float[] damageFromSource = new float[13];

	/// <summary>
	/// Kills during the current slide. It resets when the slide ends, and an achievement fires when
	/// it reaches exactly 10.
	/// </summary>
	private int killsByCurrentPowerSlide;

	public int powerSlideSuccesses;

	public int powerSlideAttempts;

	private PowerUpData powerUpData;

	/// <summary>
	/// Seconds left on the active power-up. 0 or less means none is active.
	/// </summary>
	private float powerUpTimeLeft;

	private bool isDying;

	private CarControl.NoPhysMovement noPhysMovement;

	/// <summary>
	/// Debug menu options. The ones built with a callback run it when their value changes, and the
	/// rest are read through conversions where they are used.
	/// </summary>
	private static DebugOptionBool s_invincible = new DebugOptionBool("Player/Invincible", false, null, true, null, "inv", Color.blue);

	public static DebugOptionBool s_useSCopsControls = new DebugOptionBool("Car/BashPo Controls", false, null, false, null, "cops");

	public static DebugOptionBool s_turnControls_Use = new DebugOptionBool("!Car/NewTurnControls - Use", true, null, false, null, "turn");

	public static DebugOptionBool s_turnControls_ImmediateJoystUse = new DebugOptionBool("!Car/NewTurnControls - ImdtJst Use", true);

	/// <summary>
	/// Degrees of yaw per unit change of smoothed tilt, used for the immediate tilt turn.
	/// </summary>
	public static DebugOption s_turnControls_ImmediateJoystMag = new DebugOption("Car/NewTurnControls - ImdtJst Mag", 10f, 1f, 100f);

	/// <summary>
	/// Turn acceleration for both input methods, stored so SetTouchOrTiltControls can switch
	/// between them without evaluating the curves again.
	/// </summary>
	private float storeTurnRateAccel_Tilt;

	private float storeTurnRateAccel_Touch;

	private float storeTurnRateAccelLetGo_Tilt;

	private float storeTurnRateAccelLetGo_Touch;

	public static DebugOption s_tiltSmoothSpeed = new DebugOption("Car/NewTurnControls - ImdtJst SmthSpeed", 12.5f, 0.1f, 100f);

	public static DebugOption s_tiltExtraMovementEpsilon = new DebugOption("!Car/NewTurnControls - ImdtJst ExMvmtEpsln", 0f, 0f, 1f);

	private static DebugOption s_tiltDeadZoneAmount = new DebugOption("!Player/Tilt DeadZone", 1.5f, 1f, 5f);

	private static DebugOption s_weaponsCheat = new DebugOption("Player/Weapons Cheat", 0f, 0f, 1f, new DebugOption.OnChangeDelegate(CarControl.s_OnWeaponsCheat), true, null, "wp", new Color(1f, 1f, 0.8f, 1f));

	private static DebugOption s_weaponsCheatFront = new DebugOption("Player/Weapons Cheat Front", 0f, 0f, 1f, new DebugOption.OnChangeDelegate(CarControl.s_OnWeaponsCheatFront), true, null, "wf", new Color(1f, 1f, 0.8f, 1f));

	private static DebugOption s_weaponsCheatHood = new DebugOption("Player/Weapons Cheat Hood", 0f, 0f, 1f, new DebugOption.OnChangeDelegate(CarControl.s_OnWeaponsCheatHood), true, null, "wh", new Color(1f, 1f, 0.8f, 1f));

	private static DebugOption s_weaponsCheatSide = new DebugOption("Player/Weapons Cheat Side", 0f, 0f, 1f, new DebugOption.OnChangeDelegate(CarControl.s_OnWeaponsCheatSide), true, null, "ws", new Color(1f, 1f, 0.8f, 1f));

	private static DebugOption s_weaponsCheatTop = new DebugOption("Player/Weapons Cheat Top", 0f, 0f, 1f, new DebugOption.OnChangeDelegate(CarControl.s_OnWeaponsCheatTop), true, null, "wt", new Color(1f, 1f, 0.8f, 1f));

	public static DebugOptionBool s_spawnSingleZombie = new DebugOptionBool("Debug/Spawn Single Zombie", false, new DebugOptionBool.OnChangeBoolDelegate(CarControl.OnSpawnSingleZombie), false, null, "spawn");

	public static DebugOptionBool s_carChase = new DebugOptionBool("!Player/Car Chase", false, new DebugOptionBool.OnChangeBoolDelegate(CarControl.OnCarChaseDebug), false, null, "chase");

	private static DebugOptionBool s_carMesh = new DebugOptionBool("Car/Hide Mesh", false, new DebugOptionBool.OnChangeBoolDelegate(CarControl.OnHideCarMesh));

	private static DebugOptionBool s_gameFPS = new DebugOptionBool("Car/Game FixedDT", false, new DebugOptionBool.OnChangeBoolDelegate(CarControl.OnGameFixedDT));

	private static DebugOptionBool s_noPhysMovement = new DebugOptionBool("Car/NoPhysMovement", false);

	private static DebugOptionBool s_deactivate = new DebugOptionBool("Car/Deactivate", true, new DebugOptionBool.OnChangeBoolDelegate(CarControl.OnDeactivate));

	private static DebugOption s_carColliders = new DebugOption("Car/Collision", 0f, 0f, 3f, new DebugOption.OnChangeDelegate(CarControl.OnCarCollision));

	private static DebugOption s_disableNonEssentialCode = new DebugOption("Car/DisableNonEssCode", 0f, 0f, 2f, new DebugOption.OnChangeDelegate(CarControl.OnDisableNonEssCode));

	private static DebugOptionBool s_disableCarSound = new DebugOptionBool("Car/Disable Sound", false);

	private static DebugOptionBool s_disableCarUpdate = new DebugOptionBool("Car/Disable Update", false);

	private static DebugOptionBool s_disableCarFixedUpdate = new DebugOptionBool("Car/Disable FixedUpdate", false);

	private static DebugOptionBool s_simpleMovement = new DebugOptionBool("Car/Simple Movement", false);

	private static DebugOptionBool s_killPlayer = new DebugOptionBool("Player/Kill", false, null, false, null, "explode");

	private static DebugOptionBool s_showSoundDebug = new DebugOptionBool("Sound/Show Sound Debug", false);

	/// <summary>
	/// Profiling toggles. Turning one on turns the matching feature off on the current car.
	/// </summary>
	private static DebugOptionBool s_profileDeactNonRendering = new DebugOptionBool("Profile/Car deact. non-rendering", false, delegate(bool b, DebugOptionBool o)
	{
		CarControl.get().SetNonRenderingActive(!b);
	});

	/// <summary>
	/// Blood removal and simple shaders act only when the toggle is turned on; turning it off does
	/// not restore them.
	/// </summary>
	private static DebugOptionBool s_profileRemoveBlood = new DebugOptionBool("Profile/Car remove blood", false, delegate(bool b, DebugOptionBool o)
	{
		if (b && CarControl.get())
		{
			CarControl.get().RemoveBloodShader();
		}
	});

	private static DebugOptionBool s_profileSimpleShaders = new DebugOptionBool("Profile/Car simple shaders", false, delegate(bool b, DebugOptionBool o)
	{
		if (b && CarControl.get())
		{
			CarControl.SetSimpleShaders(CarControl.get());
		}
	});

	private static DebugOptionBool s_profileDeactLights = new DebugOptionBool("Profile/Car deact. glow", false, delegate(bool b, DebugOptionBool o)
	{
		CarControl.get().SetGlowActive(!b);
	});

	private static DebugOptionBool s_profileDeactShadow = new DebugOptionBool("Profile/Car deact. shadow", false, delegate(bool b, DebugOptionBool o)
	{
		CarControl.get().SetFakeShadowActive(!b);
	});

	private float m_simpleMovementTimer;

	/// <summary>
	/// Sets the power-up state and swaps the display effect. The start effect is parented without
	/// the "powerUp" name, so DestroyPowerUp leaves it alone. Update counts powerUpTimeLeft down,
	/// switches to the dying effect at dyingTime and calls EndPowerUp at zero.
	/// </summary>
	public void StartPowerUp(PowerUpData data, float timeLeft)
	{
		this.powerUpData = data;
		this.powerUpTimeLeft = timeLeft;
		// Cleared so Update will switch to the dying effect again for this power-up.
		this.isDying = false;
		this.InstantiatePowerUp(this.powerUpData.displayEffect.As<GameObject>());
		GameObject startEffect = UnityEngine.Object.Instantiate(this.powerUpData.startEffect.As<GameObject>()) as GameObject;
		if (startEffect != null)
		{
			startEffect.transform.parent = base.transform;
			startEffect.transform.localPosition = new Vector3(0f, 0f, 0f);
			startEffect.transform.localRotation = Quaternion.identity;
		}
		HUD.StartPowerUp(data, timeLeft);
	}

	/// <summary>
	/// Removes the current effect child, which InstantiatePowerUp names "powerUp". Nothing happens
	/// if no such child exists.
	/// </summary>
	private void DestroyPowerUp()
	{
		Transform powerUpChild = base.transform.FindChild("powerUp");
		if (powerUpChild != null)
		{
			UnityEngine.Object.Destroy(powerUpChild.gameObject);
		}
	}

	/// <summary>
	/// Replaces the named effect child, so only the newest display or dying effect stays attached
	/// at the car's origin.
	/// </summary>
	private void InstantiatePowerUp(GameObject effect)
	{
		// Destroy runs at the end of the frame, so the old child still exists for the rest of this
		// frame.
		this.DestroyPowerUp();
		GameObject powerUpInstance = UnityEngine.Object.Instantiate(effect) as GameObject;
		powerUpInstance.name = "powerUp";
		powerUpInstance.transform.parent = base.transform;
		powerUpInstance.transform.localPosition = new Vector3(0f, 0f, 0f);
		powerUpInstance.transform.localRotation = Quaternion.identity;
	}

	/// <summary>
	/// isDying stops Update from creating the dying effect again on later frames.
	/// </summary>
	private void StartDyingPowerUp()
	{
		this.InstantiatePowerUp(this.powerUpData.dyingEffect.As<GameObject>());
		this.isDying = true;
	}

	/// <summary>
	/// Stops the power-up early or on expiry. powerUpData is kept.
	/// </summary>
	public void EndPowerUp()
	{
		this.powerUpTimeLeft = 0f;
		HUD.EndPowerUp();
		this.DestroyPowerUp();
	}

	public bool IsPowerUpInProgress()
	{
		return this.powerUpTimeLeft > 0f;
	}

	/// <summary>
	/// Type.Num stands for "no active power-up".
	/// </summary>
	public PowerUpData.Type GetCurrentPowerUp()
	{
		if (this.powerUpTimeLeft > 0f)
		{
			return this.powerUpData.type;
		}
		return PowerUpData.Type.Num;
	}

	/// <summary>
	/// powerUpData is never cleared, so this keeps returning the last power-up's value after it
	/// ends. It returns 0 only if none has ever started.
	/// </summary>
	public float GetPowerUpMultiplier()
	{
		return (!(this.powerUpData != null)) ? 0f : this.powerUpData.value;
	}

	/// <summary>
	/// Spawns one Walker at ground height, 10 units to the car's right.
	/// </summary>
	private static void OnSpawnSingleZombie(bool b, DebugOptionBool o)
	{
		Vector3 position = CarControl.get().transform.position;
		position.y = 0f;
		position += CarControl.get().transform.right * 10f;
		CharacterManagerScript.get().SpawnCharacter(Character.ECharacterType.Walker, position, Quaternion.identity);
	}

	/// <summary>
	/// Spawns another instance of the first car prefab at the nav node nearest the player, facing
	/// the farthest node.
	/// </summary>
	private static void OnCarChaseDebug(bool b, DebugOptionBool o)
	{
		CarControl carControl = GameManagerScript.get().carControl;
		NavTracker component = carControl.gameObject.GetComponent<NavTracker>();
		NavNode nearestNode = component.navigator.NearestNode(carControl.transform.position);
		NavNode farthestNode = component.navigator.FarthestNode(carControl.transform.position);
		UnityEngine.Object.Instantiate(GameData.Cars[0].prefab, nearestNode.transform.position, Quaternion.LookRotation(farthestNode.transform.position - nearestNode.transform.position));
	}

	/// <summary>
	/// Turns off every renderer under the car and the fake shadow. Nothing here turns them back on.
	/// </summary>
	private static void OnHideCarMesh(bool b, DebugOptionBool o)
	{
		CarControl.s_carMesh.Get();
		Renderer[] componentsInChildren = CarControl.get().gameObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in componentsInChildren)
		{
			renderer.enabled = false;
		}
		CarControl.get().ShowShadow(false);
	}

	/// <summary>
	/// Switches the physics step between 0.05 s (20 Hz) and 0.02 s (50 Hz).
	/// </summary>
	private static void OnGameFixedDT(bool b, DebugOptionBool o)
	{
		CarControl.s_gameFPS.Get();
		Time.fixedDeltaTime = ((!b) ? 0.02f : 0.05f);
	}

	private static void OnDeactivate(bool b, DebugOptionBool o)
	{
		CarControl.s_deactivate.Get();
		CarControl.get().gameObject.SetActiveRecursively(b);
	}

	/// <summary>
	/// The option value chooses the car's layer and whether its trigger collider is on: 0 gives
	/// layer 12 with the trigger on, 1 gives 11 with it on, 2 gives 12 with it off, and 3 gives 11
	/// with it off. Any other value acts like 0.
	/// </summary>
	private static void OnCarCollision(float f, DebugOption o)
	{
		CarControl.s_carColliders.Get();
		GameObject car = CarControl.get().gameObject;
		GameObject trigger = GenUtil.findChild(car, "Trigger");
		Collider component = trigger.collider;
		switch ((int)f)
		{
		case 0:
		default:
			car.layer = 12;
			component.enabled = true;
			break;
		case 1:
			car.layer = 11;
			component.enabled = true;
			break;
		case 2:
			car.layer = 12;
			component.enabled = false;
			break;
		case 3:
			car.layer = 11;
			component.enabled = false;
			break;
		}
	}

	/// <summary>
	/// Any non-zero value deactivates children whose name contains "Trigger". A value of 2 or more
	/// also hides every fake shadow in the scene. Every car renderer gets the diffuse shader
	/// whatever the value.
	/// </summary>
	private static void OnDisableNonEssCode(float f, DebugOption debugOption)
	{
		List<GameObject> children = GenUtil.getChildren(CarControl.get().gameObject);
		foreach (GameObject child in children)
		{
			if (child.name.Contains("Trigger"))
			{
				child.SetActiveRecursively((f != 0f) ? false : true);
				L.Log("TRIGGER: " + child.name);
			}
		}
		UnityEngine.Object[] array = UnityEngine.Object.FindObjectsOfType(typeof(FakeShadow));
		foreach (UnityEngine.Object @object in array)
		{
			((FakeShadow)@object).ShadowObj.SetActiveRecursively((f < 2f) ? true : false);
		}
		Renderer[] componentsInChildren = CarControl.get().gameObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in componentsInChildren)
		{
			renderer.material.shader = CommonPrefabsScript.get().diffuseMaterial.shader;
			foreach (Material material in renderer.materials)
			{
				material.shader = CommonPrefabsScript.get().diffuseMaterial.shader;
			}
		}
	}

	/// <summary>
	/// May return null before any car has woken or after the singleton car is destroyed.
	/// </summary>
	public static CarControl get()
	{
		return CarControl.s_this;
	}

	/// <summary>
	/// Runs before Start: registers the singleton, caches the weapon manager and adds the
	/// components other systems expect. AttackableObject is told not to destroy the car on death
	/// and to send damage into TakeDamage. The navigation helper is created as a disabled child. In
	/// the garage, non-rendering behaviours and blood are stripped, and devices not rated FAST get
	/// simple shaders.
	/// </summary>
	private void Awake()
	{
		CarControl.s_this = this;
		CarControl.s_deactivate.Get();
		CarControl.s_weaponsCheat.Get();
		CarControl.s_weaponsCheatFront.Get();
		CarControl.s_weaponsCheatHood.Get();
		CarControl.s_weaponsCheatSide.Get();
		CarControl.s_weaponsCheatTop.Get();
		this.m_weaponManager = base.gameObject.GetComponent<WeaponManagerScript>();
		this.attackableObject = base.gameObject.AddComponent<AttackableObject>();
		this.attackableObject.onTakeDamageCB = new AttackableObject.OnTakeDamageDelegate(this.TakeDamage);
		this.attackableObject.destroyObjectWhenKilled = false;
		GameObject navToGoalMgr = new GameObject("NavToGoalMgr");
		this.navToGoalScript = navToGoalMgr.AddComponent<NavToGoalScript>();
		this.navToGoalScript.enabled = false;
		this.navToGoalScript.transform.parent = base.transform;
		base.gameObject.AddComponent<NavTracker>();
		// OnDestroy removes this subscription so the HUD does not keep calling a destroyed car.
		HUD.onAnyMessageDoneDelegate = (HUD.OnMessageBoxDoneDelegate)Delegate.Combine(HUD.onAnyMessageDoneDelegate, new HUD.OnMessageBoxDoneDelegate(this.OnAnyHUDMessageDoneCB));
		// Sets the first cartwheel time to 5 s after waking.
		this.timeOfNextCartWheel = Time.time + 5f;
		if (GarageEnvironment.Instance != null)
		{
			this.SetGarageMode();
		}
		if (GenUtil.GetPerformanceType() != GenUtil.EPerformanceType.FAST)
		{
			CarControl.SetSimpleShaders(this);
		}
	}

	/// <summary>
	/// Clears the singleton only if it still points here, so a newer car that already replaced it
	/// stays registered.
	/// </summary>
	private void OnDestroy()
	{
		HUD.onAnyMessageDoneDelegate = (HUD.OnMessageBoxDoneDelegate)Delegate.Remove(HUD.onAnyMessageDoneDelegate, new HUD.OnMessageBoxDoneDelegate(this.OnAnyHUDMessageDoneCB));
		if (CarControl.s_this == this)
		{
			CarControl.s_this = null;
		}
	}

	/// <summary>
	/// Needs the stored values from InitFromCarData. Desktop builds always get the touch values,
	/// whatever the profile setting.
	/// </summary>
	public void SetTouchOrTiltControls()
	{
		bool useTilt = Profile.TiltControls;
		if (GenUtil.GetGenericSystemType() == GenUtil.EGenericType.DESKTOP_COMPUTER)
		{
			useTilt = false;
		}
		this.TurnRateAccel = ((!useTilt) ? this.storeTurnRateAccel_Touch : this.storeTurnRateAccel_Tilt);
		this.TurnRateAccelLetGo = ((!useTilt) ? this.storeTurnRateAccelLetGo_Touch : this.storeTurnRateAccelLetGo_Tilt);
	}

	/// <summary>
	/// Looks for a texture of the same name under replacePath in Resources. For example, "_MainTex"
	/// holding "body" with path "X/" loads "X/body". The material is left as it is if the property
	/// is missing, holds no texture, or the load finds nothing.
	/// </summary>
	public static void SwitchTexture(Material material, string name, string replacePath)
	{
		if (!material.HasProperty(name))
		{
			return;
		}
		Texture texture = material.GetTexture(name);
		if (texture != null)
		{
			Texture replacement = Resources.Load(replacePath + texture.name) as Texture;
			if (replacement != null)
			{
				material.SetTexture(name, replacement);
			}
		}
	}

	/// <summary>
	/// Looks for the car's body child under its lowercased name first, then under the exact name,
	/// and returns quietly if neither exists. Reading Renderer.material gives each renderer its own
	/// material instance, so the swap affects only this car.
	/// </summary>
	public void SetHiResTextures(string carName)
	{
		Transform carBody = base.transform.Find("CarBody/" + carName.ToLower());
		if (carBody == null)
		{
			carBody = base.transform.Find("CarBody/" + carName);
			if (carBody == null)
			{
				return;
			}
		}
		MeshRenderer[] componentsInChildren = carBody.transform.GetComponentsInChildren<MeshRenderer>();
		string replacePath = "Dynamic/Vehicles/" + carName + "/Textures_hi_res/";
		MeshRenderer[] array = componentsInChildren;
		foreach (MeshRenderer meshRenderer in array)
		{
			Material material = meshRenderer.material;
			CarControl.SwitchTexture(material, "_MainTex", replacePath);
			CarControl.SwitchTexture(material, "_BumpMap", replacePath);
			CarControl.SwitchTexture(material, "_GlowTex", replacePath);
		}
	}

	/// <summary>
	/// Must run before Start: Start copies Health and Energy into the current values, and the
	/// driving code reads every field set here.
	/// </summary>
	public void InitFromCarData(CarData carData, int carLevel)
	{
		this.carData = carData;
		this.carLevel = carLevel;
		L.Assert(carData, "CarData must be set before you call OnPostInstantiate()!!");
		// Maps level 1..numLevels onto 0..1, clamped. For example, level 3 of 5 gives 0.5.
		float levelT = MathUtil.ClampScale(carLevel, 1f, carData.numLevels, 0f, 1f);
		this.storeTurnRateAccel_Tilt = carData.TurnRateAccel_Tilt.Evaluate(levelT);
		this.storeTurnRateAccel_Touch = carData.TurnRateAccel.Evaluate(levelT);
		this.storeTurnRateAccelLetGo_Tilt = carData.TurnRateAccelLetGo_Tilt.Evaluate(levelT);
		this.storeTurnRateAccelLetGo_Touch = carData.TurnRateAccelLetGo.Evaluate(levelT);
		// Called after both turn-acceleration pairs are stored so it can pick between them.
		this.SetTouchOrTiltControls();
		this.ForwardAccelLowSpeed = carData.ForwardAccelLowSpeed.Evaluate(levelT);
		this.ForwardAccelHighSpeed = carData.ForwardAccelHighSpeed.Evaluate(levelT);
		this.MaxSpeedForward = carData.MaxSpeedForward.Evaluate(levelT);
		this.MaxSpeedReverse = carData.MaxSpeedReverse.Evaluate(levelT);
		this.BrakeAccel = carData.BrakeAccel.Evaluate(levelT);
		this.ReverseAccelLowSpeed = carData.ReverseAccelLowSpeed.Evaluate(levelT);
		this.ReverseAccelHighSpeed = carData.ReverseAccelHighSpeed.Evaluate(levelT);
		this.SideAccel = carData.SideAccel.Evaluate(levelT);
		this.SlideStartSpeed = carData.StartSlideSpeed.Evaluate(levelT);
		this.TurnRate = carData.TurnRate.Evaluate(levelT);
		this.TurnRateAccelChangeDir = carData.TurnRateAccelChangeDir.Evaluate(levelT);
		this.SCopsTurnRateSpeed = carData.SCopsTurnRateSpeed.Evaluate(levelT);
		this.MaxTurnRate = carData.MaxTurnRate.Evaluate(levelT);
		this.SpeedLossPctPerHit = carData.SpeedLossPctPerHit.Evaluate(levelT);
		this.Energy = carData.Energy.Evaluate(levelT);
		this.MaxLeanAngleLR = carData.MaxLeanAngleLR.Evaluate(levelT);
		this.MaxLeanAngleFB = carData.MaxLeanAngleFB.Evaluate(levelT);
		this.MaxAccelSide = carData.MaxAccelSide.Evaluate(levelT);
		this.StickySlowDownMag = carData.StickySlowDownMag.Evaluate(levelT);
		this.SolidHitVelocity = carData.SolidHitVelocity.Evaluate(levelT);
		this.HitWallDamage = carData.HitWallDamage.Evaluate(levelT);
		this.HitWallDamageVelMin = carData.HitWallDamageVelMin.Evaluate(levelT);
		this.HitWallDamageVelMax = carData.HitWallDamageVelMax.Evaluate(levelT);
		this.MinKnockZombieOffSpeed = carData.MinKnockZombieOffSpeed.Evaluate(levelT);
		this.EBrakeStartSpinScale = carData.EBrakeStartSpinScale.Evaluate(levelT);
		this.EBrakeMaxTurnRate = carData.EBrakeMaxTurnRate.Evaluate(levelT);
		this.EBrakeSkidControl = carData.EBrakeSkidControl.Evaluate(levelT);
		this.EBrakeDecelRate = carData.EBrakeDecelRate.Evaluate(levelT);
		this.EBrakeGasDecelRate = carData.EBrakeGasDecelRate.Evaluate(levelT);
		this.EngineThrottleSmoothSpeed = carData.EngineThrottleSmoothSpeed.Evaluate(levelT);
		this.EngineThrottleAccelMag = carData.EngineThrottleAccelMag.Evaluate(levelT);
		this.EngineThrottleAccelSmoothSpeed = carData.EngineThrottleAccelSmoothSpeed.Evaluate(levelT);
		this.SkidLoopMinSpeedMag = carData.SkidLoopMinSpeedMag.Evaluate(levelT);
		this.SkidLoopMaxSpeedMag = carData.SkidLoopMaxSpeedMag.Evaluate(levelT);
		this.CanSplatFatties = carData.CanSplatFatties;
		this.ImpactDamageBase = carData.ImpactDamageBase.Evaluate(levelT);
		this.ImpactDamageVelocityFactor = carData.ImpactDamageVelocityFactor.Evaluate(levelT);
		// Maximum health is the car curve plus a bonus from the player's level, sampled the same
		// way on the 1..MaxPlayerLevel range.
		float baseHealth = carData.Health.Evaluate(levelT);
		this.Health = baseHealth;
		float playerLevelT = MathUtil.ClampScale(Profile.PlayerLevel, 1f, Profile.MaxPlayerLevel, 0f, 1f);
		float extraHealth = GameData.GenericGameData.extraPlayerCarHealth.Evaluate(playerLevelT);
		this.Health += extraHealth;
		L.Log(string.Concat(new object[]
		{
			"CarHealth:",
			this.Health,
			" from Base:",
			baseHealth,
			" Extra:",
			extraHealth
		}));
		this.CarSpeedMagWithRunners = Mathf.Max(this.CarSpeedMagWithRunners, 0.7f);
	}

	/// <summary>
	/// Runs after InitFromCarData and Awake. Registers the car as the player if none is set, copies
	/// the maxima into current health and energy, and binds wheels by name suffix. Then it adds
	/// skid smoke, sound children and the attach-point lists, shrinks the trigger and clones it as
	/// the look-ahead trigger.
	/// </summary>
	private void Start()
	{
		this.spawnLocation = base.gameObject.transform.position;
		if (!GameManagerScript.get().player)
		{
			GameManagerScript.get().SetPlayer(base.gameObject);
		}
		this.m_health = this.Health;
		this.m_energy = this.Energy;
		// DateTime.Millisecond is 0..999, so the random sequence starts from one of only 1000
		// seeds.
		UnityEngine.Random.seed = DateTime.Now.Millisecond;
		this.lastTakeDamageTime = Time.time;
		List<GameObject> children = GenUtil.getChildren(base.gameObject);
		int wheelsFound = 0;
		for (int i = 0; i < children.Count; i++)
		{
			GameObject child = children[i];
			if (!child)
			{
				// Scanning stops at the first missing child, so wheels listed after it are never
				// bound.
				break;
			}
			if (child.name.EndsWith("tire_fl"))
			{
				this.m_wheels[0] = child;
				wheelsFound++;
			}
			else if (child.name.EndsWith("tire_fr"))
			{
				this.m_wheels[1] = child;
				wheelsFound++;
			}
			else if (child.name.EndsWith("tire_rl"))
			{
				this.m_wheels[2] = child;
				wheelsFound++;
			}
			else if (child.name.EndsWith("tire_rr"))
			{
				this.m_wheels[3] = child;
				wheelsFound++;
			}
		}
		if (wheelsFound < 4)
		{
			L.LogError("Couldn't find all the wheels!  Check that they're named tire_fl _fr _rl _rr...");
		}
		// One smoke emitter per rear wheel, lowered by the tyre's half-height so it sits at road
		// level and moves with the wheel.
		for (int j = 0; j < 2; j++)
		{
			GameObject skidSmoke = (GameObject)UnityEngine.Object.Instantiate(CommonPrefabsScript.get().TireSkidSmokePrefab, this.m_wheels[j + 2].transform.position, Quaternion.identity);
			Vector3 position = skidSmoke.transform.position;
			position.y -= this.m_wheels[j + 2].GetComponent<Renderer>().bounds.extents.y;
			skidSmoke.transform.position = position;
			skidSmoke.transform.parent = this.m_wheels[j + 2].transform;
			this.m_skidSmoke[j] = skidSmoke.GetComponentInChildren<ParticleSystem>();
		}
		this.soundThemePlayer = base.gameObject.GetComponent<SoundThemePlayer>();
		// Each sound prefab is optional. When present, it is instantiated as a child so it moves
		// with the car, and its players are cached for later events.
		if (this.EngineSoundsPrefab != null)
		{
			GameObject engineSounds = (GameObject)UnityEngine.Object.Instantiate(this.EngineSoundsPrefab, base.gameObject.transform.position, Quaternion.identity);
			if (engineSounds)
			{
				engineSounds.transform.parent = base.gameObject.transform;
				this.m_engineSFX = engineSounds.GetComponents<MotorSFX>();
				this.m_engineDSP = engineSounds.GetComponent<MotorDSP>();
			}
		}
		if (this.SkidLoopSoundPrefab != null)
		{
			GameObject skidLoopSounds = (GameObject)UnityEngine.Object.Instantiate(this.SkidLoopSoundPrefab, base.gameObject.transform.position, Quaternion.identity);
			if (skidLoopSounds)
			{
				skidLoopSounds.transform.parent = base.gameObject.transform;
				this.m_skidLoopSFX = skidLoopSounds.GetComponents<MotorSFX>();
			}
		}
		if (this.BrakeSkidSoundPrefab != null)
		{
			GameObject brakeSkidSounds = (GameObject)UnityEngine.Object.Instantiate(this.BrakeSkidSoundPrefab, base.gameObject.transform.position, Quaternion.identity);
			if (brakeSkidSounds)
			{
				brakeSkidSounds.transform.parent = base.gameObject.transform;
				this.m_brakeSkidSoundTheme = brakeSkidSounds.GetComponent<SoundThemePlayer>();
			}
		}
		if (this.PeelOutSmallPrefab != null)
		{
			GameObject peelOutSounds = (GameObject)UnityEngine.Object.Instantiate(this.PeelOutSmallPrefab, base.gameObject.transform.position, Quaternion.identity);
			if (peelOutSounds)
			{
				peelOutSounds.transform.parent = base.gameObject.transform;
				this.m_peelOutSoundTheme = peelOutSounds.GetComponent<SoundThemePlayer>();
			}
		}
		if (this.HitZombieSoundsPrefab)
		{
			GameObject hitZombieSounds = (GameObject)UnityEngine.Object.Instantiate(this.HitZombieSoundsPrefab, base.gameObject.transform.position, Quaternion.identity);
			if (hitZombieSounds)
			{
				hitZombieSounds.transform.parent = base.gameObject.transform;
				this.m_hitZombieSoundTheme = hitZombieSounds.GetComponent<SoundThemePlayer>();
			}
		}
		if (this.HitWallTheme)
		{
			GameObject hitWallSounds = (GameObject)UnityEngine.Object.Instantiate(this.HitWallTheme, base.gameObject.transform.position, Quaternion.identity);
			if (hitWallSounds)
			{
				hitWallSounds.transform.parent = base.gameObject.transform;
				this.m_hitWallSoundTheme = hitWallSounds.GetComponent<SoundThemePlayer>();
			}
		}
		// Each child of these groups becomes one attach point. A missing group leaves that side
		// with no points.
		GameObject attachPointsRoot = GenUtil.findChild(base.gameObject, "ZombieAttachPointsLeft");
		if (attachPointsRoot)
		{
			List<GameObject> leftAttachPoints = GenUtil.getChildren(attachPointsRoot);
			foreach (GameObject attachPoint in leftAttachPoints)
			{
				this.zombieAttachPointsLeft.Add(new CarControl.ZombieAttachToCarInfo(attachPoint));
			}
		}
		attachPointsRoot = GenUtil.findChild(base.gameObject, "ZombieAttachPointsRight");
		if (attachPointsRoot)
		{
			List<GameObject> rightAttachPoints = GenUtil.getChildren(attachPointsRoot);
			foreach (GameObject attachPoint2 in rightAttachPoints)
			{
				this.zombieAttachPointsRight.Add(new CarControl.ZombieAttachToCarInfo(attachPoint2));
			}
		}
		GameObject trigger = GenUtil.findChild(base.gameObject, "Trigger");
		BoxCollider component = trigger.GetComponent<BoxCollider>();
		float shrinkAmount = CarControl.TRIGGER_SHRINK_AMOUNT;
		Vector3 size = component.size;
		// For example, a size of 2 becomes 1.4. A size of 0.5 only drops by 0.45, to 0.05, so the
		// box never collapses.
		size.x -= Mathf.Min(shrinkAmount, size.x - 0.05f);
		size.z -= Mathf.Min(shrinkAmount, size.z - 0.05f);
		component.size = size;
		Vector3 center = component.center;
		// Raises the box so its bottom sits 0.2 above the car's origin.
		center.y = size.y / 2f + 0.2f;
		component.center = center;
		// The clone copies the already-shrunk collider. Its flag tells CarTriggerScript that hits
		// on it are look-ahead hits.
		this.HeroLookAheadTrigger = (GameObject)UnityEngine.Object.Instantiate(trigger);
		this.HeroLookAheadTrigger.transform.parent = base.transform;
		this.HeroLookAheadTrigger.transform.localRotation = Quaternion.identity;
		this.HeroLookAheadTrigger.GetComponent<CarTriggerScript>().isHeroCamLookAheadTrigger = true;
	}

	public void RemoveGarageComponents()
	{
		Camera component = base.gameObject.GetComponent<Camera>();
		if (component != null)
		{
			UnityEngine.Object.Destroy(component.gameObject);
		}
		// Removes every object under the car that holds a DotGlow.
		DotGlow[] componentsInChildren = base.gameObject.GetComponentsInChildren<DotGlow>();
		foreach (DotGlow dotGlow in componentsInChildren)
		{
			UnityEngine.Object.Destroy(dotGlow.gameObject);
		}
	}

	/// <summary>
	/// Records when a HUD message closes, unless the stored time has been made negative.
	/// </summary>
	private void OnAnyHUDMessageDoneCB()
	{
		if (this.m_timeOfLastMessageDone >= 0f)
		{
			this.m_timeOfLastMessageDone = Time.time;
		}
	}

	/// <summary>
	/// Cached after the first calculation unless a gear-score override is set. addWeapon and
	/// DestroyAllWeapons clear the cache so the next call recalculates.
	/// </summary>
	public float GetGearScore_PlayerLevel()
	{
		if ((float)Profile.s_gearScoreOverride == 0f && this.gearScore_PlayerLevel > 0f)
		{
			return this.gearScore_PlayerLevel;
		}
		float carGearScore = this.GetGearScore();
		float playerLevel = GenericGameData.CarGearScoreToPlayerLevel(carGearScore);
		if ((float)Profile.s_gearScoreOverride == 0f)
		{
			this.gearScore_PlayerLevel = playerLevel;
		}
		return playerLevel;
	}

	/// <summary>
	/// A positive profile override wins. Otherwise it is the car's item score at carLevel plus the
	/// scores of weapons in slots 1 through 4 at their equipped levels. It is 0 when no carData is
	/// set.
	/// </summary>
	public float GetGearScore()
	{
		if ((float)Profile.s_gearScoreOverride > 0f)
		{
			return (float)Profile.s_gearScoreOverride;
		}
		if (this.gearScore > 0f)
		{
			return this.gearScore;
		}
		if (!this.carData)
		{
			return 0f;
		}
		float totalScore = this.carData.ItemScore(this.carLevel);
		L.Assert(true, "ItemSlots changed!!!!");
		for (int i = 1; i <= 4; i++)
		{
			WeaponBaseScript weaponInSlot = this.m_weaponManager.GetWeaponInSlot((ItemSlot)i);
			if (weaponInSlot)
			{
				totalScore += weaponInSlot.itemData.ItemScore(weaponInSlot.equippedItem.Level);
			}
		}
		return totalScore;
	}

	/// <summary>
	/// Counts occupied and total attach points on each side. The results feed the speed penalty and
	/// the public counters.
	/// </summary>
	private void UpdateNumAttachedRunners()
	{
		this.numAttachZombiePoints = 0;
		this.numAttachedZombiesLeft = 0;
		this.numAttachedZombiesRight = 0;
		foreach (CarControl.ZombieAttachToCarInfo zombieAttachToCarInfo in this.zombieAttachPointsLeft)
		{
			if (zombieAttachToCarInfo.zombie)
			{
				this.numAttachedZombiesLeft++;
			}
			this.numAttachZombiePoints++;
		}
		foreach (CarControl.ZombieAttachToCarInfo zombieAttachToCarInfo2 in this.zombieAttachPointsRight)
		{
			if (zombieAttachToCarInfo2.zombie)
			{
				this.numAttachedZombiesRight++;
			}
			this.numAttachZombiePoints++;
		}
		this.zombiesAttachedToCarTime = ((this.numAttachedZombiesLeft + this.numAttachedZombiesRight <= 0) ? 0f : (this.zombiesAttachedToCarTime + Time.deltaTime));
	}

	private bool PosIsOnButton(Vector2 screenPos, Rect buttonRect)
	{
		return this.PosIsOnButton(screenPos, buttonRect, 20f);
	}

	/// <summary>
	/// Screen-point hit test with the rectangle grown by the tolerance on every side. For example,
	/// a rect at x 100 of width 50 with tolerance 20 accepts x from 80 to 170.
	/// </summary>
	private bool PosIsOnButton(Vector2 screenPos, Rect buttonRect, float pixelTolerance)
	{
		screenPos.x -= buttonRect.x;
		screenPos.y -= buttonRect.y;
		return screenPos.x >= -pixelTolerance && screenPos.x <= buttonRect.width + pixelTolerance && screenPos.y >= -pixelTolerance && screenPos.y <= buttonRect.height + pixelTolerance;
	}

	/// <summary>
	/// Lasts only the current physics step, because FixedUpdate resets speedLimiterMag to 1 at its
	/// end.
	/// </summary>
	public void DoStickySlowDown()
	{
		this.speedLimiterMag = this.StickySlowDownMag;
	}

	/// <summary>
	/// SetEnergy clamps the sum to the 0..Energy range.
	/// </summary>
	public void Recharge(float energy)
	{
		this.SetEnergy(this.m_energy + energy);
	}

	/// <summary>
	/// Does nothing once dead. healthCollected counts the full amount even when the result is
	/// capped at maximum health.
	/// </summary>
	public void Repair(float health)
	{
		if (this.m_health > 0f)
		{
			this.healthCollected += health;
			this.SetHealth(this.m_health + health);
		}
	}

	/// <summary>
	/// Refills to maximum health, but only while alive.
	/// </summary>
	public void Repair()
	{
		if (this.m_health > 0f)
		{
			this.SetHealth(this.Health);
		}
	}

	/// <summary>
	/// Forwards to the full overload with no source object, zero momentum and no DamageInfo. The
	/// full overload logs an unknown-source error for a missing DamageInfo.
	/// </summary>
	public void TakeDamage(float damage)
	{
		this.TakeDamage(damage, null, Vector3.zero, Vector3.zero);
	}

	/// <summary>
	/// Forwards to the full overload with no DamageInfo.
	/// </summary>
	public void TakeDamage(float damage, GameObject other, Vector3 momentum)
	{
		this.TakeDamage(damage, null, momentum, Vector3.zero);
	}

	/// <summary>
	/// Forwards to the full overload with no DamageInfo.
	/// </summary>
	public void TakeDamage(float damage, GameObject other, Vector3 momentum, Vector3 angularMomentum)
	{
		this.TakeDamage(damage, other, Vector3.zero, Vector3.zero, null);
	}

	/// <summary>
	/// Only this overload does the work. Shield, the invincible flag and timed invincibility return
	/// before anything is recorded. The debug invincible option still records damage, shakes the camera and applies
	/// knockback, but skips health loss.
	/// </summary>
	public void TakeDamage(float damage, GameObject other, Vector3 momentum, Vector3 angularMomentum, DamageInfo damageInfo)
	{
		if (this.GetCurrentPowerUp() == PowerUpData.Type.Invulnerability)
		{
			return;
		}
		if (this.Invincible)
		{
			return;
		}
		MissionManagerScript missionManagerScript = MissionManagerScript.get();
		// Easy mode scales damage between the min factor at zero health and the max factor at full
		// health, raised to the power of revives used plus one. For example, with min 0.5 and max
		// 1 at half health the factor is 0.75, and after one revive it is 0.75² = 0.5625.
		if (missionManagerScript != null && missionManagerScript.EasyMode)
		{
			float game_reviveDamageScaleMaxHealth = GameData.GenericGameData.Game_reviveDamageScaleMaxHealth;
			float game_reviveDamageScaleMinHealth = GameData.GenericGameData.Game_reviveDamageScaleMinHealth;
			float healthFraction = this.m_health / this.Health;
			float healthDamageScale = game_reviveDamageScaleMinHealth + (game_reviveDamageScaleMaxHealth - game_reviveDamageScaleMinHealth) * healthFraction;
			float damageScale = Mathf.Pow(healthDamageScale, missionManagerScript.GetNumRevivesUsed() + 1);
			damage *= damageScale;
		}
		// While death is not allowed, damage shrinks with the health fraction and is capped so
		// health stays at least 1. For example, at health 1.2 of 100, a hit of 30 becomes 0.36,
		// which would leave 0.84, so it is cut to 0.2.
		if (!OnboardingData.AllowDeath)
		{
			damage *= this.m_health / this.Health;
			if (this.m_health - damage < 1f)
			{
				damage = Mathf.Max(0f, this.m_health - 1f);
			}
		}
		if (damageInfo == null || damageInfo.source == DamageInfo.ESource.Other)
		{
			L.LogError("Player taking damage from unknown source!  Tell Morgan right away!!!");
		}
		else
		{
			// Only the part that health could absorb is recorded, so overkill does not add to the
			// per-source totals.
			float absorbedDamage = Mathf.Min(damage, this.m_health);
			this.damageFromSource[(int)damageInfo.source] += absorbedDamage;
		}
		// Shake strength runs from 0.3 at 1 damage or less up to 1 at 10 or more.
		GameManagerScript.get().gameCamera.cameraShake.DoShake(0.2f, MathUtil.ClampScale(damage, 1f, 10f, 0.3f, 1f));
		bool killedByThisHit = false;
		if (!CarControl.s_invincible)
		{
			// Counts as a kill only when health goes from positive to zero or below, so hits on a
			// car that is already dead do not kill it again.
			killedByThisHit = (this.m_health > 0f && this.m_health - damage <= 0f);
			if (damage > 0f)
			{
				this.SetHealth(this.m_health - damage);
			}
		}
		if (killedByThisHit)
		{
			this.Kill_private(MissionManagerScript.EFinishReason.KILLED);
		}
		else
		{
			if (momentum != Vector3.zero)
			{
				// Knockback scales inversely with mass and is four times weaker while sliding. For
				// example, with mass 10 the factor is 2 normally and 0.5 in a slide. The new
				// velocity is then capped at 1.2 times MaxSpeedForward.
				float knockbackScale = 1f;
				if (this.m_doingEBrakeMove)
				{
					knockbackScale = 10f / base.rigidbody.mass * 0.5f;
				}
				else
				{
					knockbackScale = 10f / base.rigidbody.mass * 2f;
				}
				Vector3 newVelocity = base.rigidbody.velocity + momentum * knockbackScale;
				float magnitude = newVelocity.magnitude;
				float speedCap = this.MaxSpeedForward * MAX_SPEED_FORWARD_MAG;
				if (magnitude > speedCap)
				{
					newVelocity *= speedCap / magnitude;
				}
				base.rigidbody.velocity = newVelocity;
			}
			if (angularMomentum != Vector3.zero)
			{
				float spinScale = 10f / base.rigidbody.mass;
				base.rigidbody.angularVelocity += angularMomentum * spinScale;
			}
			// Checked before lastTakeDamageTime is updated below, so hit sounds are spaced at
			// least 0.15 s after the previous damaging hit.
			if (damageInfo != null && Time.time - this.lastTakeDamageTime > 0.15f && damageInfo.hitSoundType != DamageInfo.EHitSoundType.NONE)
			{
				// LOW plays HitLow, MED plays HitMed, and any other sound type plays HitBig.
				this.soundThemePlayer.PlaySoundEvent((damageInfo.hitSoundType != DamageInfo.EHitSoundType.LOW) ? ((damageInfo.hitSoundType != DamageInfo.EHitSoundType.MED) ? "HitBig" : "HitMed") : "HitLow");
			}
		}
		if (damage > 0f)
		{
			this.lastTakeDamageTime = Time.time;
		}
	}

	/// <summary>
	/// Runs only once per life; Restart allows it again. A success makes the car invincible. A
	/// failure removes control, and survival missions report it to the mission manager as a
	/// success.
	/// </summary>
	public void DoDelayedLevelExit(bool success, MissionManagerScript.EFinishReason finishReason)
	{
		if (this.m_doDelayedLevelExitCalled)
		{
			L.LogWarning("DoDelayedLevelExit already called once!!!");
			return;
		}
		this.m_doDelayedLevelExitCalled = true;
		if (success)
		{
			this.m_invincible = true;
		}
		else
		{
			this.m_allowControl = false;
			if (MissionManagerScript.get().IsSurvivalMission())
			{
				success = true;
			}
		}
		MissionManagerScript.get().DoDelayedLevelExit(success, finishReason);
	}

	/// <summary>
	/// The flag is set after the exit call, so HasFailed becomes true once the exit has been
	/// requested.
	/// </summary>
	public void DoPlayerFailMission(MissionManagerScript.EFinishReason finishReason)
	{
		this.DoDelayedLevelExit(false, finishReason);
		this.m_hasFailed = true;
	}

	/// <summary>
	/// Public entry point that also ignores cars that are already dead. Kill_private itself only
	/// checks invincibility.
	/// </summary>
	public void Kill(MissionManagerScript.EFinishReason finishReason)
	{
		if (CarControl.s_invincible || this.m_invincible || this.GetHealth() <= 0f)
		{
			return;
		}
		this.Kill_private(finishReason);
	}

	/// <summary>
	/// Sets health to 0 first so IsDead is true for everything that follows. Then it requests the
	/// level exit, plays the explosion, gibs zombies within 16 units, pauses the mission timer and
	/// deactivates the car.
	/// </summary>
	private void Kill_private(MissionManagerScript.EFinishReason finishReason)
	{
		if (CarControl.s_invincible || this.m_invincible)
		{
			return;
		}
		this.SetHealth(0f);
		this.m_hasFailed = true;
		this.DoDelayedLevelExit(false, finishReason);
		GameManagerScript.get().gameCamera.cameraShake.DoShake(1f, 2f, 1f, 0.5f);
		if (this.CarExplodeFX && PerfManagerScript.s_enableParticles)
		{
			UnityEngine.Object.Instantiate(this.CarExplodeFX, base.transform.position, Quaternion.identity);
		}
		CharacterManagerScript.JibZombiesAroundPoint(base.transform.position, 16f);
		Commands.Timer_Pause(true);
		this.DisablePlayer();
	}

	/// <summary>
	/// Does nothing when already inactive. Motion and skids are stopped before the object is
	/// deactivated.
	/// </summary>
	public void DisablePlayer()
	{
		if (!base.gameObject.active)
		{
			return;
		}
		base.rigidbody.velocity = Vector3.zero;
		base.rigidbody.angularVelocity = Vector3.zero;
		this.StopTireSkids();
		base.gameObject.SetActiveRecursively(false);
	}

	/// <summary>
	/// Only MeshRenderers on children are toggled, and scanning stops at the first missing child.
	/// Skids are always stopped, even when showing the car.
	/// </summary>
	public void SetVisible(bool visible)
	{
		List<GameObject> children = GenUtil.getChildren(base.gameObject);
		foreach (GameObject child in children)
		{
			if (!child)
			{
				break;
			}
			MeshRenderer component = child.GetComponent<MeshRenderer>();
			if (component)
			{
				component.enabled = visible;
			}
		}
		this.ShowShadow(visible);
		this.StopTireSkids();
	}

	/// <summary>
	/// Undoes death and failure: reactivates the car, stops its motion, refills health and clears
	/// the exit, fail and invincible flags. It also resets the per-life kill counters and unpauses
	/// the timer. Energy is left as it was.
	/// </summary>
	public void Restart()
	{
		base.gameObject.SetActiveRecursively(true);
		base.rigidbody.velocity = Vector3.zero;
		base.rigidbody.angularVelocity = Vector3.zero;
		this.SetHealth(this.Health);
		this.m_hasFailed = false;
		this.lastTakeDamageTime = Time.time;
		this.numZombiesKilledByPowerSliding = 0;
		this.numZombiesKilledByScrapingOff = 0;
		this.m_doDelayedLevelExitCalled = false;
		this.m_invincible = false;
		this.AllowControl = true;
		Commands.Timer_Pause(false);
	}

	/// <summary>
	/// Requires control, a live car and some energy.
	/// </summary>
	public bool CanAttack()
	{
		return this.AllowControl && !this.IsDead() && this.m_energy > 0f;
	}

	public void ChangeEnergy(float delta)
	{
		this.SetEnergy(this.m_energy + delta);
	}

	/// <summary>
	/// Ignores a value equal to the current one. Otherwise it clamps to 0..Energy and sends the
	/// fraction to the HUD. For example, with Energy 50, setting 60 stores 50 and shows 1.
	/// </summary>
	public void SetEnergy(float energy)
	{
		if (energy == this.m_energy)
		{
			return;
		}
		this.m_energy = Mathf.Clamp(energy, 0f, this.Energy);
		HUD.Energy = this.m_energy / this.Energy;
	}

	/// <summary>
	/// Clamps to 0..Health and sends the fraction to the HUD. It then adds or removes smoke slots
	/// at falling thresholds.
	/// </summary>
	private void SetHealth(float health)
	{
		if (health == this.m_health)
		{
			return;
		}
		this.m_health = Mathf.Clamp(health, 0f, this.Health);
		HUD.Health = this.m_health / this.Health;
		if (this.CarDamagedEffect)
		{
			// Devices not rated FAST use only the first smoke slot.
			int effectCount = this.m_carDamagedEffect.Length;
			if (GenUtil.GetPerformanceType() != GenUtil.EPerformanceType.FAST)
			{
				effectCount = 1;
			}
			for (int i = 0; i < effectCount; i++)
			{
				// Slot thresholds are 50%, 40% and 30% of maximum health for slots 0, 1 and 2.
				float threshold = this.Health * MathUtil.ClampScale(i, 0f, this.m_carDamagedEffect.Length, 0.5f, 0.2f);
				if (this.m_health > 0f && this.m_health <= threshold && !this.m_carDamagedEffect[i] && PerfManagerScript.s_enableParticles)
				{
					this.m_carDamagedEffect[i] = (GameObject)UnityEngine.Object.Instantiate(this.CarDamagedEffect, base.transform.position, Quaternion.identity);
					if (this.m_carDamagedEffect[i])
					{
						this.m_carDamagedEffect[i].transform.parent = base.transform;
						Vector3 smokePos = Vector3.zero;
						float halfWidth;
						float halfLength;
						this.GetCollisionDims(out halfWidth, out halfLength);
						// The smoke sits 0.5 up and just inside the front edge of the collision
						// shape.
						smokePos.z = halfLength - 0.333f;
						smokePos.y = 0.5f;
						this.m_carDamagedEffect[i].transform.localPosition = smokePos;
					}
				}
				else if (this.m_health == 0f || this.m_health > threshold)
				{
					if (this.m_carDamagedEffect[i])
					{
						UnityEngine.Object.Destroy(this.m_carDamagedEffect[i]);
						this.m_carDamagedEffect[i] = null;
					}
				}
			}
		}
	}

	public float GetHealth()
	{
		return this.m_health;
	}

	/// <summary>
	/// A disabled car also counts as dead, so DisablePlayer alone makes this true.
	/// </summary>
	public bool IsDead()
	{
		return this.m_health == 0f || !base.gameObject.active;
	}

	public bool HasFailed()
	{
		return this.m_hasFailed;
	}

	/// <summary>
	/// Uses only the first contact point. Zombie hits play a sound, may take front-weapon damage
	/// and are told how hard they were hit. Other hits may cause wall damage, knock attached
	/// zombies off and throw sparks.
	/// </summary>
	private void OnCollisionEnter(Collision collision)
	{
		Vector3 normal = Vector3.zero;
		Vector3 contactPoint = Vector3.zero;
		if (collision.contacts.Length > 0)
		{
			normal = collision.contacts[0].normal;
			contactPoint = collision.contacts[0].point;
		}
		else
		{
			L.LogError("THIS SHOULDN'T HAPPEN!!!!!");
		}
		// headOnFactor is 1 for a head-on hit on the front and falls toward 0 for side hits. Above 0.6
		// (within about 53° of head-on), the front weapon damages the zombie.
		float headOnFactor = -Vector3.Dot(base.transform.forward, normal);
		float magnitude = collision.relativeVelocity.magnitude;
		ZombieBase component = collision.gameObject.GetComponent<ZombieBase>();
		// Speed along the contact normal. Above 8 it shakes the camera, with strength rising up to
		// 1.25 at 25.
		float normalImpactSpeed = Mathf.Abs(Vector3.Dot(normal, collision.relativeVelocity));
		if (normalImpactSpeed > 8f)
		{
			GameManagerScript.get().gameCamera.cameraShake.DoShake(0.3f, MathUtil.ClampScale(normalImpactSpeed, 8f, 25f, 0f, 1.25f));
		}
		// Non-zombie hits play the wall sound at most once every 0.25 s. Volume is impact speed
		// over half of MaxSpeedForward, clamped to 0.5..1.
		if (!component && !CarControl.s_disableCarSound && this.m_hitWallSoundTheme && Time.time - this.m_lastHitWallTime > 0.25f)
		{
			this.m_lastHitWallTime = Time.time;
			float wallHitVolume = Mathf.Clamp(magnitude / (this.MaxSpeedForward * 0.5f), 0.5f, 1f);
			this.m_hitWallSoundTheme.PlaySoundEventWithVolume("hitwall", wallHitVolume);
		}
		if (component)
		{
			if (magnitude > 5f)
			{
				SoundThemePlayer zombieSounds = component.GetComponent<SoundThemePlayer>();
				if (zombieSounds != null)
				{
					// Volume runs from 0.4 at 5 units per second up to 1 at 20.
					float volume = MathUtil.ClampScale(magnitude, 5f, 20f, 0.4f, 1f);
					zombieSounds.PlaySoundEventWithVolume("car_hit_us", volume);
				}
			}
			if (headOnFactor > 0.6f && magnitude > this.SolidHitVelocity && this.m_weaponManager.equippedWithFrontWeapon)
			{
				DamageInfo damageInfo = new DamageInfo();
				damageInfo.other = base.gameObject;
				damageInfo.velocity = this.m_lastVelocity;
				component.TakeDamage(this.m_weaponManager.equippedWithFrontWeapon.Damage, damageInfo);
			}
			// The zombie is told whether the impact exceeded SolidHitVelocity.
			component.OnSolidHit(this, magnitude > this.SolidHitVelocity);
		}
		if (normal != Vector3.zero)
		{
			// The rest runs for non-zombie contacts, or for zombies when no front weapon is
			// fitted.
			if (!component || !this.m_weaponManager.equippedWithFrontWeapon)
			{
				// Relative velocity against the contact normal, used for both damage and
				// knock-off.
				float closingSpeed = -Vector3.Dot(collision.relativeVelocity, normal);
				Rigidbody rigidbody = collision.rigidbody;
				// Wall damage applies only against static or kinematic bodies, scaled by how
				// head-on the hit is. For example, with damage 20, VelMin 5 and VelMax 15, a
				// straight hit closing at 12 gives a fraction of 0.7 and 14 damage.
				if (!rigidbody || rigidbody.isKinematic)
				{
					float headOnSpeed = Mathf.Abs(closingSpeed * headOnFactor);
					if (headOnSpeed > this.HitWallDamageVelMin)
					{
						float amount = this.HitWallDamage * MathUtil.ClampScale(headOnSpeed, this.HitWallDamageVelMin, this.HitWallDamageVelMax, 0f, 1f);
						DamageInfo wallDamageInfo = new DamageInfo();
						wallDamageInfo.source = DamageInfo.ESource.WallCollide;
						this.TakeDamage(amount, null, Vector3.zero, Vector3.zero, wallDamageInfo);
					}
				}
				bool knockOffLeft = false;
				bool knockOffRight = false;
				bool countsAsScrape = true;
				float absClosingSpeed = Mathf.Abs(closingSpeed);
				// A hard closing speed clears both sides and is not counted as a scrape.
				// Otherwise, above 4 units per second (16 squared), a contact normal nearly
				// perpendicular to the facing clears one side. The sign of the cross product's y
				// decides which side.
				if (absClosingSpeed >= this.MinKnockZombieOffSpeed)
				{
					knockOffLeft = (knockOffRight = true);
					countsAsScrape = false;
				}
				else if (base.rigidbody.velocity.sqrMagnitude > 16f)
				{
					float y = Vector3.Cross(base.transform.forward, normal).y;
					if (y > 0.9f)
					{
						knockOffLeft = true;
					}
					else if (y < -0.9f)
					{
						knockOffRight = true;
					}
				}
				// Each attached zombie is unparented, dropped to ground height and splattered with
				// the car's velocity. Scrape kills count toward the scrape challenge checked in
				// Update.
				if (knockOffLeft)
				{
					foreach (CarControl.ZombieAttachToCarInfo zombieAttachToCarInfo in this.zombieAttachPointsLeft)
					{
						if (zombieAttachToCarInfo.zombie != null)
						{
							zombieAttachToCarInfo.zombie.transform.parent = null;
							Vector3 leftZombiePos = zombieAttachToCarInfo.zombie.transform.position;
							leftZombiePos.y = 0f;
							zombieAttachToCarInfo.zombie.transform.position = leftZombiePos;
							zombieAttachToCarInfo.zombie.Splatter(null, base.rigidbody.velocity);
							if (countsAsScrape)
							{
								this.numZombiesKilledByScrapingOff++;
							}
						}
					}
				}
				if (knockOffRight)
				{
					foreach (CarControl.ZombieAttachToCarInfo zombieAttachToCarInfo2 in this.zombieAttachPointsRight)
					{
						if (zombieAttachToCarInfo2.zombie != null)
						{
							zombieAttachToCarInfo2.zombie.transform.parent = null;
							Vector3 rightZombiePos = zombieAttachToCarInfo2.zombie.transform.position;
							rightZombiePos.y = 0f;
							zombieAttachToCarInfo2.zombie.transform.position = rightZombiePos;
							zombieAttachToCarInfo2.zombie.Splatter(null, base.rigidbody.velocity);
							if (countsAsScrape)
							{
								this.numZombiesKilledByScrapingOff++;
							}
						}
					}
				}
				// Sparks only for glancing hits on near-vertical surfaces: faster than 10, with
				// closing speed under 70% of the total. They face along the surface in the
				// direction of the slide.
				if (normal.y < 0.6f && normal.y > -0.6f && magnitude > 10f && absClosingSpeed / magnitude < 0.7f)
				{
					Vector3 sparkUp = Vector3.Cross(normal, collision.relativeVelocity);
					Vector3 sparkForward = Vector3.Cross(normal, sparkUp);
					Quaternion rotation = Quaternion.LookRotation(sparkForward, sparkUp);
					if (PerfManagerScript.s_enableParticles)
					{
						UnityEngine.Object.Instantiate(CommonPrefabsScript.get().SparksOneShotFX, contactPoint, rotation);
					}
				}
			}
		}
	}

	/// <summary>
	/// Keeps the contact normals whose y is below 0.2 from this contact step, or null when there
	/// are none.
	/// </summary>
	private void OnCollisionStay(Collision collision)
	{
		List<Vector3> list = null;
		foreach (ContactPoint contactPoint in collision.contacts)
		{
			if (contactPoint.normal.y < 0.2f)
			{
				if (list == null)
				{
					list = new List<Vector3>();
				}
				list.Add(contactPoint.normal);
			}
		}
		this.m_horizontalContactNormals = list;
		if (this.m_horizontalContactNormals != null)
		{
			this.m_horizontalContactNormals.GetType();
		}
	}

	/// <summary>
	/// Per-frame work that is not physics: tracks device orientation, handles the red lightning
	/// button and its input lock, and runs debug kill. It also counts attached zombies, checks the
	/// scrape challenge, updates engine sound, and advances invincibility, the enemy indicator and
	/// the power-up timer.
	/// </summary>
	private void Update()
	{
		DeviceOrientation deviceOrientation = Input.deviceOrientation;
		// Only landscape orientations are kept, so lying flat or turning to portrait leaves the
		// last landscape value for tilt steering.
		if (deviceOrientation != this.m_deviceOrientation && (deviceOrientation == DeviceOrientation.LandscapeLeft || deviceOrientation == DeviceOrientation.LandscapeRight))
		{
			this.m_deviceOrientation = deviceOrientation;
		}
		// A new attack starts only when none is running. On success, input is locked for 1.25 s.
		if (!this.m_redLightningAttack && this.m_redLightningButtonDown)
		{
			this.m_redLightningAttack = RedLightningAttack.TryRedLightningAttack(base.gameObject);
			if (this.m_redLightningAttack)
			{
				this.inputEnabled = false;
				this.m_redLightningInputDisabledTimer = 1.25f;
				EnemyTrickleScript.get().SetNoSpawnZone(base.transform.position, 40f, 5f);
			}
		}
		// The press is taken once it has been checked.
		this.m_redLightningButtonDown = false;
		// Turns input back on exactly once, matching the single disable above through the counter.
		if (this.m_redLightningInputDisabledTimer > 0f && (this.m_redLightningInputDisabledTimer -= Time.deltaTime) <= 0f)
		{
			this.inputEnabled = true;
		}
		if (CarControl.s_killPlayer)
		{
			CarControl.s_killPlayer.Set(false);
			this.Kill(MissionManagerScript.EFinishReason.KILLED);
		}
		if (CarControl.s_disableCarUpdate)
		{
			return;
		}
		this.UpdateNumAttachedRunners();
		if (!this.IsDead() && this.numZombiesKilledByScrapingOff >= Challenges.instance.GetChallenge(Challenges.Type.SCRAPE_OFF_20_RUNNERS).successCount)
		{
			Profile.MarkChallengeAsComplete(Challenges.Type.SCRAPE_OFF_20_RUNNERS);
		}
		if (!CarControl.s_disableCarSound)
		{
			this.m_engineThrottleLast = this.m_engineThrottleCurrent;
			float throttleSmoothSpeed = this.EngineThrottleSmoothSpeed;
			if (throttleSmoothSpeed == 1.7f)
			{
				throttleSmoothSpeed = 0.8f;
			}
			// The engine sound falls twice as fast as it rises.
			if (this.m_engineThrottleDest < this.m_engineThrottleCurrent)
			{
				throttleSmoothSpeed *= 2f;
			}
			// When not sliding and above 8 units per second, steering lowers the throttle target.
			// The scale runs from 1 at speed 8 to between 1 (no steering) and 0.6 (full lock) at
			// 20 and above.
			if (!this.IsDoingEBrakeMove && this.m_lastVelocityMag > 8f)
			{
				float steerThrottleScale = MathUtil.ClampScale(Mathf.Abs(this.m_sideInputRaw), 0f, 1f, 1f, 0.6f);
				this.m_engineThrottleDest *= MathUtil.ClampScale(this.m_lastVelocityMag, 8f, 20f, 1f, steerThrottleScale);
			}
			this.m_engineThrottleCurrent = MathUtil.SmoothTo(this.m_engineThrottleCurrent, this.m_engineThrottleDest, throttleSmoothSpeed, Time.deltaTime);
			if (this.m_engineSFX != null)
			{
				foreach (MotorSFX motorSFX in this.m_engineSFX)
				{
					motorSFX.Both = Mathf.Abs(this.m_engineThrottleCurrent);
				}
			}
			if (this.m_engineDSP != null)
			{
				// The DSP factor follows how fast the throttle changes, smoothed and mapped from
				// -1..1 to 0..1, so a steady throttle gives 0.5.
				float value = (this.m_engineThrottleCurrent - this.m_engineThrottleLast) * this.EngineThrottleAccelMag / Time.deltaTime;
				this.m_engineThrottleAccel = MathUtil.SmoothTo(this.m_engineThrottleAccel, value, this.EngineThrottleAccelSmoothSpeed, Time.deltaTime);
				this.m_engineDSP.factor = MathUtil.ClampScale(this.m_engineThrottleAccel, -1f, 1f, 0f, 1f);
			}
		}
		if (GenUtil.GetSystemType() == GenUtil.ESystemType.WINDOWS)
		{
			GameManagerScript.get().TryShowPauseMenu(this.m_pauseMenuButtonDown);
		}
		this.UpdateInvincible();
		this.UpdateEnemyIndicator();
		// Switches to the dying effect once at dyingTime and ends the power-up when time runs out.
		if (this.powerUpTimeLeft > 0f)
		{
			this.powerUpTimeLeft -= Time.deltaTime;
			if (this.powerUpTimeLeft <= 0f)
			{
				this.EndPowerUp();
			}
			else if (this.powerUpTimeLeft <= this.powerUpData.dyingTime && !this.isDying)
			{
				this.StartDyingPowerUp();
			}
		}
	}

	/// <summary>
	/// Converts nav nodes to their world positions. A null path stays null.
	/// </summary>
	private List<Vector3> GetPathPoints(List<NavNode> path)
	{
		if (path == null)
		{
			return null;
		}
		List<Vector3> list = new List<Vector3>();
		foreach (NavNode navNode in path)
		{
			list.Add(navNode.gameObject.transform.position);
		}
		return list;
	}

	/// <summary>
	/// Sum of segment lengths. It is 0 for one point or none.
	/// </summary>
	private float PathLength(List<Vector3> path)
	{
		float totalLength = 0f;
		for (int i = 1; i < path.Count; i++)
		{
			totalLength += (path[i] - path[i - 1]).magnitude;
		}
		return totalLength;
	}

	/// <summary>
	/// Swaps in the replacement point and keeps it only if the total length does not grow.
	/// Otherwise it restores the original point and returns false, and the caller adds the point
	/// instead.
	/// </summary>
	private bool OptimizePath(ref List<Vector3> path, int candidate, Vector3 replacement)
	{
		Vector3 originalPoint = path[candidate];
		float oldLength = this.PathLength(path);
		path[candidate] = replacement;
		float newLength = this.PathLength(path);
		if (newLength > oldLength)
		{
			path[candidate] = originalPoint;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Casts from a to b on the mask's layers. Only hits without a rigidbody count as blocking, so
	/// moving objects never break a segment.
	/// </summary>
	private bool PathSegmentIntersectsWorld(Vector3 a, Vector3 b)
	{
		Vector3 segment = b - a;
		RaycastHit[] array = Physics.RaycastAll(a, segment, segment.magnitude, RaycastLayerMask);
		foreach (RaycastHit raycastHit in array)
		{
			if (raycastHit.rigidbody == null)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Greedy smoothing: from each kept point it walks forward while the straight line stays clear
	/// and keeps the last clear point. For example, if P0 to P1 and P0 to P2 are clear but P0 to P3
	/// is blocked, it keeps P2 and continues from there. The index always moves at least one step,
	/// so the loop ends.
	/// </summary>
	private List<Vector3> AddPathShortcuts(List<Vector3> path)
	{
		List<Vector3> list = new List<Vector3>();
		list.Add(path[0]);
		int count = path.Count;
		int keptIndex = 0;
		while (keptIndex < count)
		{
			int i = keptIndex + 1;
			int lastClearIndex = i;
			for (; i < count; i++)
			{
				if (this.PathSegmentIntersectsWorld(path[keptIndex], path[i]))
				{
					break;
				}
				lastClearIndex = i;
			}
			if (lastClearIndex < count)
			{
				list.Add(path[lastClearIndex]);
			}
			keptIndex = lastClearIndex;
		}
		list.Add(path[path.Count - 1]);
		return list;
	}

	/// <summary>
	/// Returns true when it installed a new path. Simple navigation uses a straight line. Otherwise
	/// it builds a nav path between the nodes nearest the car and the target, fits the real
	/// endpoints in and shortcuts it. Unless forced, a path barely longer than the straight
	/// distance is swapped for the straight line, and a path whose start moved less than the change
	/// threshold is ignored.
	/// </summary>
	private bool UpdateEnemyIndicatorPath(bool forceUpdate)
	{
		Vector3 startPos = base.transform.position + new Vector3(0f, DefaultPathHeight, 0f);
		Vector3 targetPos = this.m_enemyIndicatorTarget.transform.position;
		targetPos.y = DefaultPathHeight;
		if (CarControl.simpleNavigation)
		{
			this.m_enemyIndicatorPath = new List<Vector3>();
			this.m_enemyIndicatorPath.Add(startPos);
			this.m_enemyIndicatorPath.Add(targetPos);
			this.m_enemyIndicatorPathStart = this.m_enemyIndicatorPath[0];
			return true;
		}
		NavTracker component = base.GetComponent<NavTracker>();
		if (component == null)
		{
			return false;
		}
		NavNode nearestNode = component.navigator.NearestNode(startPos);
		if (nearestNode == null)
		{
			return false;
		}
		NavNode targetNode = component.navigator.NearestNode(targetPos);
		if (targetNode == null)
		{
			return false;
		}
		List<Vector3> pathPoints = this.GetPathPoints(component.navigator.Evaluate(nearestNode, targetNode));
		// The car's position replaces the first node when that does not lengthen the path, and is
		// added in front otherwise. The target is handled the same way at the end.
		if (!this.OptimizePath(ref pathPoints, 0, startPos))
		{
			pathPoints.Insert(0, startPos);
		}
		if (!this.OptimizePath(ref pathPoints, pathPoints.Count - 1, targetPos))
		{
			pathPoints.Add(targetPos);
		}
		pathPoints = this.AddPathShortcuts(pathPoints);
		if (!forceUpdate)
		{
			if (this.PathSegmentIntersectsWorld(startPos, targetPos))
			{
				float pathLength = this.PathLength(pathPoints);
				float magnitude = (base.transform.position - targetPos).magnitude;
				float lengthDifference = Mathf.Abs(pathLength - magnitude);
				if (lengthDifference < GameData.GenericGameData.Nav_straightLineThreshold)
				{
					this.m_enemyIndicatorPath = new List<Vector3>();
					this.m_enemyIndicatorPath.Add(startPos);
					this.m_enemyIndicatorPath.Add(targetPos);
					this.m_enemyIndicatorPathStart = this.m_enemyIndicatorPath[0];
					return true;
				}
			}
			if ((this.m_enemyIndicatorPathStart - pathPoints[0]).magnitude < GameData.GenericGameData.Nav_pathChangeThreshold)
			{
				return false;
			}
		}
		this.m_enemyIndicatorPath = pathPoints;
		this.m_enemyIndicatorPathStart = pathPoints[0];
		return true;
	}

	/// <summary>
	/// Walks posInUnits along the path. It returns the index of the segment's end point, the
	/// interpolated position and the fraction through that segment. For example, on (0,0,0),
	/// (10,0,0), (10,0,10), position 15 gives index 2, fraction 0.5 and point (10,0,5). Positions
	/// before the start or past the end clamp to the first or last point.
	/// </summary>
	private int FindPathPoint(List<Vector3> path, float posInUnits, out Vector3 pathPos, out float segmentPos)
	{
		if (posInUnits <= 0f)
		{
			pathPos = path[0];
			segmentPos = 0f;
			return 0;
		}
		float distanceSoFar = 0f;
		for (int i = 1; i < path.Count; i++)
		{
			Vector3 segment = path[i] - path[i - 1];
			float magnitude = segment.magnitude;
			distanceSoFar += magnitude;
			if (distanceSoFar >= posInUnits)
			{
				float distanceIntoSegment = posInUnits - (distanceSoFar - magnitude);
				segmentPos = distanceIntoSegment / magnitude;
				Vector3 segmentOffset = segment;
				segmentOffset.Scale(new Vector3(segmentPos, segmentPos, segmentPos));
				pathPos = path[i - 1] + segmentOffset;
				return i;
			}
		}
		pathPos = path[path.Count - 1];
		segmentPos = 1f;
		return path.Count - 1;
	}

	/// <summary>
	/// Returns the point offset plus range along the path.
	/// </summary>
	private Vector3 FindIntermediatePathGoal(List<Vector3> path, float offset, float range)
	{
		Vector3 offsetPoint;
		float offsetSegmentPos;
		this.FindPathPoint(path, offset, out offsetPoint, out offsetSegmentPos);
		Vector3 goalPoint;
		float goalSegmentPos;
		this.FindPathPoint(path, offset + range, out goalPoint, out goalSegmentPos);
		return goalPoint;
	}

	/// <summary>
	/// Draws the indicator path and the smoothed goal in the editor.
	/// </summary>
	private void OnDrawGizmos()
	{
		Vector3 gizmoOffset = new Vector3(0f, 2f, 0f);
		if (this.m_enemyIndicatorPath != null)
		{
			for (int i = 0; i < this.m_enemyIndicatorPath.Count; i++)
			{
				Vector3 position = this.m_enemyIndicatorPath[i];
				Gizmos.color = Color.magenta;
				Gizmos.DrawSphere(position + gizmoOffset, 2f);
				if (i < this.m_enemyIndicatorPath.Count - 1)
				{
					Gizmos.DrawLine(position + gizmoOffset, this.m_enemyIndicatorPath[i + 1] + gizmoOffset);
				}
			}
			Gizmos.color = Color.yellow;
			Gizmos.DrawSphere(this.m_enemyIndicatorGoalTween, 2f);
		}
	}

	/// <summary>
	/// Recomputes the path every frame, aims the arrow at a point a set distance along it, and
	/// scales and fades the arrow by the distance to the target.
	/// </summary>
	private void UpdateEnemyIndicator()
	{
		if (this.m_enemyIndicatorRenderers != null)
		{
			float targetDistance = 0f;
			if (this.m_enemyIndicatorTarget)
			{
				bool forceUpdate = false;
				// A new target forces a full path rebuild and snaps the goal instead of easing it.
				if (this.m_lastEnemyIndicatorTarget != this.m_enemyIndicatorTarget)
				{
					forceUpdate = true;
				}
				this.UpdateEnemyIndicatorPath(forceUpdate);
				Vector3 goalPos = this.m_enemyIndicatorTarget.transform.position;
				float game_sumOffset = GameData.GenericGameData.Nav_sumOffset;
				float game_sumRange = GameData.GenericGameData.Nav_sumRange;
				if (this.m_enemyIndicatorPath != null)
				{
					goalPos = this.FindIntermediatePathGoal(this.m_enemyIndicatorPath, game_sumOffset, game_sumRange);
				}
				if (!forceUpdate)
				{
					// The goal moves 10% of the gap each frame, capped at sumOffset divided by its
					// flat distance from the car. For example, with sumOffset 10 and the goal 20
					// away, the cap is 0.5 per frame.
					Vector3 tweenOffset = this.m_enemyIndicatorGoalTween - base.transform.position;
					tweenOffset.y = 0f;
					float magnitude = tweenOffset.magnitude;
					float maxStep = 100f;
					if (magnitude > 0f)
					{
						maxStep = game_sumOffset / magnitude;
					}
					Vector3 step = goalPos - this.m_enemyIndicatorGoalTween;
					step.Scale(new Vector3(0.1f, 0.1f, 0.1f));
					if (step.magnitude > maxStep)
					{
						step.Normalize();
						step *= maxStep;
					}
					this.m_enemyIndicatorGoalTween += step;
				}
				else
				{
					this.m_enemyIndicatorGoalTween = goalPos;
				}
				this.m_lastEnemyIndicatorTarget = this.m_enemyIndicatorTarget;
				float enemyIndicatorY = GameData.GenericGameData.enemyIndicatorY;
				float enemyIndicatorDistFromCar = GameData.GenericGameData.enemyIndicatorDistFromCar;
				float halfWidth;
				float halfLength;
				this.GetCollisionDims(out halfWidth, out halfLength);
				// Both points are taken into car space and flattened. The arrow sits just beyond
				// the collision front along the goal direction, shifted by the forward offset, and
				// faces that direction.
				Vector3 targetLocal = base.transform.worldToLocalMatrix.MultiplyPoint3x4(this.m_enemyIndicatorTarget.transform.position);
				targetLocal.y = 0f;
				Vector3 goalLocal = base.transform.worldToLocalMatrix.MultiplyPoint3x4(this.m_enemyIndicatorGoalTween);
				goalLocal.y = 0f;
				targetDistance = targetLocal.magnitude;
				float goalLocalDistance = goalLocal.magnitude;
				Quaternion arrowRotation = Quaternion.LookRotation(goalLocal);
				Vector3 arrowPos = new Vector3(0f, 0f, GameData.GenericGameData.enemyIndicatorForwardOffset);
				arrowPos += goalLocal / goalLocalDistance * (halfLength + enemyIndicatorDistFromCar);
				arrowPos.y = enemyIndicatorY;
				this.m_enemyIndicator.transform.localPosition = arrowPos;
				this.m_enemyIndicator.transform.localRotation = arrowRotation;
				GenericGameData genericGameData = GameData.GenericGameData;
				// Scale follows the distance to the real target, and the animation plays at half
				// the scale, clamped to 0.25..2.
				float arrowScale = MathUtil.ClampScale(targetDistance, genericGameData.enemyIndicatorNearDist, genericGameData.enemyIndicatorFarDist, genericGameData.enemyIndicatorNearScale, genericGameData.enemyIndicatorFarScale);
				this.m_enemyIndicator.transform.localScale = new Vector3(arrowScale, 1f, arrowScale);
				foreach (AnimationState animationState in this.m_enemyIndicator.animation)
				{
					animationState.speed = Mathf.Clamp(arrowScale / 2f, 0.25f, 2f);
				}
			}
			float game_alphaFadeThreshold = GameData.GenericGameData.Nav_alphaFadeThreshold;
			if (game_alphaFadeThreshold > 0f)
			{
				// Alpha fades in between the threshold distance and twice it. For example, with
				// threshold 5: 5 → 0, 7.5 → 0.5, 10 or more → 1. With no target, targetDistance stays 0, so
				// the arrow is hidden.
				this.m_enemyIndicatorAlphaDest = (targetDistance - game_alphaFadeThreshold) / game_alphaFadeThreshold;
				this.m_enemyIndicatorAlphaDest = Mathf.Clamp(this.m_enemyIndicatorAlphaDest, 0f, 1f);
			}
			else
			{
				this.m_enemyIndicatorAlphaDest = 1f;
			}
			// A disabled indicator fades to 0, which turns its renderers off. Alpha is written
			// only while it is above 0.
			if (!this.m_enemyIndicatorEnabled)
			{
				this.m_enemyIndicatorAlphaDest = 0f;
			}
			Renderer[] enemyIndicatorRenderers = this.m_enemyIndicatorRenderers;
			foreach (Renderer renderer in enemyIndicatorRenderers)
			{
				if (this.m_enemyIndicatorAlphaDest > 0f)
				{
					Color color = renderer.material.color;
					color.a = this.m_enemyIndicatorAlphaDest;
					renderer.material.color = color;
					renderer.enabled = true;
				}
				else
				{
					renderer.enabled = false;
				}
			}
		}
		else
		{
			// No arrow has been created yet, so the indicator stays off.
			this.m_enemyIndicatorEnabled = false;
		}
	}

	/// <summary>
	/// Debug readout: current throttle as a percentage, and throttle acceleration mapped from -1..1
	/// to 0..100.
	/// </summary>
	private void OnGUI()
	{
		if (CarControl.s_showSoundDebug)
		{
			int accelPercent = MathUtil.ClampScaleInt(this.m_engineThrottleAccel, -1f, 1f, 0, 100);
			int throttlePercent = (int)(this.m_engineThrottleCurrent * 100f);
			GUI.Box(new Rect(10f, Screen.height / 2, Screen.width - 20, 20f), string.Concat(new object[]
			{
				"throttle:",
				throttlePercent,
				"  accel:",
				accelPercent
			}));
		}
	}

	/// <summary>
	/// Returns true while a test movement mode takes over FixedUpdate. The simple mode pushes
	/// forward at 15 units per second squared for 2.5 s, then turns itself off.
	/// </summary>
	private bool UpdateMovementTestCode()
	{
		if (CarControl.s_simpleMovement)
		{
			if (this.m_simpleMovementTimer <= 0f)
			{
				this.m_simpleMovementTimer = 2.5f;
				DebugMenuScript.Get().CloseMenu();
			}
			Vector3 forward = base.transform.forward;
			forward.y = 0f;
			forward.Normalize();
			base.rigidbody.AddForce(forward * 15f * base.rigidbody.mass);
			if ((this.m_simpleMovementTimer -= Time.fixedDeltaTime) <= 0f)
			{
				CarControl.s_simpleMovement.Set(false);
			}
			Vector3 velocity = base.rigidbody.velocity;
			if (velocity.magnitude > this.MaxSpeedForward / 2f)
			{
				velocity = base.rigidbody.velocity.normalized * (this.MaxSpeedForward / 2f);
			}
			return true;
		}
		// The no-physics mode makes the body kinematic, hides all children and moves the car once
		// around a circle of radius 40 over 10 s, starting and ending at its start position.
		if (CarControl.s_noPhysMovement)
		{
			if (this.noPhysMovement == null)
			{
				this.noPhysMovement = new CarControl.NoPhysMovement();
				DebugMenuScript.Get().CloseMenu();
			}
			if (!this.noPhysMovement.on)
			{
				this.noPhysMovement.on = true;
				this.noPhysMovement.timer = 0f;
				this.noPhysMovement.startPos = base.transform.position;
				base.rigidbody.isKinematic = true;
				base.rigidbody.useGravity = false;
				for (int i = 0; i < base.transform.GetChildCount(); i++)
				{
					base.transform.GetChild(i).gameObject.SetActiveRecursively(false);
				}
			}
			this.noPhysMovement.timer += Time.deltaTime;
			if (this.noPhysMovement.timer > 10f)
			{
				this.noPhysMovement.timer = 10f;
				CarControl.s_noPhysMovement.Set(false);
			}
			float f = this.noPhysMovement.timer / 10f * Mathf.PI * 2f;
			Vector3 circlePos = this.noPhysMovement.startPos + Vector3.right * 40f * Mathf.Cos(f) + Vector3.forward * 40f * Mathf.Sin(f);
			circlePos -= Vector3.right * 40f;
			base.transform.position = circlePos;
			return true;
		}
		// When the option is off again, physics and the children are restored once.
		if (this.noPhysMovement != null && this.noPhysMovement.on)
		{
			this.noPhysMovement.on = false;
			base.rigidbody.isKinematic = false;
			base.rigidbody.useGravity = true;
			for (int j = 0; j < base.transform.GetChildCount(); j++)
			{
				base.transform.GetChild(j).gameObject.SetActiveRecursively(true);
			}
		}
		return false;
	}

	/// <summary>
	/// Main physics step: holds the car on the ground, caps speed, places the look-ahead trigger
	/// and reads input. It then applies limiters, may start a slide, fires weapons, and runs normal
	/// driving or the slide. Side friction, timed boost, wheels, lean, sound and blood follow, then
	/// values are saved for the next step.
	/// </summary>
	private void FixedUpdate()
	{
		if (this.UpdateMovementTestCode())
		{
			return;
		}
		if (CarControl.s_disableCarFixedUpdate)
		{
			return;
		}
		// Nothing runs while the game is paused, so timers and saved velocities stay frozen.
		if (Time.timeScale == 0f)
		{
			return;
		}
		float fixedDeltaTime = Time.fixedDeltaTime;
		Vector3 velocity = base.rigidbody.velocity;
		if ((float)CarControl.s_disableNonEssentialCode == 0f)
		{
			// Any upward velocity becomes a downward speed of 1, and the car is clamped to a
			// height of 0.5, so it never leaves the ground plane.
			if (velocity.y > 0f)
			{
				velocity.y = -1f;
				base.rigidbody.velocity = velocity;
			}
			Vector3 position = base.transform.position;
			if (position.y > 0.5f)
			{
				Vector3 clampedPos = base.transform.position;
				clampedPos.y = 0.5f;
				base.transform.position = clampedPos;
			}
		}
		Vector3 flatVelocity = velocity;
		flatVelocity.y = 0f;
		float flatSpeed = flatVelocity.magnitude;
		if ((float)CarControl.s_disableNonEssentialCode == 0f)
		{
			float speedCap = this.MaxSpeedForward * MAX_SPEED_FORWARD_MAG;
			if (flatSpeed > speedCap)
			{
				flatVelocity *= speedCap / flatSpeed;
				flatSpeed = speedCap;
				velocity.x = flatVelocity.x;
				velocity.z = flatVelocity.z;
				base.rigidbody.velocity = velocity;
			}
			float game_heroCam_LookAheadTime = GameData.GenericGameData.heroCam_LookAheadTime;
			// The look-ahead distance is speed times look-ahead time, capped at 3. For example, 20
			// units per second times 0.1 s puts the trigger 2 units ahead.
			float lookAheadDistance = flatSpeed * game_heroCam_LookAheadTime;
			Vector3 lookAheadOffset = Vector3.zero;
			if (lookAheadDistance > 0.01f)
			{
				if (lookAheadDistance > 3f)
				{
					lookAheadDistance = 3f;
				}
				lookAheadOffset = flatVelocity / flatSpeed * lookAheadDistance;
			}
			this.HeroLookAheadTrigger.transform.position = base.transform.position + lookAheadOffset;
		}
		Vector3 forward = base.transform.forward;
		float forwardSpeed = Vector3.Dot(flatVelocity, forward);
		if (DebugStatManager.showDebugStats)
		{
			CarControl.s_debugStat_mph.value = forwardSpeed;
			DebugStat debugStat_Position = CarControl.s_debugStat_Position;
			Vector3 position = base.transform.position;
			Vector3 position2 = base.transform.position;
			debugStat_Position.value = position.x.ToString() + "," + position2.z.ToString();
		}
		// Inputs are cleared first, so a step with input disabled reads as no input.
		this.m_sideInputRaw = 0f;
		this.m_forwardInputRaw = 0f;
		this.m_eBrakeButtonDown = false;
		this.m_fireButtonDown = false;
		this.m_redLightningButtonDown = false;
		this.m_driveDirection = Vector3.zero;
		if (this.inputEnabled)
		{
			this.UpdateInput();
		}
		this.m_driveDirection.y = 0f;
		// In this scheme the only throttle is full forward whenever a drive direction exists.
		// Steering comes from the direction itself.
		if (CarControl.s_useSCopsControls)
		{
			this.m_sideInputRaw = (this.m_forwardInputRaw = 0f);
			if (this.m_driveDirection != Vector3.zero)
			{
				this.m_forwardInputRaw = 1f;
			}
		}
		if ((float)CarControl.s_disableNonEssentialCode == 0f)
		{
			// A limiter below 1 weakens steering most at standstill, rising to full strength at 5
			// units per second. For example, with a limiter of 0.4 at speed 2.5, steering is
			// scaled by 0.7.
			this.m_inputLimiterMag_Raw += 0.35f * fixedDeltaTime;
			this.m_inputLimiterMag = Mathf.Clamp01(this.m_inputLimiterMag_Raw);
			this.m_speedLimiterMag = Mathf.Clamp01(Mathf.MoveTowards(this.m_speedLimiterMag, this.speedLimiterMag, 5f * fixedDeltaTime));
			float limiterMag = Mathf.Min(this.m_inputLimiterMag, this.m_speedLimiterMag);
			if (limiterMag < 1f)
			{
				this.m_sideInputRaw *= MathUtil.ClampScale(flatSpeed, 0f, 5f, limiterMag, 1f);
			}
		}
		this.m_forwardInput = this.m_forwardInputRaw;
		// No throttle while the car is above the ground height.
		if (base.transform.position.y > 0.5f)
		{
			this.m_forwardInput = 0f;
		}
		FollowCamera gameCamera = GameManagerScript.get().gameCamera;
		if (gameCamera != null)
		{
			// During a red lightning attack the camera gets full speed factor.
			gameCamera.SetGoalSpeedFactor((!this.m_redLightningAttack) ? this.m_forwardInput : 1f);
		}
		this.m_frontWheelsTurnDirection = MathUtil.SmoothTo(this.m_frontWheelsTurnDirection, this.m_sideInputRaw, 10f, Time.fixedDeltaTime);
		if ((float)CarControl.s_disableNonEssentialCode == 0f)
		{
			this.UpdateStartStopEbrakeSlide();
		}
		this.UpdateFiring(fixedDeltaTime);
		if (this.m_doingEBrakeMove)
		{
			this.UpdateEBrakeMove();
		}
		else
		{
			this.UpdateNormalDriving(fixedDeltaTime, forward, forwardSpeed);
		}
		// Side friction removes up to SideAccel times dt of sideways speed each step and zeroes
		// anything smaller. For example, with SideAccel 40 and dt 0.02 it removes 0.8, so a
		// sideways speed of 3 becomes 2.2. The skate factor scales this, and it is 0 when a slide
		// starts.
		Vector3 right = base.transform.right;
		float sideSpeed = Vector3.Dot(flatVelocity, right);
		this.m_sideSkateMag.Update(fixedDeltaTime);
		sideSpeed *= (float)this.m_sideSkateMag;
		if (sideSpeed != 0f)
		{
			float absSideSpeed = Mathf.Abs(sideSpeed);
			if (this.SideAccel * fixedDeltaTime >= absSideSpeed)
			{
				base.rigidbody.velocity -= right * sideSpeed;
			}
			else
			{
				base.rigidbody.velocity -= right * (sideSpeed / absSideSpeed) * this.SideAccel * fixedDeltaTime;
			}
		}
		// Boost after a slide, applied for the 0.5 s set when the slide ends.
		if (this.m_additionalTimedAccelTimer > 0f)
		{
			this.m_additionalTimedAccelTimer -= fixedDeltaTime;
			base.rigidbody.velocity += this.m_additionalTimedAccel * fixedDeltaTime;
		}
		if ((float)CarControl.s_disableNonEssentialCode == 0f)
		{
			this.UpdateWheelSpin(fixedDeltaTime);
		}
		this.UpdateLean(fixedDeltaTime, forwardSpeed);
		if (!CarControl.s_disableCarSound)
		{
			this.UpdateCarSound(forwardSpeed);
		}
		// Saved for next step's lean acceleration and for other components that read last
		// velocity.
		this.m_lastVelocity = velocity;
		this.m_lastVelocityMag = Mathf.Abs(forwardSpeed);
		this.m_lastRotation = base.rigidbody.rotation;
		this.m_lastForwardAxis = forward;
		this.m_lastRotation.GetType();
		this.m_lastForwardAxis.GetType();
		this.m_tiltSideInputRawDampenedLast = this.m_tiltSideInputRawDampened;
		this.currentSpeedNormalized = forwardSpeed / this.MaxSpeedForward;
		if ((float)CarControl.s_disableNonEssentialCode == 0f)
		{
			this.UpdateBloodSplattage();
		}
		// Saved for press-edge detection. The public speed limiter goes back to 1 so it only lasts
		// while someone keeps setting it.
		this.m_eBrakeButtonDownLast = this.m_eBrakeButtonDown;
		this.speedLimiterMag = 1f;
	}

	/// <summary>
	/// faxis is the car's forward axis and fDot the forward speed along it. Works out steering,
	/// limits top speed and applies throttle, braking or coasting as a force.
	/// </summary>
	private void UpdateNormalDriving(float deltaTime, Vector3 faxis, float fDot)
	{
		float absForwardSpeed = Mathf.Abs(fDot);
		float steerInput = this.m_sideInputRaw;
		// Steering is flipped when driving backwards: reverse throttle below forward speed 7, or
		// forward throttle while rolling backward faster than 7.
		if ((this.m_forwardInput < 0f && fDot < 7f) || (this.m_forwardInput >= 0f && fDot < -7f))
		{
			steerInput = -this.m_sideInputRaw;
		}
		float forwardAccel = 0f;
		Vector3 angularVelocity = base.rigidbody.angularVelocity;
		if (CarControl.s_useSCopsControls)
		{
			angularVelocity = Vector3.zero;
			if (this.m_driveDirection != Vector3.zero)
			{
				float currentHeading = MathUtil.Heading(faxis);
				float targetHeading = MathUtil.Heading(this.m_driveDirection);
				targetHeading = MathUtil.SmoothToDegrees(currentHeading, targetHeading, this.SCopsTurnRateSpeed, deltaTime);
				base.rigidbody.rotation = Quaternion.AngleAxis(targetHeading, Vector3.up);
			}
		}
		if (CarControl.s_turnControls_Use && !CarControl.s_useSCopsControls)
		{
			// Physics spin bleeds toward zero, and rotation is set directly. The target yaw is
			// steering times TurnRate times at least speed 12, clamped to MaxTurnRate. For
			// example, TurnRate 3 at speed 5 uses 12 and gives 36 degrees per second.
			angularVelocity.y = Mathf.MoveTowards(angularVelocity.y, 0f, this.TurnRateAccelLetGo * Mathf.Deg2Rad * deltaTime);
			Quaternion newRotation = base.rigidbody.rotation;
			float minTurnSpeed = 12f;
			float turnSpeed = Mathf.Max(absForwardSpeed, minTurnSpeed);
			float targetTurnRate = steerInput * this.TurnRate * turnSpeed;
			targetTurnRate = Mathf.Clamp(targetTurnRate, -this.MaxTurnRate, this.MaxTurnRate);
			float turnAccel;
			if (steerInput == 0f)
			{
				turnAccel = this.TurnRateAccelLetGo;
			}
			else
			{
				// Reversing the turn direction uses TurnRateAccelChangeDir. Building up in the
				// same direction uses TurnRateAccel.
				turnAccel = ((targetTurnRate == 0f || this.m_currentTurnRate * targetTurnRate >= 0f) ? this.TurnRateAccel : this.TurnRateAccelChangeDir);
			}
			this.m_currentTurnRate = Mathf.MoveTowards(this.m_currentTurnRate, targetTurnRate, turnAccel * deltaTime);
			Quaternion yawStep = Quaternion.AngleAxis(this.m_currentTurnRate * deltaTime, Vector3.up);
			newRotation *= yawStep;
			// Adds yaw straight from the change in smoothed tilt. For example, a change of 0.1
			// with magnitude 10 turns 1 degree this step.
			if (CarControl.s_turnControls_ImmediateJoystUse)
			{
				float tiltDelta = this.m_tiltSideInputRawDampened - this.m_tiltSideInputRawDampenedLast;
				if (Mathf.Abs(tiltDelta) > 0f)
				{
					float joystMag = (float)CarControl.s_turnControls_ImmediateJoystMag;
					Quaternion tiltYaw = Quaternion.AngleAxis(tiltDelta * joystMag, Vector3.up);
					newRotation *= tiltYaw;
				}
			}
			base.rigidbody.rotation = newRotation;
		}
		else if (steerInput == 0f)
		{
			angularVelocity.y = Mathf.MoveTowards(angularVelocity.y, 0f, this.TurnRateAccelLetGo * Mathf.Deg2Rad * deltaTime);
		}
		else
		{
			float legacyMinTurnSpeed = 0f;
			float legacyTurnSpeed = Mathf.Max(absForwardSpeed, legacyMinTurnSpeed);
			float targetYawRate = steerInput * this.TurnRate * legacyTurnSpeed;
			targetYawRate = Mathf.Clamp(targetYawRate, -this.MaxTurnRate, this.MaxTurnRate);
			targetYawRate *= Mathf.Deg2Rad;
			float yawAccel = (targetYawRate == 0f || angularVelocity.y * targetYawRate >= 0f) ? this.TurnRateAccel : this.TurnRateAccelChangeDir;
			angularVelocity.y = Mathf.MoveTowards(angularVelocity.y, targetYawRate, yawAccel * Mathf.Deg2Rad * deltaTime);
		}
		base.rigidbody.angularVelocity = angularVelocity;
		// The limiter is floored at 0.1, so the inverse used for braking never exceeds 10.
		float limiterMag = Mathf.Max(Mathf.Min(this.m_inputLimiterMag, this.m_speedLimiterMag), 0.1f);
		float invLimiterMag = 1f / limiterMag;
		float maxSpeedForward = this.MaxSpeedForward;
		int numAttached = this.numAttachedZombiesLeft + this.numAttachedZombiesRight;
		if (numAttached > 0)
		{
			// Each attached zombie multiplies top speed by C^(1/points), where C is
			// CarSpeedMagWithRunners, and the result is remapped from C..1 to C..0.65. With C 0.7
			// and four points, one zombie gives about 0.66 and all four give 0.7.
			float perPointSpeedMag = Mathf.Pow(this.CarSpeedMagWithRunners, 1f / this.numAttachZombiePoints);
			float runnerSpeedMag = Mathf.Pow(perPointSpeedMag, numAttached);
			runnerSpeedMag = MathUtil.ClampScale(runnerSpeedMag, this.CarSpeedMagWithRunners, 1f, this.CarSpeedMagWithRunners, 0.65f);
			maxSpeedForward *= runnerSpeedMag;
		}
		// Backing up is capped at MaxSpeedReverse.
		maxSpeedForward = Mathf.Min(maxSpeedForward, (fDot <= 0f) ? this.MaxSpeedReverse : this.MaxSpeedForward);
		maxSpeedForward *= limiterMag;
		float magnitude = base.rigidbody.velocity.magnitude;
		if (magnitude > maxSpeedForward)
		{
			// Over the limit, speed bleeds off at 20 units per second squared, or 100 while a
			// limiter is active.
			float overspeedDecel = (limiterMag != 1f) ? 100f : 20f;
			base.rigidbody.velocity -= base.rigidbody.velocity / magnitude * overspeedDecel * deltaTime;
		}
		// The accel rate shifts from LowSpeed to HighSpeed along 1 - (1 - v/max)^3. For example,
		// at half of max the blend is 0.875. Negative speed clamps to the LowSpeed rate.
		float forwardAccelRate = MathUtil.ClampScale(1f - Mathf.Pow(1f - fDot / this.MaxSpeedForward, 3f), 0f, 1f, this.ForwardAccelLowSpeed, this.ForwardAccelHighSpeed);
		float reverseAccelRate = MathUtil.ClampScale(1f - Mathf.Pow(1f - fDot / -this.MaxSpeedReverse, 3f), 0f, 1f, this.ReverseAccelLowSpeed, this.ReverseAccelHighSpeed);
		bool eBrakeButtonDown = this.m_eBrakeButtonDown;
		// Forward throttle accelerates. No throttle or the e-brake coasts or brakes. Reverse
		// throttle while rolling forward brakes at BrakeAccel, and reverse throttle otherwise
		// reverses.
		if (this.m_forwardInput > 0f && !eBrakeButtonDown)
		{
			forwardAccel = forwardAccelRate * limiterMag;
		}
		else if (this.m_forwardInput == 0f || eBrakeButtonDown)
		{
			float decelRate;
			if (eBrakeButtonDown)
			{
				decelRate = this.BrakeAccel;
			}
			else
			{
				decelRate = reverseAccelRate;
				if (!this.inputEnabled)
				{
					decelRate *= 5f;
				}
			}
			decelRate *= invLimiterMag;
			if (fDot > 0f)
			{
				forwardAccel *= MathUtil.EaseTo(MathUtil.ClampScale(fDot, this.MaxSpeedForward, 3f, 1f, 0.3f));
			}
			else
			{
				forwardAccel *= MathUtil.EaseTo(MathUtil.ClampScale(fDot, -this.MaxSpeedReverse, -2f, 1f, 0.3f));
			}
			// Coasting or braking removes only the velocity along the car's facing, at decelRate per
			// second, and leaves sideways drift to the side-friction step. With input disabled,
			// the coast rate is five times higher so the car settles quickly.
			Vector3 velocityWithoutForward = base.rigidbody.velocity - faxis * Vector3.Dot(base.rigidbody.velocity, faxis);
			base.rigidbody.velocity = Vector3.MoveTowards(base.rigidbody.velocity, velocityWithoutForward, decelRate * deltaTime);
		}
		else if (fDot > 0f)
		{
			forwardAccel = -this.BrakeAccel * invLimiterMag;
		}
		else
		{
			forwardAccel = -reverseAccelRate * limiterMag;
		}
		if (forwardAccel != 0f)
		{
			Vector3 forward = faxis;
			forward.y = 0f;
			forward.Normalize();
			// Multiplying by mass turns forwardAccel into an acceleration, independent of the car's mass.
			base.rigidbody.AddForce(forward * forwardAccel * base.rigidbody.mass);
		}
		// The engine sound follows the raw throttle amount in either direction.
		this.m_engineThrottleDest = Mathf.Abs(this.m_forwardInputRaw);
	}

	/// <summary>
	/// Passes this step's fire button to the weapon manager every step, so weapons can react to
	/// release as well.
	/// </summary>
	private void UpdateFiring(float deltaTime)
	{
		bool fireButtonDown = this.m_fireButtonDown;
		this.m_weaponManager.UpdateFiring(fireButtonDown, deltaTime);
	}

	/// <summary>
	/// Spin rate is forward speed over a wheel radius of 0.4. Front wheels get absolute angles with
	/// up to 50 degrees of steering yaw. Rear wheels are rotated step by step.
	/// </summary>
	private void UpdateWheelSpin(float deltaTime)
	{
		float spinRate = Vector3.Dot(base.transform.forward, base.rigidbody.velocity);
		spinRate /= 0.4f;
		this.m_currentTireRotXFront += spinRate * deltaTime * Mathf.Rad2Deg;
		for (int i = 0; i < this.m_wheels.Length; i++)
		{
			if (i < 2)
			{
				this.m_wheels[i].transform.localEulerAngles = new Vector3(this.m_currentTireRotXFront, this.m_frontWheelsTurnDirection * 50f, 0f);
			}
			else
			{
				this.m_wheels[i].transform.RotateAroundLocal(Vector3.right, spinRate * deltaTime);
			}
		}
	}

	/// <summary>
	/// Leans the body from the acceleration since last step. Forward acceleration sets pitch and
	/// sideways acceleration sets roll, each clamped to a smoothed limit and mapped to the maximum
	/// angles. It also starts and stops cornering skids.
	/// </summary>
	private void UpdateLean(float deltaTime, float fDot)
	{
		Vector3 leanAngles = Vector3.zero;
		Vector3 accel = (base.rigidbody.velocity - this.m_lastVelocity) / deltaTime;
		float forwardAccel = Vector3.Dot(accel, base.transform.forward);
		float accelFBLimit = 0f;
		if (this.m_doingEBrakeMove)
		{
			accelFBLimit = this.EBrakeDecelRate;
		}
		else
		{
			accelFBLimit = 20f;
		}
		this.m_maxAccelFB = MathUtil.SmoothTo(this.m_maxAccelFB, accelFBLimit, 4f, deltaTime);
		forwardAccel = Mathf.Clamp(forwardAccel, -this.m_maxAccelFB, this.m_maxAccelFB);
		// Forward acceleration fades from full at speed 6 to almost nothing at 10, so pulling away
		// tilts the body but cruising does not.
		if (!this.m_doingEBrakeMove)
		{
			if (forwardAccel > 0f && fDot > 0f)
			{
				forwardAccel *= MathUtil.ClampScale(fDot, 6f, 10f, 1f, 0.01f);
			}
		}
		float smoothSpeed = 5f;
		this.m_calculatedAccelFront = MathUtil.SmoothTo(this.m_calculatedAccelFront, forwardAccel, smoothSpeed, deltaTime);
		leanAngles.x = -MathUtil.ClampScale(this.m_calculatedAccelFront, -this.m_maxAccelFB, this.m_maxAccelFB, -this.MaxLeanAngleFB, this.MaxLeanAngleFB);
		float lateralAccel = Vector3.Dot(accel, base.transform.right);
		float accelLRLimit = (!this.m_doingEBrakeMove) ? this.MaxAccelSide : this.EBrakeDecelRate;
		this.m_maxAccelLR = MathUtil.SmoothTo(this.m_maxAccelLR, accelLRLimit, 4f, deltaTime);
		lateralAccel = Mathf.Clamp(lateralAccel, -this.m_maxAccelLR, this.m_maxAccelLR);
		smoothSpeed = 8f;
		this.m_calculatedAccelSide = MathUtil.SmoothTo(this.m_calculatedAccelSide, lateralAccel, smoothSpeed, deltaTime);
		leanAngles.z = MathUtil.ClampScale(this.m_calculatedAccelSide, -this.m_maxAccelLR, this.m_maxAccelLR, -this.MaxLeanAngleLR, this.MaxLeanAngleLR);
		this.m_currentCarLeanLR = leanAngles.z / this.MaxLeanAngleLR;
		CarControl.s_debugStat_Lean.value = this.m_currentCarLeanLR;
		if (this.m_carBody == null)
		{
			this.m_carBody = GenUtil.findChild(base.gameObject, "CarBody");
		}
		this.m_carBody.transform.localEulerAngles = leanAngles;
		// The skid factor is lean fraction times speed fraction. For example, a lean of 0.7 at 60%
		// of max speed gives 0.42, which is over 0.35 and starts a skid.
		float corneringSkidFactor = Mathf.Abs(this.m_currentCarLeanLR) * fDot / this.MaxSpeedForward;
		// When the skid emit time runs out, the rear smoke stops too.
		if (this.m_doingSkidTimer > 0f && (this.m_doingSkidTimer -= deltaTime) <= 0f)
		{
			this.m_doingSkidTimer = 0f;
			for (int i = 0; i < 2; i++)
			{
				this.m_skidSmoke[i].Stop(true);
			}
		}
		if (!this.IsDoingTireSkid())
		{
			if (!this.m_doingEBrakeMove && corneringSkidFactor > 0.35f)
			{
				if (fDot / this.MaxSpeedForward > 0.3f)
				{
					this.StartTireSkids(CarControl.ESkidLevel.CORNERING);
				}
			}
		}
		else if (this.m_skidLevel == CarControl.ESkidLevel.CORNERING)
		{
			if ((corneringSkidFactor < 0.35f || fDot / this.MaxSpeedForward <= 0.3f) && this.IsDoingTireSkid())
			{
				this.StopTireSkids();
			}
		}
	}

	/// <summary>
	/// Skid-loop volume is sideways acceleration as a fraction of MaxAccelSide, faded in over the
	/// speed window. Brake and peel-out one-shots start only after the previous one has finished.
	/// </summary>
	private void UpdateCarSound(float fDot)
	{
		if (this.m_skidLoopSFX != null && this.m_skidLoopSFX.Length > 0)
		{
			float skidLoopVolume = Mathf.Clamp01(Mathf.Abs(this.m_calculatedAccelSide) / this.MaxAccelSide);
			skidLoopVolume *= MathUtil.ClampScale(fDot, this.MaxSpeedForward * this.SkidLoopMinSpeedMag, this.MaxSpeedForward * this.SkidLoopMaxSpeedMag, 0f, 1f);
			foreach (MotorSFX motorSFX in this.m_skidLoopSFX)
			{
				motorSFX.Both = skidLoopVolume;
			}
		}
		if (this.m_brakeSkidSoundTheme && (this.m_brakeSkidSound == null || !this.m_brakeSkidSound.isPlaying))
		{
			int brakeSkidLevel = -1;
			// Braking against the direction of travel picks one of three brake-skid levels from
			// the speed fraction.
			if (fDot > 0f && this.m_forwardInputRaw < -0.5f)
			{
				float forwardBrakeLevel = MathUtil.ClampScale(fDot / this.MaxSpeedForward, 0f, 1f, 0.2f, 1f);
				brakeSkidLevel = MathUtil.ClampScaleInt(forwardBrakeLevel, 0.2f, 1f, 0, 2);
			}
			else if (fDot < 0f && this.m_forwardInputRaw > 0.5f)
			{
				float reverseBrakeLevel = MathUtil.ClampScale(-fDot / this.MaxSpeedReverse, 0f, 1f, 0.2f, 0.5f);
				brakeSkidLevel = MathUtil.ClampScaleInt(reverseBrakeLevel, 0.2f, 0.5f, 0, 2);
			}
			if (brakeSkidLevel > -1)
			{
				this.m_brakeSkidSound = this.m_brakeSkidSoundTheme.PlaySoundEvent((brakeSkidLevel != 0) ? ((brakeSkidLevel != 1) ? "high" : "medium") : "low");
			}
		}
		if (this.m_peelOutSoundTheme && (this.m_peelOutSound == null || !this.m_peelOutSound.isPlaying))
		{
			// Peel-out plays when pulling away slowly against the car's smoothed acceleration, in
			// either direction.
			if (fDot > 0f && fDot < this.MaxSpeedForward * 0.1f && this.m_forwardInputRaw > 0f && this.m_calculatedAccelFront < 0f)
			{
				this.m_peelOutSound = this.m_peelOutSoundTheme.PlaySoundEvent("pfwd");
			}
			else if (fDot < -this.MaxSpeedReverse * 0.1f && fDot > -this.MaxSpeedForward * 0.2f && this.m_forwardInputRaw < 0f && this.m_calculatedAccelFront > 0f)
			{
				this.m_peelOutSound = this.m_peelOutSoundTheme.PlaySoundEvent("pbkwd");
			}
		}
	}

	/// <summary>
	/// While the button is held and no slide is running, it tries to start one each step. Successes
	/// are counted on start, attempts only on the step the button goes down.
	/// </summary>
	private void UpdateStartStopEbrakeSlide()
	{
		if (this.m_eBrakeButtonDown && !this.m_doingEBrakeMove)
		{
			if (this.TryStartSpin(0f, 0.25f, true))
			{
				this.powerSlideSuccesses++;
			}
			if (!this.m_eBrakeButtonDownLast)
			{
				this.powerSlideAttempts++;
			}
		}
	}

	/// <summary>
	/// Random ±200 degrees per second spin applied over 0.4 s, not tied to steering.
	/// </summary>
	public bool TryStartSpin()
	{
		return this.TryStartSpin(((UnityEngine.Random.value < 0.5f) ? 200f : -200f), 0.4f, true, Color.black, 1000f);
	}

	public bool TryStartSpin(Color color)
	{
		return this.TryStartSpin(((UnityEngine.Random.value < 0.5f) ? 200f : -200f), 0.4f, true, color, 1000f);
	}

	public bool TryStartSpin(float rotationRate, float applyTime, bool baseRotDirOnPlayerInput)
	{
		return this.TryStartSpin(rotationRate, applyTime, baseRotDirOnPlayerInput, Color.black, 1000f);
	}

	public bool TryStartSpin(float rotationRate, float applyTime, bool baseRotDirOnPlayerInput, Color color)
	{
		return this.TryStartSpin(rotationRate, applyTime, baseRotDirOnPlayerInput, color, 1000f);
	}

	/// <summary>
	/// Starts a slide only if none is running and forward speed is above SlideStartSpeed. With
	/// player direction, the starting yaw is TurnRate times speed times EBrakeStartSpinScale times
	/// steering, converted to radians. For example, 3 × 20 × 1 at full steer gives 60 degrees per
	/// second. Otherwise rotationRate is spread over applyTime, minimum 0.001 s. During a slide, a
	/// new colour only restarts the skids.
	/// </summary>
	public bool TryStartSpin(float rotationRate, float applyTime, bool baseRotDirOnPlayerInput, Color color, float releaseSpeed)
	{
		bool result = false;
		Vector3 velocity = base.rigidbody.velocity;
		velocity.y = 0f;
		Vector3 facing = base.rigidbody.rotation * Vector3.forward;
		float forwardSpeed = Vector3.Dot(velocity, facing);
		if (!this.m_doingEBrakeMove && Mathf.Abs(forwardSpeed) > this.SlideStartSpeed)
		{
			this.m_doingEBrakeMove = true;
			result = true;
			this.m_eBrakeMoveStartTime = Time.time;
			float initialYawRate = 0f;
			if (baseRotDirOnPlayerInput)
			{
				float steerDir = this.m_sideInputRaw;
				if (CarControl.s_useSCopsControls)
				{
					// This control scheme takes the spin direction from how the drive direction
					// last rotated, as ±1.
					steerDir = MathUtil.RotationDir(MathUtil.Heading(this.m_driveDirectionHistory[1]), MathUtil.Heading(this.m_driveDirectionHistory[0]));
					steerDir = ((steerDir <= 0f) ? -1 : 1);
				}
				float spinKick = 1f * this.TurnRate * forwardSpeed;
				spinKick *= Mathf.Deg2Rad;
				spinKick *= this.EBrakeStartSpinScale;
				initialYawRate = spinKick * steerDir;
				this.m_eBrakeAdditionalRotation_ApplyTime = 0f;
				this.m_eBrakeAdditionalRotation_ApplyTimer = 0f;
			}
			else
			{
				if (applyTime <= 0f)
				{
					initialYawRate = rotationRate * Mathf.Deg2Rad;
				}
				this.m_eBrakeAdditionalRotation = rotationRate;
				this.m_eBrakeAdditionalRotation *= Mathf.Deg2Rad;
				if (applyTime < 0.001f)
				{
					applyTime = 0.001f;
				}
				this.m_eBrakeAdditionalRotation_ApplyTime = applyTime;
				this.m_eBrakeAdditionalRotation_ApplyTimer = applyTime;
			}
			Vector3 angularVelocity = base.rigidbody.angularVelocity;
			angularVelocity.y = initialYawRate;
			base.rigidbody.angularVelocity = angularVelocity;
			this.m_eBrakeOriginalSpeed = base.rigidbody.velocity.magnitude;
			this.m_eBrakeReleaseSpeed = releaseSpeed;
			// Side grip drops to zero, and the camera orbits and pitches for the slide.
			this.m_sideSkateMag.Set(0f);
			this.m_eBrakeDidResetCamera = false;
			FollowCamera gameCamera = GameManagerScript.get().gameCamera;
			if (gameCamera)
			{
				gameCamera.SetOrbitSpeedEBrake(0f);
				gameCamera.m_postPitchUpMag.InterpTo(0f, 2f);
			}
			this.StartTireSkids(CarControl.ESkidLevel.EBRAKE_SLIDING, color);
		}
		else if (this.m_doingEBrakeMove && color != this.m_lastTireSkidColor)
		{
			this.StartTireSkids(CarControl.ESkidLevel.EBRAKE_SLIDING, color);
		}
		return result;
	}

	/// <summary>
	/// Slide physics for one step: slows the car, may throw off an attached zombie, adds queued and
	/// steered yaw, and checks whether the slide should end. It also manages the camera and the
	/// slide sound.
	/// </summary>
	private void UpdateEBrakeMove()
	{
		this.m_engineThrottleDest = 0f;
		float magnitude = base.rigidbody.velocity.magnitude;
		// stopTime is the time the slide would need to stop at EBrakeDecelRate. The yaw below decays
		// over that same span, so spin and speed die out together.
		float stopTime = magnitude / this.EBrakeDecelRate;
		Vector3 forward = base.transform.forward;
		float decelScale;
		// A limiter below 1 makes slide braking stronger. For example, a limiter of 0.5 gives
		// 1/0.5 = 2, then (2 - 1) × 2 + 1 = 3.
		if (this.m_speedLimiterMag >= 1f)
		{
			decelScale = 1f;
		}
		else
		{
			decelScale = 1f / Mathf.Max(this.m_speedLimiterMag, 0.001f);
			decelScale = (decelScale - 1f) * 2f + 1f;
		}
		if (magnitude > 0.5f && this.m_forwardInput > 0f)
		{
			// Gas during a slide only brakes the part of the motion pointing backward relative to
			// the car's facing (backwardFraction is 1 when sliding straight backwards, 0 when sideways or
			// forward).
			float backwardFraction = -Vector3.Dot(base.rigidbody.velocity, forward) / magnitude;
			if (backwardFraction > 0f)
			{
				base.rigidbody.velocity = Vector3.MoveTowards(base.rigidbody.velocity, Vector3.zero, this.EBrakeGasDecelRate * backwardFraction * Time.fixedDeltaTime);
			}
		}
		float decelRate = this.EBrakeDecelRate * decelScale;
		base.rigidbody.velocity = Vector3.MoveTowards(base.rigidbody.velocity, Vector3.zero, decelRate * Time.fixedDeltaTime);
		Vector3 angularVelocity = base.rigidbody.angularVelocity;
		float flingFactor = MathUtil.ClampScale(magnitude, 10f, 20f, 0f, 1f);
		flingFactor *= MathUtil.ClampScale(Mathf.Abs(angularVelocity.y), 0f, 1.5f, 0f, 1f);
		// Chance per step to fling off one attached zombie is 8 × flingFactor × dt. flingFactor reaches 1 at 20
		// units/s and 1.5 rad/s of yaw, which is about 16% per step at dt 0.02.
		if (flingFactor > 0f && UnityEngine.Random.value <= 8f * flingFactor * Time.fixedDeltaTime)
		{
			List<ZombieBase> list = new List<ZombieBase>();
			foreach (CarControl.ZombieAttachToCarInfo zombieAttachToCarInfo in this.zombieAttachPointsLeft)
			{
				if (zombieAttachToCarInfo.zombie)
				{
					list.Add(zombieAttachToCarInfo.zombie);
				}
			}
			foreach (CarControl.ZombieAttachToCarInfo zombieAttachToCarInfo2 in this.zombieAttachPointsRight)
			{
				if (zombieAttachToCarInfo2.zombie)
				{
					list.Add(zombieAttachToCarInfo2.zombie);
				}
			}
			if (list.Count > 0)
			{
				int index = UnityEngine.Random.Range(0, list.Count);
				ZombieBase zombieBase = list[index];
				Vector3 velocity = zombieBase.transform.position - base.transform.position;
				velocity.y = 0f;
				zombieBase.Splatter(null, velocity);
			}
		}
		// Each step adds total × dt / applyTime until the timer runs out. For example, 3.49
		// radians per second over 0.4 s at dt 0.02 gives 20 slices of about 0.175.
		if (this.m_eBrakeAdditionalRotation != 0f && this.m_eBrakeAdditionalRotation_ApplyTimer > 0f)
		{
			this.m_eBrakeAdditionalRotation_ApplyTimer -= Time.fixedDeltaTime;
			float rotationSlice = this.m_eBrakeAdditionalRotation * Mathf.Clamp01(Time.fixedDeltaTime / this.m_eBrakeAdditionalRotation_ApplyTime);
			angularVelocity.y += rotationSlice;
		}
		// Steering in the slide weakens as the car slows from its starting speed.
		float speedFraction = magnitude / this.m_eBrakeOriginalSpeed;
		float steerInput = this.m_sideInputRaw;
		if (this.m_driveDirection != Vector3.zero)
		{
			// A drive direction behind the car steers at full strength. Otherwise strength is the
			// sine of the angle to it, and the cross product's sign sets the direction.
			float driveForwardDot = Vector3.Dot(this.m_driveDirection, forward);
			float y = Vector3.Cross(this.m_driveDirection, forward).y;
			steerInput = ((driveForwardDot <= 0f) ? 1f : Mathf.Abs(y));
			if (y > 0f)
			{
				steerInput = -steerInput;
			}
		}
		angularVelocity.y += steerInput * this.EBrakeSkidControl * speedFraction * Time.fixedDeltaTime;
		float maxYawRate = this.EBrakeMaxTurnRate * Mathf.Deg2Rad;
		angularVelocity.y = Mathf.Clamp(angularVelocity.y, -maxYawRate, maxYawRate);
		if (stopTime > 0f)
		{
			angularVelocity.y = Mathf.MoveTowardsAngle(angularVelocity.y, 0f, Mathf.Abs(angularVelocity.y) / stopTime * Time.fixedDeltaTime);
		}
		else
		{
			angularVelocity.y = 0f;
		}
		base.rigidbody.angularVelocity = angularVelocity;
		FollowCamera followCamera = GameManagerScript.get().gameCamera;
		// The slide ends below speed 2. It also ends when the button is released, at least 0.33 s
		// have passed and speed is under the release speed.
		if (magnitude < 2f || (!this.m_eBrakeButtonDown && Time.time - this.m_eBrakeMoveStartTime > 0.33f && magnitude < this.m_eBrakeReleaseSpeed))
		{
			this.m_doingEBrakeMove = false;
			// Grip returns over 0.5 s, and the camera pitch is restored.
			this.m_sideSkateMag.InterpTo(1f, 0.5f);
			this.m_eBrakeAdditionalRotation = 0f;
			if (followCamera)
			{
				followCamera.m_postPitchUpMag.InterpTo(1f, 1f);
			}
			this.StopTireSkids();
			if (magnitude > 0.5f)
			{
				// slipFactor is 1 - cos(angle between velocity and facing). Over the next 0.5 s the car
				// gains 0.75 × speed × slipFactor along its facing. For example, exiting fully sideways at
				// 10 units/s adds 7.5 forward at 15 units/s².
				float slipFactor = 1f - Vector3.Dot(base.rigidbody.velocity / magnitude, forward);
				this.m_additionalTimedAccelTimer = 0.5f;
				this.m_additionalTimedAccel = forward * magnitude * 0.75f * slipFactor / this.m_additionalTimedAccelTimer;
			}
			this.killsByCurrentPowerSlide = 0;
		}
		if (!this.m_eBrakeDidResetCamera && followCamera)
		{
			// The camera goes back to normal orbit once, when the slide ends or speed falls below
			// 2 plus EBrakeDecelRate.
			float cameraResetSpeed = 2f + this.EBrakeDecelRate * 1f;
			if (!this.m_doingEBrakeMove || magnitude < cameraResetSpeed)
			{
				this.m_eBrakeDidResetCamera = true;
				followCamera.SetOrbitSpeedNormal(1f);
			}
		}
		if (!CarControl.s_disableCarSound)
		{
			// The slide sound is created when a slide is running and destroyed after it ends. Its
			// volume is full at 75% of max speed or more and fades to 0 at speed 2.
			if (this.m_eBrakeSFX == null && this.m_doingEBrakeMove && this.EBrakeSoundPrefab)
			{
				GameObject eBrakeSounds = (GameObject)UnityEngine.Object.Instantiate(this.EBrakeSoundPrefab, base.transform.position, Quaternion.identity);
				if (eBrakeSounds)
				{
					eBrakeSounds.transform.parent = base.transform;
					this.m_eBrakeSFX = eBrakeSounds.GetComponents<MotorSFX>();
				}
			}
			if (this.m_eBrakeSFX != null)
			{
				if (this.m_doingEBrakeMove)
				{
					float both = 0f;
					float fullVolumeSpeed = this.MaxSpeedForward * 0.75f;
					both = MathUtil.ClampScale(magnitude, fullVolumeSpeed, 2f, 1f, 0f);
					foreach (MotorSFX motorSFX in this.m_eBrakeSFX)
					{
						motorSFX.Both = both;
					}
				}
				else
				{
					if (this.m_eBrakeSFX[0] != null)
					{
						UnityEngine.Object.Destroy(this.m_eBrakeSFX[0].gameObject);
					}
					this.m_eBrakeSFX = null;
				}
			}
		}
	}

	/// <summary>
	/// Reads Unity's input axes. It returns whether anything is active, so desktop falls back to
	/// touch or tilt only when idle.
	/// </summary>
	private bool UpdateInputDev()
	{
		this.m_sideInputRaw = Input.GetAxis("Horizontal");
		this.m_forwardInputRaw = Input.GetAxis("Vertical");
		this.m_eBrakeButtonDown = (Input.GetAxis("EBrake") > 0f);
		this.m_fireButtonDown = (Input.GetAxis("Fire1") > 0f);
		this.m_pauseMenuButtonDown = (Input.GetAxis("PauseMenu") > 0f);
		this.m_redLightningButtonDown = (Input.GetAxis("Fire2") > 0f);
		return this.m_sideInputRaw != 0f || this.m_forwardInputRaw != 0f || this.m_eBrakeButtonDown || this.m_fireButtonDown || this.m_pauseMenuButtonDown || this.m_redLightningButtonDown;
	}

	/// <summary>
	/// The reverse button works as the e-brake while moving forward faster than SlideStartSpeed, or
	/// while sliding that fast. Otherwise it gives full reverse. Steering is taken from the HUD
	/// only when non-zero.
	/// </summary>
	private void UpdateInputTouch()
	{
		this.m_fireButtonDown = HUD.IsAttacking;
		this.m_redLightningButtonDown = HUD.IsNuking;
		if (HUD.IsInReverse)
		{
			Vector3 velocity = base.rigidbody.velocity;
			velocity.y = 0f;
			Vector3 forward = base.transform.forward;
			float forwardSpeed = Vector3.Dot(velocity, forward);
			if (forwardSpeed > this.SlideStartSpeed || (this.m_doingEBrakeMove && velocity.magnitude > this.SlideStartSpeed))
			{
				this.m_eBrakeButtonDown = true;
			}
			else
			{
				this.m_forwardInputRaw = -1f;
				this.m_eBrakeButtonDown = false;
			}
		}
		else
		{
			this.m_eBrakeButtonDown = false;
			if (HUD.IsAccelerating)
			{
				this.m_forwardInputRaw = 1f;
			}
		}
		if (HUD.Steer != 0f)
		{
			this.m_sideInputRaw = HUD.Steer;
		}
		// Keeps the tilt-based direct yaw from moving under touch control.
		this.m_tiltSideInputRawDampened = 0f;
	}

	/// <summary>
	/// Throttle works as in touch control. Steering comes from accelerometer y, with full lock at
	/// the outer tilt angle.
	/// </summary>
	private void UpdateInputTilt()
	{
		if (HUD.IsInReverse)
		{
			Vector3 velocity = base.rigidbody.velocity;
			velocity.y = 0f;
			Vector3 forward = base.transform.forward;
			float forwardSpeed = Vector3.Dot(velocity, forward);
			if (forwardSpeed > this.SlideStartSpeed || (this.m_doingEBrakeMove && velocity.magnitude > this.SlideStartSpeed))
			{
				this.m_eBrakeButtonDown = true;
			}
			else
			{
				this.m_forwardInputRaw = -1f;
				this.m_eBrakeButtonDown = false;
			}
		}
		else
		{
			this.m_eBrakeButtonDown = false;
			if (HUD.IsAccelerating)
			{
				this.m_forwardInputRaw = 1f;
			}
		}
		float fullSteerTilt = (GenUtil.GetGenericSystemType() != GenUtil.EGenericType.TABLET_DEVICE) ? CarControl.s_tiltOuterAngle_phone : CarControl.s_tiltOuterAngle_pad;
		fullSteerTilt /= 90f;
		// For example, on a phone the limit is 33/90 ≈ 0.367, so y 0.183 maps to -0.5. The
		// dead-zone exponent 1.5 then makes that about -0.354.
		float tiltSteer = MathUtil.ClampScale(Input.acceleration.y, fullSteerTilt, -fullSteerTilt, -1f, 1f);
		if ((float)CarControl.s_tiltDeadZoneAmount > 1f)
		{
			float absTiltSteer = Mathf.Abs(tiltSteer);
			if ((float)CarControl.s_tiltDeadZoneAmount == 2f)
			{
				tiltSteer *= absTiltSteer;
			}
			else
			{
				tiltSteer = Mathf.Pow(absTiltSteer, (float)CarControl.s_tiltDeadZoneAmount) * Mathf.Sign(tiltSteer);
			}
		}
		// Landscape right flips the sign. Without a landscape reading, the sign of accelerometer x
		// decides.
		if (this.m_deviceOrientation == DeviceOrientation.LandscapeRight)
		{
			tiltSteer = -tiltSteer;
		}
		else if (this.m_deviceOrientation != DeviceOrientation.LandscapeLeft && Input.acceleration.x > 0f)
		{
			tiltSteer = -tiltSteer;
		}
		// The smoothed copy feeds the direct-yaw term, and the raw value steers.
		this.m_tiltSideInputRawDampened = MathUtil.SmoothTo(this.m_tiltSideInputRawDampened, tiltSteer, (float)CarControl.s_tiltSmoothSpeed, Time.fixedDeltaTime, (float)CarControl.s_tiltExtraMovementEpsilon);
		this.m_sideInputRaw = tiltSteer;
	}

	/// <summary>
	/// Priority order: delegate, then desktop axes (falling back to touch or tilt when idle), then
	/// touch, then tilt. The drag scheme layers on for the main car. A dead or locked car keeps its
	/// buttons but loses throttle, steering and direction.
	/// </summary>
	private void UpdateInput()
	{
		bool notDesktop = GenUtil.GetGenericSystemType() != GenUtil.EGenericType.DESKTOP_COMPUTER;
		if (this.updateInputDelegate != null)
		{
			CarControl.InputControl inputControl = this.updateInputDelegate();
			this.m_sideInputRaw = inputControl.sideInputRaw;
			this.m_forwardInputRaw = inputControl.forwardInputRaw;
			this.m_eBrakeButtonDown = inputControl.eBrakeButtonDown;
			this.m_fireButtonDown = inputControl.fireButtonDown;
			this.m_redLightningButtonDown = inputControl.redLightningButtonDown;
			this.m_driveDirection = inputControl.driveDirection;
		}
		else if (!notDesktop)
		{
			if (!this.UpdateInputDev())
			{
				if (HUD.IsTouch)
				{
					this.UpdateInputTouch();
				}
				else
				{
					this.UpdateInputTilt();
				}
			}
		}
		else if (HUD.IsTouch)
		{
			this.UpdateInputTouch();
		}
		else
		{
			this.UpdateInputTilt();
		}
		if (CarControl.s_useSCopsControls && GameManagerScript.get().carControl == this)
		{
			this.UpdateInputSCops();
		}
		if (this.IsDead() || !this.m_allowControl)
		{
			this.m_forwardInputRaw = 0f;
			this.m_sideInputRaw = 0f;
			this.m_driveDirection = Vector3.zero;
		}
	}

	/// <summary>
	/// Drag steering on the ground plane at the car's height. A press within 4 units of the car
	/// starts tracking, and the drive direction points from the touched point to the car. A fast
	/// release over the history, above 20 × DPI pixels per second, triggers the e-brake. The
	/// desktop path reads touches, and the other path reads mouse button 0.
	/// </summary>
	private void UpdateInputSCops()
	{
		bool isDesktop = GenUtil.GetGenericSystemType() == GenUtil.EGenericType.DESKTOP_COMPUTER;
		Vector3 position = base.transform.position;
		Plane plane = new Plane(Vector3.up, base.transform.position);
		Vector2 screenPos = Vector2.zero;
		if (this.m_moveFingerID != -1)
		{
			if (isDesktop)
			{
				int touchIndex = -1;
				for (int i = 0; i < Input.touches.Length; i++)
				{
					if (Input.touches[i].fingerId == this.m_moveFingerID)
					{
						touchIndex = i;
						break;
					}
				}
				if (touchIndex != -1)
				{
					screenPos = Input.touches[touchIndex].position;
				}
				else
				{
					this.m_moveFingerID = -1;
				}
			}
			else if (Input.GetMouseButton(0))
			{
				screenPos = Input.mousePosition;
			}
			else
			{
				this.m_moveFingerID = -1;
			}
			if (this.m_moveFingerID == -1)
			{
				float avgFingerSpeed = 0f;
				for (int j = 0; j < this.m_fingerPosHistory.Length - 1; j++)
				{
					avgFingerSpeed += (this.m_fingerPosHistory[j] - this.m_fingerPosHistory[j + 1]).magnitude / Time.fixedDeltaTime;
				}
				avgFingerSpeed /= this.m_fingerPosHistory.Length - 1;
				float flickThreshold = 20f;
				flickThreshold *= GenUtil.GetScreenDPI();
				if (avgFingerSpeed > flickThreshold)
				{
					this.m_eBrakeButtonDown = true;
				}
			}
		}
		else
		{
			float maxTouchDistance = 4f;
			if (isDesktop)
			{
				float closestDistance = 100000f;
				int closestTouch = -1;
				for (int k = 0; k < Input.touches.Length; k++)
				{
					Ray touchRay = UnityEngine.Camera.main.ScreenPointToRay(Input.touches[k].position);
					float touchRayDistance;
					plane.Raycast(touchRay, out touchRayDistance);
					Vector3 touchWorldPos = touchRay.origin + touchRay.direction * touchRayDistance;
					float magnitude = (touchWorldPos - position).magnitude;
					if (magnitude < maxTouchDistance && magnitude < closestDistance)
					{
						closestDistance = magnitude;
						closestTouch = k;
					}
				}
				if (closestTouch != -1)
				{
					this.m_moveFingerID = Input.touches[closestTouch].fingerId;
					screenPos = Input.touches[closestTouch].position;
				}
			}
			else if (Input.GetMouseButton(0))
			{
				Vector2 mousePosition = Input.mousePosition;
				Ray mouseRay = UnityEngine.Camera.main.ScreenPointToRay(mousePosition);
				float mouseRayDistance;
				plane.Raycast(mouseRay, out mouseRayDistance);
				Vector3 mouseWorldPos = mouseRay.origin + mouseRay.direction * mouseRayDistance;
				float mouseDistance = (mouseWorldPos - position).magnitude;
				if (mouseDistance < maxTouchDistance)
				{
					this.m_moveFingerID = 0;
					screenPos = mousePosition;
				}
			}
		}
		// A zero screen position means nothing is tracked this step, so history and direction stay
		// as they are.
		if (screenPos == Vector2.zero)
		{
			return;
		}
		for (int l = this.m_fingerPosHistory.Length - 1; l > 0; l--)
		{
			this.m_fingerPosHistory[l] = this.m_fingerPosHistory[l - 1];
		}
		this.m_fingerPosHistory[0] = screenPos;
		Ray screenRay = UnityEngine.Camera.main.ScreenPointToRay(screenPos);
		float screenRayDistance;
		plane.Raycast(screenRay, out screenRayDistance);
		Vector3 touchedPoint = screenRay.origin + screenRay.direction * screenRayDistance;
		this.m_driveDirection = base.transform.position - touchedPoint;
		this.m_driveDirectionHistory[1] = this.m_driveDirectionHistory[0];
		this.m_driveDirectionHistory[0] = this.m_driveDirection;
	}

	/// <summary>
	/// Resets the raw limiter to -0.25 only once it has climbed back to 2, which takes about 6.4 s.
	/// After a reset, steering limiting stays at 0 for about 0.7 s and is gone after about 3.6 s.
	/// </summary>
	public void SetInputLimiterMag(float f)
	{
		if (this.m_inputLimiterMag_Raw >= 2f)
		{
			this.m_inputLimiterMag_Raw = -0.25f;
		}
	}

	/// <summary>
	/// Negative gives the left list. Zero or positive gives the right.
	/// </summary>
	public List<CarControl.ZombieAttachToCarInfo> GetZombieAttachPoints(int whichSide)
	{
		return (whichSide < 0) ? this.zombieAttachPointsLeft : this.zombieAttachPointsRight;
	}

	/// <summary>
	/// -1 clears the left side, and any other value the right. Unlike scrapes, these kills are not
	/// counted for the challenge.
	/// </summary>
	public void SplatterAttachedZombies(int whichSide)
	{
		if (whichSide == -1)
		{
			foreach (CarControl.ZombieAttachToCarInfo zombieAttachToCarInfo in this.zombieAttachPointsLeft)
			{
				if (zombieAttachToCarInfo.zombie != null)
				{
					zombieAttachToCarInfo.zombie.transform.parent = null;
					Vector3 leftZombiePos = zombieAttachToCarInfo.zombie.transform.position;
					leftZombiePos.y = 0f;
					zombieAttachToCarInfo.zombie.transform.position = leftZombiePos;
					zombieAttachToCarInfo.zombie.Splatter(null, base.rigidbody.velocity);
				}
			}
		}
		else
		{
			foreach (CarControl.ZombieAttachToCarInfo zombieAttachToCarInfo2 in this.zombieAttachPointsRight)
			{
				if (zombieAttachToCarInfo2.zombie != null)
				{
					zombieAttachToCarInfo2.zombie.transform.parent = null;
					Vector3 rightZombiePos = zombieAttachToCarInfo2.zombie.transform.position;
					rightZombiePos.y = 0f;
					zombieAttachToCarInfo2.zombie.transform.position = rightZombiePos;
					zombieAttachToCarInfo2.zombie.Splatter(null, base.rigidbody.velocity);
				}
			}
		}
	}

	/// <summary>
	/// Base plus a per-speed factor. For example, 5 + 0.5 × 20 gives 15 at speed 20.
	/// </summary>
	public float ImpactDamage
	{
		get
		{
			return this.ImpactDamageBase + this.ImpactDamageVelocityFactor * base.rigidbody.velocity.magnitude;
		}
	}

	/// <summary>
	/// Collectible zombies are taken at any speed. Below 5 units per second a zombie is only
	/// knocked down. A zombie that rejects the hit stops the rest. Otherwise the camera shakes, the
	/// car loses speed unless sliding, slide kills are counted, and a hit sound plays.
	/// </summary>
	public void OnHitZombie(ZombieBase zombie)
	{
		bool fastEnoughToSplat = base.rigidbody.velocity.sqrMagnitude > CarControl.MIN_SPLAT_SPEED * CarControl.MIN_SPLAT_SPEED;
		if (zombie.IsCollectedRatherThanKilled)
		{
			zombie.OnCollectedByPlayer(this);
			return;
		}
		if (!fastEnoughToSplat)
		{
			if (zombie.CanDoKnockDown())
			{
				zombie.DoKnockDown(base.rigidbody.velocity);
			}
			return;
		}
		if (!zombie.OnNonSolidHit(this))
		{
			return;
		}
		GameManagerScript.get().gameCamera.cameraShake.DoShake(0.2f, 0.3f);
		if (!this.m_doingEBrakeMove)
		{
			// For example, a loss of 0.1 keeps 90% of the velocity.
			base.rigidbody.velocity *= 1f - this.SpeedLossPctPerHit;
		}
		if (this.m_doingEBrakeMove)
		{
			this.numZombiesKilledByPowerSliding++;
			if (this.numZombiesKilledByPowerSliding >= Challenges.instance.GetChallenge(Challenges.Type.KILL_100_ZOMBIES_BY_POWER_SLIDING).successCount)
			{
				Profile.MarkChallengeAsComplete(Challenges.Type.KILL_100_ZOMBIES_BY_POWER_SLIDING);
			}
		}
		if (!CarControl.s_disableCarSound && this.m_hitZombieSoundTheme)
		{
			float magnitude = base.rigidbody.velocity.magnitude;
			// The sound level runs from 0 to 2 across 0 to 70% of top speed.
			int soundLevel = MathUtil.ClampScaleInt(magnitude / this.MaxSpeedForward, 0f, 0.7f, 0, 2);
			this.m_hitZombieSoundTheme.PlaySoundEvent((soundLevel != 0) ? ((soundLevel != 1) ? "high" : "medium") : "low");
		}
	}

	public void OnHitZombie_LookAheadTrigger()
	{
		CharacterManagerScript.get().OnHitZombie_LookAheadTrigger(this.HeroLookAheadTrigger);
	}

	/// <summary>
	/// Adds kill statistics. Car kills are split by slide or normal driving, and weapon kills go by
	/// character type and slot. Profile counters count soldiers toward totals and attached runners
	/// separately.
	/// </summary>
	public void OnZombieKilled(Character ch, bool hitByCar, DamageInfo di)
	{
		if (hitByCar)
		{
			if (this.IsDoingEBrakeMove)
			{
				this.killsByCollision_powerSlide[(int)ch.GetCharacterType()]++;
				Profile.Increment(Profile.Counter.DefeatedWithPowerslides);
				this.killsByCurrentPowerSlide++;
				if (this.killsByCurrentPowerSlide == 10)
				{
					Achievements.Complete(Achievements.ID.Defeat10WithOnePowerslide);
				}
			}
			else
			{
				this.killsByCollision[(int)ch.GetCharacterType()]++;
			}
			if (this.carData.name.ToLower().Contains("light"))
			{
				Profile.Increment(Profile.Counter.DefeatedWithLightVehicle);
			}
		}
		else if (di != null && di.other)
		{
			WeaponBaseScript component = di.other.GetComponent<WeaponBaseScript>();
			if (component)
			{
				int slotIndex = -1;
				L.Assert(true, "ItemSlots changed!  RUN FOR YOUR LIVES!!!!");
				// Slot index is the item's slot counted from Front. Values outside 0..NumSlots are
				// only logged.
				slotIndex = (int)(component.itemData.itemSlot - ItemSlot.Front);
				if (slotIndex >= 0 && slotIndex < ItemData.NumSlots)
				{
					this.killsByWeapon[(int)ch.GetCharacterType(), slotIndex]++;
				}
				else
				{
					L.LogWarning("Zombie killed by " + component.name + " but not itemSlot set...");
				}
				if (component is WeaponMissileSwarm)
				{
					Profile.Increment(Profile.Counter.DefeatedWithMissiles);
				}
			}
		}
		if (!(ch is CharacterSoldier))
		{
			Profile.Increment(Profile.Counter.DefeatedTotal);
		}
		switch (ch.GetCharacterType())
		{
		case Character.ECharacterType.Walker:
			Profile.Increment(Profile.Counter.DefeatedWalkers);
			break;
		case Character.ECharacterType.Crawler:
			Profile.Increment(Profile.Counter.DefeatedCrawlers);
			break;
		case Character.ECharacterType.Goober:
			Profile.Increment(Profile.Counter.DefeatedGoobers);
			break;
		case Character.ECharacterType.Runner:
			Profile.Increment(Profile.Counter.DefeatedRunners);
			break;
		case Character.ECharacterType.Chucker:
			Profile.Increment(Profile.Counter.DefeatedChuckers);
			break;
		case Character.ECharacterType.Fatty:
			Profile.Increment(Profile.Counter.DefeatedBruisers);
			break;
		case Character.ECharacterType.Behemoth:
			Profile.Increment(Profile.Counter.DefeatedBehemoths);
			break;
		case Character.ECharacterType.Taratula:
			Profile.Increment(Profile.Counter.DefeatedTaratulas);
			break;
		}
		// Runners found in an attach slot, by reference, also count as defeated while attached.
		if (ch.GetCharacterType() == Character.ECharacterType.Runner)
		{
			bool foundOnLeft = false;
			foreach (CarControl.ZombieAttachToCarInfo zombieAttachToCarInfo in this.zombieAttachPointsLeft)
			{
				if (zombieAttachToCarInfo.zombie == ch)
				{
					Profile.Increment(Profile.Counter.DefeatedAttached);
					foundOnLeft = true;
					break;
				}
			}
			if (!foundOnLeft)
			{
				foreach (CarControl.ZombieAttachToCarInfo zombieAttachToCarInfo2 in this.zombieAttachPointsRight)
				{
					if (zombieAttachToCarInfo2.zombie == ch)
					{
						Profile.Increment(Profile.Counter.DefeatedAttached);
						break;
					}
				}
			}
		}
	}

	public WeaponBaseScript GetWeaponInSlot(ItemSlot slot)
	{
		return this.m_weaponManager.GetWeaponInSlot(slot);
	}

	/// <summary>
	/// A null target turns the arrow off but keeps the old target. In that case the path is cleared
	/// only if no target was set. The arrow object is created the first time a target arrives.
	/// </summary>
	public void SetEnemyIndicatorTarget_(GameObject target)
	{
		bool targetChanged = false;
		if (target)
		{
			if (this.m_enemyIndicatorTarget != target)
			{
				targetChanged = true;
			}
			this.m_enemyIndicatorTarget = target;
		}
		if (targetChanged || this.m_enemyIndicatorTarget == null)
		{
			this.m_enemyIndicatorPath = null;
		}
		if (target)
		{
			if (!this.m_enemyIndicator)
			{
				this.m_enemyIndicator = (GameObject)UnityEngine.Object.Instantiate(CommonPrefabsScript.get().CarRingPointer, base.transform.position, Quaternion.identity);
				this.m_enemyIndicator.transform.parent = base.transform;
				this.m_enemyIndicatorRenderers = this.m_enemyIndicator.GetComponentsInChildren<Renderer>();
			}
			if (target.GetComponent<Character>())
			{
				this.m_enemyIndicatorTargetRenderer = target.GetComponentInChildren<SkinnedMeshRenderer>();
			}
			else
			{
				this.m_enemyIndicatorTargetRenderer = target.GetComponent<Renderer>();
			}
			this.m_enemyIndicatorEnabled = true;
		}
		else
		{
			this.m_enemyIndicatorEnabled = false;
		}
	}

	/// <summary>
	/// Smashing costs 30% of velocity, or 15% while sliding.
	/// </summary>
	public void OnSmashSmashable(SmashableScript smashable)
	{
		float speedLoss = 0.3f;
		if (this.m_doingEBrakeMove)
		{
			speedLoss *= 0.5f;
		}
		base.rigidbody.velocity *= 1f - speedLoss;
	}

	/// <summary>
	/// Returns null for a missing or unnamed card. Anything in the target slot is removed first,
	/// and the cached gear scores are cleared so they are recalculated.
	/// </summary>
	public List<GameObject> addWeapon(Inventory.Card weapon)
	{
		if (weapon == null || string.IsNullOrEmpty(weapon.Name))
		{
			return null;
		}
		this.m_weaponManager = base.gameObject.GetComponent<WeaponManagerScript>();
		ItemData data = weapon.GetData<ItemData>();
		if (data != null)
		{
			this.m_weaponManager.RemoveWeaponAtSlot(data.itemSlot);
		}
		List<GameObject> result = this.m_weaponManager.switchToWeapon(weapon, false);
		this.gearScore = 0f;
		this.gearScore_PlayerLevel = 0f;
		return result;
	}

	/// <summary>
	/// Each cheat handler widens the option range to the item table, then equips on the game's car
	/// if one exists.
	/// </summary>
	private static void s_OnWeaponsCheat(float f, DebugOption debugOption)
	{
		debugOption.Max = GameData.Items.Length - 1;
		if (GameManagerScript.get().carControl)
		{
			GameManagerScript.get().carControl.CheatEquip((int)f);
		}
	}

	private static void s_OnWeaponsCheatFront(float f, DebugOption debugOption)
	{
		debugOption.Max = GameData.Items.Length - 1;
		if (GameManagerScript.get().carControl)
		{
			GameManagerScript.get().carControl.OnWeaponSlotCheat((int)f, debugOption, ItemSlot.Front);
		}
	}

	private static void s_OnWeaponsCheatHood(float f, DebugOption debugOption)
	{
		debugOption.Max = GameData.Items.Length - 1;
		if (GameManagerScript.get().carControl)
		{
			GameManagerScript.get().carControl.OnWeaponSlotCheat((int)f, debugOption, ItemSlot.Hood);
		}
	}

	private static void s_OnWeaponsCheatSide(float f, DebugOption debugOption)
	{
		debugOption.Max = GameData.Items.Length - 1;
		if (GameManagerScript.get().carControl)
		{
			GameManagerScript.get().carControl.OnWeaponSlotCheat((int)f, debugOption, ItemSlot.Side);
		}
	}

	private static void s_OnWeaponsCheatTop(float f, DebugOption debugOption)
	{
		debugOption.Max = GameData.Items.Length - 1;
		if (GameManagerScript.get().carControl)
		{
			GameManagerScript.get().carControl.OnWeaponSlotCheat((int)f, debugOption, ItemSlot.Top);
		}
	}

	/// <summary>
	/// Searches the item table in a circle from idx for the first item that fits the slot. For
	/// example, with idx 5 in a table of 8, it checks 5, 6, 7, 0 and so on. It writes the found
	/// index back to the option.
	/// </summary>
	private void OnWeaponSlotCheat(int idx, DebugOption debugOption, ItemSlot itemSlot)
	{
		bool found = false;
		int itemIndex = idx;
		for (int i = 0; i < GameData.Items.Length; i++)
		{
			if (GameData.Items[itemIndex].itemSlot == itemSlot)
			{
				found = true;
				break;
			}
			itemIndex++;
			if (itemIndex >= GameData.Items.Length)
			{
				itemIndex = 0;
			}
		}
		if (found)
		{
			this.CheatEquip(itemIndex, itemSlot);
			debugOption.Set(itemIndex, false);
		}
	}

	public void CheatEquip(int itemIdx)
	{
		this.CheatEquip(itemIdx, ItemSlot.None);
	}

	/// <summary>
	/// A None slot clears all weapons first. Energy is refilled after equipping.
	/// </summary>
	public void CheatEquip(int itemIdx, ItemSlot itemSlot)
	{
		if (itemSlot == ItemSlot.None)
		{
			this.DestroyAllWeapons();
		}
		Inventory.Card weapon = new Inventory.Card(GameData.Items[itemIdx].name, 0);
		L.Log(string.Concat(new object[]
		{
			"Cheating weapon ",
			itemIdx,
			": ",
			weapon.Name
		}));
		this.addWeapon(weapon);
		this.SetEnergy(this.Energy);
	}

	public void DestroyAllWeapons()
	{
		this.m_weaponManager.DestroyAllWeapons();
		this.gearScore = 0f;
		this.gearScore_PlayerLevel = 0f;
	}

	/// <summary>
	/// Falls back to 2 units above the car, with its rotation, when the named child is missing.
	/// </summary>
	public MathUtil.PosRot getAttachPosRot(string attachPointName)
	{
		GameObject attachPoint = GenUtil.findChild(base.gameObject, attachPointName);
		MathUtil.PosRot result = default(MathUtil.PosRot);
		if (attachPoint)
		{
			result.pos = attachPoint.transform.position;
			result.rot = attachPoint.transform.rotation;
		}
		else
		{
			L.Log("ERROR: No attach point named " + attachPointName);
			result.pos = base.transform.position + new Vector3(0f, 2f, 0f);
			result.rot = base.transform.rotation;
		}
		return result;
	}

	public void ShowShadow(bool show)
	{
		FakeShadow component = base.gameObject.GetComponent<FakeShadow>();
		component.enabled = show;
	}

	/// <summary>
	/// whichSide is set even on failure. Attaching is refused while sliding faster than 10 (100
	/// squared) or at any speed above 20 (400 squared). The nearest free point on that side is
	/// claimed. The returned local pose is 1.9 lower and 0.45 further out on that side.
	/// </summary>
	public bool tryAttachZombie(ZombieBase zombie, out MathUtil.PosRot posRot, out int whichSide)
	{
		posRot = default(MathUtil.PosRot);
		if (Vector3.Dot(base.transform.right, zombie.transform.position - base.transform.position) > 0f)
		{
			whichSide = 1;
		}
		else
		{
			whichSide = -1;
		}
		float sqrMagnitude = base.rigidbody.velocity.sqrMagnitude;
		if (this.m_doingEBrakeMove && sqrMagnitude > 100f)
		{
			return false;
		}
		if (sqrMagnitude > 400f)
		{
			return false;
		}
		float closestSqrDistance = 1E+06f;
		CarControl.ZombieAttachToCarInfo zombieAttachToCarInfo = null;
		List<CarControl.ZombieAttachToCarInfo> list = (whichSide != -1) ? this.zombieAttachPointsRight : this.zombieAttachPointsLeft;
		Vector3 position = zombie.transform.position;
		foreach (CarControl.ZombieAttachToCarInfo zombieAttachToCarInfo2 in list)
		{
			if (!zombieAttachToCarInfo2.zombie)
			{
				float pointSqrDistance = (zombieAttachToCarInfo2.attachPoint.transform.position - position).sqrMagnitude;
				if (pointSqrDistance < closestSqrDistance)
				{
					closestSqrDistance = pointSqrDistance;
					zombieAttachToCarInfo = zombieAttachToCarInfo2;
				}
			}
		}
		if (zombieAttachToCarInfo != null)
		{
			zombieAttachToCarInfo.zombie = zombie;
			posRot.pos = zombieAttachToCarInfo.attachPoint.transform.localPosition;
			posRot.rot = zombieAttachToCarInfo.attachPoint.transform.localRotation;
			float heightOffset = -1.9f;
			float sideOffset = 0.45f;
			if (whichSide == -1)
			{
				sideOffset = -sideOffset;
			}
			posRot.pos.y = posRot.pos.y + heightOffset;
			posRot.pos.x = posRot.pos.x + sideOffset;
			return true;
		}
		return false;
	}

	public bool IsDoingTireSkid()
	{
		return this.m_doingSkidTimer > 0f;
	}

	public void StartTireSkids(CarControl.ESkidLevel skidLevel)
	{
		this.StartTireSkids(skidLevel, Color.black);
	}

	public void StartTireSkids(CarControl.ESkidLevel skidLevel, Color color)
	{
		this.StartTireSkids(skidLevel, color, 0f);
	}

	public void StartTireSkids(CarControl.ESkidLevel skidLevel, Color color, float time)
	{
		this.StartTireSkids(skidLevel, color, time, false);
	}

	/// <summary>
	/// Only on FAST devices, and never while dead. With the last flag set and a skid running, the
	/// current level and remaining time are kept and only the colour changes. New trails are placed
	/// 0.05 above the car on the rear wheels.
	/// </summary>
	public void StartTireSkids(CarControl.ESkidLevel skidLevel, Color color, float time, bool justChangeColorsIfCurrentlyDoingSkid)
	{
		if (GenUtil.GetPerformanceType() != GenUtil.EPerformanceType.FAST)
		{
			return;
		}
		if (this.IsDead())
		{
			return;
		}
		if (this.IsDoingTireSkid() && justChangeColorsIfCurrentlyDoingSkid)
		{
			skidLevel = this.m_skidLevel;
			time = this.m_doingSkidTimer;
		}
		this.StopTireSkids();
		for (int i = 2; i < 4; i++)
		{
			Vector3 position = this.m_wheels[i].transform.position;
			position.y = base.gameObject.transform.position.y + 0.05f;
			GameObject skidTrail = (GameObject)UnityEngine.Object.Instantiate(CommonPrefabsScript.get().TireSkidPrefab, position, base.transform.rotation);
			skidTrail.transform.parent = base.gameObject.transform;
			this.m_skidFX[i] = skidTrail.GetComponent<TrailFX>();
			// A time above 0 overrides the prefab's emit time. Each trail then varies by ±20%.
			if (time > 0f)
			{
				this.m_skidFX[i].EmitTime = time;
			}
			this.m_skidFX[i].EmitTime *= UnityEngine.Random.Range(0.8f, 1.2f);
			this.m_skidFX[i].Colors = new Color[1];
			this.m_skidFX[i].Colors[0] = color;
			if (GenUtil.GetPerformanceType() != GenUtil.EPerformanceType.FAST)
			{
				this.m_skidFX[i].SetVertexDistanceMinMax(1.5f, 10f);
				this.m_skidFX[i].LifeTime = 4f;
			}
		}
		for (int j = 0; j < 2; j++)
		{
			this.m_skidSmoke[j].Play(true);
		}
		this.m_lastTireSkidColor = color;
		this.m_skidLevel = skidLevel;
		this.m_doingSkidTimer = this.m_skidFX[2].EmitTime;
	}

	/// <summary>
	/// Trails stop emitting, and their objects are left in place. It is skipped on non-FAST
	/// devices, which never start skids.
	/// </summary>
	public void StopTireSkids()
	{
		if (GenUtil.GetPerformanceType() != GenUtil.EPerformanceType.FAST)
		{
			return;
		}
		for (int i = 0; i < this.m_skidFX.Length; i++)
		{
			if (this.m_skidFX[i])
			{
				this.m_skidFX[i].Emit = false;
			}
		}
		for (int j = 0; j < 2; j++)
		{
			this.m_skidSmoke[j].Stop(true);
		}
		this.m_doingSkidTimer = 0f;
	}

	/// <summary>
	/// Overwrites, rather than extends, any remaining invincibility.
	/// </summary>
	public void MakeInvincible(float time)
	{
		this.m_invincibleTime = time;
	}

	private void UpdateInvincible()
	{
		// Timed invincibility (a revive gives 10 s) runs down with game time.
		this.m_invincibleTime = Mathf.Max(this.m_invincibleTime - Time.deltaTime, 0f);
	}

	private void EnableInvincibleEffect(bool enable)
	{
	}

	private void AI_DriveToDest(Vector3 position)
	{
	}

	/// <summary>
	/// Measured once from the car's collider with its local scale and cached. Capsules use half
	/// their height as length, boxes their extents, and spheres their radius for both. Other
	/// collider types give zeros and are measured again on every call.
	/// </summary>
	public void GetCollisionDims(out float halfWidth, out float halfLength)
	{
		if (this.m_collisionHalfWidth == 0f)
		{
			Collider component = base.GetComponent<Collider>();
			CapsuleCollider capsuleCollider;
			BoxCollider boxCollider;
			SphereCollider sphereCollider;
			if ((capsuleCollider = (component as CapsuleCollider)) != null)
			{
				this.m_collisionHalfWidth = capsuleCollider.radius * component.gameObject.transform.localScale.x;
				this.m_collisionHalfLength = capsuleCollider.height / 2f * component.gameObject.transform.localScale.y;
			}
			else if ((boxCollider = (component as BoxCollider)) != null)
			{
				this.m_collisionHalfWidth = boxCollider.extents.x * component.gameObject.transform.localScale.x;
				this.m_collisionHalfLength = boxCollider.extents.z * component.gameObject.transform.localScale.z;
			}
			else if ((sphereCollider = (component as SphereCollider)) != null)
			{
				this.m_collisionHalfWidth = sphereCollider.radius * component.gameObject.transform.localScale.x;
				this.m_collisionHalfLength = sphereCollider.radius * component.gameObject.transform.localScale.x;
			}
		}
		halfWidth = this.m_collisionHalfWidth;
		halfLength = this.m_collisionHalfLength;
	}

	/// <summary>
	/// The slow-motion sound plays and the engine loops are muted until OnSloMoEnd.
	/// </summary>
	public void OnSloMoStart()
	{
		if (this.soundThemePlayer)
		{
			this.soundThemePlayer.PlaySoundEvent("SloMo_Start");
		}
		if (this.m_engineSFX != null)
		{
			foreach (MotorSFX motorSFX in this.m_engineSFX)
			{
				motorSFX.source.mute = true;
			}
		}
	}

	public void OnSloMoEnd()
	{
		if (this.soundThemePlayer)
		{
			this.soundThemePlayer.PlaySoundEvent("SloMo_End");
		}
		if (this.m_engineSFX != null)
		{
			foreach (MotorSFX motorSFX in this.m_engineSFX)
			{
				motorSFX.source.mute = false;
			}
		}
	}

	public void IncrementBloodSplattage()
	{
		this.m_bloodLevel = Mathf.Clamp(this.m_bloodLevel + m_bloodSplatAddRate, 0f, m_maxBloodLevel);
		this.m_bloodDecayDelayTimer = m_bloodDecayDelayTime;
	}

	/// <summary>
	/// Collects each renderer's second material that has a _Cutoff property once. Inside
	/// FixedUpdate, Time.deltaTime returns the fixed step. The level is written to the materials
	/// only when it changes.
	/// </summary>
	private void UpdateBloodSplattage()
	{
		if (this.m_bloodMaterials == null)
		{
			this.m_bloodMaterials = new List<Material>();
			MeshRenderer[] componentsInChildren = base.GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer meshRenderer in componentsInChildren)
			{
				Material[] materials = meshRenderer.materials;
				if (materials.Length > 1 && materials[1] != null && materials[1].HasProperty("_Cutoff"))
				{
					this.m_bloodMaterials.Add(materials[1]);
				}
			}
		}
		if (this.m_bloodDecayDelayTimer > 0f)
		{
			this.m_bloodDecayDelayTimer -= Time.deltaTime;
		}
		else
		{
			float decayAmount = m_bloodSplatDecayRate * Time.deltaTime;
			this.m_bloodLevel = Mathf.Clamp(this.m_bloodLevel - decayAmount, 0f, 1f);
		}
		if (this.m_bloodLevel != this.m_bloodLevelLast)
		{
			foreach (Material material in this.m_bloodMaterials)
			{
				material.SetFloat("_Cutoff", this.m_bloodLevel);
			}
			this.m_bloodLevelLast = this.m_bloodLevel;
		}
	}

	/// <summary>
	/// Stops gameplay behaviours and strips the blood material for display in the garage.
	/// </summary>
	public void SetGarageMode()
	{
		this.SetNonRenderingActive(false);
		this.RemoveBloodShader();
	}

	/// <summary>
	/// Toggles every behaviour under the car, this one included, except DotGlow and FakeShadow.
	/// </summary>
	public void SetNonRenderingActive(bool b)
	{
		Behaviour[] componentsInChildren = base.GetComponentsInChildren<Behaviour>();
		foreach (Behaviour behaviour in componentsInChildren)
		{
			if (!(behaviour is DotGlow) && !(behaviour is FakeShadow))
			{
				behaviour.enabled = b;
			}
		}
	}

	/// <summary>
	/// Removes the first material whose name starts with "Blood" from each renderer. For example,
	/// [Body, Blood, Glass] becomes [Body, Glass].
	/// </summary>
	public void RemoveBloodShader()
	{
		MeshRenderer[] componentsInChildren = base.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer meshRenderer in componentsInChildren)
		{
			for (int j = 0; j != meshRenderer.materials.Length; j++)
			{
				if (meshRenderer.materials[j] != null && meshRenderer.materials[j].name.StartsWith("Blood"))
				{
					Material[] array = new Material[meshRenderer.materials.Length - 1];
					for (int k = 0; k != meshRenderer.materials.Length - 1; k++)
					{
						array[k] = meshRenderer.materials[(k < j) ? k : (k + 1)];
					}
					meshRenderer.materials = array;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Switches every material to Mobile/Diffuse, except Blood materials, DotGlow, materials
	/// already using diffuse, and Mobile/Particles shaders.
	/// </summary>
	public static void SetSimpleShaders(Behaviour behavior)
	{
		if (behavior == null)
		{
			return;
		}
		Shader diffuseShader = Shader.Find("Mobile/Diffuse");
		Shader glowShader = Shader.Find("DotGlow");
		MeshRenderer[] componentsInChildren = behavior.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer meshRenderer in componentsInChildren)
		{
			for (int j = 0; j != meshRenderer.materials.Length; j++)
			{
				Material material = meshRenderer.materials[j];
				if (!material.name.StartsWith("Blood") && material.shader != glowShader && material.shader != diffuseShader && !material.shader.name.StartsWith("Mobile/Particles"))
				{
					meshRenderer.materials[j].shader = diffuseShader;
				}
			}
		}
	}

	private static void WarningFixer()
	{
		bool flag = CarControl.s_profileDeactNonRendering.Get();
		flag = CarControl.s_profileRemoveBlood.Get();
		flag = CarControl.s_profileSimpleShaders.Get();
		flag = CarControl.s_profileDeactLights.Get();
		flag = CarControl.s_profileDeactShadow.Get();
		flag = !flag;
	}

	/// <summary>
	/// Includes inactive children so glow can be turned back on.
	/// </summary>
	public void SetGlowActive(bool b)
	{
		DotGlow[] componentsInChildren = base.GetComponentsInChildren<DotGlow>(true);
		foreach (DotGlow dotGlow in componentsInChildren)
		{
			dotGlow.gameObject.SetActiveRecursively(b);
		}
	}

	public void SetFakeShadowActive(bool b)
	{
		FakeShadow[] componentsInChildren = base.GetComponentsInChildren<FakeShadow>(true);
		foreach (FakeShadow fakeShadow in componentsInChildren)
		{
			fakeShadow.enabled = b;
		}
	}

	/// <summary>
	/// UpdateLean stops only CORNERING skids by itself.
	/// </summary>
	public enum ESkidLevel
	{
		CORNERING,
		EBRAKE_SLIDING,
		SIMPLY_MOVING_FAST_ENOUGH
	}

	/// <summary>
	/// CHARACTERS is the zombie layer index, and __ZOMBIES is the matching bit mask.
	/// </summary>
	public enum CollisionLayer
	{
		CHARACTERS = (int)LayerEnum.ELayer.Zombies,
		__ZOMBIES = 1 << CHARACTERS
	}

	/// <summary>
	/// One side attach point. A null zombie means the slot is free for tryAttachZombie.
	/// </summary>
	public class ZombieAttachToCarInfo
	{
		public ZombieAttachToCarInfo(GameObject attachPoint)
		{
			this.attachPoint = attachPoint;
			this.zombie = null;
		}

		public GameObject attachPoint;

		public ZombieBase zombie;
	}

	/// <summary>
	/// State for the debug mode that moves the car in a circle without physics.
	/// </summary>
	private class NoPhysMovement
	{
		public bool on;

		public Vector3 startPos;

		public float timer;
	}
}
