// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in a JSON file at
// Host.PlayerPrefsPath (env UNITY_PLAYERPREFS): {"ints": {...}, "floats": {...}, "strings": {...}}.
// The file is read at the first use; Save (and Application.Quit) writes it. A key holds one
// kind of value; asking for another kind gives the default.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store s_store;

		static Store Prefs
		{
			get
			{
				if (s_store == null)
				{
					string path = Host.PlayerPrefsPath;
					s_store = new Store();
					if (File.Exists(path))
					{
						try
						{
							s_store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) ?? new Store();
						}
						catch (JsonException e)
						{
							Debug.LogError("PlayerPrefs: can't read " + path + ": " + e.Message);
						}
					}
				}
				return s_store;
			}
		}

		public static void Save()
		{
			string path = Host.PlayerPrefsPath;
			string folder = Path.GetDirectoryName(Path.GetFullPath(path));
			Directory.CreateDirectory(folder);
			File.WriteAllText(path, JsonSerializer.Serialize(Prefs, new JsonSerializerOptions { WriteIndented = true }));
		}

		/// <summary>
		/// Unity's PlayerPrefs has no Reset: here it drops the loaded values without saving them,
		/// so the next access reads the file again.
		/// </summary>
		internal static void Reset() { s_store = null; }

		static void Remove(string key)
		{
			Prefs.ints.Remove(key);
			Prefs.floats.Remove(key);
			Prefs.strings.Remove(key);
		}

		public static void SetInt(string key, int value) { Remove(key); Prefs.ints[key] = value; }
		public static void SetFloat(string key, float value) { Remove(key); Prefs.floats[key] = value; }
		public static void SetString(string key, string value) { Remove(key); Prefs.strings[key] = value ?? ""; }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Prefs.ints.TryGetValue(key, out int v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue) { return Prefs.floats.TryGetValue(key, out float v) ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Prefs.strings.TryGetValue(key, out string v) ? v : defaultValue; }

		public static bool HasKey(string key)
		{
			return Prefs.ints.ContainsKey(key) || Prefs.floats.ContainsKey(key) || Prefs.strings.ContainsKey(key);
		}

		public static void DeleteKey(string key) { Remove(key); }

		public static void DeleteAll()
		{
			Prefs.ints.Clear();
			Prefs.floats.Clear();
			Prefs.strings.Clear();
		}
	}
}
