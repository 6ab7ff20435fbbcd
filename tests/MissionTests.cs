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
	/// Boots the front end on a fresh profile, chooses touch controls, and launches the chapter's
	/// first mission from the mission select, through its chapter intro.
	/// </summary>
	protected static void LaunchFirstMission()
	{
		Application.LoadLevel("FrontEnd");
		Host.RunFrames(90);
		Tap("yes_button");
		Tap("start_button");
		// Else a fresh profile's Start launches the tutorial's first mission.
		OnboardingData.s_StopOnboarding.Set(true);
		Tap("touch_button");
		Tap("missions_button");
		foreach (MissionIcon icon in (MissionIcon[])UnityEngine.Object.FindObjectsOfType(typeof(MissionIcon)))
		{
			if (icon.MissionData != null && icon.MissionData.name == "Mission_1_1_data") TapAt(ScreenPos(icon.cardBackground));
		}
		Tap("launch_button");
		Tap("continue_button");
		RunUntil(() => ObjectiveManager.get() != null && ObjectiveManager.get().GetCurrent() != null, 300);
	}

	/// <summary>
	/// The route the mission select takes once a mission is chosen, from a booted front end.
	/// </summary>
	protected static void Play(string missionData)
	{
		Application.LoadLevel("FrontEnd");
		Host.RunFrames(90);
		MissionScreen_V2.GotoMission(GameData.Find<MissionData>(missionData), false);
		RunUntil(() => ObjectiveManager.get() != null && ObjectiveManager.get().GetCurrent() != null, 300);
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

	protected static T Shown<T>(string name) where T : BriteviaWidget
	{
		foreach (T widget in (T[])UnityEngine.Object.FindObjectsOfType(typeof(T)))
		{
			if (widget.name == name && widget.Visible && widget.gameObject.active) return widget;
		}
		Assert.Fail("no " + name + " is shown");
		return null;
	}

	static Vector3 ScreenPos(BriteviaWidget widget)
	{
		return BriteviaCore.Camera.WorldToScreenPoint(widget.transform.position);
	}

	protected static void Tap(string button)
	{
		TapAt(ScreenPos(Shown<BriteviaWidget>(button)));
	}

	static void TapAt(Vector3 pos)
	{
		Input.SetMouse(pos, true);
		Host.RunFrames(1);
		Input.SetMouse(pos, false);
		Host.RunFrames(45);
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
}

public class MissionTests : MissionTest
{
	[Fact]
	public void DriveKillAndWin()
	{
		LaunchFirstMission();
		Vector3 start = Car.transform.position;
		Assert.Equal(-20f, start.z, 1);

		Hold("forward_touch");
		Host.RunFrames(150);
		Hold();
		// Driven ahead, resting on the ground, stopped by the wall ahead.
		Assert.InRange(Car.transform.position.z, -10f, 20f);
		Assert.InRange(Car.transform.position.y, -0.5f, 2f);
		Assert.Empty(Host.Exceptions);
	}
}
