/*
 * Base behaviour for enemy characters: it scales their stats by gear score, tracks a target car or
 * object, applies direct and timed damage, and runs their life cycle through destruction, pooling
 * and reuse. Awake registers the character with CharacterManagerScript and caches its components.
 * OnPostInstantiate then sets gear score and level, from which SetTunableData and
 * ResetHealthAndDamage derive the stats, and finally tints the rim shader. Update measures target
 * distance, ticks timed damage and fires animation sound events, while BatonUpdate builds the
 * zombie-avoidance push. Removal goes DestroyCharacter, then the manager, then
 * OnGoInactive_private; Restore readies a pooled instance for reuse.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Character : MonoBehaviour
{
	/// <summary>
	/// Bounds of the contiguous playable types, Walker (1) through Taratula (11), for code that
	/// iterates over real character types; None, Any and Random fall outside this range.
	/// </summary>
	public static readonly int ECharacterType_First = (int)ECharacterType.Walker;
	public static readonly int ECharacterType_Last = (int)ECharacterType.Taratula;
	
	public enum ECharacterType
	{
		None=0,
		/// <summary>
		/// Any and Random sit at 1000 and up so they never collide with the sequential playable
		/// values that start at Walker = 1.
		/// </summary>
		Any=1000,
		Random=1001,
		
		Walker=1,
		Crawler,
		Chucker,
		Runner,
		Goober,
		Fatty,
		Behemoth,
		Nightmare,
		Soldier,
		SoldierAttacking,
		Taratula,
	};
	
	public enum ESideOfCar
	{
		LEFT,
		RIGHT,
		FRONT,
		BACK,
		
	};
	
	/// <summary>
	/// Object whose Character_Data component holds the level curves read by SetTunableData and
	/// ResetHealthAndDamage; those methods read it without a null check, so it must carry that
	/// component.
	/// </summary>
	public GameObject tunableData;
	
	[NonSerialized] public bool spawnerCanDeleteUs = true;		// indicates whether this creature can be destroyed when the spawner is destroyed (ie when the car explodes)
	[NonSerialized] protected ECharacterType characterType = ECharacterType.None;
	[NonSerialized] public WaveManagerScript spawner = null;	// whatever is spawning this, if anything.  Only ONE thing should destroy us...
	[NonSerialized] public MonoBehaviour owner = null;			// can be WaveManagerScript, EnemyTrickleScript, GroupSpawner all along the same lines, ie they can all spawn/destroy stuff
	[NonSerialized] public bool noRecycle = false;
	
	/// <summary>
	/// Per-target cache; the half extents start at 0 and stay 0 until getDistFromTarget measures
	/// the target's collider, and SetTarget zeroes them again so a new target is re-measured.
	/// </summary>
	private class TargetObj {
		
		public GameObject target;
		public CarControl targetCar;
		public float targetHalfWidth;
		public float targetHalfLength;
		public ESideOfCar lastOnSideOfCar;
		/// <summary>
		/// Distance used before the first getDistFromTarget pass; it matches the 10 returned by
		/// lastDistFromTarget when no target array exists.
		/// </summary>
		public float lastDistFromTarget = 10;
	}
	/// <summary>
	/// Created lazily by SetTarget with a single slot, so it stays null until a target is first
	/// assigned.
	/// </summary>
	private TargetObj[] targets;
	[NonSerialized] public SeekerScript seeker;
	[NonSerialized] public Character targeter;	// used to prevent multiple things targeting the same thing
	
	[NonSerialized] public bool Run = false;
	
	[NonSerialized] public float CollisionRadius;
	[NonSerialized] public float CollisionHalfHeight;
	public float YOffsetForHealthBar;
	
	public static DebugOption s_gsOverride = new DebugOption("Enemy/GearScore Override", 0, 0, 10000, OnEnemyLevelOverrideChangeCB, false, null, null, Profile.levelRelatedDebugItemTextColor);
	public static DebugOptionBool s_allowMovement = new DebugOptionBool("Enemy/Allow Zombie Movement", true, null, true, null, "move", new Color(1.0f, 0.75f, 0.8f, 1.0f));
	public static DebugOptionBool s_doZombieChecks = new DebugOptionBool("!Debug/DoZombieZombiePhysics", true);
	public static DebugOptionBool s_doPhysChecks = new DebugOptionBool("!Debug/DoZombieWorldPhysics", true);
	
	public float Health = 10;

	public string AnimNameWalk = "walk";
	public float WalkSpeed = 1.0f;
	public float WalkAnimRate = 0.75f;
	public float TurnSpeed = 60.0f;

	public string AnimNameRun = "run";
	public float RunSpeed = 10.0f;
	public float RunAnimRate = 10.0f;
	public float RunTurnSpeed = 200.0f;

	public string AnimNameAttackMelee = "attack";
	public string AnimNameAttackThrow = "attack2";
	public string AnimNameAttackSpit = string.Empty;

	public float MeleeHitForce = 40.0f;
	public float MeleeHitForceWeak = 10.0f;
	public float MeleeAttackDistance = 0.65f;

	public bool WalkWhenWandering = true;
	public float AttackHitTime = 0.7f;

	public bool DoOnDestroyCallBacks = true;
	public bool DropStuffOnDeath = true;
	
	public bool AllowCombos = true;

	public float Damage = 3.33f;
	public float DamageRanged = 3.33f;
	
	public float detectRadius = 10.0f;
	public float undetectRadius = 20.0f;
	public float RangedAttackDistance = 15.0f;
	public float PickupAnimRate = 2.0f;
	public float ThrowAnimRate = 1.5f;
	public float ThrowSpeed = 15.0f;
	
	public float ThrowPickupTime = 0.8f;
	public float ThrowStartThrowTime = 1.33333333334f + 0.4f;
	public float ThrowReleaseTime = 1.33333333334f + 1.4f;
	
	public Vector3 AvoidZombiesMoveDir = Vector3.zero;
	[NonSerialized] public int collisionLayerBits = 65537;
	private bool canBeAutoTargetted = true;
	
	/// <summary>
	/// When set, movement code may multiply walk speed by the two magnitudes below; Start rolls the
	/// random one in 0.5 to 2.0 and Restore resets only m_walkSpeedMag to 1.
	/// </summary>
	public bool DoZombieSpeedMod = true;
	[NonSerialized] public float m_walkSpeedRandomMag = 1.0f;
	[NonSerialized] public float m_walkSpeedMag = 1.0f;
	
	public GameObject ThrowObjPrefab = null;
	public GameObject ThrowBone = null;
	public GameObject SpitBone = null;
	
	public GameObject spitProjectilePrefab = null;
	public GameObject spitImpactPrefab = null;
	public float spitSpeed = 0.0f;
	
	public bool playerExplodeCanJibMe = true;
	
	public GameObject[] alternatePrefabs;
	[NonSerialized] public int gearScore;
	
	public GameObject Target
	{
		get
		{
			return GetTarget(0);
		}
		
		set
		{
			SetTarget(0, value);
		}
	}
	public CarControl TargetCar
	{
		get
		{
			// Null-safe accessors for slot 0: before any SetTarget call they return null, 10 and
			// LEFT.
			return targets!=null ? targets[0].targetCar : null;
		}
	}
	public float lastDistFromTarget
	{
		get
		{
			return targets!=null ? targets[0].lastDistFromTarget : 10.0f;
		}
	}
	public ESideOfCar lastOnSideOfCar
	{
		get
		{
			return targets!=null ? targets[0].lastOnSideOfCar : ESideOfCar.LEFT;
		}
	}

	[NonSerialized] public float m_lastBatonUpdateTime = 0;
	[NonSerialized] public Bounds StayInBounds;
	public StayInRadius stayInRadius = null;
	public bool invincible = false;
	/// <summary>
	/// Sets Health, HealthStart, Damage and DamageRanged from the tunable curves at level_, then
	/// scales each by gearScore. It reads level_ and gearScore, so OnPostInstantiate must set those
	/// first. Calling it refills health to full, which is how Restore and OnTrickleRecycled revive
	/// pooled characters.
	/// </summary>
	public void ResetHealthAndDamage()
	{
		Character_Data cdata = tunableData.GetComponent<Character_Data>();
		float newHealthRaw = cdata.health.Evaluate(minLevel, maxLevel, level_, 10);
		
		Health =  GenericGameData.AdjustEnemyStatByGearScores(newHealthRaw, gearScore);
		// HealthStart is assigned only here; SetHealth clamps against it.
		HealthStart = Health;
		
		Damage = GenericGameData.AdjustEnemyStatByGearScores(
			cdata.damage.Evaluate(minLevel, maxLevel, level_, 1.0f),
			gearScore);
		DamageRanged = GenericGameData.AdjustEnemyStatByGearScores(
			cdata.damageRanged.Evaluate(minLevel, maxLevel, level_, 1.0f),
			gearScore);
	}
	
	public void OnPlayerLeveledUp(int numLevels)
	{
	}
	
	[NonSerialized] public float takeConstantDamage = 0;	
	[NonSerialized] public float takeConstantDamageTimer = 0;
	public DamageInfo takeConstantDamageInfo;	// damageInfo used for constant damage. (e.g. fire)
	
	/// <summary>
	/// Full health after the last stat reset; SetHealth uses it as the upper clamp.
	/// </summary>
	public float HealthStart
	{
		get;
		private set;
	}
	
	/// <summary>
	/// Positive takeConstantDamage counts as ongoing damage even after the timer runs out, because
	/// Update never clears the rate; Restore resets it.
	/// </summary>
	public bool IsTakingConstantDamage()
	{
		return takeConstantDamage > 0;
	}
	
	
	//-------------------------------
	public class ExtraMovement
	{
		public float time;
		public float timer;
		public Vector3 velocity;
	}
	/// <summary>
	/// Extra movement with a duration; Update counts its timer up and clears the object once timer
	/// reaches time.
	/// </summary>
	public ExtraMovement extraMovement = null;
	
	public class StayInRadius
	{
		public Vector3 center;
		public float radius;
		
		public StayInRadius(Vector3 center, float radius)
		{
			this.center = center;
			this.radius = radius;
		}
	}
	
	/// <summary>
	/// True from DestroyCharacter until Restore, so callers can skip a character already on its way
	/// out.
	/// </summary>
	public bool IsDestroyed()
	{
		return markedForDestroy;
	}
	
	private bool markedForDestroy = false;

	public SoundThemePlayer soundThemePlayer;
	
	/// <summary>
	/// Debug hook for the gear score override option; it only refreshes the level text display and
	/// does not re-level characters already spawned.
	/// </summary>
	private static void OnEnemyLevelOverrideChangeCB(float value, DebugOption debugOption)
	{
		MissionManagerScript.get().UpdateEnemyAndPlayerLevelDebugText(true);
	}
	
	
	[NonSerialized] public BehaviorManager m_behManager;
	/// <summary>
	/// Enemy level from GearScoreToEnemyLevel(gearScore); every Evaluate call uses it together with
	/// minLevel and maxLevel.
	/// </summary>
	protected float level_;
	
	public static int maxLevel	{  get { return GameData.GenericGameData.enemyLevelMax; } }
	public static int minLevel	{ get { return GameData.GenericGameData.enemyLevelMin; } }
	
	[NonSerialized] public List<Character> m_collisionCharacters;
	[NonSerialized] public List<CollisionObj2d> m_collisionObjects;
	[NonSerialized] public bool isLaunching;
	
	/// <summary>
	/// Reads false for a dead character whatever the stored flag says, so targeting code never
	/// picks one.
	/// </summary>
	public bool CanBeAutoTargetted
	{
		get { return !IsDead() && canBeAutoTargetted; }
		set { canBeAutoTargetted = value; }
	}
	
	private bool isCollectedRatherThanKilled = false;
	public bool IsCollectedRatherThanKilled
	{
		get { return isCollectedRatherThanKilled; }
		// The setter routes through SetIsCollected, which also makes the character invincible and
		// turns its collider into a trigger.
		set { SetIsCollected(value); }
	}
	
	//-------------------------------
	// animation: tricky bastard...
	
	[NonSerialized] public string m_currentAnimName;
	[NonSerialized] public Animation m_animations;
	[NonSerialized] public AnimationState m_currentAnimState;
	
	public delegate void OnDestroyDelegate(Character character);
	[NonSerialized] public OnDestroyDelegate m_onDestroyCB;
	
	[NonSerialized] protected bool canBePooled = true;
	private SkinnedMeshRenderer m_renderer;
	public Vector2 UVOffset = new Vector2(0, 0);
	
	public bool killedByCarHit = false;
	public bool killedByCarHit_EBrakeSlide = false;
	
	public bool isNearestToPlayer()
	{
		// Compares against the manager's nearest-character slot, so the result only holds as of
		// the manager's last update.
		return CharacterManagerScript.get().m_nearestCharacter == this;
	}
	
	/// <summary>
	/// Unity calls this once per instance, before Start and before any OnPostInstantiate.
	/// </summary>
	public void Awake()
	{
		// Registration is skipped when no manager exists, and DestroyCharacter likewise skips it
		// in that case.
		if ( CharacterManagerScript.get() != null )
		{
			CharacterManagerScript.get().AddCharacter( this );
		}

		// Basic initialization required for all zombies
		m_animations = gameObject.GetComponentInChildren<Animation>();
		m_renderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>(); 
		if(m_renderer) {
			// Keeps skinned bounds updated off screen, so IsVisible reports m_renderer.isVisible
			// for the current pose.
			m_renderer.updateWhenOffscreen = true;
		}
		CapsuleCollider c = gameObject.GetComponent<CapsuleCollider>();
		// Collision size comes from an optional CapsuleCollider; without one both values stay 0,
		// so BatonUpdate and getDistFromTarget treat this character as a point.
		if ( c )
		{
			CollisionRadius = c.radius;
			CollisionHalfHeight = c.height * 0.5f;
		}

		m_behManager = GetComponent<BehaviorManager>();
		// Seeds the baton clock so the first BatonUpdate search radius is based on time since
		// spawn.
		m_lastBatonUpdateTime = Time.time;
		
		//-------------------------
		// Flip Book Anim Player:
		FlipBookAnimManager.Player.Init flipBookAnimInit = new FlipBookAnimManager.Player.Init();
		flipBookAnimInit.parent = gameObject; 
		flipBookAnimInit.flipBookAnims = new FlipBookAnimManager.FlipBookAnims();
		flipBookAnimInit.flipBookAnims.anims = flipBookAnims;
		flipBookAnimInit.flipBookAnims.rootFbxFolder = flipBookAnimsRootFolder;
		// The flipbook player is built from the inspector anims and root folder. PlayAnim switches
		// to it only when no legacy Animation component was found above.
		flipBookAnimPlayer = new FlipBookAnimManager.Player( flipBookAnimInit );
		soundThemePlayer = gameObject.GetComponent<SoundThemePlayer>();
		// Under the material test setting every material on the skinned mesh gets the common
		// diffuse shader; sharedMaterial changes affect every object using those materials.
		if (PerfManagerScript.s_enableMatTest >= 1.0f) {
			Renderer rend = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
			if (rend) {
				if (rend.sharedMaterial) {
					rend.sharedMaterial.shader = CommonPrefabsScript.get().diffuseMaterial.shader;
				}
				foreach (Material mat in rend.sharedMaterials) {
					mat.shader = CommonPrefabsScript.get().diffuseMaterial.shader;
				}
			}
		}
	}
	
	
	/// <summary>
	/// Recomputes gear score, level, stats and rim colours; ChangeGearScore calls it again.
	/// </summary>
	public virtual void OnPostInstantiate()
	{
		// A positive debug override replaces the spawner's gear score; a zero gear score without
		// override is only logged and still used.
		if (s_gsOverride > 0)
		{
			gearScore = (int)s_gsOverride;
		}
		else if (gearScore == 0)
		{
			L.Log("WARNING: GearScore not set on Zombie (MissionData gear score probably isn't set...)");
		}
		// level_ has to be set before SetTunableData and ResetHealthAndDamage, which both evaluate
		// curves at it.
		level_ = GenericGameData.GearScoreToEnemyLevel(gearScore);

		if (tunableData)
		{
			SetTunableData(tunableData);
		}
		SetRimShaderLevel();
	}
	
	/// <summary>
	/// Dead characters keep their old score. For living ones, OnPostInstantiate runs again, and
	/// through ResetHealthAndDamage that also refills Health to the new full value, discarding
	/// damage already taken.
	/// </summary>
	public void ChangeGearScore(int newGearScore)
	{
		if (IsDead())
		{ return; }

		gearScore = newGearScore;

		OnPostInstantiate();  // do it again

		return;
	}
	
	/// <summary>
	/// Each stat is re-evaluated from Character_Data at level_, passing the field's current value
	/// as the last argument. Health and damage come from ResetHealthAndDamage partway through the
	/// list.
	/// </summary>
	public virtual void SetTunableData(GameObject tunableDataObj)
	{
		Character_Data cdata = tunableDataObj.GetComponent<Character_Data>();
		float level = level_;
		
		WalkSpeed = cdata.walkSpeed.Evaluate(minLevel, maxLevel, level, WalkSpeed);
		TurnSpeed = cdata.turnSpeed.Evaluate(minLevel, maxLevel, level, TurnSpeed);
		RunSpeed = cdata.runSpeed.Evaluate(minLevel, maxLevel, level, RunSpeed);
		RunTurnSpeed = cdata.runTurnSpeed.Evaluate(minLevel, maxLevel, level, RunTurnSpeed);
		ResetHealthAndDamage();
		MeleeHitForce = cdata.MeleeHitForce.Evaluate(minLevel, maxLevel, level, MeleeHitForce);
		MeleeHitForceWeak = cdata.MeleeHitForceWeak.Evaluate(minLevel, maxLevel, level, MeleeHitForceWeak);
		MeleeAttackDistance = cdata.MeleeAttackDistance.Evaluate(minLevel, maxLevel, level, MeleeAttackDistance);
		RangedAttackDistance = cdata.RangedAttackDistance.Evaluate(minLevel, maxLevel, level, RangedAttackDistance);
		detectRadius = cdata.detectRadius.Evaluate(minLevel, maxLevel, level, detectRadius);
		undetectRadius = cdata.undetectRadius.Evaluate(minLevel, maxLevel, level, undetectRadius);
		PickupAnimRate = cdata.PickupAnimRate.Evaluate(minLevel, maxLevel, level, PickupAnimRate);
		ThrowAnimRate = cdata.ThrowAnimRate.Evaluate(minLevel, maxLevel, level, ThrowAnimRate);
		ThrowSpeed = cdata.ThrowSpeed.Evaluate(minLevel, maxLevel, level, ThrowSpeed);
		spitSpeed = cdata.SpitSpeed.Evaluate(minLevel, maxLevel, level, spitSpeed);
	}
	
	/// <summary>
	/// Reads the slot without a bounds check; with the single-slot array that SetTarget creates,
	/// only index 0 has an entry.
	/// </summary>
	public GameObject GetTarget(int i)
	{
		if (targets!=null)
		 return targets[i].target;
		return null;
	}
	
	/// <summary>
	/// Indices outside 0..1 are ignored. The first call allocates the array, and a new target
	/// resets the cached half extents to 0 so getDistFromTarget measures its collider again.
	/// </summary>
	public void SetTarget(int i, GameObject gob)
	{
		if (i<0 || i>1)
		 return;
		
		
		if (targets == null)
		{
			targets = new TargetObj[1];
			targets[0] = new TargetObj();
		}
		
		if (gob)
		{
			targets[i].target = gob;
			// A target without a CarControl gets null here, and TargetIsDead then falls back to
			// testing whether the object exists.
			targets[i].targetCar = targets[i].target.GetComponent<CarControl>();
			targets[i].targetHalfWidth = 0;
			targets[i].targetHalfLength = 0;
		}
		else
		{
			// Clearing the target leaves targetCar and the measured extents in place; only the
			// object reference is dropped.
			targets[i].target = null;
		}
	}
	
	
	/// <summary>
	/// Only true is accepted (asserted). Collecting turns the character into a pickup:
	/// untargetable, immune to damage, and its collider becomes a trigger so the car passes through
	/// it.
	/// </summary>
	public void SetIsCollected(bool b)
	{
		L.Assert(b == true, "Only can set to COLLECT for right now.. TODO!");
		isCollectedRatherThanKilled = b;
		CanBeAutoTargetted = !b;
		invincible = b;
		if (!collider.isTrigger)
		{
			collider.isTrigger = true;
		}
	}
	
	/// <summary>
	/// Plays the collect effect at the current position and destroys the character with on-destroy
	/// callbacks forced on, whatever DoOnDestroyCallBacks held.
	/// </summary>
	public void OnCollectedByPlayer(CarControl carControl)
	{
		// Instantiate FX
		GameObject.Instantiate(CommonPrefabsScript.get().CollectCharacterFX, 
			                       transform.position, 
			                       Quaternion.identity);
		DestroyCharacter(true);
	}
	
	public Vector3 lastPosition { get; private set; }
	
	public void Start()
	{
		// Soldiers pick their own target; every other type starts out chasing the player.
		CharacterSoldier charSoldier = this as CharacterSoldier;
		if ( charSoldier == null )
		{
			Target = GameManagerScript.get().player;
		}
		
		// Random per-instance walk speed factor, drawn once here and not re-rolled by Restore.
		m_walkSpeedRandomMag = UnityEngine.Random.Range(0.5f, 2.0f);
	
		// A non-zero UVOffset shifts the main texture on the Root_BindSkeleton child to give
		// visual variety; .material makes a per-renderer copy.
		if (UVOffset.sqrMagnitude > 0)
		{
			GameObject bindSkeleton = GenUtil.findChild(gameObject, "Root_BindSkeleton", false);
			if(bindSkeleton)
			{	
				bindSkeleton.renderer.material.SetTextureOffset("_MainTex", new Vector2(UVOffset.x, UVOffset.y));
			}
		}
	}
	
	
	protected
	void Update()
	{
		// Skips all per-frame work while time is stopped, so timed damage and sound events do not
		// advance when paused.
		if(Time.deltaTime <= 0.0f)
		{
			return;
		}
		// Refreshed every frame so lastDistFromTarget and lastOnSideOfCar are current for
		// behaviours.
		getDistFromTarget();
		
		if (extraMovement != null)
		{
			if ((extraMovement.timer += Time.deltaTime) >= extraMovement.time)
			{
				extraMovement = null;
			}
		}
		
		if (takeConstantDamageTimer > 0)
		{
			if (takeConstantDamage > 0)
			{
				// takeConstantDamage is a per-second rate, e.g. 10 over 0.05 s deals 0.5.
				TakeDamage(takeConstantDamage * Time.deltaTime, takeConstantDamageInfo);
			}
			takeConstantDamageTimer = Mathf.Max(takeConstantDamageTimer - Time.deltaTime, 0);
			if (takeConstantDamageTimer <= 0)
			{
				// When the timer runs out, burning is switched off only if the damage source was
				// flames; the rate itself stays set.
				if (isBurning() && takeConstantDamageInfo != null && takeConstantDamageInfo.isFlames)
				{
					SetBurning(false);
				}
			}
		}
		
		if ( isUsingFlipBookAnim && flipBookAnimPlayer != null )
		{
			flipBookAnimPlayer.Update();
		}

		// Fires the sound of a listener event when the playhead crosses its time this frame. A
		// loop is detected when time drops below last frame's; time is then lifted by one length.
		// For example, with length 2 and last time 1.9, a new time of 0.1 becomes 2.1, so an event
		// at 1.95 still fires. Only the first matching event per frame plays because of the break.
		if ( currentAnimListener >= 0 )
		{
			float time = animTime % animLength;
			
			// -1 is the marker PlayAnim sets when a listener starts; the first frame only records
			// the time so no event fires for the start position.
			if ( lastAnimTime == -1 )
			{
				lastAnimTime = time;
			}
			else
			{
				bool justLooped = time < lastAnimTime;
				
				if ( justLooped )
				{
					// Simplifies comparison
					time += animLength; 
				}
				
				AnimListener animListener = animListeners[currentAnimListener];
				foreach ( AnimListener.Event ev in animListener.events )
				{
					if ( (lastAnimTime < ev.time) && (time >= ev.time) )
					{
						soundThemePlayer.PlaySoundEvent( ev.sound );
						break;
					}
				}
				
				if ( justLooped )
				{
					// Store the wrapped time again so the next frame's comparison starts from the
					// true playhead.
					time -= animLength; 
				}
				
				lastAnimTime = time;
			}
		}
		
		// Recorded after all per-frame work, so other scripts reading it in their Update may see
		// this or the previous frame's position depending on execution order.
		lastPosition = transform.position;
	}
	/// <summary>
	/// Seconds until timed damage stops: whichever comes first of health reaching zero or the timer
	/// ending. Health 30, rate 10/s and timer 5 give min(3, 5) = 3. Infinity means no timed damage.
	/// </summary>
	public float ConstantDamageTimeLeft()
	{
		if (!IsTakingConstantDamage())
		{
			return float.PositiveInfinity;
		}
		float t1 = Mathf.Max(Health, 0) / takeConstantDamage;
		return Mathf.Min(t1, takeConstantDamageTimer);
	}

	public virtual void SetBurning(bool enable)
	{
	}
	
	public virtual bool isBurning()
	{
		return false;
	}
		
	/// <summary>
	/// Subclasses must assign characterType; None trips the assert but is still returned.
	/// </summary>
	public ECharacterType GetCharacterType()
	{
		L.Assert(characterType != ECharacterType.None, "Character type set to None, FIX!!!");
		return characterType;
	}
	
	public void DestroyCharacter()
	{
		DestroyCharacter(DoOnDestroyCallBacks);
	}

	/// <summary>
	/// The flag is stored on the character because OnGoInactive_private reads it later when
	/// deciding whether to run the callbacks. markedForDestroy is what OnDestroy checks, so
	/// characters must be removed through this method rather than by Object.Destroy directly.
	/// </summary>
	public void DestroyCharacter(bool doOnDestroyCallBacks)
	{
		DoOnDestroyCallBacks = doOnDestroyCallBacks;
		if ( CharacterManagerScript.get() )
		{
			CharacterManagerScript.get().DestroyCharacter(this);
		}
		markedForDestroy = true;
	}
	
	/// <summary>
	/// Unity destruction that did not go through DestroyCharacter is reported by the assert unless
	/// the game manager is guarding OnDestroy.
	/// </summary>
	public void OnDestroy()
	{
		if (!GameManagerScript.AreWeGuardingOnDestroy())
		{
			L.Assert(markedForDestroy, "ERROR: Improper Destroy of Zombie, this WILL break stuff!!");
		}
	}

	public virtual bool CanBePooled()
	{
		return canBePooled;
	}

	/// <summary>
	/// Teardown run when the character leaves play, pooled or destroyed, in this order: stop the
	/// behaviour when pooling, per-character then global destroy callbacks, the spawner, then an
	/// owner that is an EnemyTrickleScript or GroupSpawnerBase. The collider is disabled before the
	/// subclass OnGoInactive hook runs; Restore re-enables it.
	/// </summary>
	public void OnGoInactive_private(bool isBeingPooled)
	{
		L.Assert(!GameManagerScript.AreWeGuardingOnDestroy(), "Guarding OnDestroy()?  This can't be true...");
		
		if ( isBeingPooled && m_behManager )
		{
			m_behManager.StopCurrentBehavior();
		}
		
		if ( DoOnDestroyCallBacks )
		{
			if ( m_onDestroyCB != null )
				m_onDestroyCB(this);
			
			if ( CharacterManagerScript.get() && CharacterManagerScript.get().m_onAnyCharacterDestroyedCB != null )
				CharacterManagerScript.get().m_onAnyCharacterDestroyedCB(this);
		}
		
		// Wave manager, EnemyTrickle manager, group spawners, etc...
		if ( spawner != null )
		{
			spawner.OnCharacterGoInactive(this);
		}

		// Owner types other than the two checked below receive no notification here; a
		// WaveManagerScript is told through the spawner field.
		if (owner)
		{	
			EnemyTrickleScript enemyTrickle = owner as EnemyTrickleScript;
			if (enemyTrickle != null)
			{
				enemyTrickle.OnCharacterGoInactive(this);
			}
			else
			{	
				GroupSpawnerBase groupSpawner = owner as GroupSpawnerBase;
				if (groupSpawner != null)
				{
					groupSpawner.OnCharacterGoInactive(this);
				}
			}
		}
		
		gameObject.collider.enabled = false;
		OnGoInactive();
	}

	public virtual void OnGoInactive()
	{
	}

	/// <summary>
	/// Returns a pooled character to a fresh state: clears spawner links, flags, timed damage,
	/// callbacks and collection, refills health, re-enables the collider, retargets the player and
	/// then calls the OnRestore hook. Zero cross-fade on idle makes it play immediately.
	/// </summary>
	public void Restore()
	{
		PlayAnim("idle", new MathUtil.TriBool(true), 0.0f);

		markedForDestroy = false;
		ResetHealthAndDamage();
		spawner = null;
		owner = null;
		spawnerCanDeleteUs = true;
		seeker = null;
		DoOnDestroyCallBacks = true;
		DropStuffOnDeath = true;
		Run = false;
		m_lastBatonUpdateTime = Time.time;
		m_walkSpeedMag = 1.0f;
		// Only the centre of StayInBounds is reset; its size is left unchanged.
		StayInBounds.center = Vector3.zero;
		stayInRadius = null;
		invincible = false;
		playerExplodeCanJibMe = true;
		takeConstantDamage = 0;
		takeConstantDamageInfo = null;
		AvoidZombiesMoveDir = Vector3.zero;
		m_collisionCharacters = null;
		isLaunching = false;
		CanBeAutoTargetted = true;
		isCollectedRatherThanKilled = false;
		m_currentAnimName = "";
		m_currentAnimState = null;
		m_onDestroyCB = null;
		killedByCarHit = false;
		killedByCarHit_EBrakeSlide = false;
		isUsingFlipBookAnim = false;
		
		gameObject.collider.enabled = true;
		Target = GameManagerScript.get().player;
		OnRestore();
	}
	
	public virtual void OnRestore()
	{

	}

	/// <summary>
	/// Trickle reuse only refills health and damage; none of the other state Restore clears is
	/// touched.
	/// </summary>
	public virtual void OnTrickleRecycled()
	{
		ResetHealthAndDamage();
	}

	/// <summary>
	/// Every overload ends in the virtual two-argument form, so subclasses only override that one.
	/// </summary>
	public void TakeDamage( float damage )
	{
		TakeDamage( damage, null );
	}

	// Old style damage calls -- deprecate at some point
	public void TakeDamage( float damage, GameObject other, Vector3 momentum, Vector3 angularMomentum, DamageInfo damageInfo )
	{
		TakeDamage(damage, damageInfo);
	}

	/// <summary>
	/// Invincible characters ignore damage entirely, and their behaviour is not notified. OnKilled
	/// fires once, on the hit that takes health from above zero to zero or below, with health
	/// clamped to 0; later hits only reach the behaviour.
	/// </summary>
	public virtual void TakeDamage( float damage, DamageInfo info )
	{
		if ( this.invincible )
			return;

		if (Health > 0)
		{
			Health -= damage;
			if (Health <= 0)
			{
				Health = Mathf.Max(0, Health);
				OnKilled(info);
			}
		}

		if (m_behManager && m_behManager.GetCurrentBehavior())
		{
			m_behManager.GetCurrentBehavior().OnTakeDamage( damage, info );
		}
	}
	
	/// <summary>
	/// Flipbook characters report the spawned flipbook's visibility; without a skinned renderer the
	/// character counts as invisible.
	/// </summary>
	public bool IsVisible()
	{
		if ( isUsingFlipBookAnim )
		{
			return flipBookAnimPlayer.IsVisible();
		}
		
		return m_renderer ? m_renderer.isVisible : false;
	}

	public virtual void OnSolidHit( CarControl car, bool goingFast )
	{
	}
	
	public virtual void OnAttackHitTarget()
	{
	}

	/// <summary>
	/// Clamped to [0, HealthStart]; reaching 0 this way makes IsDead true without calling OnKilled.
	/// </summary>
	public virtual void SetHealth( float health )
	{
		Health = Mathf.Clamp( health, 0.0f, HealthStart );
	}

	public virtual bool IsDead()
	{
		return Health <= 0;
	}
	
	/// <summary>
	/// Fast devices and the Behemoth and Taratula types always get full turning and movement; all
	/// other cases take the optimised path.
	/// </summary>
	public bool ShouldDoOptimisedTurningAndMovement()
	{
		GenUtil.EPerformanceType performanceType = GenUtil.GetPerformanceType();
		
		if (performanceType == GenUtil.EPerformanceType.FAST)
		{ return false; }
		
		ECharacterType charType = GetCharacterType();
		if (charType == ECharacterType.Behemoth ||
			charType == ECharacterType.Taratula)
		{ return false; }
		
		return true;
	}
	
	/// <summary>
	/// With a car target the car's own death state decides; otherwise the target counts as dead
	/// once the object is gone or unset.
	/// </summary>
	public virtual bool TargetIsDead()
	{
		CarControl carControl = TargetCar;
		if (carControl)
		{
			return carControl.IsDead();
		}
		return ! Target;
	}

	/// <summary>
	/// Destroys first, then plays the death sounds; with pooling the sound player is still attached
	/// at that point.
	/// </summary>
	public virtual void OnKilled(DamageInfo info)
	{
		DestroyCharacter();
		soundThemePlayer.PlaySoundEvent("death");
		soundThemePlayer.PlaySoundEvent("death_emote");
	}

	/// <summary>
	/// Runs the behaviour's baton step, then collects nearby characters and sums a push away from
	/// each one that overlaps this one.
	/// </summary>
	public virtual void BatonUpdate()
	{
		if ( m_behManager )
		{
			m_behManager.BatonUpdate();
		}
		
		if ( s_doZombieChecks )
		{
			Vector3 pos = transform.position;
			m_collisionCharacters = new List<Character>();
			
			// Search radius grows with time since the last baton update, 4.5 per second plus 2,
			// capped at 4. After 0.2 s it is 0.9 + 2 = 2.9; after 0.5 s, 4.25 is cut to 4.
			float batonUpdateRadius = 3 * (Time.time - m_lastBatonUpdateTime) * 1.5f;
			
			batonUpdateRadius += 2.0f;
			if (batonUpdateRadius > 4.0f)
			{
				batonUpdateRadius = 4.0f;
			}

			// Only colliders on this fixed layer mask are considered, and only those that carry a
			// Character other than this one.
			Collider[] hitColliders = Physics.OverlapSphere(pos, batonUpdateRadius, 1024);
			foreach (Collider iterCollider in hitColliders)
			{
				Character otherCharacter = iterCollider.gameObject.GetComponent<Character>();
				if ( otherCharacter && otherCharacter != this )
				{
					m_collisionCharacters.Add( otherCharacter );
				}
			}
			
			AvoidZombiesMoveDir = Vector3.zero;
			
			for ( int z = m_collisionCharacters.Count, i=0; i!=z; ++i )
			{
				Character zomb = m_collisionCharacters[i];
				if ( !zomb )
					continue;
				
				Vector3 targetVec = zomb.transform.position - pos;
				
				// Ignore height!  This is a barrier for x/z only
				targetVec.y = 0;
				
				float zombDist = targetVec.magnitude;
				// Pushes apart on the ground plane in proportion to overlap. Radii 0.5 and 0.5 at
				// distance 0.4 give (1.0 - 0.4) / 1.0 = 0.6 along the direction away from the
				// other character. Exactly coincident characters are pushed along -x.
				float targetVecMag = CollisionRadius + zomb.CollisionRadius;
				if ( zombDist < targetVecMag )
				{
					if (targetVec == Vector3.zero)
					{
						targetVec.x = 1f;
					}
					AvoidZombiesMoveDir += -targetVec.normalized * (targetVecMag - zombDist ) / targetVecMag;
				}
			}
		}
		
		// The clock is stamped after the search, so the next radius reflects only the gap between
		// baton updates.
		m_lastBatonUpdateTime = Time.time;
	}
	
	#region Animation
	//=====================================================================================
	// ANIMATION
	
	public
	bool IsAnimDone()
	{
		// An animation counts as done at 95% of its length, so callers can blend out before the
		// last frame; with no animation at all it is always done.
		if ( isUsingFlipBookAnim )
		{
			return flipBookAnimPlayer.normalizedTime >= 0.95f;
		}
		
		if ( m_currentAnimState )
		{
			return (m_currentAnimState.normalizedTime >= 0.95f || !m_currentAnimState.enabled);
		}
		return true;
	}
	
	/// <summary>
	/// Legacy animation state takes precedence; the flipbook is used only when no state is current,
	/// and 0 is returned when neither exists.
	/// </summary>
	public float	animTime
	{
		get 
		{ 
			if ( m_currentAnimState )
			{
				return m_currentAnimState.time;
			}
			else if ( isUsingFlipBookAnim )
			{
				return flipBookAnimPlayer.time;
			}
			return 0.0f;
		}
		
		set 
		{
			if ( m_currentAnimState )
			{
				m_currentAnimState.time = value;
			}
			else if ( isUsingFlipBookAnim )
			{
				flipBookAnimPlayer.time = value;
			}
		}
	}

	public float	normalizedAnimTime
	{
		get
		{
			if ( m_currentAnimState )
			{
				return m_currentAnimState.normalizedTime;
			}
			else if ( isUsingFlipBookAnim )
			{
				return flipBookAnimPlayer.normalizedTime;
			}
			return 0.0f;
		}
		
		set
		{
			if ( m_currentAnimState )
			{
				m_currentAnimState.normalizedTime = value;
			}
			else if ( isUsingFlipBookAnim )
			{
				flipBookAnimPlayer.normalizedTime = value;
			}
		}
	}
	
	/// <summary>
	/// Read-only; the sound listener in Update takes this value modulo, so a zero length there
	/// gives NaN and no event fires.
	/// </summary>
	public float	animLength
	{
		get
		{
			if ( m_currentAnimState )
			{
				return m_currentAnimState.length;
			}
			else if ( isUsingFlipBookAnim )
			{
				return flipBookAnimPlayer.animLength;
			}
			return 0.0f;
		}
	}

	public float	animSpeed
	{
		get
		{
			if ( m_currentAnimState )
			{
				return m_currentAnimState.speed;
			}
			else if ( isUsingFlipBookAnim )
			{
				return flipBookAnimPlayer.rate;
			}
			return 0.0f;
		}
		
		set
		{
			if ( m_currentAnimState )
			{
				m_currentAnimState.speed = value;
			}
			else if ( isUsingFlipBookAnim )
			{
				flipBookAnimPlayer.rate = value;
			}
		}
	}
	
	/// <summary>
	/// Keeps the inspector array, the full set and the player in step; call it after Awake, once
	/// the player exists.
	/// </summary>
	public void SetFlipBookAnims( FlipBookAnimManager.FlipBookAnims anims )
	{
		flipBookAnims = anims.anims;
		flipBookAnims_ = anims;
		flipBookAnimPlayer.SetFlipBookAnims( anims );
	}

	/// <summary>
	/// Default loop leaves the clip's wrap mode unchanged, and -1 selects the 0.5 s default
	/// cross-fade.
	/// </summary>
	public UnityEngine.AnimationState PlayAnim( string name )
	{
		return PlayAnim( name, default(MathUtil.TriBool), -1f );
	}

	public UnityEngine.AnimationState	PlayAnim( string name, MathUtil.TriBool loop )
	{
		return PlayAnim(name, loop, -1f);
	}
	
	/// <summary>
	/// Plays a clip by name on the legacy Animation component or, when the character has none, on
	/// the flipbook player, and hooks up any sound listener for that name. Asking for the clip
	/// already playing returns null and does not restart it. A cross-fade of -1 means 0.5 s and 0
	/// or less plays at once; an unset loop keeps the clip's wrap mode.
	/// </summary>
	public UnityEngine.AnimationState PlayAnim( string name, MathUtil.TriBool loop, float crossFadeTime )
	{
		currentAnimListener = -1;
		
		if ( !gameObject)
			return null;
		
		if ( name == m_currentAnimName )
		{
			return null;
		}
		
		// Behemoths also play a sound event named after each animation.
		if ( this is ZombieBehemoth )
		{
			soundThemePlayer.PlaySoundEvent( name );
		}
		
		UnityEngine.AnimationState animState = null;
		// True when no Animation component was found; in that case the flipbook path is used and
		// the skinned mesh is hidden.
		bool	validAnims = !m_animations;
		if ( validAnims ) // do we have animations? if not set flipbook
		{
			if ( !isUsingFlipBookAnim )
			{
				isUsingFlipBookAnim = true;
				m_currentAnimState = null;
				if ( m_renderer )
				{
					m_renderer.enabled = false;
				}
			}
		}
		else if ( !validAnims && isUsingFlipBookAnim )
		{
			// switching from flipbook to anims (used for debug selecting)
			isUsingFlipBookAnim = false;
			flipBookAnimPlayer.Hide();
			if ( m_renderer )
			{
				m_renderer.enabled = true;
			}
		}

		if ( isUsingFlipBookAnim )
		{
			flipBookAnimPlayer.PlayAnim( name, loop );
			flipBookAnimPlayer.rate = 1.0f;
		}
		else if ( m_animations )
		{
			animState = m_animations[name];
			// A missing clip, or zombie animations disabled globally, leaves the previous state
			// current while the name below is still updated.
			if ( animState && ZombieBase.s_enableZombieAnims )
			{
				if ( crossFadeTime == -1.0f )
					crossFadeTime = 0.5f;
				
				if ( crossFadeTime > 0.0f )
				{
					m_animations.CrossFade( name, crossFadeTime );
				}
				else
				{
					m_animations.Play( name );
				}
				
				if ( loop.IsSet() )
				{
					if ( loop )
					{
						animState.wrapMode = WrapMode.Loop;
					}
					else
					{
						animState.wrapMode = WrapMode.ClampForever;
					}
				}
				animState.normalizedSpeed = 1f;
				m_currentAnimState = animState;
			}
		}
		
		// Recorded even if nothing played, so a repeat request for the same name is ignored.
		m_currentAnimName = name;
		
		// Only the first listener with a matching name is used; lastAnimTime -1 tells Update to
		// record the start time before firing anything.
		if ( animListeners != null )
		{
			for ( int i = 0; i < animListeners.Count; ++i )
			{
				if ( animListeners[i].animName == name )
				{
					currentAnimListener = i;
					lastAnimTime = -1;
					break;
				}
			}
		}
		
		return animState;
	}
	
	
	/// <summary>
	/// Index into animListeners for the playing animation, or -1 for none; PlayAnim sets it and
	/// Update reads it.
	/// </summary>
	private int currentAnimListener = -1;
	[NonSerialized] public float lastAnimTime;
	public List<AnimListener> animListeners = new List<AnimListener>();
	
	/// <summary>
	/// Sound events keyed to an animation by name; each event time is in seconds within one loop of
	/// that animation.
	/// </summary>
	public class AnimListener
	{
		public string animName;
		public List<Event> events;
		
		public class Event
		{
			public float time;
			public string sound;
		}
	}
	
	//=====================================================================================
	// API 

	public float getDistFromTarget()
	{
		if ( Target == null )
		{
			// With no target the large sentinel is returned and the cached slot values are left as
			// they were.
			return 10000.0f;
		}
		
		for (int i=0; i<targets.Length; i++)
		{
			// Extents are measured once per target; a collider that is not a capsule, box or
			// sphere leaves them at 0, so measuring is retried every call.
			if (targets[i].targetHalfWidth == 0)
			{
				Collider collider = Target.GetComponentInChildren<Collider>();
				CapsuleCollider cc;
				if ((cc = collider as CapsuleCollider)!=null)
				{
					targets[i].targetHalfWidth = cc.radius * collider.gameObject.transform.localScale.x;
					targets[i].targetHalfLength = (cc.height / 2.0f) * collider.gameObject.transform.localScale.y;
				}
				else
				{
					//must be a boxcollider
					BoxCollider bc;
					if ((bc = collider as BoxCollider)!=null)
					{
						targets[i].targetHalfWidth = bc.extents.x * collider.gameObject.transform.localScale.x ;
						targets[i].targetHalfLength = bc.extents.z * collider.gameObject.transform.localScale.z;
					}
					else
					{
						// sphere collider prob.
						SphereCollider sc;
						if ((sc = collider as SphereCollider)!=null)
						{
							targets[i].targetHalfWidth = sc.radius * collider.gameObject.transform.localScale.x ;
							targets[i].targetHalfLength = sc.radius * collider.gameObject.transform.localScale.x ;
						}
					}
				}
			}
			
			// Each slot is measured against Target, the slot 0 object, using the target's forward
			// and right axes.
			Vector3 disVec = transform.position - Target.transform.position;
			float distTar = Vector3.Dot(disVec, Target.transform.forward);
		
			if (distTar > 0)
			{
				targets[i].lastOnSideOfCar = ESideOfCar.FRONT;
			}
			else
			{
				distTar = -distTar;
				targets[i].lastOnSideOfCar = ESideOfCar.BACK;
			}
		
			distTar -= targets[i].targetHalfLength;
	
			float distNor = Vector3.Dot(disVec, Target.transform.right);
		
			if (distNor>0)
			{
				distNor -= targets[i].targetHalfWidth;
				
				if (distTar > distNor)
				{
					targets[i].lastDistFromTarget = distTar;
				}
				else
				{
					targets[i].lastDistFromTarget = distNor;
					targets[i].lastOnSideOfCar = ESideOfCar.RIGHT;
				}
			}
			else
			{
				distNor = -distNor - targets[i].targetHalfWidth;
				
				if (distTar > distNor)
				{
					targets[i].lastDistFromTarget = distTar;
				}
				else
				{
					targets[i].lastDistFromTarget = distNor;
					targets[i].lastOnSideOfCar = ESideOfCar.LEFT;
				}
			}
		
			// Subtracting this character's radius makes 0 mean touching; overlap goes negative.
			targets[i].lastDistFromTarget -= CollisionRadius;
		}
		
		return lastDistFromTarget;
	}

	//=====================================================================================	
	// Rim Color Stuff -- belongs elsewhere, but good enough for now
	static Color[] RimColors = {
		new Color(0.9f, 0.9f, 0.0f, 1),   // yellow
		new Color(0.9f, 0.45f, 0.0f, 1),   // orange
		new Color(0.9f, 0.0f, 0.0f, 1),     // red
	};
	
	/// <summary>
	/// Body fill greys paired with RimColors, darker for stronger enemies.
	/// </summary>
	static Color[] FillColors = {
		new Color(0.8f, 0.8f, 0.8f, 1),
		new Color(0.65f, 0.65f, 0.65f, 1),
		new Color(0.5f, 0.5f, 0.5f, 1),
	};
	
	/// <summary>
	/// Per-type defaults for enemies not above the player; CharacterColorTable picks one entry.
	/// </summary>
	static Color[] DefaultRimColors = {
		new Color(0.125f, 0.5f, 0.0f, 1),
		new Color(0.0f, 0.5f, 0.486f, 1),
		new Color(0.0f, 0.5f, 0.784f, 1),
		new Color(0.0f, 0.0f, 0.0f, 1),
	};
	
	static Color[] DefaultFillColors = {
		new Color(1.0f, 1.0f, 1.0f, 1),
		new Color(1.0f, 1.0f, 1.0f, 1),
		new Color(1.0f, 1.0f, 1.0f, 1),
		new Color(1.0f, 1.0f, 1.0f, 1),
	};
	
	/// <summary>
	/// Maps the int value of characterType, None through Taratula, to an index into the default rim
	/// and fill tables; Any and Random lie beyond its length and take the warning branch.
	/// </summary>
	static int[] CharacterColorTable = { 3, 0, 0, 2, 0, 0, 1, 3, 3, 3, 3, 3 };
	
	//----------------------------------------------------
	static public float RimShaderLevelDiffMin = 0.5f; 
	/// <summary>
	/// Gear score gaps, after the divisor, at which the rim colour ramp starts and saturates.
	/// </summary>
	static public float RimShaderLevelDiffMax = 2.5f;
	
	/// <summary>
	/// Linear blend along a colour ramp with pos in 0..1, clamped at the ends. With three colours
	/// and pos 0.25, 0.25 * 2 = 0.5, so the result lies halfway between colors[0] and colors[1].
	/// </summary>
	Color TweenColor(Color[] colors, float pos)
	{
		if (pos >= 1.0f) return colors[colors.Length-1];
		if (pos <= 0.0f) return colors[0];
		
		int msbIndex = (int)(pos * (colors.Length - 1));
		float lsbMag = pos * (colors.Length - 1) - msbIndex;
		
		return colors[msbIndex] + (colors[msbIndex+1] - colors[msbIndex]) * lsbMag;
	}
	
	/// <summary>
	/// Colours the first renderer whose material has _RimColor according to how far this enemy's
	/// gear score exceeds the player's, scaled by a divisor curve. Without a player car or such a
	/// renderer nothing changes.
	/// </summary>
	void SetRimShaderLevel()
	{
		if ( CarControl.get() == null )
		{
			return;
		}
		
		float levelDiff = gearScore - CarControl.get().GetGearScore();
		
		levelDiff /= GameData.GenericGameData.gearScorePlayerEnemyDivisor.Evaluate(CarControl.get().GetGearScore());

		Renderer rendererWithProperties = null;
		foreach ( Renderer rend in gameObject.GetComponentsInChildren<Renderer>() )
		{
			if ( rend.material.HasProperty("_RimColor") )
			{
				rendererWithProperties = rend;
				break;
			}
		}
		if ( rendererWithProperties == null )
		{
			return;
		}
		
		// Between 0.5 and the midpoint 1.5 the rim is yellow, from 1.5 up to 2.5 orange, at 2.5 or
		// more red; e.g. a scaled gap of 2.0 gives orange.
		if (levelDiff >= RimShaderLevelDiffMin)
		{
			Color rimColor;
			if (levelDiff >= RimShaderLevelDiffMax)
			{
				rimColor = RimColors[RimColors.Length-1];
			}
			else if (levelDiff >= (RimShaderLevelDiffMin + RimShaderLevelDiffMax) / 2.0f)
			{
				rimColor = RimColors[1];
			}
			else
			{
				rimColor = RimColors[0];
			}

			rendererWithProperties.material.SetColor("_RimColor", rimColor);
			
			
			int coloridx = (int)MathUtil.ClampScale(levelDiff, RimShaderLevelDiffMin, RimShaderLevelDiffMax, 0, RimColors.Length - 1);
			// coloridx is truncated to a whole number, so colorf is only 0, 0.5 or 1. A value of
			// 0.5 gives FillColors[1], a 0.65 grey.
			float colorf = (float)coloridx / (float)(RimColors.Length - 1);
						
			rendererWithProperties.material.SetColor("_Color", TweenColor(FillColors, colorf));
		}
		else
		{
			// Weaker or equal enemies get their type's default colours instead of a threat tint.
			if ((int)characterType >= 0 && (int)characterType < CharacterColorTable.Length)
			{
				rendererWithProperties.material.SetColor("_RimColor", DefaultRimColors[CharacterColorTable[(int)characterType]]);
				rendererWithProperties.material.SetColor("_Color", DefaultFillColors[CharacterColorTable[(int)characterType]]);
			}
			else
			{
				Debug.LogWarning("WARNING: character type " + characterType + " has no corresponding rim color lookup");
				rendererWithProperties.material.SetColor("_RimColor", Color.black);
				rendererWithProperties.material.SetColor("_Color", Color.white);
			}
		}
	}

	/// <summary>
	/// Folder handed to the flipbook player in Awake; changing it later does not affect that
	/// player.
	/// </summary>
	public string flipBookAnimsRootFolder = "Dynamic/Flipbooks/Characters/FOLDER";

	public FlipBookAnimManager.Player flipBookAnimPlayer { get; private set; }
	public bool isUsingFlipBookAnim { get; private set; }
	public DamageInfo.ESource meleeDamageSource;
	public FlipBookAnimManager.FlipBookAnim[] flipBookAnims;
	[NonSerialized] public FlipBookAnimManager.FlipBookAnims flipBookAnims_;

	public string flipBookMaterialFilename;
	public int numTextureVariations;
	private Material flipBookMaterial;
	
	/// <summary>
	/// Only acts once the flipbook player has spawned a renderer. The material is loaded once and
	/// cached. With N texture variations the name gets a suffix from _2 to _N, because Unity's
	/// integer Random.Range excludes its upper bound; e.g. N = 3 gives _2 or _3.
	/// </summary>
	public void LoadFlipBookMaterial()
	{
		if ( flipBookAnimPlayer.spawnedObjectRenderer )
		{
			if ( !flipBookMaterial )
			{
				string matName = flipBookMaterialFilename;
				if ( numTextureVariations > 0 )
				{
					matName += "_" + (2 + UnityEngine.Random.Range(0, numTextureVariations - 1));
				}
				
				flipBookMaterial = Resources.Load( matName ) as Material;
			}
			
			if ( flipBookMaterial )
			{
				flipBookAnimPlayer.spawnedObjectRenderer.sharedMaterial = flipBookMaterial;
			}
		}
	}
	
	/// <summary>
	/// Editor aid: a wire sphere whose colour shows which spawner type owns the character, drawn
	/// only for characters that have an owner.
	/// </summary>
	void OnDrawGizmos()
	{
		if ( owner != null )
		{
			if ( owner as GroupSpawner )
				Gizmos.color = Color.green;
			else if ( owner as EnemyTrickleScript )
				Gizmos.color = Color.yellow;
			else if ( owner as WaveManagerScript )
				Gizmos.color = Color.blue;
			else
				Gizmos.color = Color.black;
			
			Gizmos.DrawWireSphere( transform.position, 1.0f );
		}
	}
	#endregion
}
