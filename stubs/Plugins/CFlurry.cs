// Stand-in for the iOS Flurry analytics binding (namespace Zenmetor.Flurry: CFlurry sessions and
// FlurryAppCircle). Nothing is sent anywhere: each call is written to the console through Debug.Log.
using UnityEngine;

namespace Zenmetor.Flurry
{
	public static class CFlurry
	{
		public static void SetDebugLogEnabled(bool enabled)
		{
			Debug.Log("CFlurry: debug log " + enabled);
		}

		public static void StartSession(string apiKey)
		{
			Debug.Log("CFlurry: session started " + apiKey);
		}

		public static void StopSession()
		{
			Debug.Log("CFlurry: session stopped");
		}

		public static void SetSessionReportsOnCloseEnabled(bool enabled)
		{
			Debug.Log("CFlurry: session reports on close " + enabled);
		}

		public static void SetSessionReportsOnPauseEnabled(bool enabled)
		{
			Debug.Log("CFlurry: session reports on pause " + enabled);
		}
	}

	public static class FlurryAppCircle
	{
		public static void SetEnabled(bool enabled)
		{
			Debug.Log("FlurryAppCircle: enabled " + enabled);
		}
	}
}
