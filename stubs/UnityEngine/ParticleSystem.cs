// Stand-in for the Unity engine (UnityEngine): ParticleSystem, ParticleEmitter. Nothing is drawn;
// a system keeps the clock of its emission: it emits while playing (for its duration unless it
// loops) and stays alive until the last particle's lifetime has run out after emission ends. A
// system set to play on awake starts when first looked at.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		[SerializeField]
		float duration = 5f;
		[SerializeField]
		bool loop = true;
		[SerializeField]
		float startLifetime = 5f;
		[SerializeField]
		bool playOnAwake = true;

		[System.NonSerialized]
		bool m_Emission = true;
		[System.NonSerialized]
		bool m_Playing;
		[System.NonSerialized]
		float m_PlayStart;
		// When emission stopped (Stop, or emission switched off); +infinity while it goes on.
		[System.NonSerialized]
		float m_EmitEnd = float.NegativeInfinity;
		// The component this clock belongs to (a copy starts its own).
		[System.NonSerialized]
		ParticleSystem m_Owner;

		void Wake()
		{
			if (m_Owner == this)
			{
				return;
			}
			m_Owner = this;
			m_Playing = false;
			m_EmitEnd = float.NegativeInfinity;
			if (playOnAwake && gameObject.active)
			{
				Begin();
			}
		}

		void Begin()
		{
			if (!m_Playing)
			{
				m_Playing = true;
				m_PlayStart = Time.time;
				if (m_Emission)
				{
					m_EmitEnd = PlannedEnd();
				}
			}
		}

		float PlannedEnd()
		{
			return loop ? float.PositiveInfinity : m_PlayStart + duration;
		}

		public bool enableEmission
		{
			get
			{
				Wake();
				return m_Emission;
			}
			set
			{
				Wake();
				if (m_Emission && !value)
				{
					m_EmitEnd = Mathf.Min(m_EmitEnd, Time.time);
				}
				else if (!m_Emission && value && m_Playing)
				{
					m_EmitEnd = PlannedEnd();
				}
				m_Emission = value;
			}
		}

		public bool isPlaying
		{
			get
			{
				Wake();
				if (m_Playing && !loop && Time.time >= m_PlayStart + duration + startLifetime)
				{
					m_Playing = false;
				}
				return m_Playing;
			}
		}

		bool Alive()
		{
			Wake();
			return Time.time < m_EmitEnd + startLifetime;
		}

		public bool IsAlive(bool withChildren)
		{
			if (!withChildren)
			{
				return Alive();
			}
			foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
			{
				if (ps.Alive())
				{
					return true;
				}
			}
			return false;
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Family(withChildren))
			{
				ps.Wake();
				ps.Begin();
			}
		}

		public void Stop()
		{
			Stop(true);
		}

		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Family(withChildren))
			{
				ps.Wake();
				if (ps.m_Playing)
				{
					ps.m_EmitEnd = Mathf.Min(ps.m_EmitEnd, Time.time);
					ps.m_Playing = false;
				}
			}
		}

		ParticleSystem[] Family(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
		}
	}

	// The older particle component: holds its settings.
	public class ParticleEmitter : Component
	{
		public bool enabled = true;
		public bool emit = true;
		// Longest particle lifetime, in seconds.
		public float maxEnergy = 3f;
	}
}
