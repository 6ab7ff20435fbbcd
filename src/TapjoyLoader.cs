/*
 * Runs a Tapjoy session. PreLoad launches AAds.Tapjoy, logs an event, hides ads and stores a
 * chosen loading scene in a static field. The loader object then steps through three states: Init
 * loads that scene once, Idle waits until TapJoyWrapper reports the interface closed, and Exit
 * loads FrontEnd and destroys the loader.
 */
using UnityEngine;

public class TapjoyLoader : MonoBehaviour
{
	private Menu menu	= new Menu();

	private static string s_loadingScene	= string.Empty;

	private void Awake()
	{
		menu.AddState( new Menu.State( "Init", "Idle", Init ) );
		menu.AddState( new Menu.State( "Idle", "Exit", null, Idle ) );
		menu.AddState( new Menu.State( "Exit", string.Empty, Exit ) );

		// Kept alive so the Idle polling survives the LoadLevel done in Init.
		DontDestroyOnLoad( gameObject );
	}

	private void Update()
	{
		menu.Update();
	}

	public static void PreLoad()
	{
		AAds.Tapjoy.Launch();
		Flurry.LogEvent( "TapJoy_WallOpened" );


		if (ScreenManager_V2.Instance != null) {
			ScreenManager_V2.Instance.PickLoadingScene();
			s_loadingScene = ScreenManager_V2.Instance.GetLoadingScene();
		
			// Hide ad before playing ad
			ScreenManager_V2.Instance.HideAds();
		}
	}

	private void Init()
	{
		if (string.IsNullOrEmpty(s_loadingScene) == false) {
			Application.LoadLevel (s_loadingScene);
			// Cleared so a later Init does not reload the same scene.
			s_loadingScene = string.Empty;
		}
	}

	private void Idle()
	{
		if ( Singleton<TapJoyWrapper>.Instance.InterfaceIsOpen() )
		{
			return;
		}

		menu.GotoNextState();
	}

	private void Exit()
	{
		Application.LoadLevel( "FrontEnd" );
		Destroy( gameObject );
	}
}
