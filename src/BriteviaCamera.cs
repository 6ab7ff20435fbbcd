using UnityEngine;

/// <summary>
/// Marks the camera that the GUI is seen through. Screen scenes carry a reference camera for
/// editing, which ScreenManager_V2 removes once they are loaded; the other one becomes
/// BriteviaCore.Camera, the camera that cursors are hit-tested through.
/// </summary>
public class BriteviaCamera : MonoBehaviour
{
	/// <summary>
	/// Set on the editing cameras of screen scenes.
	/// </summary>
	public bool reference = false;

	private void Awake()
	{
		if (reference)
		{
			return;
		}

		if (BriteviaCore.Camera == null)
		{
			BriteviaCore.Camera = GetComponent<Camera>();
		}
		BriteviaScreenManager.GuaranteeInstance();
	}
}
