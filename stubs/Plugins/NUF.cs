// Stand-in for the iOS native-utility plugin (NUF: local notifications, iPod music state). No
// other app plays music here, and cancelling empties the same list of scheduled local
// notifications that ANotificationManager keeps (one device, one notification tray), saying so
// through Debug.Log.
using UnityEngine;

public static class NUF
{
	public static bool IsIpodMusicPlaying()
	{
		return false;
	}

	public static void CancelAllLocalNotification()
	{
		Debug.Log("NUF: cancelled all local notifications (" + ANotificationManager.Scheduled.Count + ")");
		ANotificationManager.Scheduled.Clear();
	}
}
