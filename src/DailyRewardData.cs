/*
 * Runs a daily-reward streak whose progress lives in PlayerPrefs counters and in timestamps kept
 * through Profile. UpdateData is the per-session check. It waits until the calendar day after the
 * zero-day timestamp and resets the streak when a calendar day was skipped. It then reports
 * whether a reward can be collected and counts toward the seven-in-a-row achievement.
 * CollectReward grants the reward for the current day, stores that day as collected and restamps
 * the collection times. State changes end with PlayerPrefs.Save and a backup notification. Days
 * are 1-based, while the stored "last collected day" is the count of days already taken.
 */
using System;
using UnityEngine;


public class DailyRewardData : MonoBehaviour
{
    /// <summary>
    /// Groups rewards into weeks for GetCurrentWeek and ValidDaysInWeek; it must not be zero, since
    /// both methods divide or multiply by it.
    /// </summary>
    public int daysPerWeek = 5;

    /// <summary>
    /// Master switch: while false, UpdateData, IsAvailable, TimeUntilNextReward and
    /// ShouldResetReward all report nothing available.
    /// </summary>
    public bool activatedOverride = false;

    public LocalizedString[] resetTitleStrings = new LocalizedString[0];
    public LocalizedString[] resetSubtitleStrings = new LocalizedString[0];
    public LocalizedString todayString;
    public LocalizedString tomorrowString;

    public Notifications.NotificationData notificationData;

    /// <summary>
    /// Indexed by day minus one, so the array length is the streak length; once the current day
    /// exceeds it, ShouldResetReward starts a new streak.
    /// </summary>
    public Reward[] rewards = new Reward[0];

    [Serializable]
    public class Reward
    {
        public StoreData storeData;
        public LocalizedString message;
    }

    /// <summary>
    /// PlayerPrefs and Profile timestamp keys; renaming any of them loses saved progress for
    /// existing players.
    /// </summary>
    static readonly string dailyRewardKey_Timestamp = "Daily_Reward";
    static readonly string dailyRewardKey_StreakCount = "Daily_Reward_Streak_Count";
    static readonly string dailyRewardKey_LastCollectedDay = "Daily_Reward_Last_Collected_Day";
	static readonly string dailyRewardKey_LastCollectedTimestamp = "Daily_Reward_Last_Collected";
	static readonly string dailyRewardKey_NumConsecutiveDays = "Daily_Reward_Num_Consecutive_Days";
	static readonly string dailyRewardKey_ZeroDayTimestamp = "Daily_Reward_Zero_Day";

    // Helper Methods
	public string GetRandomTitle()
	{
		// Returns an empty string instead of throwing on an empty array, since Random.Range(0, 0)
		// would give index 0.
		if (resetTitleStrings.Length == 0)
			return string.Empty;

		return resetTitleStrings[UnityEngine.Random.Range(0, resetTitleStrings.Length)];
	}

	public string GetRandomSubtitle()
	{
		if (resetSubtitleStrings.Length == 0)
			return string.Empty;

		return resetSubtitleStrings[UnityEngine.Random.Range(0, resetSubtitleStrings.Length)];
	}

	public int GetCurrentWeek()
	{
		// Example with daysPerWeek 5: last collected day 7 gives current day 8, so (8 - 1) / 5 + 1
		// = week 2; days 1 to 5 are week 1.
		return (GetCurrentDay() - 1) / daysPerWeek + 1;
	}

	public int GetCurrentDay()
	{
		// daily reward days are 1-based, but when we save we want it zero based
		int dayCollected = PlayerPrefs.GetInt(dailyRewardKey_LastCollectedDay, 0);
		// Example: a stored 0 means nothing is collected yet, so the current day is 1.
		return dayCollected + 1;
	}

	public int ValidDaysInWeek(int week)
	{
		int numDays = rewards.Length;
		if (numDays == 0)
			return 0;

		// Example with 12 rewards and daysPerWeek 5: week 2 needs 10 days, which fits, so it
		// returns 5; week 3 fails the check and returns 12 - 10 = 2.
		if (numDays - (daysPerWeek * week) >= 0)
			return daysPerWeek;

		return numDays - (daysPerWeek * (week -1));
	}

    // Get Reward Methods
	public Reward GetReward(int day)
	{
		// Converts the 1-based day to an array index; a day past the end of rewards gives null.
		int rewardIndex = day - 1;

		if (rewardIndex >= rewards.Length)
			return null;

		return rewards[rewardIndex];
	}
	
