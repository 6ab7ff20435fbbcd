// Stand-in for the Android analytics plugin wrapper (AStats: Flurry sessions and events,
// MobileAppTracking actions). Nothing is sent anywhere: each event is written, with its
// parameters, to the console through Debug.Log.
using UnityEngine;

public static class AStats
{
	public static void Init()
	{
		Debug.Log("AStats: init");
	}

	public static class Flurry
	{
		public static void StartSession()
		{
			Debug.Log("AStats.Flurry: session started");
		}

		public static void EndSession()
		{
			Debug.Log("AStats.Flurry: session ended");
		}

		public static void LogEvent(string eventName, params string[] parameters)
		{
			Debug.Log("AStats.Flurry event " + eventName + " (" + string.Join(", ", parameters) + ")");
		}
	}

	public static class MobileAppTracking
	{
		public static void Init()
		{
			Debug.Log("AStats.MobileAppTracking: init");
		}

		public static void TrackAction(string action, params string[] data)
		{
			Debug.Log("AStats.MobileAppTracking action " + action + " (" + string.Join(", ", data) + ")");
		}
	}
}
