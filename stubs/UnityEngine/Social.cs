// Stand-in for the Unity engine (UnityEngine): Social, UnityEngine.SocialPlatforms and its Game
// Center platform. There is no game service here: each achievement report is kept in
// Social.Reports ("<id> <percent>"), printed, and accepted; no achievements load.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		string id { get; }
	}

	public interface IAchievement
	{
		string id { get; }
		double percentCompleted { get; }
	}

	class SignedOutUser : ILocalUser
	{
		public string id { get { return "0"; } }
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public class GameCenterPlatform
	{
		public static void ShowDefaultAchievementCompletionBanner(bool value)
		{
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		static readonly ILocalUser s_LocalUser = new SignedOutUser();

		public static readonly List<string> Reports = new List<string>();

		public static ILocalUser localUser
		{
			get { return s_LocalUser; }
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Reports.Add(achievementID + " " + progress);
			Debug.Log("Social.ReportProgress: " + achievementID + " " + progress + "%");
			if (callback != null)
			{
				callback(true);
			}
		}

		// Signed out: the callback gets no achievements.
		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			if (callback != null)
			{
				callback(new IAchievement[0]);
			}
		}
	}
}
