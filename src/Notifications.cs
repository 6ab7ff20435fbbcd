/*
 * Rebuilds the scheduled local notifications: clears all pending ones, schedules a daily-reward
 * reminder when the reward data enables it, then schedules one notification per product that still
 * has time left before it should notify.
 */
using UnityEngine;
using System;

public class Notifications
{
    [Serializable]
    public class NotificationData
    {
        public bool willNotify;
		public LocalizedString message;
		public LocalizedString buttonText;
    }

    public static void InitializeNotifications()
    {
        // Cancelling first means calling this again replaces earlier reminders instead of adding
        // duplicates.
        NUF.CancelAllLocalNotification();

        var data = GameData.DailyRewardData.notificationData;
        if(data.willNotify)
        {
            var time = GameData.DailyRewardData.TimeUntilNextReward();
            
            if(time.HasValue)
            {
                // TimeUntilNextReward counts to 00:00:01 on the next calendar day, so this time
                // falls shortly after the coming midnight.
                DateTime notificationTime = DateTime.Now;
                notificationTime = notificationTime.AddSeconds(time.Value.TotalSeconds);

                DateTime maximumTime = System.DateTime.Now;
                maximumTime = maximumTime.AddDays(1);
                maximumTime = maximumTime.AddMinutes(-10);

                if(maximumTime >= notificationTime)
                {
                    TimeSpan duration = maximumTime - System.DateTime.Now;
                    Notify((int) duration.TotalSeconds, data.message, data.buttonText, string.Empty);
                }
                else
                {
                    Notify((int) time.Value.TotalSeconds, data.message, data.buttonText, string.Empty);
                }
            }
        }

        foreach(var purchase in GameData.Products)
        {
            if(purchase.notificationData == null)
                return;
            
            TimeSpan? time = purchase.TimeLeftUntilNotify();
            // Products with no notify time, or whose time has already passed, get no notification.
            if(!time.HasValue || time.Value.TotalSeconds <= 0)
                continue;

            if(time.Value.TotalSeconds > 0)
                Notify((int) time.Value.TotalSeconds, purchase.notificationData.message, purchase.notificationData.buttonText, string.Empty);
        }
    }

    static void Notify(int seconds, string message, string buttonText, string soundFilename)
    {
		// Schedules one local notification the given number of seconds from now, showing the
		// message text.
		ANotificationManager.ScheduleNotificationSecFromNow(seconds, message, string.Empty);
    }
}
