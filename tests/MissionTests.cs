using System;
using UnityEngine;
using Xunit;

/// <summary>
/// A mission from Player's start: the front end, the mission select, Launch, the level from
/// tests/Levels, then the HUD's buttons, as a player does it.
/// </summary>
public abstract class MissionTest : GameTest
{
	protected static CarControl Car
	{
		get { return CarControl.get(); }
	}

	/// <summary>
	/// Boots the front end on a fresh profile and chooses touch controls: Start launches the
	/// tutorial's first mission, the chapter's first, through its chapter intro.
	/// </summary>
	protected static void LaunchFirstMission()
	{
		Boot();
		Tap("yes_button");
		Tap("start_button");
		Tap("touch_button");
		Tap("continue_button");
		RunUntil(() => ObjectiveManager.get() != null && ObjectiveManager.get().GetCurrent() != null, 300);
	}

	/// <summary>
	/// The route the mission select takes once a mission is chosen, from a booted front end.
	/// </summary>
	protected static void Play(string missionData, Action beforeLaunch = null)
	{
		Boot();
		if (beforeLaunch != null) beforeLaunch();
		MissionScreen_V2.GotoMission(GameData.Find<MissionData>(missionData), false);
		RunUntil(() => ObjectiveManager.get() != null && ObjectiveManager.get().GetCurrent() != null, 300);
	}

	/// <summary>
	/// The front end's start; the profile held in memory starts over too, as on a first start.
	/// </summary>
	static void Boot()
	{
		Application.LoadLevel("FrontEnd");
		Host.RunFrames(90);
		Profile.Reset();
	}

	protected static bool RunUntil(Func<bool> done, int maxFrames)
	{
		for (int i = 0; i < maxFrames; i++)
		{
			if (done()) return true;
			Host.RunFrames(1);
		}
		return done();
	}

	/// <summary>
	/// Through the GUI camera the game's hit test takes: BriteviaCore.Camera, or once the HUD's is
	/// gone, the end screen's own.
	/// </summary>
	static Vector3 ScreenPos(BriteviaWidget widget)
	{
		Camera gui = BriteviaCore.Camera;
		foreach (BriteviaCamera c in (BriteviaCamera[])UnityEngine.Object.FindObjectsOfType(typeof(BriteviaCamera)))
		{
			if (gui == null && !c.reference) gui = c.GetComponent<Camera>();
		}
		return gui.WorldToScreenPoint(widget.transform.position);
	}

	/// <summary>
	/// A tap on a button of the mission's HUD, dialogs or end screens.
	/// </summary>
	protected static void Press(string button)
	{
		TapAt(ScreenPos(Shown<BriteviaButton>(button)));
	}

	/// <summary>
	/// A finger held on each of the HUD's buttons named, until the next call.
	/// </summary>
	protected static void Hold(params string[] buttons)
	{
		Touch[] touches = new Touch[buttons.Length];
		for (int i = 0; i < buttons.Length; i++)
		{
			touches[i] = new Touch(i + 1, ScreenPos(Shown<HudControlButton>(buttons[i])));
		}
		Input.SetTouches(touches);
		Host.RunFrames(1);
	}

	/// <summary>
	/// Drives into the wall ahead and back, ramming the zombies that come, until the goal is met
	/// (at most the given number of drives). While the HUD is hidden (a boss's alert) it waits.
	/// </summary>
	protected static void RamUntilWon(int drives = 40)
	{
		for (int i = 0; i < drives && !MissionManagerScript.get().HaveWonTheGame(); i++)
		{
			HudControlButton forward = System.Array.Find((HudControlButton[])UnityEngine.Object.FindObjectsOfType(typeof(HudControlButton)), b => b.name == "forward_touch");
			if (forward != null && forward.Visible) Hold(i % 2 == 0 ? "forward_touch" : "reverse_touch");
			Host.RunFrames(45);
		}
		Hold();
	}
}

