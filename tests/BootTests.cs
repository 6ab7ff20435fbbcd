using UnityEngine;
using Xunit;

/// <summary>
/// The start as Player does it: the FrontEnd level from Resources, then a player's taps.
/// </summary>
public class BootTests : GameTest
{
	[Fact]
	public void BootReachesTheTitleThenTheGarageAfterStartAndAControlChoiceThenTheMissions()
	{
		Application.LoadLevel("FrontEnd");
		Host.RunFrames(90);
		// Offline, the update dialog says so and waits for its button.
		Assert.Equal("Could not check for updates. Please check your connection.", Shown<BriteviaText>("message_text").Text);
		Tap("yes_button");
		Assert.Equal("Title", ScreenManager_V2.Instance.CurrentScreen);

		Tap("start_button");
		// The first run asks for the controls before it goes on.
		Assert.Equal("Title", ScreenManager_V2.Instance.CurrentScreen);
		// A fresh profile's Start would launch the tutorial's first mission: the debug menu's
		// option stops the onboarding.
		OnboardingData.s_StopOnboarding.Set(true);
		Tap("touch_button");
		Assert.Equal("CarSelect", ScreenManager_V2.Instance.CurrentScreen);
		Tap("missions_button");
		Assert.Equal("Mission", ScreenManager_V2.Instance.CurrentScreen);
		Assert.False(Profile.TiltControls);
		Assert.Equal("Chapter 1", BriteviaCore.FindString(Shown<BriteviaText>("chapter_label").Text));
		Assert.Empty(Host.Exceptions);
	}
}
