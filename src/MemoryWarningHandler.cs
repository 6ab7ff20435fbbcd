using UnityEngine;

/// <summary>
/// Memory housekeeping. Unloading unused assets is slow, so callers that can wait set
/// UnloadUnusedAssetsOnNextWarning instead: the unload is then owed to the system's next
/// low-memory warning. A desktop sends none, so the flag only stays set until the next unload,
/// which clears it.
/// </summary>
public static class MemoryWarningHandler
{
	public static bool UnloadUnusedAssetsOnNextWarning = false;

	/// <summary>
	/// The engine's unload operation, so a coroutine can yield on it until it is done.
	/// </summary>
	public static AsyncOperation UnloadUnusedAssets()
	{
		UnloadUnusedAssetsOnNextWarning = false;
		return Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// The memory this process holds, in megabytes (its resident size).
	/// </summary>
	public static float CalcCurrentMegabytesInUse()
	{
		return System.Diagnostics.Process.GetCurrentProcess().WorkingSet64 / ( 1024f * 1024f );
	}
}
