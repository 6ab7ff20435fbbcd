/*
 * Animates a float from a start value to a goal over EaseSeconds, after an optional easeDelay,
 * using a BriteviaInterpolate easing function. Every change is reported through numberChanged.
 * EaseTo and EaseFromTo create EaseData that Update advances each frame; Easing is true while that
 * data exists, and JumpTo sets a value and drops it.
 */
using System;
using UnityEngine;

[AddComponentMenu("ZGui/Zenmetor/TextNumberTicker")]
public class NumberTicker : MonoBehaviour
{
	private class EaseData
	{
		public float startValue;

		public float goalValue;

		public float elapsedTime;
	}

	public Action<float> numberChanged;

	public BriteviaInterpolate.EaseType easeType;

	public float easeSeconds = 1f;

	public float easeDelay;

	private EaseData easeData;

	/// <summary>
	/// Starts at 1, but EaseTo resets it to 0, so the delay always counts from the start of each
	/// ease.
	/// </summary>
	private float elapsedDelayTime = 1f;

	public float currentNumber;

	public BriteviaInterpolate.EaseType EaseType
	{
		get
		{
			return easeType;
		}
		set
		{
			easeType = value;
		}
	}

	public float EaseSeconds
	{
		get
		{
			return easeSeconds;
		}
		set
		{
			easeSeconds = value;
		}
	}

	public bool Easing
	{
		get
		{
			return easeData != null;
		}
	}

	public float Value
	{
		get
		{
			return currentNumber;
		}
		private set
		{
			currentNumber = value;
			// The callback fires on every assignment, even when the value has not changed.
			if (numberChanged != null)
			{
				numberChanged(currentNumber);
			}
		}
	}

	public void EaseTo(float goalValue)
	{
		easeData = new EaseData();
		easeData.startValue = Value;
		easeData.goalValue = goalValue;
		easeData.elapsedTime = 0f;
		elapsedDelayTime = 0f;
	}

	public void EaseFromTo(float startValue, float goalValue)
	{
		// Assigning first fires numberChanged with the start value before easing begins.
		Value = startValue;
		EaseTo(goalValue);
		elapsedDelayTime = 0f;
	}

	public void JumpTo(float newValue)
	{
		Value = newValue;
		easeData = null;
	}

	private void Update()
	{
		if (easeData == null)
		{
			return;
		}
		if (elapsedDelayTime < easeDelay)
		{
			elapsedDelayTime += Time.deltaTime;
		}
		else if (Value == easeData.goalValue || easeData.elapsedTime >= EaseSeconds)
		{
			Value = easeData.goalValue;
			easeData = null;
		}
		else
		{
			// Passes the start value, the change amount, the elapsed time and the duration;
			// elapsed time advances after the value is computed.
			Value = BriteviaInterpolate.Ease(EaseType)(easeData.startValue, easeData.goalValue - easeData.startValue, easeData.elapsedTime, EaseSeconds);
			easeData.elapsedTime += Time.deltaTime;
		}
	}
}
