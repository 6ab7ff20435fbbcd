using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays an object's named sound events ("death", "leap", "fire_loop" ...) on its AudioSources,
/// adding sources as more sounds overlap. An event picks one of its clips at random. Looping
/// events are tracked by name, so StopTrackedSoundEvent can end them. A name the theme doesn't
/// have plays nothing.
/// </summary>
public class SoundThemePlayer : MonoBehaviour
{
	[System.Serializable]
	public class SoundEvent
	{
		public string		name;
		public AudioClip[]	clips;
		public float		volume = 1.0f;
		public bool			loop = false;
	}

	public SoundEvent[] soundEvents;

	private List<AudioSource>				m_sources = new List<AudioSource>();
	private Dictionary<string, AudioSource>	m_tracked = new Dictionary<string, AudioSource>();

	void Awake()
	{
		// Sources already on the object, with their settings, are used before new ones are added.
		m_sources = new List<AudioSource>(gameObject.GetComponents<AudioSource>());
	}

	/// <summary>
	/// Returns the source it plays on, or null when the theme has no such event.
	/// </summary>
	public AudioSource PlaySoundEvent(string eventName)
	{
		return PlaySoundEventWithVolume(eventName, 1.0f);
	}

	/// <summary>
	/// volume scales the event's own volume. A looping event that is already playing keeps
	/// playing and only takes the new volume.
	/// </summary>
	public AudioSource PlaySoundEventWithVolume(string eventName, float volume)
	{
		SoundEvent soundEvent = FindSoundEvent(eventName);
		if (soundEvent == null || soundEvent.clips == null || soundEvent.clips.Length == 0)
			return null;

		AudioSource source = null;
		if (soundEvent.loop)
		{
			if (m_tracked.TryGetValue(eventName, out source) && source && source.isPlaying)
			{
				source.volume = soundEvent.volume * volume;
				return source;
			}
			m_tracked.Remove(eventName);
		}

		AudioClip clip = soundEvent.clips[Random.Range(0, soundEvent.clips.Length)];
		if (!clip)
			return null;

		source = GetFreeSource();
		source.clip = clip;
		source.loop = soundEvent.loop;
		source.volume = soundEvent.volume * volume;
		source.Play();

		if (soundEvent.loop)
		{
			m_tracked[eventName] = source;
		}
		return source;
	}

	/// <summary>
	/// Stops a looping event started by name. Nothing happens when it isn't playing.
	/// </summary>
	public void StopTrackedSoundEvent(string eventName)
	{
		AudioSource source;
		if (m_tracked.TryGetValue(eventName, out source))
		{
			m_tracked.Remove(eventName);
			if (source)
			{
				source.Stop();
			}
		}
	}

	private SoundEvent FindSoundEvent(string eventName)
	{
		if (soundEvents == null)
			return null;
		foreach (SoundEvent soundEvent in soundEvents)
		{
			if (soundEvent != null && soundEvent.name == eventName)
				return soundEvent;
		}
		return null;
	}

	/// <summary>
	/// A source that is neither playing nor held by a tracked loop, added when none is free.
	/// </summary>
	private AudioSource GetFreeSource()
	{
		foreach (AudioSource source in m_sources)
		{
			if (source && !source.isPlaying && !m_tracked.ContainsValue(source))
				return source;
		}

		AudioSource newSource = gameObject.AddComponent<AudioSource>();
		m_sources.Add(newSource);
		return newSource;
	}
}
