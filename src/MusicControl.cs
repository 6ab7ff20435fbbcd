/*
 * Keeps one music object in the static Instance between Awake and OnDestroy; Mute sets that
 * object's AudioSource volume.
 */
using UnityEngine;

public class MusicControl : MonoBehaviour
{
	public static MusicControl Instance;

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		// Unmutes and applies Profile.GameVolume only when this object has an audio component.
		if (base.gameObject.audio != null)
		{
			Mute(false);
			AudioListener.volume = Profile.GameVolume;
		}
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	public static GameObject GetMusicGameObject()
	{
		if (Instance)
		{
			return Instance.gameObject;
		}
		return null;
	}

	public static void Mute(bool mute)
	{
		GameObject musicGameObject = GetMusicGameObject();
		if (!musicGameObject || !musicGameObject.audio)
		{
			return;
		}
		if (mute)
		{
			musicGameObject.audio.volume = 0f;
			return;
		}
		// When unmuting, the volume stays 0 while NUF.IsIpodMusicPlaying reports true, and is
		// otherwise set to Profile.MusicVolume.
		if (!NUF.IsIpodMusicPlaying())
		{
			musicGameObject.audio.volume = Profile.MusicVolume;
		}
		else
		{
			musicGameObject.audio.volume = 0f;
		}
	}
}
