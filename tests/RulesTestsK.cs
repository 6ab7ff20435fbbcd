using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules the daily reward rests on, each tied to a slip mended in the first commit's code.
/// </summary>
public class RulesTestsK : GameTest
{
	[Fact]
	public void ACollectionIsLateOnceAWholeCalendarDayWasSkipped()
	{
		// A later streak back on day 1: collected at the very end of the day before yesterday
		// (over 24 but under 48 hours ago) skips yesterday, so it is late; collected yesterday is not.
		PlayerPrefs.SetInt("Daily_Reward_Streak_Count", 1);
		PlayerPrefs.SetInt("Daily_Reward_Last_Collected_Day", 0);
		DailyRewardData data = GameData.DailyRewardData;
		Profile.ResetTimestamp("Daily_Reward_Last_Collected", DateTime.Today.AddDays(-1).AddSeconds(-1));
		Assert.True(data.IsLateCollection());
		Profile.ResetTimestamp("Daily_Reward_Last_Collected", DateTime.Today.AddSeconds(-1));
		Assert.False(data.IsLateCollection());
	}
}