public class MissionTests : MissionTest
{
	[Fact]
	public void DriveKillAndWin()
	{
		LaunchFirstMission();
		Assert.Equal(-20f, Car.transform.position.z, 1);
		Assert.Equal("0/10", Shown<BriteviaText>("value_text").Text);

		Hold("forward_touch");
		Host.RunFrames(90);
		// On the ground, stopped by the wall ahead, and hurt by it.
		Assert.Equal(0f, Car.transform.position.y, 1);
		Assert.InRange(Car.transform.position.z, 15f, 19.5f);
		Assert.True(Car.GetHealth() < 100f);

		RamUntilWon();
		Assert.True(MissionManagerScript.get().HaveWonTheGame());
		Assert.Equal(1f, ObjectiveManager.get().Objectives[0].GetPercentDone());
		Assert.True(RunUntil(() => GameObject.Find("LevelWin_splash(Clone)") != null, 150));
		Assert.Equal("Mission Complete!", BriteviaCore.FindString(Shown<BriteviaText>("Text_String").Text));
		Host.RunFrames(200);
		Assert.Equal("Victory!", BriteviaCore.FindString(Shown<BriteviaText>("victory_text").Text));
		// The total counts up to the balance with the mission's bolts in it.
		Assert.True(RunUntil(() => Shown<BriteviaText>("original_currency_text").Text == "x" + Profile.SoftCurrency, 600));
		Press("continue_button");
		Host.RunFrames(30);

		Assert.Equal("CarSelect", ScreenManager_V2.Instance.CurrentScreen);
		Assert.Equal(1, Profile.GetMissionBeatenCount("Mission_1_1_data"));
		Assert.True(Profile.IsMissionUnlocked(1, 2));
		Assert.True(Profile.SoftCurrency > 0);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void FailThenRevive()
	{
		// Past its first mission, the profile's car can be destroyed.
		Play("Mission_1_1_data", () => PlayerPrefs.SetInt("Onboarding_Mission_Count", 1));
		Hold("forward_touch");
		Assert.True(RunUntil(() => Car.HasFailed(), 3000));
		Hold();
		Assert.Equal(0f, Car.GetHealth());
		Assert.True(MissionManagerScript.get().HaveLostTheGame());
		Assert.True(RunUntil(() => GameObject.Find("LevelFail_splash(Clone)") != null, 150));
		Assert.Equal("Your car was destroyed!", Shown<BriteviaText>("Text_String").Text);
		Assert.True(RunUntil(() => GameObject.Find("GUI_MissionFailScreen(Clone)") != null, 150));
		Host.RunFrames(30);
		Assert.Equal("1", Shown<BriteviaText>("revives_text").Text);

		Press("revive_button");
		Press("ok_button");
		Assert.Equal(0, Profile.Revives);
		Assert.Null(GameObject.Find("GUI_MissionFailScreen(Clone)"));
		// The car restarts once the revive's effect has played, whole and for a while untouchable.
		Assert.True(Car.HasFailed());
		Assert.True(RunUntil(() => !Car.HasFailed(), 120));
		Assert.Equal(1, MissionManagerScript.get().GetNumRevivesUsed());
		Assert.Equal("Objective_01_KillZombies", ObjectiveManager.get().GetCurrent().name);
		Host.RunFrames(150);
		Assert.Equal(100f, Car.GetHealth());
		Assert.NotNull(HUD.Instance);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void PauseThenRestartAndQuit()
	{
		Play("Mission_1_1_data", () => PlayerPrefs.SetInt("Onboarding_Mission_Count", 1));
		Hold("forward_touch");
		Host.RunFrames(30);
		Hold();
		Input.PressKey(KeyCode.Escape);
		Host.RunFrames(45);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal("Paused", BriteviaCore.FindString(Shown<BriteviaText>("title_text").Text));
		Press("resume_button");
		Assert.Equal(1f, Time.timeScale);

		Input.PressKey(KeyCode.Escape);
		Host.RunFrames(45);
		Press("restart_button");
		Assert.True(RunUntil(() => ObjectiveManager.get() != null && ObjectiveManager.get().GetCurrent() != null, 300));
		Assert.Equal(-20f, Car.transform.position.z, 1);
		Assert.Equal(1f, Time.timeScale);

		// The restarted mission pauses again, and its Quit asks first, then leaves for the front end
		// (its title, since this run went to the mission without passing it).
		Input.PressKey(KeyCode.Escape);
		Host.RunFrames(45);
		Press("quit_button");
		// Escape on the quit prompt answers no: the game stays paused and the mission goes on.
		Input.PressKey(KeyCode.Escape);
		Host.RunFrames(45);
		Assert.Equal(0f, Time.timeScale);
		Assert.NotNull(ObjectiveManager.get());
		Press("quit_button");
		Press("ok_button");
		Host.RunFrames(30);
		Assert.Equal("Title", ScreenManager_V2.Instance.CurrentScreen);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(0, Profile.GetMissionBeatenCount("Mission_1_1_data"));
		Assert.Empty(Host.Exceptions);
	}
}
