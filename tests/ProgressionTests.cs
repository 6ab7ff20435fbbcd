using UnityEngine;
using Xunit;

/// <summary>
/// A player's progress: the tutorial on a first run, the achievements a won mission reports, and
/// the end of the chapter.
/// </summary>
public class ProgressionTests : MissionTest
{
	[Fact]
	public void AFirstRunPlaysTheTutorialMissionThenItsStepsUntilTheOnboardingIsOver()
	{
		LaunchFirstMission();
		// Start on a fresh profile launched the tutorial's first mission, 1-1.
		Assert.Equal("Mission_1_1_data", GameManagerScript.get().levelParams.missionData.name);
		Assert.True(OnboardingData.OnFirstMission);
		WinAndContinue();
		Assert.Equal("CarSelect", ScreenManager_V2.Instance.CurrentScreen);
		Assert.True(OnboardingData.Active);
		Assert.False(OnboardingData.AllowDailyReward);

		// The cards and bolts the steps use, twice every item and 10000 bolts, from the debug menu.
		Profile.s_GiveAllItemsAndCars.Set(true);
		Profile.s_GiveAllItemsAndCars.Set(true);
		// That option stays on once chosen (and gives only when it turns on): off before and after.
		Profile.s_GiveLotsOfSoftCurrency.Set(false, false);
		Profile.s_GiveLotsOfSoftCurrency.Set(true);
		Profile.s_GiveLotsOfSoftCurrency.Set(false, false);
		// The garage's Loadout, the Front tab, a grill, Upgrade, the merge, Done, back, the store.
		Tap("loadout_button");
		Tap("tab_Front_button");
		TapAt(BriteviaCore.Camera.WorldToScreenPoint(GameObject.Find("LoadoutIcon(Clone)").transform.position));
		Tap("upgrade_button");
		Tap("do_upgrade_button");
		Host.RunFrames(150);
		// The spare grill is merged into the one equipped.
		Assert.Single(Profile.Inventory.AsList().FindAll(card => card.Name == "Grill_00"));
		foreach (string widget in new[] { "done_upgrade_button", "back_button", "store_button" })
		{
			Tap(widget);
		}
		Assert.Equal("Store", ScreenManager_V2.Instance.CurrentScreen);
		Assert.True(OnboardingData.Active);
		Tap("ok_button");

		Assert.False(OnboardingData.Active);
		Assert.True(OnboardingData.AllowDailyReward);
		// Over, Escape on the mission select pops back to the garage.
		Tap("back_button");
		Tap("missions_button");
		Input.PressKey(KeyCode.Escape);
		Host.RunFrames(45);
		Assert.Equal("CarSelect", ScreenManager_V2.Instance.CurrentScreen);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void AWonMissionReportsItsAchievementsToGameCenter()
	{
		LaunchFirstMission();
		Social.Reports.Clear();
		// As in a fresh process, nothing was reported before (a report that doesn't raise the
		// percent is not sent again).
		((System.Collections.IDictionary)typeof(Achievements).GetField("stored", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
		WinAndContinue();
		int kills = Profile.GetCount(Profile.Counter.DefeatedTotal);
		Assert.Contains("CARSZOMBIES_ACHIEVE_ZOMBIE_MASSACRE " + kills / 10.0, Social.Reports);
		Assert.Contains("CARSZOMBIES_ACHIEVE_WALKER_STALKER " + kills / 5.0, Social.Reports);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void TheLastMissionsFirstWinShowsTheEndOfTheGameAndALaterWinGoesStraightBack()
	{
		OnboardingData.s_StopOnboarding.Set(true);
		Profile.Inventory.EquipItem(0, Profile.Inventory.AddCard("Rocket_00"));
		Play("Mission_1_6_data");
		WinAndContinue();
		Assert.Empty(Host.Exceptions);
		Assert.Equal("EndGameTransition", Application.loadedLevelName);
		Assert.Equal(1, PlayerPrefs.GetInt("Finished_Game", 0));
		Assert.Equal("Continue", Shown<BriteviaText>("continue_text").Text);
		Press("continue_button");
		Assert.Equal("FrontEnd", Application.loadedLevelName);

		// A later win goes straight back to the front end.
		MissionScreen_V2.GotoMission(GameData.Find<MissionData>("Mission_1_6_data"), false);
		RunUntil(() => ObjectiveManager.get() != null && ObjectiveManager.get().GetCurrent() != null, 300);
		WinAndContinue();
		Assert.Empty(Host.Exceptions);
		Assert.Equal("FrontEnd", Application.loadedLevelName);
	}

	// Rams on until the goals are met, then the win splash, the win screen and its Continue. The
	// debug menu's Player/Invincible keeps the car from dying meanwhile (the tutorial spares it
	// anyway).
	static void WinAndContinue()
	{
		DebugOptionBool invincible = (DebugOptionBool)DebugOption.Find("Player/Invincible");
		invincible.Set(true);
		RamUntilWon(60);
		invincible.Set(false);
		Assert.True(RunUntil(() => GameObject.Find("LevelWin_splash(Clone)") != null, 150));
		Host.RunFrames(200);
		Press("continue_button");
		Host.RunFrames(30);
	}
}
