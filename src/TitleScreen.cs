/*
 * Drives the title screen with a Menu state machine whose states are named by strings (Idle, More
 * Games PlayHaven, Exit). Start trims the show tweeners to the buttons that remain and picks a
 * localized or default title. OnShow and OnHide run those tweeners, and IsReady reports when all
 * of them have finished. OnStart either runs the first-play flow or goes straight to Exit, where
 * the next or daily reward screen replaces this one and the garage view camera is enabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TitleScreen : FrontEndScreen
{
	public string							nextScreen;
	public string							dailyRewardScreen;

	public BriteviaButton						startButton;
	public BriteviaButton						resetButton;
	public BriteviaButton                       moreGamesButton;
	
	public BriteviaTweener[]					showTweeners							= new BriteviaTweener[0];

	public BriteviaTweener						controlGroupTweener;
	public BriteviaInputBlocker					controlInputBlocker;
	public BriteviaTweener						backgroundTweener;
	public string							lowMemoryTapjoyScene;

	public GameObject defaultTitle;
	public BriteviaSprite localizedTitle;

	public string chineseTitle;
	public string japaneseTitle;
	public string koreanTitle;

	/// <summary>
	/// LockInput and OnApplicationPause compare state names as strings, so renaming a state in
	/// Awake means updating those comparisons too.
	/// </summary>
	private Menu menu					= new Menu();
	private bool showGarage				= false;
	private GarageEnvironment garageEnvironment;
	/// <summary>
	/// True once OnUpdate has deactivated the garage. OnShow clears it so the next update hides the
	/// garage again, and OnHide reactivates the garage only while it is set.
	/// </summary>
	private bool garageHidden			= false;
	/// <summary>
	/// Set by ControlSlideDone; StopTitleAnimations waits on it before destroying the title object.
	/// </summary>
	private bool controlSlideDone		= false;
	/// <summary>
	/// Set by OnStart; from then on Escape no longer opens the exit dialog.
	/// </summary>
	private bool m_started				= false;
	/// <summary>
	/// Set when the app pauses in the More Games PlayHaven state; that state's init resets it and
	/// only logs it.
	/// </summary>
	private bool pausedDuringPlayHaven	= false;


	private void Awake()
	{
		menu.AddState( new Menu.State( "Init", "Idle" ) );
		menu.AddState( new Menu.State( "Idle", string.Empty, null, Idle_Update ) );
		menu.AddState( new Menu.State( "More Games PlayHaven", string.Empty, MoreGames_PlayHaven_Init, MoreGames_PlayHaven_Update ) );
		menu.AddState( new Menu.State( "Exit", string.Empty, Exit_Init ) );
	}

	private void Start()
	{
		// The reset button stays only in the editor; removing it also drops its tweener, so
		// IsReady does not wait on it.
		if ( !Application.isEditor )
		{
			RemoveTweenerAndObject( resetButton.gameObject );
		}

		// When neither ad service is allowed, the more games button and its tweener are removed.
		if ( Profile.AllowPlayHaven == false &&
			Profile.AllowTapJoy == false )
		{
			RemoveTweenerAndObject( moreGamesButton.gameObject );
		}

		if ( OnboardingData.FirstMission == false )
		{
			AddTweener( backgroundTweener );
		}
		// Only the three listed locale codes choose a texture path; any other locale keeps the
		// default title and destroys the localizedTitle component.
		string title = null;
		if(BriteviaSettings.CurrentLocale == "zhCN"){
			title = this.chineseTitle;
		}
		else if(BriteviaSettings.CurrentLocale == "koKO"){
			title = this.koreanTitle;
		}
		else if(BriteviaSettings.CurrentLocale == "jaJA"){
			title = this.japaneseTitle;
		}
		if(title == null){
			Destroy(this.localizedTitle);

		}
		else{
			Destroy(this.defaultTitle);
			localizedTitle.Visible = true;
			// The as cast yields null when the resource is missing or is not a Texture2D.
			localizedTitle.Texture = Resources.Load(title, typeof(Texture2D)) as Texture2D;
		}
	}

	void OnApplicationPause()
	{
		if ( menu.CurrentState == "More Games PlayHaven" )
		{
			pausedDuringPlayHaven = true;
		}
	}
	
	/// <summary>
	/// Input is locked in every state except Idle, including the PlayHaven and Exit states.
	/// </summary>
	public override bool? LockInput
	{
		get
		{
			if ( menu.CurrentState == "Idle" )
			{
				return false;
			}

			return true;
		}
	}

	public override void OnUpdate()
	{
		// Instantiated copies carry the (Clone) suffix, so this check avoids stacking a second
		// exit dialog.
		if ( Input.GetKeyUp( KeyCode.Escape ) && GameObject.Find("ExitDialog(Clone)") == null && !m_started)
		{
			GameObject dialog = Resources.Load( "GUI/ExitDialog" ) as GameObject;
			Dialog.Show( dialog, () => 
			                     {
				Debug.Log( "Exiting game" );
				ScreenManager_V2.Instance.DelayedExit();
			}					);
		}

		menu.Update();

		// The flag limits this to once per show cycle instead of every frame.
		if ( !garageHidden && GarageEnvironment.Instance )
		{
			GarageEnvironment.Instance.gameObject.SetActiveRecursively( false );
			garageHidden = true;
		}
	}

	public override void OnShow()
	{
		System.Array.ForEach( showTweeners, ( BriteviaTweener tweener ) =>
		{
			tweener.Go( BriteviaTweener.Position.End );
		} );
		
		garageHidden = false;
	}

	public override void OnHide()
	{
		// Caps each tweener's duration at 0.25 s before it plays back to Start; the cap stays on
		// the tweener, so later shows use it too.
		foreach (BriteviaTweener t in showTweeners)
		{
			if (t.time > 0.25f)
			{
				t.time = 0.25f;
			}
		}

		System.Array.ForEach( showTweeners, ( BriteviaTweener tweener ) =>
		{
			tweener.Go( BriteviaTweener.Position.Start );
		} );

		if ( OnboardingData.FirstMission == false )
		{
			if ( garageHidden )
			{
				// Reactivating recursively turns every child camera back on, so each camera not
				// tagged MainCamera is switched off again.
				GarageEnvironment.Instance.gameObject.SetActiveRecursively( true );
				
				Camera[] cams = GarageEnvironment.Instance.GetComponentsInChildren<Camera>();
				
				foreach( Camera cam in cams )
				{
					if ( cam.gameObject.tag != "MainCamera" )
					{
						cam.gameObject.active = false;
					}
				}
			}
		}
		
	}

	public override bool IsReady
	{
		get 
		{
			// wait for the show tweeners group to finish
			bool isReady = true;

			// With no tweeners, the screen counts as ready at once.
			foreach ( BriteviaTweener tweener in showTweeners )
			{
				if ( tweener.IsDone == false )
				{
					isReady = false;
					break;
				}
			}

			return isReady;
		}
	}

	/// <summary>
	/// Resets the profile, refreshes the garage cars with none shown, unmutes music and reapplies
	/// the stored volume; OnStart calls it on first play.
	/// </summary>
	public void OnReset()
	{
		Profile.Reset();

		// Garage environment will handle resetting the current cars
		GarageEnvironment gEnv = GameObject.FindObjectOfType( typeof( GarageEnvironment ) ) as GarageEnvironment;
		
		if ( gEnv != null )
		{
			gEnv.GetCurrentCars();
			gEnv.ViewCar( false ); // force no cars over to the main menu
		}
		
		// set the music back on since the slider should now be reset
		MusicControl.Mute( false );
		// Add in because resetting volume does not reset a scene
		AudioListener.volume = Profile.GameVolume;
	}

	/// <summary>
	/// Waits until the logo animation state is back at time 0, strips every Animation under Title,
	/// then waits for ControlSlideDone before destroying Title. With no Title child nothing
	/// happens; a missing logo state skips the first wait.
	/// </summary>
	private IEnumerator StopTitleAnimations()
	{
		Transform titleTransform = transform.Find( "Title" );
		
		if ( titleTransform != null )
		{
			Animation mainAnim = titleTransform.GetComponent<Animation>();
			
			if ( mainAnim != null )
			{
				AnimationState logoAnim = mainAnim[ "logo" ];
				
				while ( logoAnim != null && logoAnim.normalizedTime != 0.0f )
				{
					yield return new WaitForFixedUpdate(); // wait for the animation to finish
				}
			}
			
			Animation[] anims = titleTransform.GetComponentsInChildren<Animation>();
			
			foreach( Animation anim in anims )
			{
				Destroy( anim );
			}
			
			while ( !controlSlideDone )
			{
				yield return new WaitForFixedUpdate();
			}
			
			Destroy( titleTransform.gameObject );
		}
	}

	public void ControlSlideDone()
	{
		controlSlideDone = true;
	}

	/// <summary>
	/// When Played is false, runs the first-play flow: reset, enable the input blocker, tween the
	/// control group to its end and stop the title. Otherwise goes straight to Exit. Either way it
	/// then requests points and pending purchases and handles notifications.
	/// </summary>
	public void OnStart()
	{
		m_started = true;

		if ( Profile.Played == false )
		{
			OnReset();

			controlInputBlocker.Enabled = true;
			controlGroupTweener.Go( BriteviaTweener.Position.End );
			Profile.SetFirstRunTime();

			StartCoroutine( StopTitleAnimations() );
		}
		else
		{
			menu.SetState( "Exit" );
		}

		AAds.Tapjoy.GetPoints();

		AInAppPurchase.RequestPendingPurchases();

		// On first launch the player is asked about notifications, and onAlertClick, named here
		// only by string together with this object's name, stores the answer; later launches apply
		// the stored choice.
		if ( AJavaTools.Util.IsFirstLaunch() )
		{
			AJavaTools.UI.ShowAlert(
				gameObject.name, "onAlertClick", 
				BriteviaCore.FindString( "Android_Notifications_Title" ), BriteviaCore.FindString( "Android_Notifications_Body" ),
				BriteviaCore.FindString( "String_Yes" ), BriteviaCore.FindString( "String_No" ) );

		}
		else
		{
			ANotificationManager.ToggleEnabled( Profile.Notifications );
		}

		// Incremented on every OnStart call.
		Profile.NumLaunchesAndResumes += 1;
		Debug.Log("OnStart - increment on launch - Profile.NumLaunchesAndResumes = " + Profile.NumLaunchesAndResumes);
	}

	public void OnMoreGames()
	{
		// On amazon, there is no play haven sdk, so just open a link
		if ( AJavaTools.Properties.GetBuildType().Equals( "amazon" ) )
		{
			Application.OpenURL( AJavaTools.Internet.GetMoreGamesURL() );
		}
		else
		{
			PlayHavenInterface.StartPublisherContentRequest( "more_games", false, false );
		}
	}

	public void OnTilt()
	{
		// Played makes the next OnStart skip the first-play flow; PlayerPrefs.Save writes the
		// change immediately.
		Profile.TiltControls = true;
		Profile.Played = true;
		PlayerPrefs.Save();

		menu.SetState( "Exit" );
	}

	public void OnTouch()
	{
		Profile.TiltControls = false;
		Profile.Played = true;
		PlayerPrefs.Save();

		menu.SetState( "Exit" );
	}

	/// <summary>
	/// Only tweeners on that exact GameObject are dropped; tweeners on its children stay in the
	/// array.
	/// </summary>
	private void RemoveTweenerAndObject( GameObject obj )
	{
		List<BriteviaTweener> remainingShow = new List<BriteviaTweener>();
		
		foreach ( BriteviaTweener tweener in showTweeners )
		{
			if ( tweener.gameObject != obj )
			{
				remainingShow.Add( tweener );
			}
		}
		
		GameObject.Destroy( obj );
		showTweeners = remainingShow.ToArray();
	}

	private void AddTweener(BriteviaTweener tweener)
	{
		List<BriteviaTweener> currShowers = new List<BriteviaTweener>(showTweeners);
		currShowers.Add(backgroundTweener);
		showTweeners = currShowers.ToArray();
	}

	/// <summary>
	/// Caches the first GarageEnvironment found, retrying on each call until one exists, and sets
	/// its view camera's enabled flag to showGarage.
	/// </summary>
	private void UpdateGarageView()
	{
		if ( garageEnvironment == null )
		{
			garageEnvironment = GameObject.FindObjectOfType ( typeof ( GarageEnvironment ) ) as GarageEnvironment;
		}
		
		if ( garageEnvironment != null )
		{
			Camera m_viewcamera = garageEnvironment.viewCamera.GetComponent<Camera>();
			
			if( m_viewcamera != null)
			{
				m_viewcamera.enabled = showGarage;
			}
		}	
	}

	private void onAlertClick( string button )
	{
		// The button label is compared with the localized yes string, so any other label counts as
		// no.
		bool showNotifications = ( button == BriteviaCore.FindString( "String_Yes" ) );
		ANotificationManager.ToggleEnabled( showNotifications );
		Profile.Notifications = showNotifications;
	}

	private void OnDismiss( string activePlacement )
	{
		Debug.Log( "activePlacement: " + activePlacement );
		// Returns to Idle and unsubscribes, so each subscription handles a single dismissal.
		menu.SetState( "Idle" );

		PlayHavenInterface.OnDismiss -= OnDismiss;
	}

	private void Idle_Update()
	{

	}

	private void MoreGames_PlayHaven_Init()
	{
		Debug.Log ( "State_Init_MoreGames_PlayHaven: pausedDuringPlayHaven: " + pausedDuringPlayHaven );
		Debug.Log ( "State_Init_MoreGames_PlayHaven: AllowPlayHaven: " + Profile.AllowPlayHaven );
		pausedDuringPlayHaven = false;
		// Subscribes before sending the request so the dismissal is caught; when PlayHaven is not
		// allowed, the state falls back to Idle at once.
		if ( Profile.AllowPlayHaven )
		{
			PlayHavenInterface.OnDismiss += OnDismiss;
			PlayHavenInterface.StartPublisherContentRequest( "more_games", false, false );
		}
		else
		{
			menu.SetState( "Idle" );
		}
	}

	private void MoreGames_PlayHaven_Update()
	{
	}

	private void Exit_Init()
	{
		if ( controlGroupTweener != null )
		{
			controlGroupTweener.gameObject.SetActiveRecursively( false );
		}

		// With the onboarding override active, the screen change and garage camera are left alone,
		// though the control group is still hidden.
		if ( OnboardingData.OverrideFrontEndFlow() )
		{
			// do nothing, let Onboarding do it's thing
			return;
		}

		// Determine which scene to display after title screen		
		string sceneToSet = nextScreen;

		// Check daily reward screen
		if (GameData.DailyRewardData.UpdateData()) {
			// A true result from UpdateData sends the player to the daily reward screen instead of
			// nextScreen.
			sceneToSet = dailyRewardScreen;
		}

		ScreenManager_V2.Instance.ReplaceWithScreen(sceneToSet);

		showGarage = true;
		UpdateGarageView();
	}
}
