using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The GUI kit (Britevia*) as the game's screens use it: cursors through the GUI camera to the
/// widgets, scroll lists, tweens, input locks and blockers, and the string table.
/// </summary>
public class UiKitTests : GameTest
{
	readonly Camera camera;

	public UiKitTests()
	{
		// The GUI camera: 1 unit = 1 pixel on the 960x640 screen.
		GameObject go = new GameObject("gui_camera");
		go.active = false;
		camera = go.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 320;
		go.transform.position = new Vector3(0, 0, -1000);
		go.AddComponent<BriteviaCamera>();
		go.active = true;
	}

	Vector3 ScreenPos(Component widget)
	{
		return camera.WorldToScreenPoint(widget.transform.position);
	}

	static void Tap(Vector3 pos)
	{
		Input.SetMouse(pos, true);
		Host.RunFrames(1);
		Input.SetMouse(pos, false);
		Host.RunFrames(1);
	}

	static Dialog ShowExitDialog(System.Action<bool> callback)
	{
		GameObject dialog = Dialog.Show((GameObject)Resources.Load("GUI/ExitDialog"), callback);
		return dialog.GetComponent<Dialog>();
	}

	MissionScreen_V2 ShowMissionScreen()
	{
		GameData.LoadDefaultData();
		// A new profile, as the front end makes one with the common prefabs in place.
		Object.Instantiate(Resources.Load("CommonObjectsAndPrefabs"));
		Profile.Reset();
		GameObject screen = (GameObject)Object.Instantiate(Resources.Load("Scenes/GUI_MissionScreen"));
		MissionScreen_V2 missionScreen = screen.GetComponent<MissionScreen_V2>();
		missionScreen.OnShow();
		Host.RunFrames(20);
		Assert.True(missionScreen.IsReady);
		missionScreen.OnReady();
		Host.RunFrames(1);
		return missionScreen;
	}

	static MissionList Chapter(int index)
	{
		return GameObject.Find("mission_list_" + index).GetComponent<MissionList>();
	}

