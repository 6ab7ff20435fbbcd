using UnityEngine;

/// <summary>
/// One looping layer of a motor sound (engine, skid, e-brake). Both drives the layer's volume and
/// pitch together, from 0 (idle or silent) to 1 (flat out). Several layers can share an object,
/// each on its own source.
/// </summary>
public class MotorSFX : MonoBehaviour
{
	public AudioClip	clip;
	public float		minVolume = 0.0f;
	public float		maxVolume = 1.0f;
	public float		minPitch = 1.0f;
	public float		maxPitch = 2.0f;

	/// <summary>
	/// The source this layer plays on. One is added in Awake when none is set.
	/// </summary>
	public AudioSource	source;

	private float m_both = 0.0f;

	/// <summary>
	/// Clamped to 0..1.
	/// </summary>
	public float Both
	{
		get { return m_both; }
		set
		{
			m_both = Mathf.Clamp01(value);
			Apply();
		}
	}

	void Awake()
	{
		if (!source)
		{
			source = gameObject.AddComponent<AudioSource>();
		}
		if (clip)
		{
			source.clip = clip;
		}
		source.loop = true;
		Apply();
		source.Play();
	}

	private void Apply()
	{
		if (!source)
			return;
		source.volume = MathUtil.ClampScale(m_both, 0.0f, 1.0f, minVolume, maxVolume);
		source.pitch = MathUtil.ClampScale(m_both, 0.0f, 1.0f, minPitch, maxPitch);
	}
}
