using UnityEngine;

/// <summary>
/// Frame-rate readout on the GUIText of its own object (it sits in the common prefabs; the
/// "Debug/Show FPS" option switches both on and off). The rate is averaged over updateInterval
/// seconds of real frames, so a time scale of 0 still shows the true rate.
/// </summary>
public class HUDFPS : MonoBehaviour
{
	public float updateInterval = 0.5f;

	private float m_accum = 0f;
	private int m_frames = 0;
	private float m_timeLeft;
	private float m_lastRealTime;
	private GUIText m_text;

	void Start()
	{
		m_text = GetComponent<GUIText>();
		if( !m_text )
		{
			L.LogWarning( "HUDFPS needs a GUIText on " + gameObject.name );
			enabled = false;
			return;
		}
		m_timeLeft = updateInterval;
		m_lastRealTime = Time.realtimeSinceStartup;
	}

	void Update()
	{
		float now = Time.realtimeSinceStartup;
		float dt = now - m_lastRealTime;
		m_lastRealTime = now;

		m_timeLeft -= dt;
		m_accum += dt;
		++m_frames;

		if( m_timeLeft <= 0f )
		{
			float fps = m_accum > 0f ? m_frames / m_accum : 0f;
			m_text.text = fps.ToString( "F1" ) + " FPS";
			m_timeLeft = updateInterval;
			m_accum = 0f;
			m_frames = 0;
		}
	}
}
