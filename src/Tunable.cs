/*
 * Holds a serializable tuning value that produces a number for an upgrade level, either by
 * sampling an AnimationCurve scaled into min..max or by passing the level range to
 * MathUtil.ClampScale.
 */
using UnityEngine;

[System.Serializable]
public class Tunable {
	public bool useCurve = false;
	public float min = -10000f;
	public float max = 10000f;
	public AnimationCurve curve = BaseData.CreateCurve(0f, 1f);

	public Tunable() {
	}

	public Tunable(float min, float max) {
		this.min = min;
		this.max = max;
	}

	public float Evaluate(int minLevel, int maxLevel, float currentLevel, float defaultValue) {
		if (useCurve) {
			float upg = maxLevel - minLevel;
			if (upg != 0f) {
				// Levels 1 to 5 at level 3 give 0.5. A zero range uses the start of the curve.
				return Evaluate((currentLevel - minLevel) / upg);
			}
			return Evaluate(0f);
		}

		// If min is still at -10000, the level overload returns defaultValue and the fraction
		// overload returns 0.
		if (min == -10000f) {
			return defaultValue;
		}

		return MathUtil.ClampScale(currentLevel, minLevel, maxLevel, min, max);
	}

	public float Evaluate(float f) {
		if (!useCurve && min == -10000f) {
			return 0f;
		}

		if (f < 0f || f > 1f) {
			L.LogError("Evaluate given value that's outside 0 to 1 range..");
			f = Mathf.Clamp01(f);
		}

		if (!useCurve) {
			return min + ((max - min) * f);
		}

		// f is spread over the curve's first-to-last key times, so keys at 0 and 2 with f 0.5
		// sample time 1.
		float k0 = curve.keys[0].time;
		float k1 = curve.keys[curve.keys.Length - 1].time;
		float v = curve.Evaluate(k0 + (k1 - k0) * f);
		float vDelta = max - min;
		return min + v * vDelta;
	}
}
