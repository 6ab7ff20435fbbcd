using UnityEngine;

/// <summary>
/// Easing functions. Ease(type) gives a Function that maps (start, change, time, duration) to the
/// eased value: start at time 0, start + change at time duration. Time outside 0..duration is
/// clamped, so callers may overshoot their timers.
/// </summary>
public static class BriteviaInterpolate
{
	public delegate float Function(float start, float change, float time, float duration);

	public enum EaseType
	{
		EaseInOutQuad,
		EaseInOutSine,
	}

	public static Function Ease(EaseType type)
	{
		switch (type)
		{
			case EaseType.EaseInOutQuad:
				return EaseInOutQuad;
			default:
				return EaseInOutSine;
		}
	}

	/// <summary>
	/// Accelerates through the first half and decelerates through the second, quadratically.
	/// </summary>
	private static float EaseInOutQuad(float start, float change, float time, float duration)
	{
		float t = Normalized(time, duration) * 2.0f;
		if (t < 1.0f)
		{
			return start + change * 0.5f * t * t;
		}
		t -= 1.0f;
		return start - change * 0.5f * (t * (t - 2.0f) - 1.0f);
	}

	/// <summary>
	/// Follows half a cosine wave, so the speed is zero at both ends.
	/// </summary>
	private static float EaseInOutSine(float start, float change, float time, float duration)
	{
		float t = Normalized(time, duration);
		return start - change * 0.5f * (Mathf.Cos(Mathf.PI * t) - 1.0f);
	}

	private static float Normalized(float time, float duration)
	{
		// A zero or negative duration means the ease is already over.
		if (duration <= 0.0f)
		{
			return 1.0f;
		}
		return Mathf.Clamp01(time / duration);
	}
}
