using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules the zombie loot and the world's behaviours rest on, each tied to a slip mended in the
/// first commit's code.
/// </summary>
public class RulesTestsC : GameTest
{
	[Fact]
	public void ZombieLootComesFromTheLatestTableBasedNoLaterThanTheMission()
	{
		// Level decides first, the mission only within the same level: at (2, 3) a table based at
		// (1, 5) applies, (2, 1) beats it, (2, 4) is too far.
		Directory.CreateDirectory(Path.Combine(tempDir, "Tunables"));
		foreach (string file in Directory.GetFiles(Path.Combine(ShippedResources, "Tunables")))
		{
			File.Copy(file, Path.Combine(tempDir, "Tunables", Path.GetFileName(file)));
		}
		string missions = "";
		foreach (string id in new[] { "1_5", "2_1", "2_3", "2_4" })
		{
			missions += ",{\"name\": \"M" + id + "\", \"components\": [{\"type\": \"MissionData\", \"levelID\": " + id[0] + ", \"missionID\": " + id[2] + "}]}";
		}
		File.WriteAllText(Path.Combine(tempDir, "Tunables", "MissionData.json"), "{\"children\": [" + missions.Substring(1) + "]}");
		string tables = "";
		foreach (string name in new[] { "Walker_1_5", "Walker_2_1", "Walker_2_4", "Runner_1_5" })
		{
			tables += ",{\"name\": \"" + name + "\", \"components\": [{\"type\": \"ZombieLootTable\", \"zombieType\": \"" + name.Split('_')[0]
				+ "\", \"baseMission\": \"Resources:Tunables/MissionData#M" + name.Substring(name.Length - 3) + "\"}]}";
		}
		File.WriteAllText(Path.Combine(tempDir, "Tunables", "ZombieLootTable.json"), "{\"children\": [" + tables.Substring(1) + "]}");
		Host.ResourcesRoot = tempDir;
		GameData.Reload();
		try
		{
			new GameObject("CommonPrefabs").AddComponent<CommonPrefabsScript>();
			GameManagerScript.LevelParams level = new GameManagerScript.LevelParams();
			level.missionData = GameData.Find<MissionData>("M2_3");
			GameManagerScript.get().StartMission(level);
			Assert.Equal("Walker_2_1", GameData.FindZombieLootTable(new GameObject("W").AddComponent<ZombieWalker>().gameObject).name);
			Assert.Equal("Runner_1_5", GameData.FindZombieLootTable(new GameObject("R").AddComponent<ZombieRunner>().gameObject).name);
		}
		finally
		{
			Host.ResourcesRoot = ShippedResources;
			GameData.Reload();
		}
	}

	[Fact]
	public void ViewFrameFramesACarOffToTheLeftAsTheMirrorOfOneOffToTheRight()
	{
		// Off-screen corners are pinned to the border by their larger size, whatever the side, so
		// the camera closes in and slides toward either car alike.
		Vector3[] ends = new Vector3[2];
		for (int i = 0; i < 2; i++)
		{
			Host.Reset();
			Camera camera = new GameObject("Cam").AddComponent<Camera>();
			GameObject car = new GameObject("Car");
			car.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { -Vector3.one, Vector3.one } };
			car.transform.position = new Vector3(i == 0 ? -20.0f : 20.0f, 0.0f, 10.0f);
			ViewFrame frame = new GameObject("View").AddComponent<ViewFrame>();
			frame.TargetCamera = camera;
			frame.TargetObject = car;
			ViewFrame.Reset(false);
			ViewFrame.Active = true;
			Host.RunFrames(10);
			ViewFrame.Active = false;
			ends[i] = camera.transform.position;
		}
		Assert.True(ends[0].z > 1.0f && ends[0].x < -1.0f, ends[0].ToString());
		Assert.Equal(-ends[1].x, ends[0].x, 3);
		Assert.Equal(ends[1].z, ends[0].z, 3);
	}
}
