/*
 * Lets code take over this scroll list from the user. While controlled is set, the pointer press,
 * drag and release overrides do nothing. The Force methods call the base handlers directly, with
 * pointer id 0 and a zero local position.
 */
using UnityEngine;

public class LevelScrollList : BriteviaScrollList
{
	public bool Controlled { get { return controlled; } }
	bool controlled;

	public override void OnPress(int id, Vector2 screenPos, Vector2 localPos)
	{
		if(controlled)
			return;
		base.OnPress(id, screenPos, localPos);
	}

	public override void OnDrag(int id, Vector2 screenPos, Vector2 localPos)
	{
		if(controlled)
			return;
		base.OnDrag(id, screenPos, localPos);
	}

	public override void OnDragRelease(int id, Vector2 screenPos, Vector2 localPos)
	{
		if(controlled)
			return;
		base.OnDragRelease(id, screenPos, localPos);
	}

	/// <summary>
	/// Calling the base handler skips the controlled check, so this still works after TakeControl
	/// has blocked user input.
	/// </summary>
	public void ForcePress(Vector2 screenPos)
	{
		base.OnPress(0, screenPos, Vector3.zero);
	}

	public void ForceDrag(Vector2 screenPos)
	{
		base.OnDrag(0, screenPos, Vector3.zero);
	}

	public void ForceDragRelease(Vector2 screenPos)
	{
		base.OnDragRelease(0, screenPos, Vector3.zero);
	}

	public void TakeControl()
	{
		controlled = true;
	}

	public void RelinquishControl()
	{
		controlled = false;
	}
}
