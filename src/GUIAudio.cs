using System;
using UnityEngine;

/// <summary>
/// Plays the interface sounds of the front end and the HUD through one audio source; a new sound
/// replaces the one playing. Named events (such as the store layout's purchase sound) are looked
/// up in audioEvents of the GUIAudio found in the scene; without one, an empty GUIAudio is made on
/// first use. Nothing plays while the screen manager disallows audio (while it loads screens).
/// </summary>
public class GUIAudio : MonoBehaviour
{
	[Serializable]
	public class AudioEvent
	{
		public string name;
		public AudioClip clip;
		public float volume = 1.0f;
	}

	public AudioEvent[] audioEvents = new AudioEvent[0];

	private static GUIAudio s_instance;

	private static GUIAudio Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = (GUIAudio)FindObjectOfType(typeof(GUIAudio));
				if (s_instance == null)
				{
					GameObject audioObject = new GameObject("GUIAudio");
					s_instance = audioObject.AddComponent<GUIAudio>();
				}
			}
			return s_instance;
		}
	}

	public static void PlayEvent(string eventName)
	{
		foreach (AudioEvent audioEvent in Instance.audioEvents)
		{
			if (audioEvent != null && audioEvent.name == eventName)
			{
				PlayAudioEvent(audioEvent);
				return;
			}
		}
		L.LogWarning("GUIAudio: no audio event named " + eventName);
	}

	public static void PlayAudioEvent(AudioEvent audioEvent)
	{
		if (audioEvent != null)
			Play(audioEvent.clip, audioEvent.volume);
	}

	public static void PlayAudioClip(AudioClip clip)
	{
		Play(clip, 1.0f);
	}

	private static void Play(AudioClip clip, float volume)
	{
		if (clip == null)
			return;

		ScreenManager_V2 screenManager = ScreenManager_V2.Instance;
		if (screenManager != null && !screenManager.AllowAudio)
			return;

		GUIAudio guiAudio = Instance;
		AudioSource source = guiAudio.GetComponent<AudioSource>();
		if (source == null)
			source = guiAudio.gameObject.AddComponent<AudioSource>();
		source.clip = clip;
		source.volume = volume;
		source.Play();
	}
}
