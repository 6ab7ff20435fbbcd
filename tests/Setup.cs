using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty scene, the shipped Resources, the test levels (tests/Levels) and
/// a fresh PlayerPrefs file.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string tempDir = Path.Combine(Path.GetTempPath(), "cz-tests-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Directory.CreateDirectory(tempDir);
		// Application.persistentDataPath (the cloud save's folder, among others) inside this test's own.
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA", tempDir);
		Host.PlayerPrefsPath = Path.Combine(tempDir, "PlayerPrefs.json");
		Host.ResourcesRoot = ShippedResources;
		Host.LevelsRoot = Path.Combine(Path.GetDirectoryName(ShippedResources), "tests", "Levels");
		Host.Reset();
		// The boot's once-a-process flags: each test boots as a fresh start does.
		foreach (string flag in new[] { "sawTitle", "attemptedUpdate" })
			typeof(ScreenManager_V2).GetField(flag, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		GameManagerScript.areWeQuitting = GameManagerScript.areWeChangingLevel = false;
		// What the profile caches of its PlayerPrefs in memory, dropped as Profile.Reset drops it:
		// else the last test's cards and player level outlive its PlayerPrefs.
		typeof(Profile).GetProperty("Inventory").SetValue(null, new Inventory());
		typeof(Profile).GetField("playerLevel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
		typeof(Profile).GetField("challengeInfoLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
	}

	public static string ShippedResources
	{
		get
		{
			string dir = AppContext.BaseDirectory;
			while (!Directory.Exists(Path.Combine(dir, "Resources", "Tunables")))
			{
				dir = Path.GetDirectoryName(dir);
			}
			return Path.Combine(dir, "Resources");
		}
	}

	protected static T Shown<T>(string name) where T : BriteviaWidget
	{
		foreach (T widget in (T[])UnityEngine.Object.FindObjectsOfType(typeof(T)))
		{
			if (widget.name == name && widget.Visible) return widget;
		}
		Assert.Fail("no " + name + " is shown");
		return null;
	}

	protected static void Tap(string button)
	{
		TapAt(BriteviaCore.Camera.WorldToScreenPoint(Shown<BriteviaButton>(button).transform.position));
	}

	protected static void TapAt(Vector3 pos)
	{
		Input.SetMouse(pos, true);
		Host.RunFrames(1);
		Input.SetMouse(pos, false);
		Host.RunFrames(45);
	}

	public void Dispose()
	{
		Host.Reset();
		Directory.Delete(tempDir, true);
	}
}
