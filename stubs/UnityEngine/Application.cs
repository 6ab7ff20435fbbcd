// Stand-in for the Unity engine (UnityEngine): Application, and NetworkReachability.
// - LoadLevel(name) takes effect at the end of the frame: every root object not marked
//   DontDestroyOnLoad is destroyed, the level becomes loadedLevelName, the level's prefab
//   Resources/Scenes/<name>.json, else <Host.LevelsRoot>/<name>.json (if neither, the level is
//   empty), is made into the scene, and every script gets OnLevelWasLoaded(index).
// - LoadLevelAdditiveAsync(name) returns an AsyncOperation; pending ones finish one a frame, the
//   oldest first (AsyncOperation.cs): at the start of its frame the level's prefab is added to
//   the scene, OnLevelWasLoaded(index) is sent, and it is done. The loaded level's name stays.
//   A level found neither in Resources/Scenes nor in Host.LevelsRoot is not in the build: it
//   returns null.
// - A level's index is its place in the order the levels were first loaded.
// - Quit sends OnApplicationQuit, saves PlayerPrefs and sets Host.QuitRequested; frames go on.
// - The device is offline; OpenURL only prints the address.
// - dataPath is the folder holding Host.ResourcesRoot; persistentDataPath is env
//   UNITY_PERSISTENT_DATA, else a folder "UnityStandIn" in the temp folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string s_loadedLevelName = "";
		static string s_pendingLevel;
		static readonly List<string> s_levels = new List<string>();

		public static string loadedLevelName { get { return s_loadedLevelName; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.NotReachable; } }

		// env UNITY_DATA_PATH, where set, names the app's package (a zip that WorldStreamer opens);
		// else the folder holding Host.ResourcesRoot.
		public static string dataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
				if (!string.IsNullOrEmpty(path)) return path;
				return Path.GetDirectoryName(Path.GetFullPath(Host.ResourcesRoot));
			}
		}

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "UnityStandIn");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit()
		{
			if (Host.QuitRequested) return;
			Host.QuitRequested = true;
			Engine.SendToAll("OnApplicationQuit", false, null);
			PlayerPrefs.Save();
		}

		public static void LoadLevel(string name)
		{
			s_pendingLevel = name;
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			if (Resources.SceneFile(levelName) == null) return null;
			return new AsyncOperation(() => Load(levelName, true));
		}

		internal static void LoadPendingLevel()
		{
			if (s_pendingLevel == null) return;
			string name = s_pendingLevel;
			s_pendingLevel = null;
			Load(name, false);
		}

		static void Load(string name, bool additive)
		{
			if (!additive)
			{
				foreach (GameObject go in GameObject.s_scene.ToArray())
				{
					if (!go.m_destroyed && go.transform.m_parent == null && !go.m_dontDestroyOnLoad) Object.DestroyNow(go);
				}
				SetLoadedLevel(name);
				Time.LevelLoaded();
			}
			Resources.LoadScene(name);
			Engine.SendToAll("OnLevelWasLoaded", true, LevelIndex(name));
		}

		internal static void SetLoadedLevel(string name)
		{
			s_loadedLevelName = name;
			LevelIndex(name);
		}

		static int LevelIndex(string name)
		{
			int index = s_levels.IndexOf(name);
			if (index >= 0) return index;
			s_levels.Add(name);
			return s_levels.Count - 1;
		}

		internal static void Reset()
		{
			s_loadedLevelName = "";
			s_pendingLevel = null;
			s_levels.Clear();
		}
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
	}
}
