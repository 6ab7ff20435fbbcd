// Stand-in for the Unity engine (UnityEngine): AudioClip, AudioBehaviour, AudioSource and
// AudioListener. Nothing is heard: a source only keeps whether it is playing, which lasts until
// Stop, or for the clip's length when it does not loop.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// Seconds (0 for a blank placeholder).
		[SerializeField]
		internal float length;
	}

	public class AudioBehaviour : Behaviour
	{
	}

	public class AudioSource : AudioBehaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;

		[System.NonSerialized]
		bool m_Playing;
		[System.NonSerialized]
		float m_StartTime;

		public bool isPlaying
		{
			get
			{
				if (!m_Playing)
				{
					return false;
				}
				if (!loop && Time.time - m_StartTime >= (clip != null ? clip.length : 0f))
				{
					m_Playing = false;
				}
				return m_Playing;
			}
		}

		public void Play()
		{
			m_Playing = clip != null;
			m_StartTime = Time.time;
		}

		public void Stop()
		{
			m_Playing = false;
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;
	}
}