	public Reward GetCurrentReward()
	{
		if (!IsAvailable())
			return null;
		
		int dayCollected = PlayerPrefs.GetInt(dailyRewardKey_LastCollectedDay, 0);
		// The stored count of collected days is also the index of the next reward: a stored 0
		// gives rewards[0], the day-1 reward.
		return rewards[dayCollected];
	}

    // Timing and Availability
    public bool UpdateData()
    {
        if(!OnboardingData.AllowDailyReward || !activatedOverride)
            return false;

        // The zero-day timestamp marks when the feature started counting; without it, it is reset
        // and nothing is offered on this call.
        var zeroDayTime = Profile.GetTimestamp(dailyRewardKey_ZeroDayTimestamp);
        if(!zeroDayTime.HasValue || zeroDayTime.Value == DateTime.MinValue)
        {
            Profile.ResetTimestamp(dailyRewardKey_ZeroDayTimestamp);
            return false;
        }

        DateTime now = DateTime.Now;
        // No reward on the zero day itself or if the clock now reads earlier than it, so rewards
        // begin the following calendar day.
        if(now < zeroDayTime.Value || FallsWithinSameDay(zeroDayTime.Value, now))
            return false;

        if(ShouldResetReward())
        {
            ResetReward();

            // Check if first streak, first streak just sets the initial time
            if(IsFirstStreak())
                return false;
        }

        bool availableNow = IsAvailable();
        if (availableNow && !Achievements.IsComplete(Achievements.ID.Open7DailyBoostPacksInARow))
        {
            // The consecutive-day counter is zeroed by every ResetReward, so it only reaches 7
            // within one unbroken streak.
            int numConsecutiveDays = PlayerPrefs.GetInt(dailyRewardKey_NumConsecutiveDays, 0) + 1;
            PlayerPrefs.SetInt(dailyRewardKey_NumConsecutiveDays, numConsecutiveDays);

            if (numConsecutiveDays >= 7)
                Achievements.Complete(Achievements.ID.Open7DailyBoostPacksInARow);
        }

        return availableNow;   
    }

	public TimeSpan? TimeUntilNextReward()
	{
		if(!activatedOverride || !OnboardingData.AllowDailyReward)
			return null;
	
		DateTime? timestamp = Profile.GetTimestamp(dailyRewardKey_Timestamp);
		if(!timestamp.HasValue)
			return null;

		DateTime timeworker = DateTime.Now;
		timeworker = timeworker.AddDays(1);
		// Targets 00:00:01 local time on the next calendar day. Example: at 22:30 the result is 1
		// hour 30 minutes 1 second, whatever time the last collection happened.
		timeworker = new DateTime(timeworker.Year, timeworker.Month, timeworker.Day, 0, 0, 1, 0);

		return timeworker - DateTime.Now;
	}

    public bool IsAvailable()
    {
        if(!activatedOverride || !OnboardingData.AllowDailyReward)
            return false;

        DateTime? timestamp = Profile.GetTimestamp(dailyRewardKey_Timestamp);
        if(!timestamp.HasValue)
            return false;

        // Immediately available when Day 0.
        if(PlayerPrefs.GetInt(dailyRewardKey_LastCollectedDay, 0) == 0)
            return true;

        DateTime tomorrow = timestamp.Value + new TimeSpan(1, 0, 0, 0);
        DateTime now = DateTime.Now;
        TimeSpan timeSinceLastCollected = now - timestamp.Value;
        // Available once now falls on the calendar day after the last collection or at least 24
        // hours have passed. Example: collected Monday 23:00, available Tuesday 00:30.
        if(FallsWithinSameDay(now, tomorrow) || timeSinceLastCollected.Days >= 1)
            return true;

        return false;
    }

    public bool IsFirstStreak()
    {
        // Defaults to -1 when nothing is saved; ResetReward raises it by one each time, so only a
        // second reset makes this false.
        int streakCount = PlayerPrefs.GetInt(dailyRewardKey_StreakCount, -1);
        return streakCount <= 0;
    }

    public bool IsLateCollection()
    {
        // During first streak on collection day 1, late collection does not apply.
        // After first streak on day 1, we can be late, and that means daycount is carried over.
        if(GetCurrentDay() != 1 || IsFirstStreak())
            return false;

        DateTime? collectedTime = Profile.GetTimestamp(dailyRewardKey_LastCollectedTimestamp);
        if(!collectedTime.HasValue || collectedTime.Value == DateTime.MinValue)
            return false;

        DateTime tomorrow = collectedTime.Value + new TimeSpan(1, 0, 0, 0);
        DateTime now = DateTime.Now;
        TimeSpan timeSinceLastCollected = now - collectedTime.Value;
        // Lateness needs both conditions: now is not the calendar day after the last collection,
        // and at least 24 hours have passed, so a whole calendar day was skipped.
        if(!FallsWithinSameDay(now, tomorrow) && timeSinceLastCollected.Days >= 1)
            return true;

        return false;
    }

