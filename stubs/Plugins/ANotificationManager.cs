// Stand-in for the Android local-notification plugin (ANotificationManager). Nothing is posted to a
// notification tray: each scheduled local notification is kept in ANotificationManager.Scheduled,
// which the game can empty (NUF.CancelAllLocalNotification) and a test can read back, and goes to
// the console through Debug.Log. The remote notification feed named at Init is not fetched (no
// network).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ANotificationManager
{
	public class Notification
	{
		public DateTime Due;
		public string Message;
		public string Sound;
	}

	public static readonly List<Notification> Scheduled = new List<Notification>();

	public static bool Enabled { get; private set; }
	public static string FeedUrl { get; private set; }

	public static void Init(bool enabled, bool debug, string feedUrl, string appTag)
	{
		Enabled = enabled;
		FeedUrl = feedUrl;
	}

	public static void ToggleEnabled(bool enabled)
	{
		Enabled = enabled;
	}

	public static void ScheduleNotificationSecFromNow(int seconds, string message, string sound)
	{
		Scheduled.Add(new Notification { Due = DateTime.Now.AddSeconds(seconds), Message = message, Sound = sound });
		Debug.Log("ANotificationManager: scheduled in " + seconds + " s: " + message);
	}
}
