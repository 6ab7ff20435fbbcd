/*
 * Runs the game's flow as one persistent manager. get() creates it lazily and DontDestroyOnLoad
 * keeps it across scene loads. It moves between start, load, wait and play by enabling one
 * GameMgrStateBase component at a time. StartMission stores LevelParams and loads a loading scene.
 * OnLevelWasLoaded, OnLevelsDoneLoading and OnLevelsDoneLoading_PostWait then carry that load
 * through to starting the mission, building a Navigator and entering play. Each frame it handles
 * back/menu pause, drives a timed revive, tops up moving traffic cars and spawns environment
 * effects once per level. It also owns time scale, a counted pause, the win/fail screens and
 * static debug options that reach the live instance through get().
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameManagerScript : MonoBehaviour
{
	/// <summary>
	/// Holds no state; its only member, rah, reads the FollowCamera singleton's camera on each
	/// access.
	/// </summary>
	public class GhamooRah
	{
		public Camera rah
		{
			get
			{
				return FollowCamera.instance.camera;
			}
		}
	}

	public GhamooRah Ghamoo = new GhamooRah();
	/// <summary>
	/// Like Ghamoo.rah, each of these four properties reads FollowCamera.instance.camera on every
	/// access, so none caches a camera, and none checks FollowCamera.instance before using it.
	/// </summary>
	public Camera Kham_Ra { get { return FollowCamera.instance.camera; } }
	public Camera camra { get { return FollowCamera.instance.camera; } }
	public Camera camera { get { return FollowCamera.instance.camera; } }
	public Camera Camera { get { return FollowCamera.instance.camera; } }

	/// <summary>
	/// StartMission overwrites this with the name from ScreenManager_V2 or with "LoadingScreen_00",
	/// so this default only holds until the first mission start.
	/// </summary>
	public string loadingScreenName = "LoadingScreen";

	/// <summary>
	/// Describes the mission being loaded; StartMission stores it and OnLevelsDoneLoading hands it
	/// to MissionManagerScript.StartMission once the scenes are in.
	/// </summary>
	public class LevelParams
	{
		public MissionData		missionData;
		public string			baseLevelName;
		public string			missionLevelName;
	}

	private GameObject				m_player;
	private CarControl			m_carControl;

	/// <summary>
	/// The single enabled state component on this GameObject; SetState exits and disables it before
	/// enabling the next.
	/// </summary>
	private GameMgrStateBase	m_currentState = null;
	private LevelParams			m_levelParams;
	/// <summary>
	/// Last scale set through SetTimeScale; PauseGame writes 0 to Time.timeScale directly and
	/// restores this value when the pause count returns to zero.
	/// </summary>
	private float				m_timeScale = 1.0f;

	/// <summary>
	/// Null or empty means the load in progress is a mission (see IsLoadingMissionScene);
	/// StartMission and OnLevelsDoneLoading_PostWait reset it to null.
	/// </summary>
	public string				stateLoadScene_sceneToLoad = null;
	
	/// <summary>
	/// Set both by Awake and by get(), so an instance placed in a scene also becomes the singleton.
	/// </summary>
	private static GameManagerScript	s_this = null;
	/// <summary>
	/// Re-entrancy guard for get(): while get() is running, any nested get() call, such as one
	/// reached from CommonPrefabsScript.get() or from the new component's Awake, logs an error and
	/// returns null instead of recursing.
	/// </summary>
	public static bool			blocked;
	private bool				m_pauseButtonDown = false;
	/// <summary>
	/// Count of hard pauses; PauseGame only moves it between 0 and 1 and logs a warning for any
	/// other request.
	/// </summary>
	private int					m_pauseLevel = 0;
	/// <summary>
	/// A flag exposed through IsSoftPaused and cleared on each level load; nothing here changes
	/// time or audio for it.
	/// </summary>
	private bool				m_softPause = false;
	/// <summary>
	/// Awake overwrites this with the engine's fixed step before any SetTimeScale call;
	/// SetTimeScale itself scales from the constant 0.02.
	/// </summary>
	public float					originalFixedDeltaTime = 0.02f;

	/// <summary>
	/// The win or fail screen instance; while it is non-null, ShowLootScreen does nothing and
	/// OnApplicationPause opens no pause menu.
	/// </summary>
	[HideInInspector]public GameObject	lootScreenInst = null;
	/// <summary>
	/// ShowCountdown only creates a countdown while this is null; ClearRefs nulls it on a level
	/// change.
	/// </summary>
	[HideInInspector]public GameObject	countdownInst = null;

// --- persist state to fix stupid stupid unity bugs
	public static bool			areWeQuitting;		// true as soon as player hits home button
	public static bool			areWeChangingLevel;	// true as soon as player "starts" mission - switch to loading screen
	
	public GameObject			player { get { return m_player; } }
	public CarControl			carControl { get { return m_carControl; } }
	public LevelParams			levelParams { get { return m_levelParams; } }
	/// <summary>
	/// May be null between levels, which is why ShowLootScreen and Update test it before use.
	/// </summary>
	public FollowCamera			gameCamera { get { return FollowCamera.instance; } }

	#region debug options:

	// ------------------------------------------------------------------
// Load

	public static DebugOptionBool s_loadToCurrentLevel = new DebugOptionBool("_Load/Load To CurrentLevel", false, LoadToCurrentLevelCB, true, null, "go");

	/// <summary>
	/// Static debug options keyed by a menu path, with the second argument as the initial value;
	/// where a handler is passed, it is a static method below that gets a value and the option and
	/// reaches the live manager through get().
	/// </summary>
	public static DebugOptionBool s_spawnPickups = new DebugOptionBool("Debug/Do Pickup Spawning", true);
// Debug

	public static DebugOption s_proceduralLevelDifficultyOverride = 
	new DebugOption( "Debug/ProcLvlDiffOvride", 0, 0, 10);

	public static DebugOptionBool s_enableEnemyAI = new DebugOptionBool("Enemy/Enable AI", true);
// Camera

	public static DebugOption s_camera2 = new DebugOption("Camera/Up A Little", 0, 0, 7, null, true, null, "cam");

// Player
	
	public static DebugOption s_switchToCar = new DebugOption("Player/Switch Car", -1, -1, 20, OnSwitchToCar, false, null, "car");

// Misc
	
	public static DebugOptionBool s_quit = new DebugOptionBool("Debug/Quit!", false,  OnQuit, false, null, "quit");


	/// <summary>
	/// OnCreateCar10 passes value plus 10, so the same 0 to 10 range on the second option reaches
	/// car indices 10 to 20.
	/// </summary>
	public static DebugOption s_createCar = new DebugOption("Profile/Create Car", -1, -1, 10, OnCreateCar);
	public static DebugOption s_createCar10 = new DebugOption("Profile/Create Car10", -1, -1, 10, OnCreateCar10);

	/// <summary>
	/// The handler ignores the value: it zeroes Profile.Revives and, if a fail screen is in the
	/// scene, shows the new count on it.
	/// </summary>
	private static DebugOptionBool s_noRevives = new DebugOptionBool("Player/No Revives", false, delegate(bool value, DebugOptionBool debugOption)
		{
			Profile.Revives = 0;
			MissionFailScreen fail = FindObjectOfType(typeof(MissionFailScreen)) as MissionFailScreen;
			if (fail != null)
			{
				MenuUtil.PopulateText(fail.revivesText, Profile.Revives.ToString());
			}
		});

	/// <summary>
	/// The handler ignores the value: it refreshes the store sticker data and, when the front-end
	/// header bar exists, its sticker display.
	/// </summary>
	private static DebugOptionBool s_forceNewDataFound = new DebugOptionBool("Debug/Force New Data Found", false, delegate(bool value, DebugOptionBool debugOption)
		{
			Profile.UpdateStoreStickerData(GameData.storeLayout.sticker);
			FrontEndBars_V2 header = FindObjectOfType(typeof(FrontEndBars_V2)) as FrontEndBars_V2;
			if (header != null)
			{
				header.UpdateStoreSticker();
			}
		});

	public static DebugOptionBool s_profilePurge = new DebugOptionBool("Profile/Purge memory", false, OnPurgeMemory, true, null,"pur");
	public static DebugOptionBool s_showFPS = new DebugOptionBool("Debug/Show FPS", true, showFPS_CB, true, null,"fps");
	#endregion

	
	// ------------------------------------------------------------------
	public static bool	AreWeGuardingOnDestroy()				{ return areWeQuitting || areWeChangingLevel; }

	// ------------------------------------------------------------------
	private static void	OnPurgeMemory(bool b, DebugOptionBool debugOption)
	{
		// The debug menu closes first; the coroutine runs on the manager instance because a static
		// method has no MonoBehaviour of its own to start it on.
		DebugMenuScript.Get().CloseMenu();
		GameManagerScript.get().StartCoroutine(WaitToPurgeMem());
	}
	private static IEnumerator WaitToPurgeMem()
	{
		// WaitForSeconds counts scaled time, so this delay only elapses while Time.timeScale is
		// above zero. Collect, WaitForPendingFinalizers, Collect frees objects that only become
		// unreachable after their finalizers run.
		yield return new WaitForSeconds(0.3f);
		yield return MemoryWarningHandler.UnloadUnusedAssets();
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
	}

	// ------------------------------------------------------------------
	private static void	showFPS_CB(bool b, DebugOptionBool debugOption)
	{
		// Returns silently when no HUDFPS sits under the common prefabs; otherwise both the
		// component and its guiText follow the option value.
		HUDFPS hudFPS = CommonPrefabsScript.get().gameObject.GetComponentInChildren<HUDFPS>();
		if (!hudFPS)
		{
			return;
		}
		
		hudFPS.enabled = b;
		hudFPS.gameObject.guiText.enabled = b;
	}

	// ------------------------------------------------------------------
	public static GameManagerScript			get() { return get(true); }
	/// <summary>
	/// Returns null while blocked, or when no instance exists and either a quit or level change is
	/// under way or CommonPrefabsScript.get() returns nothing. logError only controls the message
	/// for that last case.
	/// </summary>
	public static GameManagerScript			get(bool logError)
	{
		if (blocked)
		{
			L.LogError("Attempting to get() when blocked");
			return null;
		}
		
		// Released at the end of this method; no code between here and there returns early, so the
		// guard is always cleared.
		blocked = true;
		
		if (!s_this)
		{
			// While quitting or changing level a missing manager is never recreated, so callers
			// get null and must test it.
			if (AreWeGuardingOnDestroy()) { L.LogError("!GameManagerScript.get() while quitting!"); }
			else
			{
				if (CommonPrefabsScript.get())
				{
					GameObject go = new GameObject("GameManager");
					// Keeps the new manager alive across every later Application.LoadLevel.
					DontDestroyOnLoad(go);
					// AddComponent runs Awake immediately, which also assigns s_this and enters
					// GameMgrStateStart before this assignment.
					s_this = go.AddComponent<GameManagerScript>();
				}
				else if (logError)
				{
					L.LogError("No GameManager, make sure the CommonPrefabsLoader is in the level!");
				}
			}
		}
		
		blocked = false;
		return s_this;
	}

	// ------------------------------------------------------------------
	private void	OnLevelWasLoaded(int level)
	{
		// A finished load ends the guard window that get() and AreWeGuardingOnDestroy check.
		// Clearing attemptedToSpawnEnvFX lets the new level spawn its own environment effect.
		GameManagerScript.areWeChangingLevel = false;
		GameManagerScript.areWeQuitting = false;
		attemptedToSpawnEnvFX = false;
		
		// Caps the simulated time per frame at 0.1 seconds so one long frame after the load cannot
		// make a large time step.
		Time.maximumDeltaTime = 0.1f;
		// SetTimeScale returns early while paused, so a level loaded during a hard pause keeps
		// Time.timeScale at 0.
		SetTimeScale(1.0f);
		m_softPause = false;

		// The `as` cast yields null for any other state, so only a load in progress is notified.
		GameMgrStateLoadLevel stateLoadLevel = m_currentState as GameMgrStateLoadLevel;
		if (stateLoadLevel)
		{
			stateLoadLevel.OnLevelLoadDone();
		}
		
		// --- Init GameManager if first mission started is not the FrontEnd
		CommonPrefabsScript.get();
	}

	// ------------------------------------------------------------------
	// Second phase of transitioning to a new level.
	public void			OnFirstLevelDoneLoading_AboutToLoadNext()
	{
		// unload assets from previous level
		GameData.ClearCachedReferences();
		// Cached references are cleared before unloading so they no longer keep the previous
		// level's assets loaded.
		Commands.ClearInactiveGameObjectList();
		
		MemoryWarningHandler.UnloadUnusedAssets();
		// Collect, WaitForPendingFinalizers, Collect also frees objects released by finalizers.
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();

	}
	/// <summary>
	/// Mission scenes hand levelParams to the mission manager; both paths then enter the wait
	/// state, and OnLevelsDoneLoading_PostWait finishes the load.
	/// </summary>
	public void	OnLevelsDoneLoading()
	{
		GameManagerScript.areWeQuitting = false;
		if (IsLoadingMissionScene())
		{
			HUD.EndTimer();
			
			MissionManagerScript.get().StartMission(GameManagerScript.get().levelParams);			
		}
		
		SetState<GameMgrStateWaitToStart>();
	}

	// ------------------------------------------------------------------
	public void OnLevelsDoneLoading_PostWait()
	{
		// stop the spinner
		Debug.Log("OnLevelsDoneLoading_PostWait() - AJavaTools.StopIndeterminateProgress(); --- SPINNER STOP" );
		// Stops the spinner started by StartMission or by the fail path of ShowLootScreen.
		AJavaTools.UI.StopIndeterminateProgress();
		
		// Swaps the road detail objects for their Android variants at y = 0.03 before play begins.
		ReplaceAllRoadMarkingsY();

		if (IsLoadingMissionScene())
		{
			CommonPrefabsScript.get().ShowHud(true);
			
			if ( ObjectiveManager.get() )
			{	ObjectiveManager.get().Run( 0.0001f );	}

			// A fresh Navigator per mission; UpdateMovingSmashables spawns no traffic until this
			// graph exists.
			navigator = new Navigator();
			navigator.BuildGraph( true );

			// TryShowPauseMenu only opens a menu in GameMgrStatePlay, so pausing is possible from
			// here on.
			SetState<GameMgrStatePlay>();

			timeOfLastInput		= Time.time;
			timeOfLastInput		= timeOfLastInput;

			// We must initialize the MissionManager after the level objects
			// are initialized, otherwise the state change for MissionManager, etc
			// may get overwritten
			MissionManagerScript.get().OnLevelsDoneLoading_PostWait();

		}
		else
		{
			SetState<GameMgrStateStart>();
		}

		// Clearing it makes IsLoadingMissionScene true again for the next load.
		stateLoadScene_sceneToLoad = null;
		
		// give back full control to the UI
		BriteviaCore.UnlockInput();
	}
	// ------------------------------------------------------------------
	public bool			IsLoadingMissionScene()					{ return stateLoadScene_sceneToLoad == null || stateLoadScene_sceneToLoad == string.Empty; }

	/// <summary>
	/// Seconds left in the revive sequence, with 0 meaning none; DoRevive sets it to
	/// delayedReviveTime and Update counts it down.
	/// </summary>
	private float delayedReviveTimer = 0;
	private float delayedReviveTime = 3.5f;

	// ------------------------------------------------------------------
	void	Awake()
	{
		L.Log("* Model:" + SystemInfo.deviceModel + " System:" + SystemInfo.deviceName + " OS:" + SystemInfo.operatingSystem );

		s_this = this;
		
		((object)LevelList.instance.missions).GetType();			// Initial hit to make the levelList load
		
		// Records the engine's fixed step before SetTimeScale starts rewriting it.
		originalFixedDeltaTime = Time.fixedDeltaTime;
		
		// Every run begins in GameMgrStateStart; later loads move on through SetState.
		SetState<GameMgrStateStart>();
	}

	Navigator	navigator;
	public Navigator	Navigator { get { return navigator; } }

	// ------------------------------------------------------------------
	public void SetPlayer(GameObject obj)
	{
		m_player = obj;
		// Caches the CarControl so OnApplicationPause, OnRevive and others need no lookup;
		// ClearRefs drops both on a level change.
		m_carControl = obj.GetComponent<CarControl>();
	}

	#pragma warning disable 0414
	/// <summary>
	/// The open pause dialog; TryShowPauseMenu only creates one while this is null, and ClearRefs
	/// nulls it.
	/// </summary>
	GameObject	pauseDialog = null;
	#pragma warning restore 0414

	float	timeOfLastInput = 0f;


	// ------------------------------------------------------------------
	void Update()
	{
		// KeyCode.Escape is also the Android back button. The check is skipped while the in-game
		// options dialog clone exists, and OnApplicationPause(true) applies the same checks as an
		// OS pause.
		if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.Menu))
		{
			if (GameObject.Find("OptionsInGameDialog(Clone)") == null) {
				OnApplicationPause(true);
			}
		}

		// In debug builds this re-applies Profile.s_RoadMarkingsY every frame, overriding the 0.03
		// set at level start.
		if (Debug.isDebugBuild)
		{	AdjustRoadMarkingsY();	}
	
		if (delayedReviveTimer > 0.0f)
		{
			float preTime = 3.0f;
			// Each block fires once, on the frame the timer crosses its threshold. With
			// delayedReviveTime 3.5: camera back on and HUD hidden 0.5 s after DoRevive (3.0
			// left), shake starts at 1.5 s (2.0 left, last argument 2.0 - 0.25 = 1.75), OnRevive
			// at 0.
			if (delayedReviveTimer > preTime && delayedReviveTimer - Time.deltaTime <= preTime)
			{
				if (gameCamera) gameCamera.gameObject.active = true;
				CommonPrefabsScript.get().ShowHud(false);
			}
			
			float timeBeforeShake = 1.5f;
			if (delayedReviveTimer > (delayedReviveTime-timeBeforeShake) && delayedReviveTimer - Time.deltaTime <= delayedReviveTime - timeBeforeShake)
			{
				gameCamera.cameraShake.DoShake(1.0f, 1.5f, 2.5f, 0.0f, (delayedReviveTime - timeBeforeShake) - 0.25f);
			}

			delayedReviveTimer -= Time.deltaTime;
			if (delayedReviveTimer <= 0.0f)
			{
				// Clamped to exactly 0 so DoRevive's assert holds on the next revive.
				delayedReviveTimer = 0.0f;
				OnRevive();
			}
		}

		// this should catch all inputs from the UI and GameInput...
		if ( Input.touchCount > 0 )
		{	
			timeOfLastInput = Time.time;
		}
		
		UpdateMovingSmashables();
		UpdateEnvironmentFX();
	}
	
	/// <summary>
	/// Every guard must pass; at most one car is spawned per frame, and only while the instance
	/// count is below the manager's maxNumber.
	/// </summary>
	private void UpdateMovingSmashables()
	{
		if (navigator == null)
		{
			return;
		}
		if (!navigator.HasGraph)
		{
			return;
		}
		if (!MovingSmashable.Enable)
		{
			return;
		}
		if (!GameData.GenericGameData.Game_enableFodderCars)
		{
			return;
		}
		if (FodderCarManager.get() == null)
		{
			return;
		}		
		if (!FodderCarManager.get().enableCars)
		{
			return;
		}
		
		if (MovingSmashable.InstanceCount < FodderCarManager.get().maxNumber)
		{
			// Default used when PickCar returns a type the switch does not list.
			string prefabName = "MovingCars_med1";
			FodderCarManager.CarSpawnInfo fodderCarInfo = FodderCarManager.get().PickCar();
			if (fodderCarInfo != null)
			{
				switch (fodderCarInfo.type)
				{					
					case FodderCarManager.CarType.Bronco1:
						prefabName = "MovingCars_bronco1";
						break;
					case FodderCarManager.CarType.Bronco2:
						prefabName = "MovingCars_bronco2";
						break;
					case FodderCarManager.CarType.Med1:
						prefabName = "MovingCars_med1";
						break;
					case FodderCarManager.CarType.Med2:
						prefabName = "MovingCars_med2";
						break;
					case FodderCarManager.CarType.Pickup1:
						prefabName = "MovingCars_pickup1";
						break;
					case FodderCarManager.CarType.Pickup2:
						prefabName = "MovingCars_pickup2";
						break;
					case FodderCarManager.CarType.Small1:
						prefabName = "MovingCars_small1";
						break;
					case FodderCarManager.CarType.Small2:
						prefabName = "MovingCars_small2";
						break;
				}
			}
			else
			{
				// The integer overload of Random.Range excludes its maximum, so this yields 1 to
				// 8, one case per prefab.
				int randomNum = UnityEngine.Random.Range(1, 9);
				switch (randomNum)
				{					
					case 1:
						prefabName = "MovingCars_bronco1";
						break;
					case 2:
						prefabName = "MovingCars_bronco2";
						break;
					case 3:
						prefabName = "MovingCars_med1";
						break;
					case 4:
						prefabName = "MovingCars_med2";
						break;
					case 5:
						prefabName = "MovingCars_pickup1";
						break;
					case 6:
						prefabName = "MovingCars_pickup2";
						break;
					case 7:
						prefabName = "MovingCars_small1";
						break;
					case 8:
						prefabName = "MovingCars_small2";
						break;					
				}
			}
			
			// If the prefab fails to load nothing spawns this frame, and the count check retries
			// on the next.
			GameObject fodderCar = Resources.Load(prefabName) as GameObject;
			if (fodderCar != null)
			{
				GameObject carInstance = Instantiate(fodderCar) as GameObject;			
				MovingSmashable movingSmashable = carInstance.GetComponent<MovingSmashable>();				
				if (movingSmashable != null)
				{				
					// The car's own maxSpeed is used only when it is positive and not infinity;
					// otherwise the manager's default applies.
					if (fodderCarInfo != null && fodderCarInfo.maxSpeed != float.PositiveInfinity && 
						fodderCarInfo.maxSpeed > 0.0f)
					{
						movingSmashable.maxSpeed = fodderCarInfo.maxSpeed;
					}
					else
					{
						movingSmashable.maxSpeed = FodderCarManager.get().maxSpeed;
					}
				}
			}			
		}		
	}

    // ------------------------------------------------------------------
	void LateUpdate()
	{
		// Runs every frame from StartMission or LoadToStartMenu until OnLevelWasLoaded clears the
		// flag, so no stale player or navigator survives into the new scene.
		if (areWeChangingLevel)
		{
			ClearRefs();
		}
	}
	
	// ------------------------------------------------------------------
	void OnDestroy()
	{
		// Sends the player's hard and soft currency totals as an analytics event.
		Flurry.LogEvent( "Current_Currency", Profile.HardCurrency, Profile.SoftCurrency);
	}

	// ------------------------------------------------------------------
	void OnApplicationQuit()
	{
		// Makes get() stop recreating the manager while the engine destroys objects on exit.
		areWeQuitting = true;
		return;
	}

// ------------------------------------------------------------------
	/// handles the OS specific 'Application Minimize' event for Android devices

	private void OnApplicationPause(bool pause)
	{
		/// don't do anything when in dev mode
		if (BuildConfig.IsFrasersMachine) {
			// Each guard below leaves the game running without a menu.
			return;
		}
		
		/// don't do anything until the player exists
		if (player == null || !Application.isPlaying) {
			return;
		}

		/// don't do anything if missionEnding exists
		if (MissionManagerScript.get() == null || MissionManagerScript.get().IsMissionEnding()) {
			return;
		}

		/// don't do anything if lootScreenInst exists
		if (this.lootScreenInst != null) {
			return;
		}
		
		/// don't do anything if the carControl doesn't
		CarControl carControl = player.GetComponent<CarControl>();
		if (carControl == null || carControl.IsDead()) {
			return;
		}

		/// Increment number of times resumed in game.
		if (pause == false) {
			Profile.NumLaunchesAndResumes++;
			Debug.Log("GameManagerScript::OnApplicationPause(false) - increment on in-game resume - Profile.NumLaunchesAndResumes = " + Profile.NumLaunchesAndResumes);
		}

		// Called for both pause and resume, so a resume also tries to open the menu, subject to
		// TryShowPauseMenu's own checks.
		TryShowPauseMenu(true);
	}

	// ------------------------------------------------------------------
	public void SetState<T>() where T : GameMgrStateBase
	{
		// Unity's bool conversion also treats a destroyed state component as absent.
		if (m_currentState)
		{
			m_currentState.OnExit();
			m_currentState.enabled = false;
		}
		
		// Reuses a component already on this object, so each state type exists at most once and
		// keeps its field values between visits.
		m_currentState = gameObject.GetComponent<T>();
		if (!m_currentState)
		{
			m_currentState = gameObject.AddComponent<T>();
		}

		if (m_currentState)
		{
			m_currentState.enabled = true;
			m_currentState.OnEnter();
		}
	}
	// ------------------------------------------------------------------
	public void StartMission(LevelParams levelParams)
	{
		// Order matters: params are stored before the load state's OnEnter runs, and
		// areWeChangingLevel is set before the scene switch so LateUpdate clears references and
		// get() will not recreate the manager.
		m_levelParams = levelParams;
		SetState<GameMgrStateLoadLevel>();

		stateLoadScene_sceneToLoad = null;
		
		GameManagerScript.areWeChangingLevel = true;

		// start the spinner here so retry shows it immediately
		Debug.Log("GameManagerScript::StartMission() - AJavaTools.StartIndeterminateProgress(); --- SPINNER START");
		AJavaTools.UI.StartIndeterminateProgress(
			AJavaTools.UI.GRAVITY_CENTER_HORIZONTAL |	AJavaTools.UI.GRAVITY_CENTER_VERTICAL );
		
		if (ScreenManager_V2.Instance != null)
		{
			// PickLoadingScene must run before GetLoadingScene so the scene name and parent name
			// agree.
			ScreenManager_V2.Instance.PickLoadingScene();
			Application.LoadLevel(ScreenManager_V2.Instance.GetLoadingScene());
			loadingScreenName = ScreenManager_V2.Instance.GetLoadingSceneParentName();
		}
		else
		{
			Application.LoadLevel("LoadingScene");
			loadingScreenName = "LoadingScreen_00";
		}
	}
	
	// ------------------------------------------------------------------
	public void	RestartMission()
	{
		StartMission(m_levelParams);
	}

	// ------------------------------------------------------------------
	public void	EndMission(bool success)
	{		
		// Only a win frees lightmaps, pooled objects, flip-book meshes and streamed world before
		// the loot screen.
		if (success)
		{
			FlushUnneededItems();
		}

		ShowLootScreen(success);		
		
		Profile.UpdateAchievementsPercentages();
	}

	// ------------------------------------------------------------------
	public void LoadToStartMenu()
	{
		L.Log("Load FrontEnd...");
		// Marks a level change so LateUpdate clears references and get() will not recreate the
		// manager during the switch.
		GameManagerScript.areWeChangingLevel = true;
		Application.LoadLevel("FrontEnd");
	}

	public void LoadToGameWin()
	{
		GameManagerScript.areWeChangingLevel = true;
		Application.LoadLevel("EndGameTransition");
	}

	// ------------------------------------------------------------------
	void	ClearRefs()
	{
		m_player = null;
		m_carControl = null;
		countdownInst = null;
		pauseDialog = null;
		// A pause dialog left by Restart or Quit never runs its callback, so its press ends here.
		m_pauseButtonDown = false;
		navigator = null;		

		GameData.ClearCachedReferences();
	}

	private void	FlushUnneededItems()
	{
		// WorldStreamer is optional per scene; the other managers are used without a check.
		FlushLightmaps();
		CommonPrefabsScript.get().objectRecycler.UnloadAll();
		CharacterManagerScript.get().DestroyAllFlipBookMeshes();
		if (WorldStreamer.get())
		{
			WorldStreamer.get().UnloadAllAndDisable();
		}
	}

	private void FlushLightmaps()
	{
		// The settings are emptied first so no lightmap entry still points at a texture that is
		// about to be unloaded.
		LightmapData[]	lightmaps = LightmapSettings.lightmaps;
		LightmapSettings.lightmaps = new LightmapData[0];
		
		foreach (LightmapData lmSettings in lightmaps)
		{
			if (lmSettings.lightmapNear != null)
			{	Resources.UnloadAsset(lmSettings.lightmapNear);	}
			if (lmSettings.lightmapFar != null)
			{	Resources.UnloadAsset(lmSettings.lightmapFar);	}
		}
	}
	
	// ------------------------------------------------------------------
	public void	TryShowPauseMenu(bool show)
	{
		// Opens a menu only on a fresh press, in play state, with no options dialog and no pause
		// dialog already up.
		if (show && !m_pauseButtonDown &&
			(m_currentState as GameMgrStatePlay) &&

			OptionsDialog.Instance == null &&
			pauseDialog == null)
		{
			// The callback clears the press flag and saves options to the profile when confirmed.
			pauseDialog = Dialog.Show(
				CommonPrefabsScript.get().MenuPauseMenuPrefab,
				delegate(bool ok)
				{
					m_pauseButtonDown = false;

					if (ok)
					{
						OptionsDialog.SaveToProfile();
					}
				});
			
			if (HUD.Instance != null)
			{
				// The dialog's world position before reparenting becomes its local position under
				// the HUD.
				Vector3 pos = pauseDialog.transform.position;
				pauseDialog.transform.parent = HUD.Instance.gameObject.transform;
				pauseDialog.transform.localPosition = pos;
			}
		}
		
		// Ends equal to show even when no dialog opened, so after a true call another menu needs a
		// false call, the dialog callback or ClearRefs first.
		m_pauseButtonDown = show;
	}

	// ------------------------------------------------------------------
	public void	SetTimeScale(float f)
	{
		// Ignored while paused and not deferred, so a scale requested during a pause is lost.
		if (IsPaused)	return;
		m_timeScale = f;
		Time.timeScale = f;
		// Keeps physics at 50 steps per real second: f = 0.5 gives a 0.01 step, and 0.5 game
		// seconds per real second makes 50 steps.
		Time.fixedDeltaTime = 0.02f * f;
	}

	// ------------------------------------------------------------------
	public void PauseGame(bool b)
	{
		if (b)
		{
			if (m_pauseLevel == 0)
			{
				m_pauseLevel++;
				// m_timeScale stays untouched so unpausing restores the pre-pause scale.
				Time.timeScale = 0.0f;
				PauseInGameAudio(true);
			}
			else
			{
				L.Log("WARNING: Pause count is > 0, trying to pause, not good!!");
			}
		}
		else
		{
			if (m_pauseLevel >= 1)
			{
				if (m_pauseLevel > 1)
				{
					L.Log("WARNING: Pause count is > 1, not good!!");
				}
				
				// Time and audio resume only when the count reaches zero.
				if (--m_pauseLevel == 0)
				{
					Time.timeScale = m_timeScale;
					PauseInGameAudio(false);
				}
			}
			else
			{
				L.Log("WARNING: Pause count is 0, trying to unpause, not good!!");
			}
		}
	}
	// ------------------------------------------------------------------
	public bool	IsPaused		{ get { return m_pauseLevel > 0; } }


	// ------------------------------------------------------------------
	public void	PauseGame_Soft(bool b)
	{
		m_softPause = b;
	}

	// ------------------------------------------------------------------
	public bool	IsSoftPaused	{ get { return m_softPause; } }
	
	// ------------------------------------------------------------------
	public void PauseAllAudio(bool b)
	{
		AudioListener.pause = b;
	}

	// ------------------------------------------------------------------
	public void PauseInGameAudio(bool b)
	{
		// GetComponentsInChildren runs for every GameObject, so a source is reached once for each
		// of its ancestors as well, which only repeats the same mute value.
		UnityEngine.Object[] list = FindObjectsOfType(typeof(GameObject));
		foreach (UnityEngine.Object o in list)
		{
			GameObject go = o as GameObject;
			if (!go)
			{
				continue;
			}

			AudioSource[] sources = go.GetComponentsInChildren<AudioSource>();
			if (sources == null)
			{
				continue;
			}
			
			foreach (AudioSource a in sources)
			{
				// only mute if it is a looping audio clip, don't mute oneShot or interrupt audio channels...
				// since parking the app and resuming now mutes the "car sound" correctly.
				if ( a.loop )
				{	a.mute = b;	}
			}
		}
	}

	// ------------------------------------------------------------------
	public void	ShowCountdown()
	{
		if (countdownInst == null)
		{
			GameObject prefab = Resources.Load("GUI/GUI_Countdown") as GameObject;
			countdownInst = Instantiate(prefab) as GameObject;
		}
	}

	// ------------------------------------------------------------------
	public void ShowLootScreen(bool won)
	{
		// Nothing happens while a screen already exists. A loss without the fail screen allowed
		// instead clears loot, rolls back onboarding and returns to the front end behind a
		// spinner.
		if (lootScreenInst == null)
		{
			CommonPrefabsScript.get().ShowHud(false);
			if (gameCamera) gameCamera.gameObject.active = false;

			if (won)
			{
				GameObject prefab = Resources.Load("GUI/GUI_MissionWinScreen") as GameObject;
				lootScreenInst = Instantiate(prefab) as GameObject;
			}
			else
			{
				if (OnboardingData.AllowFailScreen)
				{
					GameObject prefab = Resources.Load("GUI/GUI_MissionFailScreen") as GameObject;
					lootScreenInst = Instantiate(prefab) as GameObject;
				}
				else
				{
					Debug.Log("GameManagerScript::ShowLootScreen() - AJavaTools.StartIndeterminateProgress(); --- SPINNER START" );
					AJavaTools.UI.StartIndeterminateProgress(
						AJavaTools.UI.GRAVITY_CENTER_HORIZONTAL | AJavaTools.UI.GRAVITY_CENTER_VERTICAL );
					Profile.ClearLoot();
					OnboardingData.Rollback();
					get().LoadToStartMenu();
				}

				// Runs on every loss, including the front-end path, and turns off unloading on the
				// next memory warning.
				Resources.UnloadUnusedAssets();

				MemoryWarningHandler.UnloadUnusedAssetsOnNextWarning = false;
			}
		}
	}

	// ------------------------------------------------------------------
	public static void	LoadToCurrentLevelCB(bool b, DebugOptionBool debugOption)
	{
		// Resets the option to false so it works as a one-shot button.
		if (!b)	return;
		s_loadToCurrentLevel.Set(false);
		get().LoadToCurrentLevel();
	}

	// ------------------------------------------------------------------
	private void LoadToCurrentLevel()
	{
		// Without stored params, the current scene's name becomes the mission level.
		if (m_levelParams == null)
		{
			LoadToMission(Application.loadedLevelName, null);
		}
		else
		{
			StartMission(m_levelParams);
		}
	}
	
	// ------------------------------------------------------------------
	public void LoadToMission(string baseLevel, string missionLevel)
	{
		// Two valid names fill both fields. With one, baseLevelName is null and that name becomes
		// missionLevelName: ("CityBase", null) gives mission "CityBase". With neither, the current
		// scene name is used.
		if (m_levelParams == null)
		{
			m_levelParams = new LevelParams();
		}

		bool baseValid = baseLevel != null && baseLevel.Length > 0;
		bool missionValid = missionLevel != null && missionLevel.Length > 0;

		if (baseValid && missionValid)
		{
			m_levelParams.baseLevelName = baseLevel;
			m_levelParams.missionLevelName = missionLevel;
		}
		else
		{
			m_levelParams.baseLevelName = null;
			if (baseValid)
			{
				m_levelParams.missionLevelName = baseLevel;
			}
			else if (missionValid)
			{
				m_levelParams.missionLevelName = missionLevel;
			}
			else
			{
				m_levelParams.missionLevelName = Application.loadedLevelName;
			}
		}

		// Find the MissionData
		MissionData missionData = null;
		// Takes the first entry whose mission or baseLevel equals the chosen name.
		for (int i = 0; i < GameData.Missions.Length; ++i)
		{
			if (GameData.Missions[i].mission == m_levelParams.missionLevelName ||
				GameData.Missions[i].baseLevel == m_levelParams.missionLevelName)
			{
				missionData = GameData.Missions[i];
				break;
			}
		}

		if (missionData == null)
		{
			L.LogWarning("WARNING: Couldn't find MissionData to match level: " + m_levelParams.missionLevelName + ".  Using MissionData[0]...");
			// Falls back to the first mission so loading can still go ahead.
			missionData = GameData.Missions[0];
		}

		m_levelParams.missionData = missionData;
		
		L.Log("LoadToMission: base:" + m_levelParams.baseLevelName + " mssn:" + m_levelParams.missionLevelName );
		
		StartMission(m_levelParams);
	}
	
	
	// ------------------------------------------------------------------
	public void DoRevive()
	{
		// The timer drives the 3.5 s revive sequence in Update; OnRevive runs when it reaches
		// zero.
		L.Assert( delayedReviveTimer == 0.0f, "DoRevive already called!");
		delayedReviveTimer = delayedReviveTime;
		if (PerfManagerScript.s_enableParticles)
		{
			Instantiate(CommonPrefabsScript.get().ReviveEffect, player.transform.position, Quaternion.identity);
		}

		// Logs one more than GetNumRevivesUsed returns, with mission completion and name.
		int revivesUsed = MissionManagerScript.get().GetNumRevivesUsed();
		revivesUsed++;
		Flurry.LogEvent("Revive_Used", revivesUsed, MissionManagerScript.get().GetMissionPctComplete(), MissionManagerScript.get().GetMissionName());
	}
	
// ------------------------------------------------------------------
	private void OnRevive()
	{
		// Restores the HUD hidden at the sequence start, restarts the car, makes it invincible
		// with 10, then notifies objectives and the mission manager.
		CommonPrefabsScript.get().ShowHud(true);
		if (get().carControl)
		{
			get().carControl.Restart();
			get().carControl.MakeInvincible(10.0f);
		}
		else
		{
			L.LogError("OnRevive: no carControl!!!");
		}

		if (ObjectiveManager.get())
		{	ObjectiveManager.get().OnRevive(); }
		
		MissionManagerScript.get().OnRevive();
	}
	
	
	// -----------------------------------------------------------
	private static void OnCreateCar(float value, DebugOption debugOption)
	{
		// Spawns the car at a random PlayerSpawnPoints point, named "Player" and registered
		// through SetPlayer; unlike OnSwitchToCar, it leaves any existing player in place.
		CarData[] carDatas = GameData.Get<CarData>();
		CarData carData = carDatas[(int)value];
			
		GameObject car = null;
		car = (GameObject)carData.prefab;

		MathUtil.PosRot posrot = MissionManagerScript.GetRandomSpawnPoint("PlayerSpawnPoints");
		GameObject go = (GameObject)Instantiate(car, posrot.pos, posrot.rot);
		go.name = "Player";				
		get().SetPlayer(go);
		CarControl carControl = go.GetComponent<CarControl>();
		carControl.InitFromCarData(carData, 1);
	}

	// -----------------------------------------------------------
	private static void OnCreateCar10(float value, DebugOption debugOption)
	{
		OnCreateCar(value + 10, debugOption);
	}

	// -----------------------------------------------------------
	private static void OnSwitchToCar(float value, DebugOption debugOption)
	{
		// Max follows the current car count on each call; -1 means no switch.
		debugOption.Max = GameData.Cars.Length - 1;
		if (value < 0)	return;
		int n = (int)value;

		CarData carData = GameData.Cars[n];
		
		GameObject car = (GameObject)carData.prefab;
		if (!car) return;
		
		GameObject player = get().player;
		if (!player) return;
		
		L.Log(" DebugCar: " + (int)value + "  " + carData.name + "  " + carData.fancyName );
		
		// replace it
		GameObject go = (GameObject)Instantiate(car, player.transform.position, player.transform.rotation);
		go.name = "Player";
		GameManagerScript.get().SetPlayer(go);
		CarControl carControl = go.GetComponent<CarControl>();
		carControl.InitFromCarData(carData, 1);
		
		// remove it
		Destroy(player);
		
		// if happens to be fired during a fatty session, update splat behavior
		UnityEngine.Object[] list = FindObjectsOfType(typeof(ZombieFatty));
		// Every fatty in the scene becomes a trigger or a solid collider depending on whether the
		// new car can splat fatties.
		foreach (UnityEngine.Object o in list)
		{
			((ZombieFatty)o).gameObject.collider.isTrigger = carData.CanSplatFatties;
		}
	}


	// ------------------------------------------------------------------
	public static void		OnQuit(bool b, DebugOptionBool debugOption)
	{
		// Resets the load option too, then quits.
		if (!b)	return;
		s_loadToCurrentLevel.Set(false);
		Application.Quit();
	}

	// ------------------------------------------------------------------
	public bool	CanDoLootDrop()
	{
		// Nuke cam
		if( CameraHeroMgr.IsDoingHeroCam() )
		{
			// No loot drops while the hero camera is active.
			return( false );			
		}
		
		return( true );
	}
	
	/// <summary>
	/// Set after one SpawnEnvironmentFX call even when it spawns nothing, giving at most one
	/// attempt per level; OnLevelWasLoaded resets it.
	/// </summary>
	private bool attemptedToSpawnEnvFX = false;
	private void UpdateEnvironmentFX()
	{
		if (!attemptedToSpawnEnvFX)
		{
			if (FollowCamera.instance == null)
				return;

			// FollowCamera.instance is checked first because the Camera property reads it without
			// a check.
			GameObject cameraObj = Camera.gameObject;
			if (cameraObj == null)
				return;

			CarControl carControl = FindObjectOfType(typeof(CarControl)) as CarControl;
			if (carControl == null)
				return;

			SpawnEnvironmentFX(cameraObj, carControl.gameObject);
			attemptedToSpawnEnvFX = true;
		}
	}
	
	// ------------------------------------------------------------------
	public void SpawnEnvironmentFX(GameObject cameraObj, GameObject carObj)
	{
		if (GameData.GenericGameData.Game_enableBonusEffects == false)
		{
			return;
		}
		if (GenUtil.PlatformFeaturesBonusFX == false)
		{
			return;
		}
		if (levelParams == null)
		{
			return;
		}
		if (levelParams.missionData == null)
		{
			return;
		}
        
		// The float overload is inclusive; with odds 0.25 about a quarter of levels get an effect.
		if (UnityEngine.Random.Range(0f, 1f) > GameData.GenericGameData.Game_bonusEffectOdds)
			return;            // don't make an effect
        
		GameObject[] randomEnvObjs = null;
		if(levelParams.missionData.IsNightMission)
		{
			randomEnvObjs = CommonPrefabsScript.get().randomNightEnvironmentFX;
		}
		else
		{
			randomEnvObjs = CommonPrefabsScript.get().randomDayEnvironmentFX;
		}
        
        
		// A mission's own environmentFX overrides the random day or night pick.
		GameObject p = (GameObject)levelParams.missionData.environmentFX; 
		if (p == null)
			p = randomEnvObjs[UnityEngine.Random.Range(0, randomEnvObjs.Length)];
        
		if (p == null)
		{
			Debug.LogError("ERROR: Unable to locate a valid environment FX prefab");
			return;
		}
        
		GameObject goNew = Instantiate(p) as GameObject;
		if (goNew == null)
		{
			Debug.LogError("ERROR: unable to instantiate environment FX object");
			return;
		}
        
		// Attached to the camera with zero offset, rotation and unit scale so it moves with the
		// view.
		goNew.transform.parent = cameraObj.transform;
		goNew.transform.localPosition = Vector3.zero;
		goNew.transform.localEulerAngles = Vector3.zero;
		goNew.transform.localScale = Vector3.one;
    
		// determine the index of the environmentFX in the list
		int index = -1;
		// A mission-specific prefab that is not in the day or night list leaves index at -1, and
		// no car effect is added.
		for (int i = 0; i < randomEnvObjs.Length; ++i)
		{
			if (randomEnvObjs[i] == p)
			{
				index = i;
				break;
			}
		}
		
		if (index != -1)
		{
			
			// This list pairs by index with the day or night list: picking entry 2 attaches
			// dependentCarEnvironmentFX[2] to the car.
			GameObject[] randomCarObjs = CommonPrefabsScript.get().dependentCarEnvironmentFX;
			if (index < 0 || index >= randomCarObjs.Length)
			{
				Debug.LogError("ERROR: invalid dependent effect index");
				return;
			}
			
			if (randomCarObjs[index] != null)
			{
				goNew = Instantiate(randomCarObjs[index]) as GameObject;
				if (goNew == null)
				{
					Debug.LogError("ERROR: unable to instantiate dependent environment FX object");
					return;
				}
				
				goNew.transform.parent = carObj.transform;
				goNew.transform.localPosition = Vector3.zero;
				goNew.transform.localEulerAngles = Vector3.zero;
				goNew.transform.localScale = Vector3.one;
			}
		}
	}
	
	// ------------------------------------------------------------------
	public void	ReplaceAllRoadMarkingsY()
	{
		// All three objects are processed with the same height.
		float yval = 0.03f;
		
		ReplaceRoadMarkingsY( yval, "Res_RoadDetails" );
		ReplaceRoadMarkingsY( yval, "DT_RoadSigns" );
		ReplaceRoadMarkingsY( yval, "Road_Markings" );
	}
	
	// ------------------------------------------------------------------
	public void ReplaceRoadMarkingsY( float yValue, string prefabName )
	{
		
		// The scene original is destroyed and its Android prefab instantiated. Unity names that
		// copy with a "(Clone)" suffix, which the second Find matches.
		GameObject go = GameObject.Find (prefabName);
		
		if (go != null)
		{
			Debug.Log( "ReplaceRoadMarkingsY() found " + prefabName );
			Destroy ( go );
			
			go = Resources.Load ( "Android/" + prefabName + "_Android", typeof(GameObject) ) as GameObject;	
			
			if (go != null)
			{
				go = Instantiate(go) as GameObject;
				Debug.Log( "ReplaceRoadMarkingsY() loaded Android/" + prefabName + "_Android" );
			}
		}		
		
		go = GameObject.Find (prefabName + "_Android(Clone)");
		if (go != null)
		{			
			Debug.Log( "ReplaceRoadMarkingsY() found " + prefabName + "_Android(Clone)");
			// Only the local y changes; x and z are kept.
			if (go.transform.localPosition.y != yValue)
			{
				go.transform.localPosition = new Vector3(
					go.transform.localPosition.x,
					yValue,
					go.transform.localPosition.z);
				Debug.Log( "ReplaceRoadMarkingsY() adjusted Yvalue to " + yValue);
			}			
		}		
	}

  	// ------------------------------------------------------------------
  	public void AdjustRoadMarkingsY()
  	{	
		// Same three clones as ReplaceAllRoadMarkingsY, but the height comes from the profile
		// setting each time this runs.
		float newYvalue = Profile.s_RoadMarkingsY;
		
		GameObject go = GameObject.Find ("Res_RoadDetails_Android(Clone)");			
		if (go != null)
		{		
			if (go.transform.localPosition.y != newYvalue)
			{
				go.transform.localPosition = new Vector3(
					go.transform.localPosition.x,
					newYvalue,
					go.transform.localPosition.z);
			}			
		}	
		
		go = null;
		go = GameObject.Find ("DT_RoadSigns_Android(Clone)");			
		if (go != null)
		{		
			if (go.transform.localPosition.y != newYvalue)
			{
				go.transform.localPosition = new Vector3(
					go.transform.localPosition.x,
					newYvalue,
					go.transform.localPosition.z);
			}			
		}			

		go = null;
		go = GameObject.Find ("Road_Markings_Android(Clone)");			
		if (go != null)
		{		
			if (go.transform.localPosition.y != newYvalue)
			{
				go.transform.localPosition = new Vector3(
					go.transform.localPosition.x,
					newYvalue,
					go.transform.localPosition.z);
			}			
		}
	}
}
