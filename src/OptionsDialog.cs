/*
 * Runs the options and pause dialog, shown both in the garage and during a mission; HUD.Instance
 * being non-null is how the code tells it is in a mission. Start copies settings from Profile into
 * static fields and button states, and the button handlers change those fields and apply audio at
 * once. SaveToProfile commits the fields to Profile, and RevertChanges restores audio from
 * Profile. In a mission, Awake pauses the game and OnDestroy unpauses it. Garage camera look is
 * locked in Start and restored in OnDestroy. A confirmed quit blanks the camera, then Update
 * counts frames before DoQuitGame runs.
 */
using UnityEngine;
using System;

public class OptionsDialog : Dialog
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it refers to the dialog only while one exists.
	/// </summary>
	[System.NonSerialized]
	public static OptionsDialog Instance;

	private const string SexyMessageColor = "Hot";

	public BriteviaButton			aboutButton;
	public BriteviaButton			creditsButton;
	public BriteviaButton			resetButton;
	public BriteviaButton			achievementsButton;
	public BriteviaToggleButton		notificationsButton;
	public BriteviaText				aboutText;
	public BriteviaText				creditsText;
	public BriteviaText				resetText;
	public BriteviaText				achievementsText;
	public BriteviaText				notificationsText;
	public GameObject			aboutPrefab;
	public GameObject			creditsPrefab;
	public GameObject			resetPrefab;
	public GameObject			quitPrefab;
	public BriteviaButton			quitButton;
	public BriteviaButton			restartButton;
	public BriteviaText				quitText;
	public BriteviaText				restartText;
	public BriteviaText				objectiveText;
	public BriteviaWidget			objectiveFrame;
	public LocalizedString		dialogQuitTitle;
	public LocalizedString		dialogQuitBody;

	public BriteviaRadioButton		controlTiltButton;
	public BriteviaRadioButton		controlTouchButton;
	public BriteviaToggleButton		volumeButton;
	public BriteviaToggleButton		musicButton;
	public BriteviaText				controlTiltText;
	public BriteviaText				controlTouchText;
	public BriteviaText				volumeText;
	public BriteviaText				musicText;

	public GameObject subDialogAnchor;

	/// <summary>
	/// Null means no quit is pending. A confirmed quit sets it to 0, and Update advances it once
	/// per frame.
	/// </summary>
	private int? quitTicks = null;

	/// <summary>
	/// These static fields hold the pending settings between the handlers and SaveToProfile, which
	/// is static and so can only read static state.
	/// </summary>
	private static bool useTiltControls;
	private static float musicVolume;
	private static float gameVolume;
	/// <summary>
	/// Holds the garage's camera-look flag as it was before this dialog locked it, so that closing
	/// the dialog restores that value rather than forcing it on.
	/// </summary>
	private static bool previousGarageLook;
	private static bool notifications;

	/// <summary>
	/// Writes the pending settings to Profile and passes the notification choice to
	/// ANotificationManager.
	/// </summary>
	public static void SaveToProfile()
	{
		Profile.TiltControls = OptionsDialog.useTiltControls;
		Profile.MusicVolume = OptionsDialog.musicVolume;
		Profile.GameVolume = OptionsDialog.gameVolume;
		Profile.Notifications = OptionsDialog.notifications;
		ANotificationManager.ToggleEnabled(notifications);
		// Turning notifications off also cancels every local notification already scheduled
		// through NUF.
		if(notifications == false)
		{
			NUF.CancelAllLocalNotification();
		}
		CarSelectScreen_V2 carSelectScreen = (CarSelectScreen_V2)FindObjectOfType(typeof(CarSelectScreen_V2));
		// ShowGGN is called only when a CarSelectScreen_V2 is in the scene and onboarding is not
		// active.
		if(!OnboardingData.Active && carSelectScreen != null)
		{
			GWalletHelper.ShowGGN();
		}
	}

	/// <summary>
	/// Discards audio previews by unmuting music and setting the listener volume back to
	/// Profile.GameVolume. The static fields are left unchanged.
	/// </summary>
	public static void RevertChanges()
	{
		MusicControl.Mute(false);
		AudioListener.volume = Profile.GameVolume;
		CarSelectScreen_V2 carSelectScreen = (CarSelectScreen_V2)FindObjectOfType(typeof(CarSelectScreen_V2));
		if (!OnboardingData.Active && carSelectScreen != null)
		{
			GWalletHelper.ShowGGN();
		}
	}

	private static bool IsInGame()
	{
		return HUD.Instance != null;
	}

	void Awake()
	{
		OptionsDialog.Instance = this;
		base.Awake();

		// Pausing here is paired with the unpause in OnDestroy, so every way of closing the dialog
		// resumes the game.
		if(OptionsDialog.IsInGame())
		{
			GameManagerScript.get().PauseGame(true);
		}

		// The achievements button and its label are destroyed whenever they are assigned.
		if(achievementsButton != null)
		{
			Destroy(achievementsButton.gameObject);
		}
		if(achievementsText != null)
		{
			Destroy(achievementsText.gameObject);
		}

		if(objectiveText != null)
		{
			// Shows the last HUD message through SexyMessageText, which returns it unchanged.
			objectiveText.Text = SexyMessageText(HUD.LastMessage);
		}
	}

	protected override void Update()
	{
		base.Update();

		if (quitTicks.HasValue)
		{
			// Starting from 0, five updates raise the count to 5, and the sixth clears it and
			// calls DoQuitGame once.
			if (quitTicks.Value < 5)
			{
				quitTicks = quitTicks.Value + 1;
			}
			else
			{
				quitTicks = null;
				DoQuitGame();
			}
		}
	}

	private void OnDestroy()
	{
		if(OptionsDialog.IsInGame())
		{
			GameManagerScript.get().PauseGame(false);
		}

		OptionsDialog.Instance = null;

		// Runs on every destroy path, including OnRestart, OnResume and the quit.
		UnlockGarageLook();
	}

	private void Start()
	{
		useTiltControls = Profile.TiltControls;
		musicVolume = Profile.MusicVolume;
		gameVolume = Profile.GameVolume;
		this.controlTiltButton.Down = useTiltControls;
		this.controlTouchButton.Down = !useTiltControls;
		// A volume is shown as on only above 0.5, so a stored 0.3 appears off.
		this.musicButton.Down = musicVolume > 0.5f;
		this.volumeButton.Down = gameVolume > 0.5f;
		notifications = Profile.Notifications;
		if(notificationsButton != null)
		{
			// Notifications are read on release only. The press callback is cleared so a single
			// tap is not handled twice.
			notificationsButton.onRelease = "OnNotificationsChanged";
			notificationsButton.onPress = null;
			notificationsButton.Down = notifications;
		}

		LockGarageLook();
	}

	public void OnControlChanged()
	{
		useTiltControls = this.controlTiltButton.Down;

		// Outside a mission the choice waits for SaveToProfile. In a mission it goes to Profile at
		// once and the touch or tilt controls are switched immediately.
		if(OptionsDialog.IsInGame())
		{
			Profile.TiltControls = useTiltControls;
			HUD.Instance.SetTouchOrTiltControlsVisible();
			CarControl.get().SetTouchOrTiltControls();
		}
	}

	public void OnMusicChanged ()
	{
		musicVolume = this.musicButton.Down ? 1.0f : 0.0f;
		// Music is previewed by muting. The value reaches Profile only through SaveToProfile.
		MusicControl.Mute((musicVolume < 0.5f) ? true : false);

		Flurry.LogEvent("Music_Toggled", (musicButton.Down ? 1 : 0));
	}

	public void OnVolumeChanged ()
	{
		gameVolume = this.volumeButton.Down ? 1 : 0;
		// Game volume is binary, either 0 or 1, and takes effect on the AudioListener immediately.
		AudioListener.volume = gameVolume;

		Flurry.LogEvent("Sound_Effects_Toggled", (volumeButton.Down ? 1 : 0));
	}

	public void OnAbout()
	{
		if(aboutPrefab != null)
		{
			GameObject subDialog = Dialog.Show(aboutPrefab, (Action)null);
			// Parenting the sub-dialog to the anchor and zeroing its local position centres it
			// inside this dialog.
			subDialog.transform.parent = subDialogAnchor.transform;
			subDialog.transform.localPosition = Vector3.zero;
		}
	}

	public void OnCredits()
	{
		if(creditsPrefab != null)
		{
			GameObject subDialog = Dialog.Show(creditsPrefab, (Action)null);
			subDialog.transform.parent = subDialogAnchor.transform;
			subDialog.transform.localPosition = Vector3.zero;
		}
	}

	public void OnNotificationsChanged()
	{
		notifications = notificationsButton.Down;
	}

	public void OnReset()
	{
		if(resetPrefab != null)
		{
			// The callback runs only if the reset is confirmed.
			Dialog.Show(resetPrefab, delegate() {
				Profile.Reset();
				GarageEnvironment env = FindObjectOfType(typeof(GarageEnvironment)) as GarageEnvironment;
				if(env != null)
				{
					// Reloads the garage cars from the reset profile and shows the current car.
					env.GetCurrentCars();
					env.ViewCar(false);
				}
				// Start reloads the statics and button states from the reset Profile. The two
				// handlers after it then apply that audio state and log the toggle events.
				Start();
				OnMusicChanged();
				OnVolumeChanged();
				Kill();
				// The dialog is removed first, then the title screen replaces the current one.
				ScreenManager_V2.Instance.ReplaceWithScreen("Title");

			});
		}
	}

	public void OnQuit()
	{
		Dialog.Options options = new Dialog.Options();
		options.title = dialogQuitTitle;
		options.body = dialogQuitBody;
		options.instantTween = true;
		options.ShowYesNo();

		// A confirmed quit is not run at once: it blanks the view and starts the frame countdown
		// in Update.
		GameObject subDialog = Dialog.Show(quitPrefab, options, delegate(bool result) {
			if(result == true)
			{
				// the throw out the 3D stuff
				BriteviaCamera briteviaCamera = (BriteviaCamera)FindObjectOfType(typeof(BriteviaCamera));
				if(briteviaCamera != null)
				{
					Camera camera = briteviaCamera.camera;
					if(camera != null)
					{
						camera.backgroundColor = Color.black;
						camera.clearFlags = CameraClearFlags.SolidColor;
						// A culling mask of 0 renders no layers, so only the black solid-colour
						// clear is visible.
						camera.cullingMask = 0;
					}
				}

				quitTicks = 0;
			}
		});

		// krazy scales
		foreach (Transform child in subDialog.transform)
		{
			// Resets the scale of each direct child of the quit dialog to one.
			child.localScale = Vector3.one;
		}
	}

	public void OnRestart()
	{
		// Destroying the dialog triggers OnDestroy, which unpauses the game before the mission
		// restarts. Pending toggles are not passed to SaveToProfile here.
		Destroy(gameObject);
		GameManagerScript.get().RestartMission();
	}

	public void OnResume()
	{
		// Closes the dialog, which unpauses the game, and commits the pending settings.
		Destroy(gameObject);
		SaveToProfile();
	}

	public void OnAchievements()
	{
		Achievements.Show();
	}

	private void LockGarageLook()
	{
		GarageEnvironment env = FindObjectOfType(typeof(GarageEnvironment)) as GarageEnvironment;
		if(env != null)
		{
			previousGarageLook = env.AllowCameraLook;
			env.AllowCameraLook = false;
		}
	}

	private void UnlockGarageLook()
	{
		GarageEnvironment env = FindObjectOfType(typeof(GarageEnvironment)) as GarageEnvironment;
		if(env != null)
		{
			env.AllowCameraLook = previousGarageLook;
		}
	}

	private void DoQuitGame()
	{
		Debug.Log("OptionsDialog::DoQuitGame() - AJavaTools.StartIndeterminateProgress(); --- SPINNER START");
		// Shows a centred progress spinner while the start menu loads.
		AJavaTools.UI.StartIndeterminateProgress(AJavaTools.UI.GRAVITY_CENTER_HORIZONTAL|AJavaTools.UI.GRAVITY_CENTER_VERTICAL);

		// Saving comes before the reset, so on the first mission the reset profile replaces the
		// settings just saved.
		SaveToProfile();
		if(OnboardingData.OnFirstMission)
		{
			Profile.Reset();
		}
		OnboardingData.RollbackToLastCheckpoint();

		Destroy(gameObject);
		// The mission's time, percent complete and name are read for the quit event before the
		// start menu loads.
		MissionManagerScript missionManager = MissionManagerScript.get();
		Flurry.LogEvent("Mission_Quit", missionManager.GetMissionTime(), missionManager.GetMissionPctComplete(), missionManager.GetMissionName());


		GameManagerScript.get().LoadToStartMenu();
	}

	private bool IsNumber(char ch)
	{
		// Only ASCII digits 0 to 9 count as numbers.
		return '0' <= ch && ch <= '9';
	}

	private string SexyMessageText(string str)
	{
		return str;
	}
}
