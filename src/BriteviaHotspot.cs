using UnityEngine;

/// <summary>
/// An invisible touch area of Size. It reports the cursor to its Handler by message, with no
/// argument: onPress when a cursor goes down on it, onDrag each frame it drags, onRelease when it
/// is lifted (wherever that is) and onDragRelease after a drag. The handler reads the cursor with
/// BriteviaCore.GetCursor.
/// </summary>
public class BriteviaHotspot : BriteviaWidget
{
	public string onPress;
	public string onRelease;
	public string onDrag;
	public string onDragRelease;

	public override bool IsInteractive
	{
		get { return true; }
	}

	public override void OnPress(int id, Vector2 screenPos, Vector2 localPos)
	{
		CallHandler(onPress, null);
	}

	public override void OnRelease(int id, Vector2 screenPos, Vector2 localPos)
	{
		CallHandler(onRelease, null);
	}

	public override void OnDrag(int id, Vector2 screenPos, Vector2 localPos)
	{
		CallHandler(onDrag, null);
	}

	public override void OnDragRelease(int id, Vector2 screenPos, Vector2 localPos)
	{
		CallHandler(onDragRelease, null);
	}
}
