using UnityEngine;

/// <summary>
/// Filters the engine sound on its object by how the throttle is changing. factor is 0.5 when
/// steady: below that, easing off, the engine is muffled by a low-pass filter; above it, speeding
/// up, it gets louder.
/// </summary>
public class MotorDSP : MonoBehaviour
{
	/// <summary>
	/// 0..1, written by the car every frame.
	/// </summary>
	public float factor = 0.5f;

	/// <summary>
	/// Filter coefficient at factor 0. 1 lets everything through.
	/// </summary>
	private const float MIN_COEFFICIENT = 0.15f;

	/// <summary>
	/// Gain at factor 1.
	/// </summary>
	private const float MAX_GAIN = 1.3f;

	private float[] m_filterState = new float[2];

	/// <summary>
	/// Called by the audio engine with each buffer of samples, interleaved by channel.
	/// </summary>
	void OnAudioFilterRead(float[] data, int channels)
	{
		float coefficient = MathUtil.ClampScale(factor, 0.0f, 0.5f, MIN_COEFFICIENT, 1.0f);
		float gain = MathUtil.ClampScale(factor, 0.5f, 1.0f, 1.0f, MAX_GAIN);

		if (m_filterState.Length < channels)
		{
			m_filterState = new float[channels];
		}

		for (int i = 0; i + channels <= data.Length; i += channels)
		{
			for (int c = 0; c < channels; ++c)
			{
				// One-pole low-pass: each sample moves the output part of the way to the input.
				m_filterState[c] += coefficient * (data[i + c] - m_filterState[c]);
				data[i + c] = m_filterState[c] * gain;
			}
		}
	}
}
