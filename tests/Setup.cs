using System;
using System.IO;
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
		Host.PlayerPrefsPath = Path.Combine(tempDir, "PlayerPrefs.json");
		Host.ResourcesRoot = ShippedResources;
		Host.LevelsRoot = Path.Combine(Path.GetDirectoryName(ShippedResources), "tests", "Levels");
		Host.Reset();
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

	public void Dispose()
	{
		Host.Reset();
		Directory.Delete(tempDir, true);
	}
}
