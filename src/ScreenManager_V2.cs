/*
 * Runs the front-end menu as a state machine. At startup it waits briefly and makes sure game data
 * exists, showing an update dialog once if needed. It then shows an optional loading scene,
 * additively loads every preloaded screen scene, and shows the title screen or the first screen.
 * After that, PushScreen, PopScreen and ReplaceWithScreen work out which screens to show and hide,
 * and load any absent scenes. Outgoing screens are hidden until each reports ready, then incoming
 * screens are activated until they are ready too, and the machine settles in Idle. Update advances
 * the machine every frame and keeps input locked outside Idle and Data Update; static fields keep
 * the title and update checks to once per run.
 */
using System;using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScreenManager_V2 : MonoBehaviour
{
	/// <summary>
	/// Cached singleton; cleared in OnDestroy so the next Instance lookup searches the loaded
	/// scenes again.
	/// </summary>
	private static ScreenManager_V2 _internal_instance;

	public static ScreenManager_V2 Instance
	{
		get
		{
			if (_internal_instance == null)
			{
				_internal_instance = (ScreenManager_V2)FindObjectOfType(typeof(ScreenManager_V2));
			}
			return _internal_instance;
		}
	}

	public string titleScreen;

	public string firstScreen;

	public string dailyRewardScreen;

	/// <summary>
	/// Start turns each entry into a ScreenInfo keyed by its screen name; a duplicate name makes
	/// Dictionary.Add throw there.
	/// </summary>
	public ScreenData[] screenData = new ScreenData[0];

	public GameObject promptPrefab;

	public GameObject promptAnchor;

	public GameObject crawlPrefab;

	public string titleLoadingScene;

	public string titleLoadingSceneParentName;

	public LoadingScene[] loadingScene = new LoadingScene[0];

	public GameObject loadingAnchor;

	public string build_tag;

	/// <summary>
	/// Static, so it outlives this component; once the title has been shown, later visits go
	/// straight to firstScreen unless onboarding is on its first mission.
	/// </summary>
	private static bool sawTitle = false;

	/// <summary>
	/// Chosen by PickLoadingScene; with an empty loadingScene array it stays 0, and the bounds
	/// checks in GetLoadingScene report that no loading scene exists.
	/// </summary>
	private static int loadingScreenIndex = 0;

	/// <summary>
	/// Static guard so the update dialog is offered at most once per run, even if the data is still
	/// not current afterwards.
	/// </summary>
	private static bool attemptedUpdate = false;

	private Menu menu = new Menu();

	private Prompt prompt;

	private LoadingSceneInfo loadingSceneInfo;

	/// <summary>
	/// Both pending lists are rebuilt by ShowScreen and consumed by Load Absent and the two
	/// transition states.
	/// </summary>
	private List<string> pendingHideScreens = new List<string>();

	private List<string> pendingShowScreens = new List<string>();

	/// <summary>
	/// Navigation history; the last entry is the most recently pushed screen and the first is the
	/// one set by ReplaceWithScreen.
	/// </summary>
	private List<string> screenStack = new List<string>();

	/// <summary>
	/// Set when Transition Out already moved the garage camera, so Transition In does not move it
	/// again; Idle resets it.
	/// </summary>
	private bool garageCameraSet;

	private Dictionary<string, ScreenInfo> screenInfo = new Dictionary<string, ScreenInfo>();

	private string currentScreen;

	private BriteviaCamera guiCamera;

	private GameObject crawlText;

	public string CurrentScreen
	{
		get
		{
			return currentScreen;
		}
	}

	public bool ShowTitleScreen
	{
		get
		{
			return !sawTitle || OnboardingData.OnFirstMission;
		}
	}

	public bool AllowOnboarding
	{
		get
		{
			// Onboarding is blocked while no screen is current, on the title screen, and during
			// any load or transition.
			if (string.IsNullOrEmpty(currentScreen) || currentScreen == titleScreen || menu.CurrentState != "Idle")
			{
				return false;
			}
			ScreenInfo value;
			// Either the static screen settings or the live screen component can veto onboarding;
			// a screen with no entry allows it.
			if (screenInfo.TryGetValue(currentScreen, out value))
			{
				if (value.ScreenData != null && !value.ScreenData.allowOnboarding)
				{
					return false;
				}
				if (value.FrontEndScreen != null && !value.FrontEndScreen.AllowOnboarding)
				{
					return false;
				}
			}
			return true;
		}
	}

	public bool AllowAudio
	{
		get
		{
			string currentState = menu.CurrentState;
			// Audio is disallowed only while the preloaded shared and unshared scenes are loading.
			if (currentState != null && (currentState == "Load Shared" || currentState == "Load Unshared"))
			{
				return false;
			}
			return true;
		}
	}

	public BriteviaCamera GuiCamera
	{
		get
		{
			if (guiCamera == null)
			{
				guiCamera = (BriteviaCamera)FindObjectOfType(typeof(BriteviaCamera));
			}
			return guiCamera;
		}
	}

	public string MarketURL
	{
		get
		{
			return AJavaTools.Internet.GetGameURL();
		}
	}

	private void Start()
	{
		// Input stays locked from the first frame; Update only unlocks it once the machine reaches
		// Data Update or Idle.
		BriteviaCore.LockInput();
		menu.AddState(new Menu.State("Init", string.Empty, State_Init_Init));
		menu.AddState(new Menu.State("Data Update", string.Empty, State_Init_DataUpdate));
		menu.AddState(new Menu.State("Begin Loading", string.Empty, State_Init_BeginLoading));
		menu.AddState(new Menu.State("Load Shared", string.Empty, State_Init_LoadShared));
		menu.AddState(new Menu.State("Load Unshared", string.Empty, State_Init_LoadUnshared));
		menu.AddState(new Menu.State("Loading Cleanup", string.Empty, State_Init_LoadingCleanup));
		menu.AddState(new Menu.State("Show Initial Screen", string.Empty, State_Init_ShowInitialScreen));
		menu.AddState(new Menu.State("Idle", string.Empty, State_Init_Idle));
		menu.AddState(new Menu.State("Load Absent", string.Empty, State_Init_LoadAbsent));
		// The two transition states also get a State_Update_ handler, which polls the screens
		// until hiding or showing finishes; the other states advance by calling SetState from
		// their handler or from a coroutine they start.
		menu.AddState(new Menu.State("Transition Out", string.Empty, State_Init_TransitionOut, State_Update_TransitionOut));
		menu.AddState(new Menu.State("Transition In", string.Empty, State_Init_TransitionIn, State_Update_TransitionIn));
		ResetScreenStack();
		ScreenData[] array = screenData;
		// Builds the name-to-ScreenInfo map before any navigation; every later lookup indexes this
		// map directly.
		foreach (ScreenData data in array)
		{
			screenInfo.Add(data.screen, new ScreenInfo(data));
		}
		OnboardingData.GuaranteeInstance();
		OnboardingData.InGame = false;
		// Clears to solid black until screens are ready; Transition In and always-shared screens
		// later switch clearing off.
		GuiCamera.camera.backgroundColor = Color.black;
		GuiCamera.camera.clearFlags = CameraClearFlags.SolidColor;
		Debug.Log("device model is " + SystemInfo.deviceModel);
		Debug.Log("device name is " + SystemInfo.deviceName);
		Debug.Log("graphics device name is " + SystemInfo.graphicsDeviceName);
		Debug.Log("system memory size is " + SystemInfo.systemMemorySize);
		Debug.Log("device processor type is " + SystemInfo.processorType);
		Debug.Log("device number of processor is " + SystemInfo.processorCount);
	}

	private void Update()
	{
		menu.Update();
		switch (menu.CurrentState)
		{
		case "Idle":
		case "Data Update":
		{
			// Null means no active screen has expressed a preference. A null value leaves the
			// result null, so the next screen acts as the first. After a value is set, a false
			// sets it to false and a true ends the scan as true. The result therefore follows
			// dictionary order: [true, false] gives false and [false, true] gives true.
			bool? combinedLock = null;
			foreach (ScreenInfo value in screenInfo.Values)
			{
				if (!(value.FrontEndScreen != null) || !value.FrontEndScreen.gameObject.active)
				{
					continue;
				}
				bool? lockInput = value.FrontEndScreen.LockInput;
				if (!combinedLock.HasValue)
				{
					combinedLock = lockInput;
				}
				else if (lockInput == false)
				{
					combinedLock = false;
				}
				else if (lockInput == true)
				{
					combinedLock = true;
					break;
				}
			}
			// With no preference from any active screen, input is unlocked.
			if (combinedLock.HasValue)
			{
				if (combinedLock.Value)
				{
					BriteviaCore.LockInput();
				}
				else
				{
					BriteviaCore.UnlockInput();
				}
			}
			else
			{
				BriteviaCore.UnlockInput();
			}
			break;
		}
		default:
			// Every other state, such as loading or a transition, keeps input locked.
			BriteviaCore.LockInput();
			break;
		}
	}

	private void OnDestroy()
	{
		_internal_instance = null;
		// Restores the in-game flag that Start cleared.
		OnboardingData.InGame = true;
	}

	private void OnApplicationPause(bool paused)
	{
		// Pausing only resets the car-select flag; resuming requests points and counts one more
		// launch or resume in the profile.
		if (paused)
		{
			ShowedPlayHavenInCarSelect = false;
			return;
		}
		AAds.Tapjoy.GetPoints();
		Profile.NumLaunchesAndResumes++;
		Debug.Log("OnApplicationPause - increment on menu resume - Profile.NumLaunchesAndResumes = " + Profile.NumLaunchesAndResumes);
	}

	public void HideAds()
	{
		GWalletHelper.HideAd();
	}

	public void DelayedExit()
	{
		StartCoroutine(WaitAndQuit());
	}

	public void PushScreen(string screenToPush)
	{
		// Pushing firstScreen is redirected to the daily reward screen when one is configured, it
		// is not already current, and UpdateData returns true. UpdateData is called only when the
		// cheaper checks pass. In that case the stack records the reward screen.
		if (screenToPush == firstScreen && currentScreen != dailyRewardScreen && !string.IsNullOrEmpty(dailyRewardScreen) && GameData.DailyRewardData.UpdateData())
		{
			screenToPush = dailyRewardScreen;
		}
		screenStack.Add(screenToPush);
		ShowScreen(screenToPush);
	}

	public void PopScreen()
	{
		if (screenStack.Count == 0)
		{
			Debug.LogWarning("Cannot pop when screen stack is empty.");
			return;
		}
		// With a first screen configured, the bottom stack entry is never popped.
		if (!string.IsNullOrEmpty(firstScreen) && screenStack.Count == 1)
		{
			Debug.LogWarning("Cannot pop default first screen (" + firstScreen + ")");
			return;
		}
		screenStack.RemoveAt(screenStack.Count - 1);
		string previousScreen = screenStack[screenStack.Count - 1];
		// Same daily reward redirect as PushScreen, but here the stack keeps firstScreen and only
		// the screen shown changes.
		if (!string.IsNullOrEmpty(dailyRewardScreen) && currentScreen != dailyRewardScreen && previousScreen == firstScreen && GameData.DailyRewardData.UpdateData())
		{
			previousScreen = dailyRewardScreen;
		}
		ShowScreen(previousScreen);
	}

	public void ReplaceWithScreen(string newScreen)
	{
		// Clears the history so newScreen becomes the only entry, apart from the daily reward
		// redirect done in PushScreen.
		ResetScreenStack();
		PushScreen(newScreen);
	}

	public bool ShowedPlayHavenInCarSelect
	{
		get;
		set;
	}

	public bool ShowedPlayHavenInStore
	{
		get;
		set;
	}

	private void ShowScreen(string screenToShow)
	{
		// An unknown name only logs an error, and asking for the current screen again does
		// nothing, so neither starts a transition.
		if (!screenInfo.ContainsKey(screenToShow))
		{
			Debug.LogError("Screen to show (" + screenToShow + ") has no Screen Data!");
			return;
		}
		ScreenData screenData = screenInfo[screenToShow].ScreenData;
		if (screenData == null || screenToShow == currentScreen)
		{
			return;
		}
		bool showShared = screenData.showShared;
		pendingShowScreens.Clear();
		pendingHideScreens.Clear();
		// Example: target Store, current Garage, shared TopBar with showShared false gives show
		// [Store] and hide TopBar and Garage. If TopBar is alwaysShared, it gives show [Store,
		// TopBar] and hide [Garage]. Screens that are not the target, not shared and not current
		// are left alone.
		foreach (ScreenInfo value in screenInfo.Values)
		{
			// Resetting both flags lets the transition states call OnReady and OnHidden exactly
			// once per screen for this navigation.
			value.OnReadyCalled = false;
			value.OnHiddenCalled = false;
			string screen = value.ScreenData.screen;
			if (value.ScreenData.screen == screenToShow)
			{
				// Kept at index 0 because Transition In and SetPendingGarageCamera treat the first
				// entry as the new current screen.
				pendingShowScreens.Insert(0, screen);
			}
			else if (value.ScreenData.isShared || value.ScreenData.alwaysShared)
			{
				if (showShared || value.ScreenData.alwaysShared)
				{
					pendingShowScreens.Add(screen);
				}
				else
				{
					pendingHideScreens.Add(screen);
				}
			}
			else if (value.ScreenData.screen == currentScreen)
			{
				pendingHideScreens.Add(screen);
			}
		}
		if (crawlText != null)
		{
			// The crawl object exists only if Show Initial Screen created it; each screen decides
			// whether it is visible.
			crawlText.SetActiveRecursively(screenData.showCrawl);
		}
		// In the title flow, loaded screens start inactive and absent ones have no component yet.
		// The hide list is trimmed to loaded, active screens so that Transition Out calls OnHide
		// only on screens that are on display.
		if (ShowTitleScreen)
		{
			List<string> list = new List<string>();
			foreach (string pendingHideScreen in pendingHideScreens)
			{
				ScreenInfo value2;
				if (screenInfo.TryGetValue(pendingHideScreen, out value2) && value2.FrontEndScreen != null && value2.FrontEndScreen.gameObject.active)
				{
					list.Add(pendingHideScreen);
				}
			}
			pendingHideScreens = list;
		}
		// Load Absent loads whatever is still missing, then hands over to Transition Out.
		menu.SetState("Load Absent");
	}

	private void SetPendingGarageCamera()
	{
		// Only the target screen's setting counts; a garageCamera value of 0 leaves the camera as
		// it is.
		if (pendingShowScreens.Count > 0)
		{
			ScreenData screenData = screenInfo[pendingShowScreens[0]].ScreenData;
			if (screenData.garageCamera != 0)
			{
				GarageEnvironment garageEnvironment = (GarageEnvironment)FindObjectOfType(typeof(GarageEnvironment));
				if (garageEnvironment != null)
				{
					garageEnvironment.SetCameraView(screenData.garageCamera);
					garageCameraSet = true;
				}
			}
		}
	}

	public void PickLoadingScene()
	{
		// Random.Range with ints excludes the maximum; for an empty array it returns 0.
		loadingScreenIndex = UnityEngine.Random.Range(0, loadingScene.Length);
	}

	public string GetLoadingScene()
	{
		// The title flow always uses its dedicated loading scene instead of the random pick.
		if (ShowTitleScreen)
		{
			return titleLoadingScene;
		}
		if (loadingScreenIndex >= loadingScene.Length)
		{
			Debug.LogError("No loading scenes available!");
			return null;
		}
		return loadingScene[loadingScreenIndex].name;
	}

	public string GetLoadingSceneParentName()
	{
		if (ShowTitleScreen)
		{
			return titleLoadingSceneParentName;
		}
		if (loadingScreenIndex >= loadingScene.Length)
		{
			Debug.LogError("No loading scenes available!");
			return null;
		}
		return loadingScene[loadingScreenIndex].parentName;
	}

	private void ResetScreenStack()
	{
		screenStack.Clear();
	}

	private static Vector3 MoveXYTo(Vector3 from, Vector3 to)
	{
		// Keeps the z of from, so objects move within their plane without changing depth: from
		// (1,2,5) to (7,8,-10) gives (7,8,5).
		return new Vector3(to.x, to.y, from.z);
	}

	private bool AllScreensPreloaded(List<string> screens)
	{
		foreach (string screen in screens)
		{
			if (!screenInfo[screen].ScreenData.isPreloaded)
			{
				return false;
			}
		}
		return true;
	}

	private void KillReferenceCameras()
	{
		// Cameras flagged reference arrive with loaded scenes and are destroyed. Each remaining
		// camera is assigned to BriteviaCore in turn, so the last one found wins.
		BriteviaCamera[] array = (BriteviaCamera[])FindObjectsOfType(typeof(BriteviaCamera));
		foreach (BriteviaCamera briteviaCamera in array)
		{
			if (briteviaCamera.reference)
			{
				UnityEngine.Object.Destroy(briteviaCamera.gameObject);
			}
			else
			{
				BriteviaCore.Camera = briteviaCamera.GetComponent<Camera>();
			}
		}
	}

	private void FirstTimeInitialization()
	{
		// Called only from Show Initial Screen the first time the title is shown, guarded by
		// sawTitle.
		ApplicationUtilities.Instance.Init();
		ApplyQualitySettings();
		AAds.Init();
		TapJoyAndroidInit();
		PlayhavenAndroidInit();
		if (AJavaTools.Properties.GetBuildType() == "amazon")
		{
			AAds.Amazon.Init("600x90");
		}
		// The notification feed depends on whether this is a debug build, then on the build
		// locale, falling back to the build type when the locale is "default". The channel name
		// follows the same locale-or-type rule.
		string url = null;
		if (Debug.isDebugBuild)
		{
			url = "http://notifications.example/games/cvz/notifications.txt";
		}
		else if (AJavaTools.Properties.GetBuildLocale().Equals("default"))
		{
			url = "http://pushservices.example/PushNotifications/cvz_" + AJavaTools.Properties.GetBuildType() + "/notification.txt";
		}
		else
		{
			url = "http://pushservices.example/PushNotifications/cvz_" + AJavaTools.Properties.GetBuildLocale() + "/notification.txt";
		}
		if (AJavaTools.Properties.GetBuildLocale().Equals("default"))
		{
			ANotificationManager.Init(true, Debug.isDebugBuild, url, "cvz_" + AJavaTools.Properties.GetBuildType());
		}
		else
		{
			ANotificationManager.Init(true, Debug.isDebugBuild, url, "cvz_" + AJavaTools.Properties.GetBuildLocale());
		}
		Notifications.InitializeNotifications();
	}

	private void ApplyQualitySettings()
	{
		string qualityList = "Available quality settings: ";
		string[] names = QualitySettings.names;
		foreach (string qualityName in names)
		{
			qualityList = qualityList + qualityName + " ";
		}
		Debug.Log(qualityList);
		// Devices with two or fewer processors get level 0, others level 1; names[qualityLevel]
		// needs at least two quality levels defined.
		int qualityLevel = 1;
		if (SystemInfo.processorCount <= 2)
		{
			qualityLevel = 0;
		}
		QualitySettings.SetQualityLevel(qualityLevel, true);
		Debug.Log(GenUtil.GetSystemType().ToString() + " detected; setting render quality to " + QualitySettings.names[qualityLevel]);
		Debug.Log("Master texture limit: " + QualitySettings.masterTextureLimit);
	}

	private IEnumerator ShowLoadingScene(string scene)
	{
		GuiCamera.camera.backgroundColor = Color.black;
		GuiCamera.camera.clearFlags = CameraClearFlags.SolidColor;
		// Additive, so the menu objects already loaded stay in place while the loading scene
		// appears.
		AsyncOperation loadOperation = UnityEngine.Application.LoadLevelAdditiveAsync(scene);
		yield return loadOperation;
		// Found by name only after the load completes; if it is missing, only the GUI camera moves
		// to the anchor.
		loadingSceneInfo.sceneParent = GameObject.Find(GetLoadingSceneParentName());
		if (loadingSceneInfo.sceneParent != null)
		{
			loadingSceneInfo.sceneParent.transform.position = MoveXYTo(loadingSceneInfo.sceneParent.transform.position, loadingAnchor.transform.position);
		}
		// The camera is moved to view the loading scene; Loading Cleanup restores the position
		// saved in Begin Loading.
		GuiCamera.transform.position = MoveXYTo(GuiCamera.transform.position, loadingAnchor.transform.position);
		menu.SetState("Load Shared");
	}

	private IEnumerator LoadScreens(LoadParams loadParams)
	{
		// Scenes load one after another; each is awaited before its screen component is claimed,
		// so the binding below sees only that scene's new objects.
		foreach (string screen in loadParams.screensToLoad)
		{
			ScreenInfo info = screenInfo[screen];
			AsyncOperation loadOperation = null;
			// Devices below normal performance use sceneNameLow when it is set, and otherwise the
			// regular scene.
			if (GenUtil.GetPerformanceType() >= GenUtil.EPerformanceType.NORMAL)
			{
				loadOperation = UnityEngine.Application.LoadLevelAdditiveAsync(info.ScreenData.sceneName);
			}
			else if (string.IsNullOrEmpty(info.ScreenData.sceneNameLow))
			{
				loadOperation = UnityEngine.Application.LoadLevelAdditiveAsync(info.ScreenData.sceneName);
			}
			else
			{
				loadOperation = UnityEngine.Application.LoadLevelAdditiveAsync(info.ScreenData.sceneNameLow);
			}
			yield return loadOperation;
			// Any FrontEndScreen not yet Managed is taken to come from the scene just loaded. If a
			// scene holds several, all are marked managed and the last one found is bound to this
			// screen.
			FrontEndScreen[] screens = (FrontEndScreen[])FindObjectsOfType(typeof(FrontEndScreen));
			foreach (FrontEndScreen fes in screens)
			{
				if (!fes.Managed)
				{
					info.FrontEndScreen = fes;
					fes.Managed = true;
					// In the title flow everything starts hidden. Otherwise always-shared screens
					// appear at once and the GUI camera stops clearing; all other screens wait for
					// Transition In.
					if (ShowTitleScreen)
					{
						fes.gameObject.SetActiveRecursively(false);
					}
					else if (info.ScreenData.alwaysShared)
					{
						fes.gameObject.SetActiveRecursively(true);
						GuiCamera.camera.clearFlags = CameraClearFlags.Nothing;
					}
					else
					{
						fes.gameObject.SetActiveRecursively(false);
					}
				}
			}
		}
		// Runs once after every scene in the batch has loaded, then moves on to the caller's
		// chosen next state.
		KillReferenceCameras();
		menu.SetState(loadParams.nextState);
	}

	private IEnumerator InitWait(float seconds)
	{
		// Real time is used, so the 0.25 s wait is unaffected by Time.timeScale.
		float timer = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - timer < seconds)
		{
			yield return null;
		}
		menu.SetState("Data Update");
	}

	private void State_Init_Init()
	{
		StartCoroutine("InitWait", 0.25f);
	}

	private void State_Init_DataUpdate()
	{
		// Default data is loaded only when there is none at all. The dialog's callback continues
		// to Begin Loading whenever the dialog finishes.
		if (!GameData.HasAnyData)
		{
			GameData.LoadDefaultData();
		}
		if (!GameData.HasCurrentData && !attemptedUpdate)
		{
			UpdateDialog.Go(delegate
			{
				menu.SetState("Begin Loading");
			});
			attemptedUpdate = true;
		}
		else
		{
			menu.SetState("Begin Loading");
		}
	}

	private void State_Init_BeginLoading()
	{
		PickLoadingScene();
		// Without a loading scene, it goes straight to Load Shared; loadingSceneInfo stays null,
		// so Loading Cleanup has nothing to restore.
		if (string.IsNullOrEmpty(GetLoadingScene()) || string.IsNullOrEmpty(GetLoadingSceneParentName()))
		{
			menu.SetState("Load Shared");
			return;
		}
		loadingSceneInfo = new LoadingSceneInfo();
		loadingSceneInfo.originalCameraPosition = GuiCamera.transform.position;
		StartCoroutine("ShowLoadingScene", GetLoadingScene());
	}

	private void State_Init_LoadShared()
	{
		// Preloaded shared screens load first and unshared ones next; screens that are not
		// preloaded load on demand through Load Absent.
		LoadParams loadParams = new LoadParams();
		loadParams.nextState = "Load Unshared";
		foreach (ScreenInfo value in screenInfo.Values)
		{
			if (value.ScreenData.isPreloaded && value.ScreenData.isShared)
			{
				loadParams.screensToLoad.Add(value.ScreenData.screen);
			}
		}
		StartCoroutine("LoadScreens", loadParams);
	}

	private void State_Init_LoadUnshared()
	{
		LoadParams loadParams = new LoadParams();
		loadParams.nextState = "Loading Cleanup";
		foreach (ScreenInfo value in screenInfo.Values)
		{
			if (value.ScreenData.isPreloaded && !value.ScreenData.isShared)
			{
				loadParams.screensToLoad.Add(value.ScreenData.screen);
			}
		}
		StartCoroutine("LoadScreens", loadParams);
	}

	private void State_Init_LoadingCleanup()
	{
		// Undoes Begin Loading: the GUI camera returns to its saved position and the loading scene
		// root is destroyed.
		if (loadingSceneInfo != null)
		{
			GuiCamera.transform.position = loadingSceneInfo.originalCameraPosition;
			UnityEngine.Object.Destroy(loadingSceneInfo.sceneParent);
		}
		loadingSceneInfo = null;
		menu.SetState("Show Initial Screen");
	}

	private void State_Init_ShowInitialScreen()
	{
		if (ShowTitleScreen)
		{
			ReplaceWithScreen(titleScreen);
			if (!sawTitle)
			{
				FirstTimeInitialization();
				sawTitle = true;
			}
		}
		else
		{
			ReplaceWithScreen(firstScreen);
		}
		// The crawl is created hidden, only when enabled and there is text to show; ShowScreen
		// toggles it per screen.
		if (GameData.GenericGameData.FrontEnd_showCrawl && GameData.GenericGameData.CrawlStrings.Length > 0)
		{
			crawlText = UnityEngine.Object.Instantiate(crawlPrefab) as GameObject;
			crawlText.SetActiveRecursively(false);
		}
		// Caps a frame's delta at 1/30 s, about 0.033.
		Time.maximumDeltaTime = 1f / 30f;
	}

	private void State_Init_Idle()
	{
		garageCameraSet = false;
	}

	private void State_Init_LoadAbsent()
	{
		// Only screens that are not preloaded need loading; Transition Out destroys them when they
		// are hidden, so they load again each time they are shown.
		List<string> list = new List<string>();
		foreach (string pendingShowScreen in pendingShowScreens)
		{
			ScreenInfo screenInfo = this.screenInfo[pendingShowScreen];
			if (!screenInfo.ScreenData.isPreloaded)
			{
				list.Add(pendingShowScreen);
			}
		}
		if (list.Count == 0)
		{
			menu.SetState("Transition Out");
			return;
		}
		LoadParams loadParams = new LoadParams();
		loadParams.nextState = "Transition Out";
		loadParams.screensToLoad = list;
		StartCoroutine("LoadScreens", loadParams);
	}

	private void State_Init_TransitionOut()
	{
		// On the first screen currentScreen is empty, so the garage camera is set in Transition In
		// instead.
		if (!string.IsNullOrEmpty(currentScreen))
		{
			SetPendingGarageCamera();
		}
		foreach (string pendingHideScreen in pendingHideScreens)
		{
			ScreenInfo screenInfo = this.screenInfo[pendingHideScreen];
			screenInfo.FrontEndScreen.OnHide();
		}
	}

	/// <summary>
	/// Checked every frame. A screen counts as done once IsReady after OnHide, or if its object is
	/// already inactive. An active screen that is not ready keeps the transition waiting. Preloaded
	/// screens are kept and deactivated, except always-shared ones. Others are destroyed so that
	/// Load Absent loads them again.
	/// </summary>
	private void State_Update_TransitionOut()
	{
		bool allHidden = true;
		foreach (string pendingHideScreen in pendingHideScreens)
		{
			ScreenInfo screenInfo = this.screenInfo[pendingHideScreen];
			if (screenInfo.FrontEndScreen.IsReady)
			{
				if (screenInfo.OnHiddenCalled)
				{
					continue;
				}
				screenInfo.FrontEndScreen.OnHidden();
				screenInfo.OnHiddenCalled = true;
				if (screenInfo.ScreenData.isPreloaded)
				{
					screenInfo.FrontEndScreen.gameObject.SetActiveRecursively(screenInfo.ScreenData.alwaysShared);
					screenInfo.FrontEndScreen.Updating = false;
				}
				else
				{
					UnityEngine.Object.Destroy(screenInfo.FrontEndScreen.gameObject);
				}
			}
			else if (!screenInfo.FrontEndScreen.gameObject.active)
			{
				if (!screenInfo.ScreenData.isPreloaded)
				{
					UnityEngine.Object.Destroy(screenInfo.FrontEndScreen.gameObject);
				}
			}
			else
			{
				allHidden = false;
			}
		}
		if (allHidden)
		{
			// Once every hide is done, the progress spinner is stopped as the machine moves to
			// Transition In.
			menu.SetState("Transition In");
			Debug.Log("State_Update_TransitionOut() - AJavaTools.StopIndeterminateProgress(); --- SPINNER STOP");
			AJavaTools.UI.StopIndeterminateProgress();
		}
	}

	private void State_Init_TransitionIn()
	{
		// The target at index 0 becomes current; an empty list leaves no current screen.
		if (pendingShowScreens.Count > 0)
		{
			currentScreen = pendingShowScreens[0];
		}
		else
		{
			currentScreen = string.Empty;
		}
		// Each incoming screen is activated, set to update, and sent OnShow before its readiness
		// is polled.
		foreach (string pendingShowScreen in pendingShowScreens)
		{
			ScreenInfo screenInfo = this.screenInfo[pendingShowScreen];
			screenInfo.FrontEndScreen.gameObject.SetActiveRecursively(true);
			screenInfo.FrontEndScreen.Updating = true;
			screenInfo.FrontEndScreen.OnShow();
		}
		PerfManagerScript.RefreshDeactivations();
		OnboardingData.IssueMessage("Screen Changed");
		// Covers the first screen shown, where Transition Out skipped the garage camera.
		if (!garageCameraSet)
		{
			SetPendingGarageCamera();
		}
	}

	private void State_Update_TransitionIn()
	{
		// With nothing to show, it returns to Idle at once.
		if (pendingShowScreens.Count == 0)
		{
			menu.SetState("Idle");
			return;
		}
		bool allReady = true;
		foreach (string pendingShowScreen in pendingShowScreens)
		{
			ScreenInfo screenInfo = this.screenInfo[pendingShowScreen];
			if (screenInfo.FrontEndScreen.IsReady)
			{
				// OnReady fires once per screen, when that screen first reports IsReady.
				if (!screenInfo.OnReadyCalled)
				{
					screenInfo.FrontEndScreen.OnReady();
					screenInfo.OnReadyCalled = true;
				}
			}
			else
			{
				allReady = false;
			}
		}
		// Only when all are ready does the camera stop clearing and the pending list empty, ending
		// the transition.
		if (allReady)
		{
			GuiCamera.camera.clearFlags = CameraClearFlags.Nothing;
			pendingShowScreens.Clear();
			menu.SetState("Idle");
		}
	}

	private void SyncOutstandingIAPs()
	{
		if ((IAPListenerScript)FindObjectOfType(typeof(IAPListenerScript)) == null)
		{
			GameObject gameObject = new GameObject("IAPListener");
			gameObject.transform.parent = base.gameObject.transform.parent;
			gameObject.AddComponent<IAPListenerScript>();
		}
		IapDelegate.Actions actions = default(IapDelegate.Actions);
		actions.onComplete = delegate(StoreData storeData)
		{
			if (storeData.category != StoreData.Category.Hard_Currency)
			{
				Debug.LogError("ERROR: Attempted to sync an IAP transaction for an item other than hard currency (" + storeData.name + ")");
				return;
			}
			Profile.HardCurrency += storeData.quantity;
		};
		actions.onFailed = delegate(StoreData storeData)
		{
			Debug.LogError("ERROR: IAP sync failed for store item " + storeData.name);
		};
		IapDelegate iapDelegate = new IapDelegate(actions);
		CInAppPurchase.Init(iapDelegate, "IAPListener", "IAPListener");
		if (CInAppPurchase.IsTransactionActive())
		{
			CInAppPurchase.SyncTransactions();
		}
		else
		{
			Debug.Log(" ************** No pending IAP transactions ************** ");
		}
		List<string> list = new List<string>();
		StoreData[] products = GameData.Products;
		foreach (StoreData storeData2 in products)
		{
			if (storeData2.currency == StoreData.Currency.Cash)
			{
				list.Add("com.zenmetor.carszombies." + storeData2.productName);
			}
		}
		CInAppPurchase.RequestProductData(list.ToArray(), 30000);
	}

	private void TapJoyAndroidInit()
	{
		AAds.Tapjoy.Init(base.gameObject.name, "640x100");
	}

	private void PlayhavenAndroidInit()
	{
		AAds.PlayHaven.Init(base.gameObject.name);
	}

	[Serializable]
	public class LoadingScene
	{
		public string name;

		public string parentName;
	}

	/// <summary>
	/// The points arrive as a string; Convert.ToInt32 throws on non-numeric text. They are credited
	/// to the wallet when the device supports it and to local hard currency otherwise. The event is
	/// logged, the points are cleared so they are not credited again, and an alert is shown.
	/// </summary>
	private void onTapjoyPointsReceived(string info)
	{
		int num = Convert.ToInt32(info);
		Debug.Log("Unity: onTapJoyPointsReceived: " + num);
		if (GWallet.IsDeviceSupported())
		{
			GWalletHelper.AddCurrency(num, "CREDIT_TAPJOY_AWARD", "Tapjoy");
		}
		else
		{
			Profile.HardCurrency += num;
		}
		Flurry.LogEvent("TapJoy_GaveTokens", 0, 0, num.ToString());
		AAds.Tapjoy.ClearPoints();
		AJavaTools.UI.ShowAlert(base.gameObject.name, "onAlertClick", BriteviaCore.FindString("Android_tapJoyAwardTitle"), string.Format(BriteviaCore.FindString("Android_tapJoyAwardMessage"), num), BriteviaCore.FindString("String_OK"), string.Empty);
	}

	private IEnumerator WaitAndQuit()
	{
		// Waits half a second before calling Application.Quit; DelayedExit starts this.
		yield return new WaitForSeconds(0.5f);
		UnityEngine.Application.Quit();
	}

	/// <summary>
	/// One loading batch for LoadScreens: the screens to load in order and the state to enter when
	/// all are done.
	/// </summary>
	private class LoadParams
	{
		public string nextState;

		public List<string> screensToLoad = new List<string>();
	}

	/// <summary>
	/// Exists only between Begin Loading and Loading Cleanup: the camera position to restore and
	/// the loading scene root to destroy.
	/// </summary>
	private class LoadingSceneInfo
	{
		public Vector3 originalCameraPosition;

		public GameObject sceneParent;
	}

	/// <summary>
	/// Per-screen record combining the inspector settings with the component bound once its scene
	/// loads.
	/// </summary>
	private class ScreenInfo
	{
		private ScreenData data;

		/// <summary>
		/// Null until LoadScreens binds it; destroyed objects of non-preloaded screens are replaced
		/// on their next load.
		/// </summary>
		private FrontEndScreen frontEndScreen;

		/// <summary>
		/// Both flags are reset by ShowScreen and set by the transition updates, so each callback
		/// fires once per navigation.
		/// </summary>
		private bool onReadyCalled;

		private bool onHiddenCalled;

		public ScreenInfo(ScreenData data)
		{
			this.data = data;
		}

		public ScreenData ScreenData
		{
			get
			{
				return data;
			}
		}

		public FrontEndScreen FrontEndScreen
		{
			get
			{
				return frontEndScreen;
			}
			set
			{
				frontEndScreen = value;
			}
		}

		public bool OnReadyCalled
		{
			get
			{
				return onReadyCalled;
			}
			set
			{
				onReadyCalled = value;
			}
		}

		public bool OnHiddenCalled
		{
			get
			{
				return onHiddenCalled;
			}
			set
			{
				onHiddenCalled = value;
			}
		}
	}
}
