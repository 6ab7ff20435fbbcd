/*
 * Runs the content update check as a single dialog. Go stores the completion callback, stops the
 * platform spinner and instantiates the prefab, whose Awake runs Init. Offline, Init shows an
 * error with OK; online, it creates a child UpdateSystem and listens to its states. On Finished,
 * an optional version bundle is checked against the app version. A match, or no bundle, loads game
 * data, and OnGameDataLoaded then calls onComplete(true) and destroys the dialog; errors offer OK
 * and Retry instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpdateDialog : MonoBehaviour
{
	public BriteviaButton yesButton;
	public BriteviaText yesButtonText;
	public BriteviaButton noButton;
	public BriteviaText noButtonText;
	public BriteviaSprite thinker;
	public BriteviaText messageText;

	public const string VersionBundlePath = "GameVersion.unity3d";
	public const string VersionPrefabPath = "Assets/Game/Resources/Tunables/GameVersion.prefab";
	public const string PrefabPath = "GUI/GUI_UpdateDialog";
	public const string ErrorMessage = "UpdateDialog_error_message";
	public const string InvalidVersionMessage = "UpdateDialog_invalid_version_message";
	public const string CheckingMessage = "UpdateDialog_checking_message";
	public const string RetryButtonText = "String_Retry";
	public const string OkButtonText = "String_OK";
	public const string YesButtonText = "String_Yes";
	public const string NoButtonText = "String_No";
	public const string OfflineButtonText = "UpdateDialog_play_offline_button";
	public const float SpinRate = -4.0f;

	/// <summary>
	/// Static so Go can set it before the prefab's Awake runs; it is not cleared when the dialog is
	/// destroyed.
	/// </summary>
	private static System.Action<bool> onComplete;
	/// <summary>
	/// Recomputed on each Init; OnYes passes its inverse to onComplete, and OnNo retries while it
	/// is set.
	/// </summary>
	private static bool offline = false;
	/// <summary>
	/// Set only on a version mismatch and never reset in this class, so every later OnYes opens
	/// MarketURL.
	/// </summary>
	private static bool needsNewVersion = false;
	private Vector3 yesButtonAnchor;
	private Vector3 noButtonAnchor;
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; while it is set, Go refuses to open a second dialog.
	/// </summary>
	private static UpdateDialog Instance = null;
	private UpdateSystem updateSystem;
	
	/// <summary>
	/// True after a DownloadBundle state and false after Error; otherwise it keeps its last value
	/// across dialogs.
	/// </summary>
	private static bool newData = false;
	public static bool NewDataFound
	{
		get { return newData; }
		set { newData = value; }
	}

	/// <summary>
	/// Distinct state names in first-seen order, logged once the update finishes.
	/// </summary>
	private List<string> updateEvents = new List<string>();

	public static void Go( System.Action<bool> onComplete )
	{
		// This early return, like the one for a missing prefab, never calls onComplete, so the
		// caller gets no callback.
		if ( Instance != null )
		{
			Debug.LogWarning( "Update dialog instance already exists!" );
			return;
		}

		GameObject prefab = Resources.Load( PrefabPath ) as GameObject;

		if ( prefab == null )
		{
			Debug.LogError( "Unable to locate update dialog prefab!" );
			return;
		}

		Debug.Log("State_Update_TransitionOut() - AJavaTools.StopIndeterminateProgress(); --- SPINNER STOP");
		AJavaTools.UI.StopIndeterminateProgress();

		UpdateDialog.onComplete = onComplete;

		// Instantiate the dialog prefab
		if(GameData.DisableUpdating)
		{
			// Instantiate runs Awake and Init before this, so with updating disabled the dialog
			// completes at once with true and is destroyed.
			GameObject newInst  = Instantiate( prefab ) as GameObject;
			UpdateDialog ud = newInst.GetComponent<UpdateDialog>();
			ud.OnGameDataLoaded();
		}
		else
		{
			Instantiate( prefab );
		}
	}

	public static bool IsActive
	{
		get
		{
			return Instance != null;
		}
	}

	void Awake()
	{
		Instance = this;
		BriteviaScreenManager.GuaranteeInstance();

		Init();
	}

	void Start()
	{
		// Initialize button anchors (for moving them to where they
		// need to be)
		noButtonAnchor = noButton.transform.position;
		// OnUpdateError moves the OK and Retry buttons back to these saved positions.
		yesButtonAnchor = yesButton.transform.position;

	}

	void Init()
	{
		// The offline flag is refreshed from reachability on every Init.
		if ( Application.internetReachability == NetworkReachability.NotReachable )
		{
			offline = true;
		}
		else
		{
			offline = false;
		}

		if ( offline )
		{
			thinker.Visible = false;
			messageText.Text = BriteviaCore.FindString( ErrorMessage );
			yesButtonText.Text = BriteviaCore.FindString( OkButtonText );
			yesButton.SetVisible( true, true );
			noButton.SetVisible( false, true );

			Vector3 pos = yesButton.transform.position;
			pos.x = 0.0f;
			yesButton.transform.position = pos;
		}
		else
		{
			thinker.Visible = true;
			messageText.Text = BriteviaCore.FindString( CheckingMessage );
			yesButton.SetVisible( false, true );
			noButton.SetVisible( false, true );

			// delete the update system since it can persist through the menu flow
			if ( updateSystem != null )
			{
				Destroy( updateSystem.gameObject );
				updateSystem = null;
			}

			if ( updateSystem == null )
			{
				GameObject go = new GameObject( "update_system" );
				// Parented to the dialog so it is destroyed together with it.
				go.transform.parent = gameObject.transform;

				updateSystem = go.AddComponent<UpdateSystem>();
				updateSystem.StateChangeHandler += OnUpdateStateChange;
			}
		}
	}

	void Update()
	{
		// Spin the thinker
		if ( thinker.Visible )
		{
			// Turns 4 degrees per frame, so the spin speed follows the frame rate.
			Vector3 euler = thinker.transform.localEulerAngles;
			euler.z += UpdateDialog.SpinRate;
			thinker.transform.localEulerAngles = euler;
		}
	}

	/// <summary>
	/// Major, minor and revision must all equal the app's values, with Revision checked against the
	/// micro number; 1.2.3 against 1.2.4 fails.
	/// </summary>
	bool IsVersionValid( VersionData version )
	{
		if ( version.Major != AJavaTools.GameInfo.GetVersionMajor() )
		{
			return false;
		}
		
		if ( version.Minor != AJavaTools.GameInfo.GetVersionMinor() )
		{
			return false;
		}
		
		if ( version.Revision != AJavaTools.GameInfo.GetVersionMicro() )
		{
			return false;
		}
		
		return true;
	}

	void OnVersionBundleLoaded()
	{
		// The bundle is loaded first, then its prefab asset, which OnVersionPrefabLoaded reads.
		BundleLoader.LoadAssetAsync( VersionPrefabPath, OnVersionPrefabLoaded );
	}

	void OnVersionPrefabLoaded()
	{
		// A missing prefab or VersionData component is treated as an update error.
		GameObject prefab = BundleLoader.GetLoadedAsset( VersionPrefabPath ) as GameObject;

		if ( prefab != null )
		{
			VersionData version = prefab.GetComponent<VersionData>();
			
			if ( version != null )
			{
				if ( IsVersionValid( version ) == true )
				{
					// post-update, the recheck has passed, we are good!
					GameData.LoadBundle( OnGameDataLoaded );
				}
				else
				{
					needsNewVersion = true;

					// show the ok button for user to go to the Android market
					Vector3 yesButtonPos = this.yesButton.transform.position;
					yesButtonPos.x = 0.0f;
					this.yesButton.transform.position = yesButtonPos;

					yesButton.SetVisible( true, true );
					yesButtonText.Text = BriteviaCore.FindString( OkButtonText );
					yesButton.transform.position = yesButtonPos;

					noButton.SetVisible( false, true );

					messageText.Text = BriteviaCore.FindString(InvalidVersionMessage);
					thinker.Visible = false;
				}
			}
			else
			{
				OnUpdateError();
			}
		}
		else
		{
			OnUpdateError();
		}
	}

	/// <summary>
	/// Restarts the spinner that Go stopped and clears Instance so Go can open a new dialog.
	/// </summary>
	void OnDestroy()
	{
		Debug.Log("UpdateDialog.cs::OnDestroy() - AJavaTools.StartIndeterminateProgress(); --- SPINNER START");
		AJavaTools.UI.StartIndeterminateProgress( AJavaTools.UI.GRAVITY_CENTER_HORIZONTAL | AJavaTools.UI.GRAVITY_CENTER_VERTICAL );

		Instance = null;
	}

	public void OnYes()
	{
		// On a mismatch this opens MarketURL and requests a delayed exit, then still runs the
		// bundle check below.
		if ( needsNewVersion )
		{
			Application.OpenURL( ScreenManager_V2.Instance.MarketURL );
			ScreenManager_V2.Instance.DelayedExit();
		}

		// An existing bundle is loaded; without one, the dialog closes and reports true unless
		// offline.
		if ( GameData.DoesBundleExist )
		{
			GameData.LoadBundle( OnGameDataLoaded );
		}
		else
		{
			if (onComplete != null)
			{
				if (offline) {
					onComplete(false);
				} else {
					onComplete (true);
				}
			}
			Destroy (gameObject);
		}
	}

	public void OnNo()
	{
		// Acts as Retry while offline or without current data, re-running Init on the same dialog;
		// otherwise it closes and reports false.
		if ( offline || GameData.HasCurrentData == false )
		{
			Init();
		}
		else
		{
			if ( onComplete != null )
			{
				onComplete( false );
			}

			Destroy( gameObject );
		}
	}

	void OnUpdateStateChange( object sender, UpdateSystem.StateChangeEventArgs e )
	{
		string text = e.State.ToString();

		// IndexOf keeps each state name only once.
		if ( updateEvents.IndexOf( text ) == -1 )
		{
			updateEvents.Add( text );
		}

		if ( e.State == UpdateSystem.UpdateState.Error )
		{
			NewDataFound = false;
			OnUpdateError();
		}
		else 
		{	
			if ( e.State == UpdateSystem.UpdateState.DownloadBundle )
			{
				NewDataFound = true;
			}

			if ( e.State == UpdateSystem.UpdateState.Finished )
			{
				Debug.Log (" -------------- UPDATE EVENTS  --------------");
				foreach( string s in updateEvents )
				{
					Debug.Log (s);
				}
				Debug.Log (" -------------- UPDATE EVENTS  --------------");

				// The version bundle is optional; without it the version check is skipped and game
				// data loads directly.
				if ( BundleLoader.DoesBundleExist( VersionBundlePath ) )
				{
					BundleLoader.LoadBundleAsync( VersionBundlePath, OnVersionBundleLoaded );
				}
				else
				{
					GameData.LoadBundle( OnGameDataLoaded );
				}
			}
		}
	}

	void OnGameDataLoaded()
	{
		// Call the on complete function
		if ( onComplete != null )
		{
			onComplete( true );
		}

		// Destroy takes effect at the end of the frame, so the flag below is still set.
		Destroy( gameObject );

		// Finally, if this succeeeds, set the flag
		GameData.HasCurrentData = true;
	}

	void OnUpdateError()
	{
		// move the yes/no buttons to clearly visible areas
		yesButton.SetVisible( true, true );
		yesButtonText.Text = BriteviaCore.FindString( OkButtonText ); 
		yesButton.transform.position = yesButtonAnchor;

		noButton.SetVisible( true, true );
		noButtonText.Text = BriteviaCore.FindString( RetryButtonText );
		noButton.transform.position = noButtonAnchor;

		// update dialog text
		messageText.Text = BriteviaCore.FindString( ErrorMessage );
		thinker.Visible = false;
	}
}
