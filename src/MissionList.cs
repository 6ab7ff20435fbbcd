/*
 * A horizontal mission row nested in a vertical LevelScrollList, deciding from the first drag
 * movement which list follows the finger. A press also reaches the level list; once a drag passes
 * a DPI-based threshold it locks into horizontal (this row scrolls) or vertical (forwarded to the
 * level list) until drag release resets it.
 */
using UnityEngine;

public class MissionList : BriteviaScrollList
{
	private enum Mode
	{
		None,
		Horizontal_Scroll,
		Vertical_Scroll
	}

	/// <summary>
	/// Shared by all rows: the row that has claimed a vertical drag, so other rows ignore drags
	/// meanwhile.
	/// </summary>
	private static MissionList controller;

	private Mode mode;

	public LevelScrollList LevelList { get; set; }

	public override void OnPress(int id, Vector2 screenPos, Vector2 localPos)
	{
		base.OnPress(id, screenPos, localPos);
		LevelList.ForcePress(screenPos);
		LevelList.TakeControl();
	}

	public override void OnRelease(int id, Vector2 screenpos, Vector2 localPos)
	{
		if (mode != Mode.Vertical_Scroll)
		{
			base.OnRelease(id, screenpos, localPos);
		}
	}

	public override void OnDrag(int id, Vector2 screenPos, Vector2 localPos)
	{
		Vector2 delta = screenPos - DragAnchor;
		float deltaX = Mathf.Abs(delta.x);
		float deltaY = Mathf.Abs(delta.y);
		// Proceeds only when no row holds control or this row does.
		if (!(controller != null) || !(controller != this))
		{
			float thresholdInches = 0.015f;
			float threshold = thresholdInches * GenUtil.GetScreenDPI();
			switch (mode)
			{
			case Mode.None:
				// At 320 DPI the threshold is 0.015 × 320 = 4.8 pixels, so a drag of (6, 5) goes
				// vertical, since 5 > 4.8 and 5 > 6 / 1.5 = 4.
				if (deltaY > threshold && deltaY > deltaX / 1.5)
				{
					mode = Mode.Vertical_Scroll;
					LevelList.ForceDrag(screenPos);
				}
				else if (deltaX > threshold)
				{
					mode = Mode.Horizontal_Scroll;
					base.OnDrag(id, screenPos, localPos);
				}
				break;
			case Mode.Horizontal_Scroll:
				base.OnDrag(id, screenPos, localPos);
				break;
			case Mode.Vertical_Scroll:
				LevelList.ForceDrag(screenPos);
				controller = this;
				break;
			}
		}
	}

	public override void OnDragRelease(int id, Vector2 screenPos, Vector2 localPos)
	{
		base.OnDragRelease(id, screenPos, localPos);
		LevelList.RelinquishControl();
		mode = Mode.None;
		controller = null;
	}

	private void Start()
	{
		Vector2 size = Size;
		// Width is forced to 2000 before base.Start runs.
		size.x = 2000f;
		Size = size;
		base.Start();
	}

	private void OnDestroy()
	{
		controller = null;
	}

	private void Update()
	{
		base.Update();
	}
}
