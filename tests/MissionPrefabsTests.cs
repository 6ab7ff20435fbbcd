using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// What a mission loads by path or through CommonPrefabsScript's fields comes up and runs as the
/// mission would have it.
/// </summary>
public class MissionPrefabsTests : GameTest
{
	static readonly string[] s_paths =
	{
		"Vehicles/Light_00",
		"GUI/LevelWin_splash", "GUI/LevelFail_splash", "GUI/BossIncoming", "GUI/GUI_Countdown",
		"GUI/GUI_MissionWinScreen", "GUI/GUI_MissionFailScreen", "nav_arrow", "nav_goal", "nav_done", "RedLightning", "FX/Glow",
	};

	[Fact]
	public void EachPrefabComesUpAndRunsAFrameWithNoWarningOrException()
	{
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try
		{
			// The game's standing objects, told that the mission level has loaded (which ends any
			// level change an earlier test's StartMission left pending).
			CommonPrefabsScript common = Spawn(Resources.Load("CommonObjectsAndPrefabs"), 0).GetComponent<CommonPrefabsScript>();
			GameManagerScript game = new GameObject("GameManager").AddComponent<GameManagerScript>();
			game.gameObject.SendMessage("OnLevelWasLoaded", 0);
			// What the level holds: the characters' manager, the game camera, a road; and the
			// level parameters as StartMission leaves them.
			new GameObject("CharacterManager").AddComponent<CharacterManagerScript>();
			GameObject camera = new GameObject("GameCamera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			camera.AddComponent<FollowCamera>();
			new GameObject("RoadA").AddComponent<NavNode>();
			new GameObject("RoadB").AddComponent<NavNode>().transform.position = new Vector3(0, 0, 20);
			GameManagerScript.LevelParams level = new GameManagerScript.LevelParams();
			level.missionData = GameData.Missions[0];
			typeof(GameManagerScript).GetField("m_levelParams", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, level);

			// The player's car, armed in every slot, as MissionManagerScript sets it up.
			CarControl car = Spawn(GameData.Find<CarData>("Medium_00").prefab.As<GameObject>(), 0).GetComponent<CarControl>();
			car.InitFromCarData(GameData.Find<CarData>("Medium_00"), 1);
			foreach (ItemData item in GameData.Items)
			{
				Assert.Single(car.addWeapon(new Inventory.Card(item.name, 0)), w => w != null);
			}
			Host.RunFrames(1);

			// Each character type, from where CharacterManagerScript finds its prefab.
			for (int t = Character.ECharacterType_First; t <= Character.ECharacterType_Last; t++)
			{
				Character.ECharacterType type = (Character.ECharacterType)t;
				Character zombie = Spawn(CharacterManagerScript.get().GetCharacterPrefab(type), -100 * t).GetComponent<Character>();
				Assert.Equal(type == Character.ECharacterType.SoldierAttacking ? Character.ECharacterType.Soldier : type, zombie.GetCharacterType());
				Host.RunFrames(1);
			}

			List<GameObject> prefabs = new List<GameObject>();
			foreach (string path in s_paths)
			{
				prefabs.Add((GameObject)Resources.Load(path));
			}
			foreach (FieldInfo f in typeof(CommonPrefabsScript).GetFields())
			{
				if (f.FieldType == typeof(GameObject)) prefabs.Add((GameObject)f.GetValue(common));
				if (f.FieldType == typeof(GameObject[])) prefabs.AddRange((GameObject[])f.GetValue(common));
			}
			foreach (Transform pickup in ((GameObject)Resources.Load("Tunables/PickupData")).transform)
			{
				prefabs.Add(pickup.gameObject);
			}
			// Each on its own, away from the others.
			for (int i = 0; i < prefabs.Count; i++)
			{
				Console.WriteLine("--- " + prefabs[i]);
				Spawn(prefabs[i], 100 * (i + 1));
				Host.RunFrames(1);
			}
		}
		finally
		{
			Console.SetOut(console);
		}
		console.Write(log.ToString());
		Assert.Empty(Host.Exceptions);
		Assert.DoesNotContain("Warning:", log.ToString());
		Assert.DoesNotContain("Error:", log.ToString());
	}

	static GameObject Spawn(Object prefab, float x)
	{
		Assert.True(prefab);
		return (GameObject)Object.Instantiate(prefab, new Vector3(x, 0, 0), Quaternion.identity);
	}
}
