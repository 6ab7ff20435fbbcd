// Stand-in for the Unity engine (UnityEngine): Host, the controls of whoever runs the engine here
// (the Player program and the tests); not part of the engine's API.
//   Host.RunFrames(int n)        runs n frames, each Host.FrameTime (1/30 s) long
//   Host.Reset()                 destroys every scene object (with OnDisable/OnDestroy) and resets
//                                time, input, coroutines, the loaded level, the Resources cache,
//                                PlayerPrefs in memory (reread from the file), Quit and Exceptions
//   Host.ResourcesRoot           the folder Resources.Load reads: env UNITY_RESOURCES, else the
//                                nearest "Resources" folder walking up from the current directory
//   Host.LevelsRoot              a folder of levels given as input (<level>.json), searched when
//                                Resources/Scenes has no such level: env UNITY_LEVELS, else none
//   Host.PlayerPrefsPath         the PlayerPrefs file: env UNITY_PLAYERPREFS, else
//                                <Application.persistentDataPath>/PlayerPrefs.json
//   Host.MainCameraSees()        the renderers in the main camera's view at the last frame's end
//   Host.SetLoadedLevel(name)    names the level whose objects the host built itself
//   Host.ApplicationPause(bool)  sends OnApplicationPause(paused) to the scripts, as the OS would
//   Host.QuitRequested           true once a script has called Application.Quit
//   Host.Exceptions              the exceptions scripts threw since the last Reset (each printed)
// Input for the next frame is set on Input (see the top of Input.cs).
// To build objects by hand, as a scene would hold them: new GameObject(name), set active = false,
// AddComponent and set the fields, then active = true (Awake and OnEnable run then).
// One frame: time advances; the host's input applies; async operations from the frame before
// complete; Start; fixed steps (FixedUpdate, physics, coroutines waiting for the fixed step);
// Start for scripts made meanwhile; Update; coroutines; LateUpdate; OnBecameVisible/Invisible
// (see Renderer.cs); OnGUI; deferred destroys; a pending LoadLevel.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Host
	{
		public const float FrameTime = 1f / 30f;

		static string s_resourcesRoot;
		static string s_playerPrefsPath;
		static string s_levelsRoot;

		public static List<Exception> Exceptions { get; } = new List<Exception>();
		public static bool QuitRequested { get; internal set; }

		public static string ResourcesRoot
		{
			get
			{
				if (s_resourcesRoot == null) s_resourcesRoot = FindResourcesRoot();
				return s_resourcesRoot;
			}
			set
			{
				s_resourcesRoot = value;
				Resources.Reset();
			}
		}

		public static string LevelsRoot
		{
			get { return s_levelsRoot ?? Environment.GetEnvironmentVariable("UNITY_LEVELS"); }
			set { s_levelsRoot = value; }
		}

		public static string PlayerPrefsPath
		{
			get
			{
				if (s_playerPrefsPath == null)
				{
					string env = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
					s_playerPrefsPath = !string.IsNullOrEmpty(env) ? env : Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				}
				return s_playerPrefsPath;
			}
			set
			{
				s_playerPrefsPath = value;
				PlayerPrefs.Reset();
			}
		}

		static string FindResourcesRoot()
		{
			string env = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
			if (!string.IsNullOrEmpty(env)) return Path.GetFullPath(env);
			for (DirectoryInfo d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
			{
				string path = Path.Combine(d.FullName, "Resources");
				if (Directory.Exists(path)) return path;
			}
			return Path.Combine(Directory.GetCurrentDirectory(), "Resources");
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++) RunFrame();
		}

		static void RunFrame()
		{
			Time.BeginFrame();
			Input.BeginFrame();
			AsyncOperation.CompletePending();
			Engine.StartPass();
			while (Time.BeginFixedStep())
			{
				try
				{
					Engine.Each("FixedUpdate");
					Physics.Simulate(Time.fixedDeltaTime);
					Coroutine.ResumeAll(true);
				}
				finally
				{
					Time.EndFixedStep();
				}
			}
			Engine.StartPass();
			Engine.Each("Update");
			Coroutine.ResumeAll(false);
			Animation.UpdateAll();
			Engine.Each("LateUpdate");
			Renderer.SendVisibility();
			Engine.Each("OnGUI");
			Object.DestroyPending();
			Application.LoadPendingLevel();
			Engine.Compact();
		}

		public static void Reset()
		{
			for (int round = 0; round < 10 && GameObject.s_scene.Count > 0; round++)
			{
				foreach (GameObject go in GameObject.s_scene.ToArray())
				{
					if (!go.m_destroyed && go.transform.m_parent == null) Object.DestroyNow(go);
				}
				Object.DestroyPending();
				Engine.Compact();
			}
			GameObject.s_scene.Clear();
			Engine.s_behaviours.Clear();
			Object.s_pendingDestroy.Clear();
			Coroutine.Reset();
			AsyncOperation.Reset();
			Application.Reset();
			Time.Reset();
			Input.Reset();
			Renderer.Reset();
			Resources.Reset();
			PlayerPrefs.Reset();
			QuitRequested = false;
			Exceptions.Clear();
		}

		public static List<Renderer> MainCameraSees()
		{
			return Renderer.Seen();
		}

		public static void SetLoadedLevel(string name)
		{
			Application.SetLoadedLevel(name);
		}

		public static void ApplicationPause(bool paused)
		{
			Engine.SendToAll("OnApplicationPause", true, paused);
		}
	}
}