    public bool ShouldResetReward()
    {
        if(!activatedOverride || !OnboardingData.AllowDailyReward)
            return false;

        // All rewards already collected, so the streak restarts.
        if(GetCurrentDay() > rewards.Length)
            return true;

        DateTime? timestamp = Profile.GetTimestamp(dailyRewardKey_Timestamp);
        if(!timestamp.HasValue)
            return true;

        DateTime timestampValue = timestamp.Value;
        DateTime now = DateTime.Now;

        // A stored time later than now, such as after a clock change, also forces a reset.
        if(timestampValue > now)
            return true;

        DateTime tomorrow = timestampValue + new TimeSpan(1, 0, 0, 0);
        // Collecting today or the next calendar day keeps the streak. Example: last timestamp
        // Monday, so Monday and Tuesday keep it and Wednesday resets.
        if(FallsWithinSameDay(now, timestampValue) || FallsWithinSameDay(now, tomorrow))
            return false;

        return true;
    }

    public void ResetReward()
    {
		Profile.ResetTimestamp(dailyRewardKey_Timestamp);

        // Back to zero collected days, so the next reward is rewards[0] and IsAvailable treats it
        // as immediately available.
        PlayerPrefs.SetInt(dailyRewardKey_LastCollectedDay, 0);

        int streakCount = PlayerPrefs.GetInt(dailyRewardKey_StreakCount, -1);
        PlayerPrefs.SetInt(dailyRewardKey_StreakCount, streakCount + 1);

        PlayerPrefs.SetInt(dailyRewardKey_NumConsecutiveDays, 0);

        PlayerPrefs.Save();
		AJavaTools.Backup.DataChanged();
    }

	public void CollectReward() 
	{   
        if(!IsAvailable())
            return;

        var rewardData = GetCurrentReward();

        if (rewardData == null)
        {
            Debug.LogError("No reward available!");
            return;
        }

        // Give Reward
        StoreData storeData = rewardData.storeData;
        // Categories not listed here grant nothing, but the day below is still marked as
        // collected.
        switch (storeData.category)
        {
            case StoreData.Category.Hard_Currency:
                if (storeData.quantity == 0)
                    Debug.LogWarning("Reward HC Amount is zero!");
                else
                {
                    // Log currency added
                    if (GWallet.IsDeviceSupported())
                    {
                        // Logs the credit with GWallet only where the device supports it; the
                        // currency is added to Profile either way.
                        GWalletHelper.AddCurrency(storeData.quantity, "CREDIT_IN_GAME_AWARD", storeData.name);
                    }

                    Profile.HardCurrency += storeData.quantity;
                }
                break;
            case StoreData.Category.Soft_Currency:
                if (storeData.quantity == 0)
                    Debug.LogWarning("Reward SC Amount is zero!");
                else
                    Profile.SoftCurrency += storeData.quantity;
                break;
            case StoreData.Category.Revive:
                if (storeData.quantity == 0)
                    Debug.LogWarning("Reward Revives Amount is zero!");
                else
                    Profile.Revives += storeData.quantity;
                break;
            case StoreData.Category.Items:
                if (storeData.Contents == null || storeData.Contents.Length == 0)
                    Debug.LogError("No Item given for reward");
                else
                {
                    // Each loot table is rolled once; null tables and empty rolls are skipped
                    // without stopping the rest.
                    foreach(LootTable loot in storeData.Contents)
                    {
                        if (loot == null)
                            continue;

                        CollectibleData collectible = loot.Roll();
                        if (collectible == null)
                            continue;

                        Profile.Inventory.AddCard(collectible.name);
                    }

                    Profile.CheckForCollectionAchievement();
                }
                break;
        }

        // Update Timestamp
        int dayToMark = GetCurrentDay();
        // Stores the 1-based day just collected, so GetCurrentDay then returns the following day.
        PlayerPrefs.SetInt(dailyRewardKey_LastCollectedDay, GetCurrentDay());

        Profile.ResetTimestamp(dailyRewardKey_LastCollectedTimestamp);
        Profile.ResetTimestamp(dailyRewardKey_Timestamp);

        PlayerPrefs.Save();
		AJavaTools.Backup.DataChanged();
	}

    private static bool FallsWithinSameDay(DateTime a, DateTime b)
    {
        // Compares calendar dates rather than 24-hour spans, so 23:59 and 00:01 on the next day
        // are different days.
        return a.Year == b.Year && a.Month == b.Month && a.Day == b.Day;
    }
}