	[Fact]
	public void DialogOkTapRunsTheCallbackAfterTheExitTween()
	{
		bool? answer = null;
		Dialog dialog = ShowExitDialog(ok => answer = ok);
		Host.RunFrames(15);

		Tap(ScreenPos(dialog.okButton));
		Assert.Null(answer);
		Host.RunFrames(15);
		Assert.True(answer);
		Assert.False(dialog);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void TappingAMissionSendsItsIndexToTheMissionScreen()
	{
		Profile.UnlockMission("Mission_1_2_data");
		ShowMissionScreen();

		Tap(ScreenPos(Chapter(1).GetItem(1)));
		GameObject dialog = GameObject.Find("GUI_MissionSelectDialog(Clone)");
		Assert.Equal("Supply Run", dialog.GetComponent<Dialog>().titleText.Text);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void DialogTweensInOverFramesAndLockedInputDropsTaps()
	{
		bool? answer = null;
		Dialog dialog = ShowExitDialog(ok => answer = ok);
		Host.RunFrames(5);
		Assert.False(dialog.Ready);
		Assert.InRange(dialog.transform.position.y, -690f, -10f);
		Host.RunFrames(10);
		Assert.True(dialog.Ready);
		Assert.Equal(new Vector3(0, 0, -100), dialog.transform.position);

		Vector3 ok = ScreenPos(dialog.okButton);
		BriteviaCore.LockInput();
		Tap(ok);
		BriteviaCore.UnlockInput();
		// A timed lock runs out by itself; UnlockInput does not end it.
		BriteviaCore.LockInput(0.5f);
		BriteviaCore.UnlockInput();
		Tap(ok);
		Host.RunFrames(15);
		Assert.Null(answer);
		Assert.True(dialog);

		Tap(ok);
		Host.RunFrames(15);
		Assert.True(answer);
	}

	[Fact]
	public void AnInputBlockerStopsTheWidgetsBehindItAndASlidOffReleaseDoesNothing()
	{
		bool? answer = null;
		Dialog dialog = ShowExitDialog(ok => answer = ok);
		Host.RunFrames(15);
		Vector3 ok = ScreenPos(dialog.okButton);

		// A full-screen blocker as the onboarding puts up, first in front of the buttons.
		GameObject go = new GameObject("input_blocker");
		go.AddComponent<BriteviaInputBlocker>().FullScreen = true;
		go.transform.position = new Vector3(0, 0, -150);
		Tap(ok);

		// Behind them it lets them be pressed; a press that slides off before the release
		// (a touch this time) does nothing.
		go.transform.position = new Vector3(0, 0, 0);
		Input.SetTouches(new Touch(1, ok));
		Host.RunFrames(1);
		Input.SetTouches(new Touch(1, ok + new Vector3(0, 100, 0)));
		Host.RunFrames(1);
		Input.SetTouches();
		Host.RunFrames(15);
		Assert.Null(answer);

		Tap(ok);
		Host.RunFrames(15);
		Assert.True(answer);
	}

	[Fact]
	public void OptionsToggleAndRadioButtonsKeepTheirStateForTheDialog()
	{
		Assert.False(Profile.TiltControls);
		GameObject prefab = (GameObject)Resources.Load("GUI/OptionsDialog");
		OptionsDialog options = Dialog.Show(prefab, null, OptionsDialog.SaveToProfile, OptionsDialog.RevertChanges, true).GetComponent<OptionsDialog>();
		Host.RunFrames(15);
		Assert.True(options.controlTouchButton.Down);
		bool music = options.musicButton.Down;

		// A second tap leaves a radio button down.
		Tap(ScreenPos(options.controlTiltButton));
		Tap(ScreenPos(options.controlTiltButton));
		Tap(ScreenPos(options.musicButton));
		Assert.True(options.controlTiltButton.Down);
		Assert.False(options.controlTouchButton.Down);
		Assert.NotEqual(music, options.musicButton.Down);

		Tap(ScreenPos(options.okButton));
		Host.RunFrames(15);
		Assert.True(Profile.TiltControls);
		Assert.Equal(music ? 0f : 1f, Profile.MusicVolume);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void TappingATabPassesItsButtonToTheTabs()
	{
		GameObject go = new GameObject("tabs");
		go.active = false;
		BriteviaTabs tabs = go.AddComponent<BriteviaTabs>();
		tabs.tabSize = new Vector2(100, 50);
		tabs.onTabSelect = "OnTabSelect";
		tabs.tabData = new BriteviaTabs.TabData[] { new BriteviaTabs.TabData(), new BriteviaTabs.TabData() };
		tabs.tabData[0].id = "cars";
		tabs.tabData[1].id = "guns";
		go.active = true;

		Tap(ScreenPos(tabs.Tabs[1].Button));
		Assert.Equal("guns", tabs.SelectedTab.Id);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void DraggingTheChaptersUpRestsOnTheNextOneAndSelectsNoMission()
	{
		MissionScreen_V2 screen = ShowMissionScreen();
		Assert.True(Chapter(1).Enabled);
		Assert.False(Chapter(2).Enabled);

		// Up by one chapter (400 units), starting on chapter 1's first mission.
		Vector3 pos = ScreenPos(Chapter(1).GetItem(0));
		for (int i = 0; i <= 8; ++i)
		{
			Input.SetMouse(pos + new Vector3(0, i * 45, 0), true);
			Host.RunFrames(1);
		}
		Input.SetMouse(pos + new Vector3(0, 360, 0), false);
		Host.RunFrames(20);

		Assert.Null(GameObject.Find("GUI_MissionSelectDialog(Clone)"));
		Assert.False(Chapter(1).Enabled);
		Assert.True(Chapter(2).Enabled);
		Assert.Equal(screen.levelScrollList.transform.position.y, Chapter(2).transform.position.y, 3);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void StringsComeFromTheTableAndAnUnknownKeyComesBackAsItself()
	{
		Assert.Equal("OK", BriteviaCore.FindString("String_OK"));
		Assert.Equal("No_Such_Key", BriteviaCore.FindString("No_Such_Key"));
		Assert.Equal(string.Empty, BriteviaCore.FindString(null));
		Assert.Equal("String_OK", BriteviaCore.FindString("String_OK", false));

		GameObject screen = (GameObject)Resources.Load("Scenes/GUI_MissionScreen");
		Assert.Equal("Chapter {0}", (string)screen.GetComponent<MissionScreen_V2>().chapterString);

		// The table is read from the Resources folder in use: "key = text", '#' a comment line.
		Directory.CreateDirectory(Path.Combine(tempDir, "Strings"));
		File.WriteAllText(Path.Combine(tempDir, "Strings", "enUS.txt"), "# Comment = no key\nString_OK = Okay = fine\n");
		Host.ResourcesRoot = tempDir;
		Assert.Equal("Okay = fine", BriteviaCore.FindString("String_OK"));
		Assert.Equal("# Comment", BriteviaCore.FindString("# Comment"));

		// A locale without a table of its own falls back to English.
		string locale = BriteviaSettings.CurrentLocale;
		BriteviaSettings.CurrentLocale = "frFR";
		try
		{
			Assert.Equal("Okay = fine", BriteviaCore.FindString("String_OK"));
		}
		finally
		{
			BriteviaSettings.CurrentLocale = locale;
		}
	}

	[Fact]
	public void NumberTickerStaysBetweenItsStartAndGoal()
	{
		NumberTicker ticker = new GameObject("ticker").AddComponent<NumberTicker>();
		float low = float.MaxValue;
		float high = float.MinValue;
		ticker.numberChanged = value =>
		{
			low = Mathf.Min(low, value);
			high = Mathf.Max(high, value);
		};

		// Up from 10 to 20, then back down to 12: never past either end.
		ticker.EaseFromTo(10f, 20f);
		Host.RunFrames(15);
		Assert.InRange(ticker.Value, 12f, 18f);
		Host.RunFrames(30);
		ticker.EaseTo(12f);
		Host.RunFrames(45);

		Assert.False(ticker.Easing);
		Assert.Equal(12f, ticker.Value);
		Assert.Equal(10f, low);
		Assert.Equal(20f, high);
	}
}
