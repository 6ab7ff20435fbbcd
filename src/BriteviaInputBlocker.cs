using UnityEngine;

/// <summary>
/// Stops cursors: widgets behind an enabled blocker (further from the GUI camera) get no input
/// where it covers them. It covers its Size, or the whole screen with FullScreen. It needs no
/// Visible, since it shows nothing.
/// </summary>
public class BriteviaInputBlocker : BriteviaWidget
{
	[SerializeField]
	private bool fullScreen = false;

	public bool FullScreen
	{
		get { return fullScreen; }
		set { fullScreen = value; }
	}

	public override bool IsInteractive
	{
		get { return true; }
	}

	internal override bool AcceptsInput
	{
		get { return inputEnabled; }
	}

	internal override bool HitTest(Vector2 screenPos, out float depth)
	{
		if (!fullScreen)
		{
			return base.HitTest(screenPos, out depth);
		}
		depth = BriteviaCore.WorldToScreen(transform.position).z;
		return true;
	}
}
