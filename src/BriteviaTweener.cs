using System;
using UnityEngine;

/// <summary>
/// Moves its object along frames over time seconds: frames[0] is the Start position and the last
/// frame the End position. Go(End) plays towards the last frame, Go(Start) back towards the
/// first, each from wherever the tween is now, easing in and out. Each frame holds a local
/// position, a local scale and a colour (with its alpha); tweenPosition, tweenScale and
/// tweenColor choose which of them are applied. The colour goes to every widget at and under the
/// object. The tween runs on the GUI's real-time clock, so it plays while the game is paused.
/// </summary>
public class BriteviaTweener : MonoBehaviour
{
	public enum Position
	{
		Start,
		End,
	}

	[Serializable]
	public class Frame
	{
		public Vector3 position;
		public Vector3 scale = Vector3.one;
		public Color color = Color.white;
	}

	public Frame[] frames = new Frame[0];

	/// <summary>
	/// Seconds to play from Start to End (a part of the way takes its share of it).
	/// </summary>
	public float time = 0.5f;

	public bool tweenPosition = true;
	public bool tweenScale = false;
	public bool tweenColor = false;

	// Where the tween is, 0 at Start and 1 at End.
	private float progress = 0.0f;
	private float from = 0.0f;
	private float target = 0.0f;
	private float duration = 0.0f;
	private float elapsed = 0.0f;
	private bool done = true;

	/// <summary>
	/// Where the tween was last sent (Start until it is first sent anywhere).
	/// </summary>
	public Position CurrentPosition
	{
		get { return target >= 1.0f ? Position.End : Position.Start; }
	}

	/// <summary>
	/// True once the tween has arrived where it was last sent.
	/// </summary>
	public bool IsDone
	{
		get { return done; }
	}

	public bool IsMoving
	{
		get { return !done; }
	}

	public void Go(Position position)
	{
		Go(position, time);
	}

	/// <summary>
	/// Plays to position taking seconds for the whole way; 0 (or less) jumps there at once.
	/// </summary>
	public void Go(Position position, float seconds)
	{
		from = progress;
		target = position == Position.End ? 1.0f : 0.0f;
		duration = seconds * Mathf.Abs(target - from);
		elapsed = 0.0f;

		if (duration <= 0.0f)
		{
			progress = target;
			done = true;
			Apply();
			return;
		}
		done = false;
	}

	private void Update()
	{
		if (done)
		{
			return;
		}

		elapsed += BriteviaCore.DeltaTime;
		if (elapsed >= duration)
		{
			progress = target;
			done = true;
		}
		else
		{
			progress = BriteviaInterpolate.Ease(BriteviaInterpolate.EaseType.EaseInOutSine)(from, target - from, elapsed, duration);
		}
		Apply();
	}

	/// <summary>
	/// Puts the object where the frames say for the current progress.
	/// </summary>
	private void Apply()
	{
		if (frames == null || frames.Length == 0)
		{
			return;
		}

		// The frames are spread evenly over the way from Start to End.
		float along = progress * (frames.Length - 1);
		int index = Mathf.Clamp((int)Mathf.Floor(along), 0, frames.Length - 1);
		int next = Mathf.Min(index + 1, frames.Length - 1);
		float t = Mathf.Clamp01(along - index);
		Frame a = frames[index];
		Frame b = frames[next];

		if (tweenPosition)
		{
			transform.localPosition = Vector3.Lerp(a.position, b.position, t);
		}
		if (tweenScale)
		{
			transform.localScale = Vector3.Lerp(a.scale, b.scale, t);
		}
		if (tweenColor)
		{
			Color color = Color.Lerp(a.color, b.color, t);
			foreach (BriteviaWidget widget in GetComponentsInChildren<BriteviaWidget>(true))
			{
				widget.Color = color;
			}
		}
	}
}
