using UnityEngine;

/// <summary>
/// Shakes the camera it sits on. A shake rises to its magnitude over fadeInTime, holds it for
/// holdTime, then dies away over time. The offset goes on after CameraBase has placed the camera,
/// sideways and up in the camera's own frame.
/// </summary>
public class CameraShake : MonoBehaviour
{
	/// <summary>
	/// Swings per second at a frequency of 1.
	/// </summary>
	private const float BASE_FREQUENCY = 12.0f;

	private float	m_time;
	private float	m_magnitude;
	private float	m_frequency = 1.0f;
	private float	m_fadeInTime;
	private float	m_holdTime;
	private float	m_elapsed;
	private bool	m_shaking = false;

	private Vector3	m_offset = Vector3.zero;
	private Vector3	m_shakenPosition;

	public void DoShake(float time, float magnitude)
	{
		DoShake(time, magnitude, 1.0f, 0.0f, 0.0f);
	}

	public void DoShake(float time, float magnitude, float frequency, float fadeInTime)
	{
		DoShake(time, magnitude, frequency, fadeInTime, 0.0f);
	}

	/// <summary>
	/// A shake weaker than the one running right now is dropped, so a small knock can't cut a big
	/// one short.
	/// </summary>
	public void DoShake(float time, float magnitude, float frequency, float fadeInTime, float holdTime)
	{
		if (m_shaking && GetEnvelope() > magnitude)
			return;

		m_time = Mathf.Max(time, 0.0f);
		m_magnitude = magnitude;
		m_frequency = frequency;
		m_fadeInTime = Mathf.Max(fadeInTime, 0.0f);
		m_holdTime = Mathf.Max(holdTime, 0.0f);
		m_elapsed = 0.0f;
		m_shaking = true;
	}

	/// <summary>
	/// The magnitude at this point of the shake.
	/// </summary>
	private float GetEnvelope()
	{
		float t = m_elapsed;
		if (t < m_fadeInTime)
		{
			return m_magnitude * t / m_fadeInTime;
		}
		t -= m_fadeInTime;
		if (t < m_holdTime)
		{
			return m_magnitude;
		}
		t -= m_holdTime;
		if (t < m_time)
		{
			return m_magnitude * (1.0f - t / m_time);
		}
		return 0.0f;
	}

	void LateUpdate()
	{
		// CameraBase places the camera in FixedUpdate, which does not run every frame. If nothing
		// has moved the camera since the last shake, that offset is still on it and comes off
		// first.
		if (transform.position == m_shakenPosition)
		{
			transform.position -= m_offset;
		}
		m_offset = Vector3.zero;

		if (m_shaking)
		{
			m_elapsed += Time.deltaTime;
			if (m_elapsed >= m_fadeInTime + m_holdTime + m_time)
			{
				m_shaking = false;
			}
			else
			{
				// Two sines at unrelated rates on each axis, so the swing doesn't settle into a
				// visible pattern.
				float phase = m_elapsed * BASE_FREQUENCY * m_frequency * 2.0f * Mathf.PI;
				float x = Mathf.Sin(phase) * 0.6f + Mathf.Sin(phase * 2.3f + 1.7f) * 0.4f;
				float y = Mathf.Sin(phase * 1.3f + 0.5f) * 0.6f + Mathf.Sin(phase * 2.9f + 2.1f) * 0.4f;
				float envelope = GetEnvelope();
				m_offset = (transform.right * x + transform.up * y) * envelope;
			}
		}

		transform.position += m_offset;
		m_shakenPosition = transform.position;
	}
}
