/*
 * Drives the in-game heads-up display. Each frame, Update runs a fixed chain of steps that refresh
 * the meters, off-screen enemy arrows, world-anchored health bars, mission goals, the mission
 * timer, the queued message box, queued loot cards, the combo counter, the warning frame and touch
 * input. Other game code talks to it through static fields, which outlive any one HUD object, and
 * through the single live object held in Instance. Indicators and health bars are registered by
 * callers, then placed every frame by projecting their targets through the main camera into the
 * HUD camera's orthographic space.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class HUD : MonoBehaviour
{
	public delegate void OnMessageBoxDoneDelegate();
	/// <summary>
	/// Called for every message as it is put on screen, in addition to that message's own callback.
	/// </summary>
	public static OnMessageBoxDoneDelegate onAnyMessageDoneDelegate = null;
	
	/// <summary>
	/// One queued message: its text, already localized, the seconds to keep it up, and an optional
	/// callback run when it is shown.
	/// </summary>
	public class Message
	{
		public string text;
		public float time;
		public OnMessageBoxDoneDelegate onDoneDelegate;
	}
	
	public BriteviaMeter_Easer healthMeter;
	public BriteviaMeter_Easer XPMeter;
    public BriteviaText energyText;
    public BriteviaText distanceText;
    public BriteviaSprite navArrow;
    public BriteviaTweener messageBox;
    public BriteviaText messageText;
    public float distanceTextOffset = 50;
	public UnityEngine.GameObject screenEffectAnchor;
	/// <summary>
	/// Delay in seconds given to each card added through AddCard without the instant flag;
	/// UpdateCardQueue counts it down before showing the card.
	/// </summary>
	public float pickupEffectWait = 0;
	
	/// <summary>
	/// Slot 0 is used by UpdateTimer for the timer widget, and slots 1 and 2 by UpdateGoals for the
	/// two progressive goals. The array therefore needs at least three entries carrying a
	/// GoalWidget.
	/// </summary>
	public GameObject[] goals;
	
	/// <summary>
	/// Size, in viewport fractions, of the ellipse that off-screen arrows sit on. Its half-axes are
	/// arrowArea.x/2 and arrowArea.y/2, so the default (0.5, 0.5) gives a circle of radius 0.25
	/// around the screen centre.
	/// </summary>
	public Vector2 arrowArea = new Vector2(0.5f, 0.5f);
	
	public BriteviaSprite sideIndicatorArrow;
	/// <summary>
	/// Created lazily by AddSideEnemyIndicator and set back to null by ClearSideIndicatorArrows;
	/// null means there is nothing to update.
	/// </summary>
	List<SideIndicatorArrow> sideIndicatorArrows = null;
	public GameObject sideIndicatorHealth;
	
	public GameObject rectangularHealth;
	/// <summary>
	/// Created lazily by AddHealthBar and set back to null by ClearHealthBars; null means there is
	/// nothing to update.
	/// </summary>
	List<HealthBar> healthBars = null;
	
	public BriteviaWidget touchGroup;
	public BriteviaWidget tiltGroup;
    public BriteviaText comboText;
	public BriteviaText comboCurrencyText;
	public BriteviaText comboLabelText;
	/// <summary>
	/// Current pop scale of the combo group. PulseCombo raises it to between 1 and 2, and
	/// UpdateCombo shrinks it back to 1.
	/// </summary>
	private float comboScale = 1f;
    public BriteviaWidget comboGroup;
	public GameObject comboCurrencyGroup;
	public GameObject comboBurn;
	
	public GameObject healthEffect;
	public GameObject itemEffect;
	public GameObject ammoEffect;
	public GameObject currencyEffect;
	public GameObject levelUpEffect;
	public GameObject levelUpEffectLocalized;
	
	public BriteviaText lootCurrencyText;
	public NumberTicker lootCurrencyTicker;
	
	public LootCards lootCards;
	
	public BriteviaWidget warningFrame;
	/// <summary>
	/// Phase accumulator for the warning frame's sine pulse. It grows by the current pulse
	/// magnitude per second and is never reset.
	/// </summary>
	private float warningPulse;
	
	/// <summary>
	/// Forced onto the x and y scale of each control group's left_side and right_side children.
	/// </summary>
	private const float SMALL_SCREEN_BUTTON_SCALE = 1.7f;
	
	/// <summary>
	/// Seconds the current message stays up. Positive means a message is on screen;
	/// UpdateMessageBox waits for zero before pulling the next one from the queue.
	/// </summary>
	private static float messageTimer;
	/// <summary>
	/// First-in, first-out queue of pending messages. It is static so MessageBox can be called
	/// without a HUD reference, and OnDestroy empties it.
	/// </summary>
	private static List<Message> messages = new List<Message>();
    private static string lastMessage;
    
    /// <summary>
    /// Input state shared with gameplay code through the static properties below. touch is set by
    /// SetTouchOrTiltControlsVisible, while accelerating, reverse and steer are rewritten by
    /// UpdateInput on every unpaused frame.
    /// </summary>
    private static bool touch = true;
    private static bool accelerating = false;
    private static bool attacking = false; //we're shooting
	private static bool reverse = false;
	private static bool nuke = false; //we're blowing ourselves up?
	
	public static bool IsTouch   { get { return touch; } }
	public static bool IsAccelerating { get { return accelerating; } }
	public static bool IsAttacking    { get { return attacking; } }
	public static bool IsInReverse    { get { return reverse; } }
	public static bool IsNuking       { get { return nuke; } } 

	/// <summary>
	/// Health and energy are pushed in as fractions, with 1 meaning full; UpdateMeters and
	/// UpdateWarning read them each frame.
	/// </summary>
	private static float health = 1;
	public static float Health { set { health = value; } }
	private static float energy = 1;
	public static float Energy { set { energy = value; } }
    /// <summary>
    /// When false, UpdateMeters blanks the distance label.
    /// </summary>
    private static bool enableNavDistance = false;
    public static bool EnableNavDistance { set { enableNavDistance = value; } }
    /// <summary>
    /// timer is elapsed seconds, and timerEndTime is the goal plus one second. timerEndTime is
    /// NegativeInfinity when no timer exists, and -1 when EndTimer has asked UpdateTimer to hide
    /// it.
    /// </summary>
    private static float timer = 0;
	private static bool timerIsCountDown = true;
    private static float timerEndTime = float.NegativeInfinity;
	private static bool timerPaused = false;
	
	public static float Steer { get { return steer; } }
	private static float steer = 0; //if steering with accelerometer


	/// <summary>
	/// Health value last sent to the meter; UpdateMeters compares against it to detect any change
	/// and any gain.
	/// </summary>
	private static float lastHealth = 1.0f;

    /// <summary>
    /// Duration as passed to StartTimer after clamping to zero, without the extra second added to
    /// timerEndTime.
    /// </summary>
    private static float timerEndTime_Initial = 0;

	/// <summary>
	/// Buttons of whichever control group is active; left and right are only looked up for the
	/// touch group.
	/// </summary>
	private HudControlButton forwardButton;
	private HudControlButton reverseButton;
	private HudControlButton attackButton;
	private HudControlButton leftButton;
	private HudControlButton rightButton;
	
	/// <summary>
	/// addCombo records that AddCombo ran since the last pulse; specialCombo records that the count
	/// set a new maximum.
	/// </summary>
	bool addCombo = false;
	bool specialCombo = false;
	
	int comboCount = 0;
	int maxCombo = 0;
	int comboCurrency = 0;
	/// <summary>
	/// comboTimer is the time left before the count resets to 0; comboViewTimer is how long the
	/// combo display stays up.
	/// </summary>
	float comboTimer = 0;
	float comboViewTimer = 0;
	
	public delegate void OnTimerDone();
	/// <summary>
	/// Callback for the current timer. It runs once when a countdown reaches zero, and is replaced
	/// by StartTimer or dropped by EndTimer.
	/// </summary>
	private static OnTimerDone onTimerDone = null;
	
    public BriteviaText powerupText;
	public BriteviaWidget powerupIcon;
	public AnimationClip powerupTextAppear;
	
	/// <summary>
	/// One effect prefab per pickup category, indexed by the category's integer value. Its size
	/// comes from the enum's name count, so it lines up only while the enum values run from 0
	/// upward without gaps.
	/// </summary>
	public GameObject[] pickupEffects = new GameObject[ Enum.GetNames( typeof( Pickup.Category ) ).Length ];
	
	public enum SoundEvent
	{
		Message_Popup = 0
	};
	
	/// <summary>
	/// One audio event per SoundEvent value, indexed the same way as pickupEffects.
	/// </summary>
	public GUIAudio.AudioEvent[] soundEvents = new GUIAudio.AudioEvent[ Enum.GetNames( typeof( SoundEvent ) ).Length ];
	
	public static void PlaySound( SoundEvent soundEvent )
	{
		// Needs a live HUD, since the sound table is read from Instance.
		GUIAudio.PlayAudioEvent( HUD.Instance.soundEvents[ (int)soundEvent ] );
	}
	
    /// <summary>
    /// Debug toggles: "Stop Timer" freezes elapsed time, and "Timer TimeOut!" jumps a countdown to
    /// five seconds left, then switches itself off.
    /// </summary>
    private static DebugOptionBool s_stopTimer = new DebugOptionBool("HUD/Stop Timer", false, null, false, null, "timer");
    private static DebugOptionBool s_timeOut = new DebugOptionBool("HUD/Timer TimeOut!", false, null, false, null, "timeout");
		
	/// <summary>
	/// HUD-space camera, found on demand on a child carrying a BriteviaCamera. Its orthographic
	/// size converts viewport offsets into HUD positions.
	/// </summary>
	private Camera hudCamera = null;
	
	private static Vector3 lastScreenPos;
	
	/// <summary>
	/// Cached GoalWidget lookups, filled on first use by UpdateTimer and UpdateGoals.
	/// </summary>
	private GoalWidget timerWidget = null;
    private GoalWidget[] countBasedGoalWidget = new GoalWidget[2];

    private static HUD instance = null;
    public static HUD Instance { get { return instance; } }

    void Awake()
    {
        // A later HUD's Awake replaces this reference.
        instance = this;
    }
    
    void OnDestroy()
    {
		// The static queues outlive this object, so they are emptied here along with the spawned
		// indicators and bars. Instance is cleared so static callers stop reaching a destroyed
		// HUD.
		ClearSideIndicatorArrows();
		ClearHealthBars();
        cardQueue.Clear();
        HUD.messages.Clear();
        HUD.instance = null;
    }
    
	
	/// <summary>
	/// name may be a slash-separated path below the group, such as right_side/forward_touch;
	/// FindChild resolves it through nested children.
	/// </summary>
	private static HudControlButton GetGroupButton( BriteviaWidget groupWidget, string name )
	{
		return groupWidget.transform.FindChild( name ).GetComponent< HudControlButton >();
	}
	
	/// <summary>
	/// Does nothing when the child is missing, and leaves the z scale unchanged. It is applied on
	/// every call, whatever the screen size.
	/// </summary>
	private static void ScaleButtonGroupForSmallScreen( BriteviaWidget groupWidget, string subGroupName )
	{
		Transform buttonGroupTransform = groupWidget.transform.FindChild( subGroupName );
		if (buttonGroupTransform != null)
		{
			Vector3 scale = buttonGroupTransform.transform.localScale;
			scale.x = SMALL_SCREEN_BUTTON_SCALE;
			scale.y = SMALL_SCREEN_BUTTON_SCALE;
			buttonGroupTransform.transform.localScale = scale;
		}
	}
		
	/// <summary>
	/// Chooses touch or tilt controls from the profile. If the needed group is not in the scene, it
	/// is instantiated from the shared HUD prefab and placed where the other group sits; the other
	/// group is then destroyed. Only the touch group supplies left and right buttons.
	/// </summary>
	public void SetTouchOrTiltControlsVisible()
	{
		HUD.touch = (Profile.TiltControls == false);
		
		if( HUD.touch == true )
		{
			if( this.touchGroup == null )
			{
				GameObject touchGroupPrefab = CommonPrefabsScript.get().HudPrefab.transform.FindChild("touch_group").gameObject;
				GameObject touchGroupGameObject = (GameObject)GameObject.Instantiate(touchGroupPrefab);
				this.touchGroup = (BriteviaWidget)touchGroupGameObject.GetComponent<BriteviaWidget>();
				this.touchGroup.transform.parent = this.gameObject.transform;
				// The new group copies the other group's local position, so the other group must
				// still exist at this point.
				this.touchGroup.transform.localPosition = this.tiltGroup.transform.localPosition;
			}
			this.forwardButton = GetGroupButton( touchGroup, "right_side/forward_touch");
			this.reverseButton = GetGroupButton( touchGroup, "right_side/reverse_touch");
			this.leftButton    = GetGroupButton( touchGroup, "left_side/left_touch");
			this.rightButton   = GetGroupButton( touchGroup, "left_side/right_touch");
			this.touchGroup.Visible = true;
			this.tiltGroup.Visible = false;
			// A destroyed object compares equal to null in Unity, so a later call that switches
			// back goes through the instantiation branch.
			Destroy(this.tiltGroup.gameObject);
		}
		else
		{
			if( this.tiltGroup == null )
			{
				GameObject tiltGroupPrefab = CommonPrefabsScript.get().HudPrefab.transform.FindChild("tilt_group").gameObject;
				GameObject tiltGroupGameObject = (GameObject)GameObject.Instantiate(tiltGroupPrefab);
				this.tiltGroup = (BriteviaWidget)tiltGroupGameObject.GetComponent<BriteviaWidget>();
				this.tiltGroup.transform.parent = this.gameObject.transform;
				this.tiltGroup.transform.localPosition = this.touchGroup.transform.localPosition;
			}
			this.forwardButton = GetGroupButton( tiltGroup, "right_side/forward_tilt");
			this.reverseButton = GetGroupButton( tiltGroup, "left_side/reverse_tilt");
			this.forwardButton.Handler = HUD.Instance.gameObject;
			this.reverseButton.Handler = HUD.Instance.gameObject;
			this.tiltGroup.Visible = true;
			this.touchGroup.Visible = false;
			Destroy(this.touchGroup.gameObject);
		}
		
		BriteviaWidget groupWidget = HUD.touch == true ? this.touchGroup : this.tiltGroup;
		ScaleButtonGroupForSmallScreen( groupWidget, "left_side" );
		ScaleButtonGroupForSmallScreen( groupWidget, "right_side" );

	}
	
	public static void Reset()
	{
        // Returns the static input, health, energy and navigation-distance state to defaults. The
        // timer, the message queue and the touch flag are left as they are.
        accelerating = false;
        attacking = false;
        reverse = false;
		HUD.nuke = false;
		health = 1.0f;
		lastHealth = 1.0f;
		energy = 1.0f;
		steer = 0.0f;
        enableNavDistance = false;
	}
	
	public void Start()
	{
		HUD.health = 1.0f;
		lastHealth = 1.0f;
		// Snaps the XP meter without easing; for example, 250 XP of 1000 needed puts it at 0.25.
		if(	XPMeter ) { XPMeter.JumpTo( ( float ) Profile.XPThisLevel / ( float ) Profile.XPForNextLevel ); }
		SetTouchOrTiltControlsVisible();
        if (this.lootCards != null)
        {
            this.lootCards.HideCards();
        }
		
		// show existing loot
		for( int index = 0; index < Profile.LootCount; index++ )
		{
			string codename = Profile.GetLoot( index );
			CollectibleData collectibleData = GameData.Find<CollectibleData>( codename );
			if (collectibleData is CarData ||
				collectibleData is ItemData ||
				collectibleData is TreasureData )
			{
				// Cards for loot already owned are added with instant set, so they skip the pickup
				// delay.
				AddCard( collectibleData, true );
			}
		}
		
		// make sure arrows are hidden - they start visible so that they system is initialized in time
		foreach ( BriteviaWidget arrow in sideIndicatorArrow.gameObject.GetComponentsInChildren<BriteviaWidget>() )
		{
			arrow.Visible = false;
		}
		foreach ( BriteviaWidget w in sideIndicatorHealth.GetComponentsInChildren<BriteviaWidget>() )
		{
			w.Visible = false;
		}
		foreach ( BriteviaWidget w in rectangularHealth.GetComponentsInChildren<BriteviaWidget>() )
		{
			w.Visible = false;
		}
		
		// initialize goals
		
		foreach (GameObject g in goals)
		{
			g.GetComponent<GoalWidget>().captionText.Visible = false;
			g.GetComponent<GoalWidget>().valueText.Visible = false;
		}
        
        navArrow.Visible = false;
        distanceText.Visible = false;
        // Zero scale hides the combo group until PulseCombo starts a view timer.
        comboGroup.transform.localScale = Vector3.zero;

        // Cards show rarity icons by default; the game-data flag switches them to the owned item's
        // icon.
        this.lootCards.iconToDisplay = LootCards.Display.RarityIcon;
        if (GameData.GenericGameData.HUD_showActualLootIcons)
        {
            this.lootCards.iconToDisplay = LootCards.Display.OwnedIcon;
        }
	}
	
	// need this to make sure arrows are visible when screen changes
	public void OnShow( bool show )
	{
		if ( show && sideIndicatorArrows != null )
		{
			foreach ( SideIndicatorArrow arrow in sideIndicatorArrows )
			{
				arrow.ResetPulse();
			}
		}
	}
	
	public void OnMenu()
	{
		// prevent showing pause menu when we've already won - mission manager is supposed to block this anyway
		// but i feel queasy about this only the one spot to check it. 
		if ( MissionManagerScript.get().HaveWonTheGame() || MissionManagerScript.get().IsMissionEnding() )
		{
			return;
		}
		
		// show then immediately hide, so that state is properly set
		GameManagerScript.get().TryShowPauseMenu( true );
		GameManagerScript.get().TryShowPauseMenu( false );
	}
	
	public void OnPickup( Pickup.Category category, CollectibleData data )
	{
		// show cards for loot
		if ( data is ItemData || data is CarData || data is TreasureData )
		{
			AddCard( data );
		}
		else if ( data is TrinketData )
		{
			AddTrinket( data );
		}
			
		// show the proper particle effects.
		int iCategory = (int)category;
		
		// Category values outside the effect table log an error and return.
		if( iCategory < 0 || iCategory >= pickupEffects.Length )
		{
			L.LogError( "Invalid pickup effect category (" + category + ")" );
			return;
		}
		
		// A null slot means that category has no effect; particles are also skipped when the
		// performance manager turns them off.
		if( pickupEffects[ iCategory ] && PerfManagerScript.s_enableParticles )
		{
			var smiley = (GameObject)GameObject.Instantiate( pickupEffects[ iCategory ] );
			smiley.transform.parent = this.screenEffectAnchor.transform;
			smiley.transform.localPosition = Vector3.zero;
		}
	}
	
	// when level up occurs
	public void OnLevelUp( int newLevel )
	{
		// The plain effect is used for the enUS locale and the localized one for every other
		// locale. Nothing spawns if the chosen prefab is missing or particles are off.
		GameObject effect = null;
		if (BriteviaSettings.CurrentLocale == "enUS")
		{
			if (this.levelUpEffect != null && PerfManagerScript.s_enableParticles)
			{
				effect = (GameObject)GameObject.Instantiate(this.levelUpEffect);			
			}
		}
		else
		{
			if (this.levelUpEffectLocalized != null && PerfManagerScript.s_enableParticles)
			{
				effect = (GameObject)GameObject.Instantiate(this.levelUpEffectLocalized);
			}
		}
		
		if (effect != null)
		{
			effect.transform.parent = this.screenEffectAnchor.transform;
			effect.transform.localPosition = Vector3.zero;
		}
	}
	
	void Update()
	{
        // Runs each HUD step once per frame in a fixed order; UpdateWarning reads the timer after
        // UpdateTimer has advanced it this frame.
        UpdateMeters();
		UpdateArrow();
		UpdateSideEnemyIndicators();
		UpdateHealthBars();
        UpdateGoals();
        UpdateTimer();
        UpdateMessageBox();
        UpdateCardQueue();
        UpdateCombo();
        UpdateWarning();
		UpdateInput();
	}
	
	void UpdateArrow()
	{
		if (navArrow == null) return;
		
		Vector3 worldDir = Vector3.zero;
		
		if (worldDir == Vector3.zero)
		{
			if(navArrow.gameObject.active)
			{
				navArrow.gameObject.active = false; 
			}
			return;
		}
	}
	
	public void AddCard( CollectibleData data )
	{
		// Queues the card with the normal pickup delay.
		AddCard( data, false );
	}
	/// <summary>
	/// A loot card waiting to be shown, with its remaining delay in seconds.
	/// </summary>
	private class QueuedCard
	{
		public float timer;
		public CollectibleData data;
	};
	public void AddCard( CollectibleData data, bool instant )
	{
		if( lootCards == null )
		{
			L.LogError( "Invalid Loot Cards" );
			return;
		}
		
        // Only item, car and treasure data become cards; anything else is dropped silently. The
        // card is not shown here but by UpdateCardQueue once its timer runs out.
        if( !(data is ItemData) &&
            !(data is CarData) &&
            !(data is TreasureData) )
        {
            return;
        }
        QueuedCard queue = new QueuedCard();
        queue.timer = instant ? 0 : pickupEffectWait;
        queue.data = data;
        
        cardQueue.Add(queue);
    }

    public void AddTrinket(CollectibleData data)
    {
    }


    /// <summary>
    /// Static, and emptied in OnDestroy.
    /// </summary>
    private static List<QueuedCard> cardQueue = new List<QueuedCard>();
    /// <summary>
    /// Per-target indicator: a copy of the side-indicator health prefab. It sits over the target
    /// while the target is rendered and slides to an ellipse around the screen centre when it is
    /// not. It also carries its own position easing and pulse state.
    /// </summary>
    public class SideIndicatorArrow
    {
        public GameObject target;
        public Renderer targetRenderer;
        public BriteviaMeter healthMeter;
        public BriteviaWidget[] healthMeterWidgets;

		/// <summary>
		/// Easing state. When visibility flips, the meter moves from lerpLastPos, where it was last
		/// drawn, toward its new position as lerpTimer runs.
		/// </summary>
		public Vector3 lerpStartPos;
		public float lerpTimer = 0f;
		public Vector3 lerpLastPos = new Vector3();

        private float pulseStartTime = 0;
        private float pulseTimer = 0;
        private float pulseOnMag = 0;
        private float pulseOnMag_Last = 0;

        /// <summary>
        /// Undetermined until the first update, which lets the meter snap straight to its first
        /// position.
        /// </summary>
        public MathUtil.TriBool lastIsVisible = new MathUtil.TriBool();
        
        public void Pulse()
        {
            // Default pulse of two seconds: about one second of growth while more than a second
            // remains, then the fade-out.
            Pulse(2);
        }
        public void Pulse(float pulseTime)
        {
            // The start time sets the oscillation phase and is only taken when no pulse is
            // running. Repeated calls therefore extend the pulse without a jump in phase.
            if (pulseTimer == 0) pulseStartTime = Time.time;
            pulseTimer = pulseTime;
        }
        public void ResetPulse()
        {
            // Stops the pulse at once; OnShow calls this when the screen is shown again.
            pulseTimer = 0;
            pulseOnMag = 0;
        }

        public void Update()
        {
            // Must run every frame; UpdateSideEnemyIndicators calls it. pulseOnMag, held in 0..1,
            // ramps up at 6 per second while more than a second of pulse remains, then falls at 1
            // per second. Through ClampScale it drives a cosine scale pulse of 2.25 cycles per
            // second on the meter.
            pulseTimer -= Time.deltaTime;
            if (pulseTimer < 0) pulseTimer = 0;

            if (pulseTimer > 1f)
                pulseOnMag += Time.deltaTime * 6f;
            else
                pulseOnMag -= Time.deltaTime * 1f;
            pulseOnMag = Mathf.Clamp01(pulseOnMag);

            // The scale is written one more frame after pulseOnMag reaches zero; the meter's scale
            // is then left alone until the next pulse.
            if (pulseOnMag != 0 || pulseOnMag_Last != 0)
            {
                float magMin = 1f;
                float magMax = 2f;
                float ampRate = 2.25f;
                float pulseMag = Mathf.Cos((Time.time-pulseStartTime) * ampRate * Mathf.PI * 2); pulseMag = MathUtil.ClampScale(pulseMag, 1, -1, magMin, magMax);
                pulseMag = MathUtil.ClampScale(pulseOnMag, 0, 1, 1, pulseMag);
                healthMeter.gameObject.transform.localScale = new Vector3(pulseMag, pulseMag, pulseMag);
                pulseOnMag_Last = pulseOnMag;
            }
        }
    }
    
    public HUD.SideIndicatorArrow AddSideEnemyIndicator( GameObject gob )
    {
        // Returns null for a missing object. The tracked object is the renderer on a
        // VisibleTracker child, or else any child renderer. A second call for the same renderer's
        // object returns the existing indicator instead of making a new one.
        if (!gob) return null;
        if (sideIndicatorArrows == null) sideIndicatorArrows = new List<HUD.SideIndicatorArrow>();

        Renderer renderer = null;
        VisibleTracker vTrack = gob.GetComponentInChildren<VisibleTracker>();
        if (vTrack) { renderer = vTrack.gameObject.GetComponent<Renderer>(); }
        if (!renderer) { renderer = gob.GetComponentInChildren<Renderer>(); }
        GameObject targetObj = renderer.gameObject;

        foreach (var arrows in sideIndicatorArrows) { if (arrows.target == targetObj) { return arrows; } }

		HUD.SideIndicatorArrow arrow = new HUD.SideIndicatorArrow();
        arrow.target = targetObj;
        arrow.targetRenderer = renderer;

		// Each indicator gets its own copy of the side-indicator prefab, placed at the prefab's
		// position and rotation.
		var nv = (GameObject)GameObject.Instantiate(sideIndicatorHealth, sideIndicatorHealth.transform.position, sideIndicatorHealth.transform.rotation );
        arrow.healthMeter = nv.GetComponent<BriteviaMeter>();
        arrow.healthMeterWidgets = nv.GetComponentsInChildren<BriteviaWidget>();
        foreach (var w in arrow.healthMeterWidgets)
        {
            w.AllowResourceDestruction = false;
        }

        sideIndicatorArrows.Add(arrow);
		return arrow;
    }
	
	public void ClearSideIndicatorArrows()
	{
		// Destroys the spawned meters and drops the list; a later AddSideEnemyIndicator starts a
		// new one.
		if( sideIndicatorArrows == null ) { return; }
        
		foreach( HUD.SideIndicatorArrow arrow in sideIndicatorArrows )
		{
            if (arrow.healthMeter) { Destroy(arrow.healthMeter.gameObject); }
		}
		sideIndicatorArrows = null;
    }

    private void UpdateSideEnemyIndicators()
    {
        if (sideIndicatorArrows == null) return;
		
		// Looked up once, on demand; the HUD camera must sit on a child carrying a BriteviaCamera.
		if( !hudCamera )
		{
			BriteviaCamera briteviaCam = gameObject.GetComponentInChildren<BriteviaCamera>();
			hudCamera = briteviaCam.gameObject.GetComponent< Camera >();
		}


        foreach (var arrow in sideIndicatorArrows)
        {
            // Pulse state advances even when the target is gone.
            arrow.Update();

			bool isVisible = false;
			if( arrow.targetRenderer )
			{
				isVisible = arrow.targetRenderer.isVisible;
			}

            // A destroyed target only hides its meter; the entry stays in the list until
            // ClearSideIndicatorArrows.
            if (!arrow.target)
            {
				if( arrow.healthMeterWidgets != null )
				{
					foreach (BriteviaWidget w in arrow.healthMeterWidgets)
					{
						w.Visible = false;
					}
				}
            }
            else
            {
                if (arrow.healthMeterWidgets != null)
                {
                    foreach (BriteviaWidget w in arrow.healthMeterWidgets)
                    {
						w.Visible = true;
                    }
                }

                //Determine Position
                var defaultPos = arrow.healthMeter.gameObject.transform.position;
                Vector3 newPos = Vector3.zero;

                // Renderer.isVisible is true if any camera renders the target, so "on screen" is
                // judged by rendering, not by the main camera's frustum.
                if (isVisible)
                {
                    // Converts the viewport position (0..1, origin bottom-left) to HUD units
                    // around the centre: subtract 0.5, then scale by twice the orthographic
                    // half-height and half-width. For example, size 1 on a 16:9 screen gives a
                    // half-width of 1.778, so viewport x 0.75 becomes 0.25 × 3.556 ≈ 0.889.
                    newPos = Camera.main.WorldToViewportPoint(arrow.target.transform.position);
                    // Points behind the camera come back mirrored, so x and y are flipped to keep
                    // them on the correct side.
                    if (newPos.z < 0)
                    {
                        newPos.x = -newPos.x;
                        newPos.y = -newPos.y;
                    }

                    newPos.z = 0;
                    newPos.x -= 0.5f;
                    newPos.y -= 0.5f;

                    var orthographicSize = hudCamera.orthographicSize;
                    Vector2 screenSize = Vector2.zero;
                    screenSize.y = orthographicSize;
                    screenSize.x = screenSize.y * ((float)Screen.width / (float)Screen.height);

                    newPos.x *= screenSize.x * 2;
                    newPos.y *= screenSize.y * 2;
                    newPos.z = defaultPos.z;
                }
                else
                {
                    // Finds the ground point at the screen centre by casting the centre ray
                    // against the y = 0 plane, then takes the flat direction from there to the
                    // target.
                    Plane plane = new Plane(Vector3.up, Vector3.zero);
                    Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
                    float rayDistance;
                    plane.Raycast(ray, out rayDistance);

                    Vector3 origin = ray.origin + (ray.direction * rayDistance);
                    Vector3 vecRelative = arrow.target.transform.position - origin;
                    vecRelative.y = 0;
                    //Project it to the outside edge
                    newPos = Camera.main.WorldToViewportPoint(origin + vecRelative.normalized);
                    newPos.x -= 0.5f;
                    newPos.y -= 0.5f;
                    newPos.z = 0;

                    // Places the arrow on an ellipse. x is divided by the aspect so the vector can
                    // be normalized as a circle, scaled to radius arrowArea.y / 2, then stretched
                    // back in x. With arrowArea (0.8, 0.4) and a direction straight right, the
                    // arrow lands at viewport offset (0.4, 0).
                    Vector3 clampedArrowPos = newPos;
                    float arrowAspect = arrowArea.x / arrowArea.y;
                    clampedArrowPos.x = clampedArrowPos.x / arrowAspect;
                    float maxDist = arrowArea.y / 2f;
                    newPos = clampedArrowPos.normalized;
                    newPos *= maxDist;
                    newPos.x *= arrowAspect;

                    var orthographicSize = hudCamera.orthographicSize;
                    Vector2 screenSize = Vector2.zero;
                    screenSize.y = orthographicSize;
                    screenSize.x = screenSize.y * ((float)Screen.width / (float)Screen.height);

                    newPos.x *= screenSize.x * 2;
                    newPos.y *= screenSize.y * 2;
                    newPos.z = defaultPos.z;
                }

                if (arrow.healthMeter)
                {
                    var newPos_Target = newPos;

                    // When visibility flips, the meter eases over 2.33 seconds from where it was
                    // last drawn to the new position. On the first frame the timer starts at the
                    // full duration, so the meter snaps into place.
                    float lerpTime = 2.33f;
                    if (arrow.lastIsVisible.value == MathUtil.TriBool.EValue.Undetermined)
                        arrow.lerpTimer = lerpTime;
                    else if (isVisible != (bool)arrow.lastIsVisible)
                    {
                        arrow.lerpTimer = 0;
                        arrow.lerpStartPos = arrow.lerpLastPos;
                    }
                    if ((arrow.lerpTimer += Time.deltaTime) < lerpTime)
                    {
                        newPos = Vector3.Lerp(arrow.lerpStartPos, newPos_Target, MathUtil.EaseTo(arrow.lerpTimer / lerpTime));
                    }
                    else
                    {
                        newPos = newPos_Target;
                    }
                    arrow.lerpLastPos = newPos;

                    arrow.healthMeter.transform.position = newPos;


                    // Rotation uses the target position, not the eased one, so the arrow turns at
                    // once; Atan2 gives 0° for right and 90° for up.
                    Vector3 rot = newPos_Target;
                    rot.z = 0;
                    rot.Normalize();
                    float newRotationY = Mathf.Atan2(rot.y, rot.x);
                    newRotationY = newRotationY * Mathf.Rad2Deg;
                    arrow.healthMeter.gameObject.transform.eulerAngles = new Vector3(0, 0, newRotationY);
                }


                arrow.lastIsVisible.value = (isVisible == true) ? MathUtil.TriBool.EValue.True : MathUtil.TriBool.EValue.False;
            }
        }
    }

	
	// channel through AddHealthBar
	public class HealthBar
	{
		/// <summary>
		/// character is set when the target has a Character component; it supplies the meter value
		/// and the height offset.
		/// </summary>
		public GameObject target;
		public Renderer targetRenderer;
		public Character character;
		public bool isHorizBar;
		
		public BriteviaMeter healthMeter;
		public BriteviaWidget[] healthMeterWidgets;
	}
	
	// add a health bar for a game object.
	// note that Update() automatically hides bars if the target object is invisible.
	public HUD.HealthBar AddHealthBar( GameObject gob )
	{
		return AddHealthBar( gob, false );
	}
	public HUD.HealthBar AddHealthBar( GameObject gob, bool asHorizBar )
	{
        // Returns the existing bar if gob already has one. Characters are tracked through their
        // skinned mesh renderer; other objects through a VisibleTracker's renderer or any child
        // renderer. Horizontal bars use the rectangular prefab, the others the side-indicator
        // prefab, placed with no rotation.
        if (!gob) return null;
        if (healthBars == null)
        {
			healthBars = new List<HUD.HealthBar>();
		}
		else
		{
			foreach (var existingBar in healthBars) { if (existingBar.target == gob) { return existingBar; } }
        }
		
		Renderer renderer = null;
		Character character = gob.GetComponent< Character >();
		if( character )
		{
			renderer = gob.GetComponentInChildren< SkinnedMeshRenderer >();
		}
		else
		{
			VisibleTracker vTrack = gob.GetComponentInChildren<VisibleTracker>();
			if (vTrack) { renderer = vTrack.gameObject.GetComponent<Renderer>(); }
			if (!renderer) { renderer = gob.GetComponentInChildren<Renderer>(); }
		}

		HUD.HealthBar healthBar = new HUD.HealthBar();
		healthBar.target = gob;
		healthBar.targetRenderer = renderer;
		healthBar.character = character;
		healthBar.isHorizBar = asHorizBar;
		GameObject prefab = asHorizBar ? rectangularHealth : sideIndicatorHealth;
		var nv = (GameObject)GameObject.Instantiate( prefab, prefab.transform.position, Quaternion.identity );
		healthBar.healthMeter = nv.GetComponent<BriteviaMeter>();
		healthBar.healthMeterWidgets = nv.GetComponentsInChildren<BriteviaWidget>();
		foreach (BriteviaWidget w in healthBar.healthMeterWidgets) { w.Visible = true; }
		healthBars.Add( healthBar );
		
		return healthBar;
	}
	
	// use this to remove a health bar because you want to remove it, not some other reason (above)
	public void RemoveHealthBar( HUD.HealthBar healthBar )
	{
		// Destroys the bar's meter and drops the entry; a bar not in the list just has its meter
		// destroyed.
		if( healthBars == null ) { return; }
		
		if( healthBar.healthMeter != null )
		{
			Destroy( healthBar.healthMeter.gameObject );
		}
		
		healthBars.Remove( healthBar );
	}
	
	public void RemoveHealthBar( GameObject targetObj )
	{
		if (healthBars == null) return;
		
		foreach (HUD.HealthBar healthBar in healthBars)
		{
			if( healthBar.target != targetObj ) { continue; }
			RemoveHealthBar( healthBar );
			// Stops right after removal, since the list has changed and continuing the foreach
			// would throw.
			break;
		}
	}

	private void UpdateHealthBars()
	{
		if (healthBars == null) return;
		
		if( !hudCamera )
		{
			BriteviaCamera briteviaCam = gameObject.GetComponentInChildren<BriteviaCamera>();
			hudCamera = briteviaCam.gameObject.GetComponent< Camera >();
		}


		foreach (HealthBar healthBar in healthBars)
		{
			bool isVisible = false;
			if( healthBar.targetRenderer )
			{
				isVisible = healthBar.targetRenderer.isVisible;
			}

			// Bars of destroyed or unrendered targets are hidden but kept, so they reappear when
			// the target is drawn again.
			if ( healthBar.target == null || !isVisible)
			{
				if( healthBar.healthMeterWidgets != null )
				{
					foreach (BriteviaWidget w in healthBar.healthMeterWidgets)
					{
						w.Visible = false;
					}
				}
				continue;
			}
			
			if( healthBar.healthMeterWidgets != null )
			{
				foreach (BriteviaWidget w in healthBar.healthMeterWidgets)
				{
					w.Visible = true;
				}
			}
			
			Character character = healthBar.character;
			if( character != null )
			{
				// The meter value is current over starting health; for example, 30 of 120 shows
				// 0.25.
				healthBar.healthMeter.Value = character.Health / character.HealthStart;
			}
			
			
            //Determine Position
            var prefabPosition = healthBar.healthMeter.gameObject.transform.position;
            Vector3 newPosition = Vector3.zero;
			
			
			Vector3 worldPos = healthBar.target.transform.position;
			if( healthBar.character != null )
			{
				// Raises the anchor above a character by its configured offset when that is
				// positive, or else by twice its collision half-height.
				worldPos.y += (healthBar.character.YOffsetForHealthBar > 0f ? healthBar.character.YOffsetForHealthBar : healthBar.character.CollisionHalfHeight*2)  ;
			}
			
			// Same viewport-to-HUD conversion as the rendered-arrow path; the meter keeps its
			// current z.
			newPosition = Camera.main.WorldToViewportPoint(worldPos);
			
			if (newPosition.z < 0)
			{
				newPosition.x = -newPosition.x;
				newPosition.y = -newPosition.y;
			}
			
			newPosition.z = 0;
			newPosition.x -= 0.5f;
			newPosition.y -= 0.5f;
			
			var orthographicSize = hudCamera.orthographicSize;
			Vector2 screenSize = Vector2.zero;
			screenSize.y = orthographicSize;
			screenSize.x = screenSize.y * ((float)Screen.width / (float)Screen.height);
			
			newPosition.x *= screenSize.x * 2;
			newPosition.y *= screenSize.y * 2;
			newPosition.z = prefabPosition.z;
            
			healthBar.healthMeter.gameObject.transform.position = newPosition;
		}
	}
	
	public void ClearHealthBars()
	{
		if( healthBars == null ) { return; }
        
        // Destroys each spawned meter and drops the list; a later AddHealthBar starts a new one.
        foreach (HUD.HealthBar healthBar in healthBars)
        {
            if (healthBar.healthMeter) { Destroy(healthBar.healthMeter.gameObject); }
        }
        healthBars = null;
    }



    public static bool GetScreenPosFromWorldPos( Vector3 worldPos, ref Vector3 out_screenPos )
    {
        // Gives the viewport position of worldPos, pulled in to the screen edge when it is off
        // screen or behind the camera. The offset from centre is scaled so its larger axis reaches
        // 0.5: offset (1.0, 0.25) gets ratio 0.5 and becomes (0.5, 0.125), so viewport (1.0,
        // 0.625). z keeps the camera depth, and the result is always true.
        Vector3 newPosition = Camera.main.WorldToViewportPoint( worldPos );
		
        if( newPosition.z < 0 )
        {
            newPosition.x = -newPosition.x;
            newPosition.y = -newPosition.y;
        }

        newPosition.x -= 0.5f;
        newPosition.y -= 0.5f;



		float pctScreenWidth = 0.5f;
		float pctScreenHeight = 0.5f;



		float newX = Mathf.Abs( newPosition.x );
		float newY = Mathf.Abs( newPosition.y );
		
		// Points in front of the camera and inside the screen are left as they are.
		if( newPosition.z > 0 &&
			newX < pctScreenWidth && newY < pctScreenHeight ) 
			{
        }
        else
        {
			
			float ratio;
			
			if( newX > newY )
			{
				ratio = (pctScreenWidth / newX);
			}
			else
			{
			    ratio = (pctScreenHeight / newY);
			}
            newPosition.x *= ratio;
			newPosition.y *= ratio;
        }
		
		newPosition.x += 0.5f;
		newPosition.y += 0.5f;

		
		
        out_screenPos = newPosition;
        return true;
    }

    private void UpdateGoals()
    {
        // Progressive goal i drives goals[i + 1], and a goal with no data has its texts hidden.
        // Visibility is only written when it changes.
        var missionManager = MissionManagerScript.get();
        if (!missionManager) return;

        int currentGoal = 1;
        for (int goalIndex = 0; goalIndex < 2; goalIndex++, currentGoal++)
        {
		
            GoalWidget goalWidget = countBasedGoalWidget[goalIndex];
            
            if (!goalWidget)
            {
                goalWidget = countBasedGoalWidget[goalIndex] = goals[currentGoal].GetComponent<GoalWidget>();
            }
            if (!goalWidget)
            {
                continue;
            }
            var pg = missionManager.GetProgressiveGoal(goalIndex);
            if (pg != null)
            {
                if (goalWidget.valueText.Visible == false)
                {
                    goalWidget.captionText.Visible = true;
                    goalWidget.valueText.Visible = true;
                }
                goalWidget.Count = pg.count;
                goalWidget.Total = pg.total;
                // The mission supplies a string key, which is looked up for display.
                goalWidget.Caption = BriteviaCore.FindString(pg.caption);
            }
            else
            {
                if (goalWidget.valueText.Visible)
                {
                    goalWidget.captionText.Visible = false;
                    goalWidget.valueText.Visible = false;
                }
            }
        }

    }


    public static void StartTimer(float timeSeconds, OnTimerDone onTimerDoneFn)
    {
		// -1 makes the timer count up; any other value counts down, with negatives treated as 0.
		// The end time is one second past the goal, so StartTimer(60) first shows 1:01.00 and
		// reaches zero after 61 seconds.
		timerIsCountDown = (timeSeconds == -1f) ? false : true;	
        if (timeSeconds < 0) timeSeconds = 0;

		timerEndTime = timeSeconds + 1;
        timer = 0;
        onTimerDone = onTimerDoneFn;
		
		timerPaused = false;
        
        timerEndTime_Initial = timeSeconds;
    }

    public static void Timer_Add(float time)
    {
        // Adds time to the timer by removing that much elapsed time, but never below zero elapsed:
        // with 10 s elapsed, adding 15 s only gives back 10 s. Zero or negative amounts are
        // ignored.
        if(time > 0f)
        {
            timer -= time;
            if(timer < 0f)
            {
                timer = 0f;
            }
        }
    }

	public static void PauseTimer( bool pause )
	{
		timerPaused = pause;
	}

	public static bool isTimerPaused()
	{
		return timerPaused;
	}
	
	public static void EndTimer()
    {
        // Marks the timer with -1, which UpdateTimer turns into a hidden caption and a cleared
        // timer. The pending callback is dropped so it will not fire; nothing happens when no
        // timer exists.
        if (timerEndTime != float.NegativeInfinity)
        {
            timerEndTime = -1;
            onTimerDone = null;
        }
    }
    public static bool TimerIsOn()
    {
        // True while a timer is running; false before any StartTimer and after EndTimer is
        // handled.
        return timerEndTime > 0;
    }
    public static float TimerRemaining()
    {
        // Seconds left: an end time of 61 with 40 elapsed returns 21. Returns 0 when no timer is
        // running.
        return timerEndTime > 0 ? (timerEndTime - timer) : 0;
	}

    public static float Timer_GetGoal()
    {
        return timerEndTime_Initial;
    }
	
	private void UpdateTimer()
    {
        if (timerEndTime == float.NegativeInfinity) return;

        GoalWidget goalWidget = timerWidget;
        if (!goalWidget) goalWidget = timerWidget = goals[0].GetComponent<GoalWidget>();

        // The -1 left by EndTimer is handled here once: the caption is hidden and the timer
        // cleared.
        if (timerEndTime == -1)
        {
            goalWidget.captionText.Visible = false;
            timerEndTime = float.NegativeInfinity;
            return;
        }
        
        if (goalWidget.captionText.Visible == false)
        {
            goalWidget.captionText.Visible = true;
            goalWidget.valueText.Visible = false;
        }
		
		bool easyMode = false ;
		MissionManagerScript msmgr = MissionManagerScript.get();
		if( msmgr != null )
		{
			easyMode = msmgr.EasyMode;
		}
		
		// Taken before time advances. The callback therefore fires on the frame after the
		// countdown reaches zero, and only once, because it is then cleared.
		bool wasTimeLeft = ( timer < timerEndTime );
		// Time stops while paused, soft-paused or in easy mode.
		if( timerPaused == false && GameManagerScript.get().IsSoftPaused == false && easyMode == false )
		{
            float dt = Time.deltaTime;

            // Any time scale strictly between 0 and 1 freezes the timer, so slow motion does not
            // use up time.
            if ((Time.timeScale > 0) && (Time.timeScale < 1.0f))
            {
                dt = 0;//Hack!
            }

			if( s_timeOut == true && timerIsCountDown )
			{
				timer = timerEndTime - 5;//Debug: 5 secs passes...
				s_timeOut.Set( false );
			}
			
			if( s_stopTimer == false ) { timer += dt; }
			// Countdowns stop at the end time; count-up timers keep growing.
			if( timerIsCountDown == true && timer > timerEndTime ) { timer = timerEndTime; }
		}
		
        float time = timerEndTime - timer;
        if( time < 0 )
        {
            time = 0;
        }
        
		if( timerIsCountDown == true && wasTimeLeft == false && time == 0f )
		{
			if( onTimerDone != null )
			{
				onTimerDone();
			}
			onTimerDone = null;
        }
		
		if( goalWidget != null )
		{
			if( easyMode )
			{
				goalWidget.captionText.Visible = false;
                goalWidget.valueText.Visible = false;
            }
			else
			{
				// Formats as m:ss.cc, where the last field is hundredths. For example, 75.5 s
				// gives 1.258 minutes, so 1 minute, 15 seconds and 50 hundredths: 1:15.50.
				// Count-up timers show elapsed time instead of time left.
				float timeText = timerIsCountDown ? time : timer;
	            string caption = BriteviaCore.FindString("String_Time");
	            float minutes = (timeText / 60);
	            int gameSeconds = (int)Mathf.Floor(minutes);
	            int remainderSeconds = (int)((minutes - gameSeconds) * 60);
	            int milliseconds = (int)(timeText * 100) % 100;
	            goalWidget.Caption = caption + ": " + gameSeconds + ":" + remainderSeconds.ToString( "D2" ) + "." + milliseconds.ToString( "D2" );
			}
        }
    }

    private void UpdateMeters()
    {
        // A health gain since last frame spawns the health effect, and any change eases the meter
        // to the new value.
        if (health > lastHealth && PerfManagerScript.s_enableParticles == true )//More juice, dammit!
        {
            Instantiate( healthEffect );
        }
		
		if( lastHealth != health )
		{
			healthMeter.EaseTo( health );
			lastHealth = health;
		}
        // Energy shows as a truncated percent; for example, 0.756 becomes 75%.
        energyText.Text = ((int)(energy*100)).ToString() + "%";
        
        // Nav Distance
        if (distanceText != null)
        {
            if (enableNavDistance)
            {
                // Without a mission manager the label shows 1000m; a distance of 0 or less blanks
                // it.
                int distance = MissionManagerScript.get() ? (int)MissionManagerScript.get().GetDistanceToNextObjective() : 1000;
                if (distance > 0)
                {
                    distanceText.Text = distance.ToString() + "m";
                }
                else
                {
                    distanceText.Text = string.Empty;
                }
            }
            else
            {
                distanceText.Text = string.Empty;
            }
        }
    }
    
    public int ComboCount { get { return comboCount; } }
    
    public int ComboCurrency { get { return comboCurrency; } }
    
    public int MaxCombo { get { return maxCombo; } }
    
    public void AddCombo()
    {
        // Each call adds one to the combo. A new maximum recomputes the currency bonus as that
        // maximum times the mission's coefficient, quadrupled or else doubled by the permanent
        // upgrades. A maximum of 10 with coefficient 0.5 gives 5, or 10 with the doubler. The
        // result replaces the profile's bonus rather than adding to it.
        addCombo = true;
        ++comboCount;
        if (comboCount > maxCombo)
        {
			// The achievement triggers only when the maximum first reaches 100.
			if ( maxCombo < 100 && comboCount >= 100 )
			{
				Achievements.Complete( Achievements.ID.Zombo100 );
			}
			
            maxCombo = comboCount;
            specialCombo = true;
			comboCurrency = (int)((float)maxCombo * GameManagerScript.get().levelParams.missionData.zomboCurrencyCoefficient);
			if (Profile.HasPermanentUpgrade(Profile.PermanentUpgrade.Currency_Quadrupler))
			{
				comboCurrency = comboCurrency * 4;
			}
			else if (Profile.HasPermanentUpgrade(Profile.PermanentUpgrade.Currency_Doubler))
			{
			    comboCurrency = comboCurrency * 2;
			}
            Profile.BonusSoftCurrency = comboCurrency;
        }
    }
    
    private void UpdateCombo()
    {
        // The display pulses only once the count reaches 3; below that, the flags stay set until
        // it does. comboTimer resets the count to 0 one second after the last pulse. The group is
        // shown for two seconds, shrinking from its pop scale to 1, then fading in the last half
        // second.
        if (addCombo && comboCount >= 3)
        {
            PulseCombo();
            addCombo = false;
            specialCombo = false;
        }
        
        float? opacity = null;
        if (comboViewTimer <= 0)
        {
            comboGroup.transform.localScale = Vector3.zero;
        }
        else
        {
            if (comboScale > 1.0f)
            {
                comboScale -= Time.deltaTime * 1.5f;
                comboGroup.transform.localScale = new Vector3(comboScale, comboScale, comboScale);
                if (comboScale <= 1.0f)
                {
                    comboScale = 1.0f;
                }
            }
            // Opacity follows comboScale, so it is above 1 during the pop and is clamped to fully
            // opaque below.
            opacity = comboScale;
        }
        if (comboTimer > 0)
        {
            comboTimer -= Time.deltaTime;

            if (comboTimer <= 0)
            {
                comboCount = 0;
            }
        }
        
        if (comboViewTimer > 0)
        {
            comboViewTimer -= Time.deltaTime;
            
            //Alpha out
            if (comboViewTimer < 0.5f)
            {
                // Scale and opacity fall together from 1 to 0; 0.25 s left gives 0.5.
                float scale = comboViewTimer * 2.0f;
                comboGroup.transform.localScale = new Vector3(scale, scale, scale);
                opacity = scale;
            }
        }

        // apply opacity
        if (opacity != null)
        {
            comboGroup.SetColor(new Color(1, 1, 1, Mathf.Clamp01(opacity.Value)), true);
        }
    }

    private void PulseCombo()
    {
        // A new maximum gets highlighted texts and shows the currency and burn objects; otherwise
        // the text is plain white and both objects are hidden.
        if (specialCombo)
        {
            string colorName = "<C=Hot>";
			
            this.comboText.Text = colorName + comboCount.ToString() + "x<C/>";
			this.comboLabelText.Text = colorName + "ZOMBO<C/>";
			this.comboCurrencyText.Text = colorName + "+" + comboCurrency.ToString() + "<C/>";
			
			this.comboCurrencyGroup.SetActiveRecursively(true);
			this.comboBurn.SetActiveRecursively(true);
        }
        else
        {
            this.comboText.Text = "<C#FFFFFFFF>" + comboCount.ToString() + "x<C/>";
			this.comboLabelText.Text = "<C#FFFFFFFF>ZOMBO<C/>";
			
			this.comboCurrencyGroup.SetActiveRecursively(false);
			this.comboBurn.SetActiveRecursively(false);
        }
		
        // Pop scale is 1.3 plus 0.02 per combo, capped at 2: 5 combos give 1.4, and 35 or more
        // give 2.
        comboScale = 1.3f + (0.02f * comboCount);
        comboScale = Mathf.Clamp(comboScale, 1f, 2f);
        comboTimer = 1f;
        comboViewTimer = 2f;
    }
	
	private void UpdateWarning()
	{
		// HEALTH WARNING
        
        float healthWarningMag = 0;
		// Health and time warnings each give a pulse rate that rises from 0.5 just under the
		// threshold to 3 near zero, and the larger rate drives the frame. With threshold 0.3 and
		// health 0.15, the ratio is 0.5 and the rate 1.75, so the frame's alpha runs 1.75 sine
		// cycles per second. Zero health or time gives no warning.
		if( GameData.GenericGameData.HUD_enableHealthWarning )
		{
			float threshold = GameData.GenericGameData.HUD_warningHealthThreshold;
			if( health < threshold && health > 0 )
			{
				float warningRatio = ( threshold - health ) / threshold;
				healthWarningMag = 0.5f + ( 2.5f * warningRatio );
			}
		}
		
		// TIME WARNING
		
		float timeWarningMag = 0;
		if( GameData.GenericGameData.HUD_enableTimeWarning )
		{
			float threshold = GameData.GenericGameData.HUD_warningTimeThreshold;
			float timeRemaining = HUD.TimerRemaining();
			if( timeRemaining < threshold && timeRemaining > 0 )
			{
				float warningRatio = ( threshold - timeRemaining ) / threshold;
				timeWarningMag = 0.5f + ( 2.5f * warningRatio );
			}
		}
		
		// PULSE
		
		float pulseMag = healthWarningMag > timeWarningMag ? healthWarningMag : timeWarningMag;
        
        if (pulseMag > 0)
        {
            warningPulse += Time.deltaTime * pulseMag;
            float opacity = (Mathf.Sin(warningPulse * Mathf.PI * 2 ) + 1) * 0.5f;
            
            warningFrame.Color = new Color(1f,1f,1f,opacity);
            if (!warningFrame.Visible) warningFrame.Visible = true;
        }
        else if (warningFrame.Visible)
        {
            warningFrame.Visible = false;
        }
		
	}
    
    // for testing or other messages, we can check what we last had
    public static string LastMessage
    {
        get { return lastMessage; }
    }
	
	public static void MessageBox(string message, float destroyTime)
	{
		MessageBox( message, destroyTime, null );
	}
	
    public static void MessageBox(string message, float destroyTime, OnMessageBoxDoneDelegate onDoneDelegate)
    {
        // Null or empty text is ignored. The message is tried as a localization key first, and the
        // two-character sequence backslash-n becomes a newline. destroyTime is how long it stays
        // up once shown.
        if (String.IsNullOrEmpty(message)) return;
        
        // Localize if possible
        var locText = BriteviaCore.FindString(message);
        if (!String.IsNullOrEmpty(locText))
        {
            message = locText;
        }
        
        // Substitute the \n literal for a newline.
        message = message.Replace( "\\n", "\n" );
		
		HUD.Message messageHolder = new HUD.Message();
		messageHolder.text = message;
		messageHolder.time = destroyTime;
		messageHolder.onDoneDelegate = onDoneDelegate;
		messages.Add( messageHolder );
        lastMessage = message;
    }

    private void ShowMessage(string message, float time)
    {
        // Puts the text in the box, slides the box on and starts the display countdown.
        messageText.Text = message;
		
        if (!BuildConfig.IsFrasersMachine)//Hack
		{
			messageBox.Go(BriteviaTweener.Position.End);
		}
		
		messageTimer = time;
        
        PlaySound(SoundEvent.Message_Popup);
    }
	
	public static void KillMessage( bool killAll )
	{
		if( killAll )
		{
			messages.Clear();
		}
		
		// A tiny positive value rather than zero makes the next UpdateMessageBox take the expiry
		// path and slide the box off. With killAll, the queued messages are dropped too.
		messageTimer = 0.01f; // set to a tiny bit so the timer clears
	}
	
	public static int GetNumMessagesInQueue()
	{
		return ( messages != null ) ? messages.Count : 0;
	}
	
	public static bool IsCurrentlyShowingMessage()
	{
		return ( messageTimer > 0.0f );
	}
    
    private void UpdateMessageBox()
    {
        // Nothing happens while the box is sliding. A running message counts down and slides off
        // at zero; with no message up, the next queued one is shown and removed. Its callback and
        // the global one run when it appears, not when it goes away.
        if (messageBox.IsMoving) return;
		
		if( messageTimer > 0 )
		{
			messageTimer -= Time.deltaTime;
			
			if( messageTimer <= 0 )
			{
                if (!BuildConfig.IsFrasersMachine)//Hack
				{
					messageBox.Go(BriteviaTweener.Position.Start);
				}
				messageTimer = 0;
			}
		}
		else if( messages.Count > 0 )
		{
			ShowMessage( messages[0].text, messages[0].time );
			
			if( messages[0].onDoneDelegate != null )
			{
				messages[0].onDoneDelegate();
			}
			
			if( onAnyMessageDoneDelegate != null )
			{
				onAnyMessageDoneDelegate();
			}
			
			messages.RemoveAt(0);
		}
    }

	private void UpdateInput()
	{
		// Reads up to five cursors and treats a button as held when a cursor is pressed or held
		// over it. While paused, every button is released and the input flags keep their last
		// values.
		bool left = false;
		bool right = false;
		bool forward = false;
		bool back = false;

		
		if (GameManagerScript.get().IsPaused)
		{
			if (HUD.IsTouch)
			{
				this.leftButton.SetPressed(false);
				this.rightButton.SetPressed(false);
			}
			this.forwardButton.SetPressed(false);
			this.reverseButton.SetPressed(false);
			return;
		}
		else
		{
			//loop through cursors
			Vector2 pos;
			BriteviaCursorState state;
			for (int i=0; i<5; i++)
			{
				if (!BriteviaCore.GetCursor(i, out pos, out state))
					continue;
					
				BriteviaWidget comp = BriteviaScreenManager.GetTouchedComponent(i, pos);
				
				if (comp == null) continue;
				
				switch (state)
				{
					case BriteviaCursorState.Pressed:
					case BriteviaCursorState.Held:
						if (HUD.IsTouch)
						{
							if (comp == this.leftButton) left = true;
							if (comp == this.rightButton) right = true;
							if (comp == this.forwardButton) forward = true;
							if (comp == this.reverseButton) back = true;
						}
						else
						{
							if (comp == this.forwardButton) forward = true;
							if (comp == this.reverseButton) back = true;
						}
                    break;
                }
			}
		}
		
		if (HUD.IsTouch)
		{
			//Determine steer, accel, reverse
			steer = 0;
			// Left and right cancel: holding both gives steer 0.
			if (left) steer--;
			if (right) steer++;
			accelerating = forward;
			reverse = back;
		
			this.leftButton.SetPressed(left);
			this.rightButton.SetPressed(right);
			this.forwardButton.SetPressed(forward);
			this.reverseButton.SetPressed(back);
		}
		else
		{
			// In tilt mode, steer is not set here.
			accelerating = forward;
			reverse = back;
			this.forwardButton.SetPressed(forward);
			this.reverseButton.SetPressed(back);
		}
		
	}
    
    private void UpdateCardQueue()
    {
        // Counts down every queued card and shows each one whose delay is over in the next free
        // card slot; shown cards are removed after the loop. When all slots are full, a warning is
        // logged and the method returns with the queue untouched.
        for(int loop = 0; loop < cardQueue.Count; ++loop)
        {
            QueuedCard queue = cardQueue[loop];
            queue.timer -= Time.deltaTime;
            if (queue.timer <= 0)
            {
                // The next free slot is the number of active cards.
                int index = lootCards.ActiveCards.Count;
				if( index >= lootCards.Cards.Count )
				{
					if (!loggedOnce)
					{
						loggedOnce = true;
						L.LogWarning( "Cannot add a card. Max cards reached (" + lootCards.Cards.Count + ")" ); 
					}
					return;
				}
				lootCards.UpdateCard( index, queue.data );
				lootCards.ShowCard( index );
			}
		}
        
        cardQueue.RemoveAll(delegate(QueuedCard queuedCard) { return queuedCard.timer <= 0; });
    }
	/// <summary>
	/// Static, so the full-slots warning is logged once across all HUD instances.
	/// </summary>
	private static bool loggedOnce = false;

    public static void StartPowerUp(PowerUpData data, float timeLeft)
    {
        // Shows the power-up's flavor text with its animation and its icon; needs a live Instance.
        Instance.powerupText.Text = data.flavorText;
        Instance.powerupText.animation.Play();
        Instance.powerupIcon.Texture = (Texture2D)data.iconLocked;
        Instance.powerupIcon.Visible = true;
    }

    public static void EndPowerUp()
    {
        // Hides only the icon; the flavor text is left to its animation.
        Instance.powerupIcon.Visible = false;
    }
}
