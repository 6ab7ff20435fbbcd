// Stand-in for the Android Java tools plugin (namespace AJavaTools: backup, device and game info,
// internet links, build properties, native UI, utilities). It answers what a phone with no network
// would answer. Build properties, version and links come from the settings file
// AJavaTools.properties shipped beside this assembly (lines of key=value, '#' starts a comment).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace AJavaTools
{
	public static class Backup
	{
		// There is no backup service to tell.
		public static void DataChanged()
		{
		}
	}

	public static class DeviceInfo
	{
		public static bool IsTablet()
		{
			return bool.Parse(Properties.Get("tablet"));
		}
	}

	public static class GameInfo
	{
		public static int GetVersionMajor() { return int.Parse(Properties.Get("version_major")); }
		public static int GetVersionMinor() { return int.Parse(Properties.Get("version_minor")); }
		public static int GetVersionMicro() { return int.Parse(Properties.Get("version_micro")); }
	}

	public static class Internet
	{
		public static string GetGameURL() { return Properties.Get("game_url"); }
		public static string GetMoreGamesURL() { return Properties.Get("more_games_url"); }
	}

	public static class Properties
	{
		public const string FileName = "AJavaTools.properties";

		private static Dictionary<string, string> s_values;

		public static string GetBuildType() { return Get("build_type"); }
		public static string GetBuildTag() { return Get("build_tag"); }
		public static string GetBuildLocale() { return Get("build_locale"); }
		public static string GetTapjoyPPASubscription() { return Get("tapjoy_ppa_subscription"); }

		// Reads the settings file once; a missing file or key is an error, not a made-up value.
		internal static string Get(string key)
		{
			if (s_values == null)
			{
				string path = Path.Combine(Path.GetDirectoryName(typeof(Properties).Assembly.Location), FileName);
				var values = new Dictionary<string, string>();
				foreach (string raw in File.ReadAllLines(path))
				{
					string line = raw.Trim();
					int eq = line.IndexOf('=');
					if (line.Length == 0 || line.StartsWith("#") || eq < 0)
					{
						continue;
					}
					values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
				}
				s_values = values;
			}
			string value;
			if (!s_values.TryGetValue(key, out value))
			{
				throw new KeyNotFoundException(FileName + " has no key '" + key + "'");
			}
			return value;
		}
	}

	public static class UI
	{
		// Android Gravity flags, combined with |.
		public const int GRAVITY_CENTER_HORIZONTAL = 0x01;
		public const int GRAVITY_CENTER_VERTICAL = 0x10;

		// No one answers an alert here, so no button's text goes back to objectName.
		public static void ShowAlert(string objectName, string callbackMethod, string title, string message, string positiveButton, string negativeButton)
		{
			Debug.Log("AJavaTools alert: " + title + ": " + message + " [" + positiveButton + "] [" + negativeButton + "]");
		}

		public static void StartIndeterminateProgress(int gravity)
		{
		}

		public static void StopIndeterminateProgress()
		{
		}
	}

	public static class Util
	{
		private const string LaunchedKey = "AJavaTools.Launched";

		// True until the first time it is asked on this profile (kept in PlayerPrefs).
		public static bool IsFirstLaunch()
		{
			if (PlayerPrefs.HasKey(LaunchedKey))
			{
				return false;
			}
			PlayerPrefs.SetInt(LaunchedKey, 1);
			PlayerPrefs.Save();
			return true;
		}

		public static void LogEventOBB()
		{
			Debug.Log("AJavaTools event: OBB");
		}

		public static void LogEventDataRestored()
		{
			Debug.Log("AJavaTools event: DataRestored");
		}
	}
}
