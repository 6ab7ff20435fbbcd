using UnityEngine;

/// <summary>
/// Moves a meter's Value (its own meter, unless meter is set) to a new value over time seconds,
/// easing in and out.
/// </summary>
public class BriteviaMeter_Easer : MonoBehaviour
{
	public BriteviaMeter meter;

	public float time = 0.5f;

	private bool easing = false;
	private float from;
	private float to;
	private float elapsed;

	public bool IsEasing
	{
		get { return easing; }
	}

	/// <summary>
	/// Eases from the meter's current value.
	/// </summary>
	public void EaseTo(float value)
	{
		EaseFromTo(Meter != null ? Meter.Value : value, value);
	}

	public void EaseFromTo(float fromValue, float toValue)
	{
		from = fromValue;
		to = toValue;
		elapsed = 0.0f;
		easing = true;
		if (Meter != null)
		{
			Meter.Value = from;
		}
	}

	/// <summary>
	/// Sets the value at once, ending any ease.
	/// </summary>
	public void JumpTo(float value)
	{
		easing = false;
		if (Meter != null)
		{
			Meter.Value = value;
		}
	}

	private BriteviaMeter Meter
	{
		get
		{
			if (meter == null)
			{
				meter = GetComponent<BriteviaMeter>();
			}
			return meter;
		}
	}

	private void Update()
	{
		if (!easing)
		{
			return;
		}

		elapsed += BriteviaCore.DeltaTime;
		float value = to;
		if (elapsed < time)
		{
			value = BriteviaInterpolate.Ease(BriteviaInterpolate.EaseType.EaseInOutSine)(from, to - from, elapsed, time);
		}
		else
		{
			easing = false;
		}

		if (Meter != null)
		{
			Meter.Value = value;
		}
	}
}
