using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the missions rest on, on the test levels: every kind of objective and their order,
/// weapons, damage and revive, the boss and the loot.
/// </summary>
public class MissionRulesTests : MissionTest
{
	/// <summary>
	/// A profile past its first mission, whose car can be destroyed, in the mission.
	/// </summary>
	static void PlayPastOnboarding(string missionData)
	{
		Play(missionData, () => PlayerPrefs.SetInt("Onboarding_Mission_Count", 1));
	}

	static void Kill(Character character)
	{
		character.TakeDamage(float.MaxValue, new DamageInfo(Car.gameObject, null, Vector3.zero, DamageInfo.ESource.Zombie_Collide));
	}

	/// <summary>
	/// Drives onto the objective's goal, and finishes off what is near, as the car's weapons would.
	/// </summary>
	static void FinishOffAtGoal(Objective current)
	{
		if (current.goal) Car.transform.position = current.goal.transform.position;
		foreach (Character c in CharacterManagerScript.get().getCharacters().ToArray())
		{
			if (c && !c.IsDead() && (c.transform.position - Car.transform.position).magnitude < 60f) Kill(c);
		}
	}

	/// <summary>
	/// Finishes off 1-5's objectives until its hunt is the current one.
	/// </summary>
	static Objective_Hunt FinishOffUntilTheHunt()
	{
		for (int i = 0; i < 20 && !(ObjectiveManager.get().GetCurrent() is Objective_Hunt); i++)
		{
			FinishOffAtGoal(ObjectiveManager.get().GetCurrent());
			Host.RunFrames(30);
		}
		return (Objective_Hunt)ObjectiveManager.get().GetCurrent();
	}

	static DamageInfo Bite()
	{
		return new DamageInfo(null, null, Vector3.zero, DamageInfo.ESource.Walker_Melee);
	}

	[Theory]
	[InlineData("Mission_1_2_data", "Objective_00_Supplies Objective_01_Clinic Objective_02_Shelter Objective_03_Depot")]
	[InlineData("Mission_1_3_data", "Objective_00_Defend Objective_01_Pumps")]
	[InlineData("Mission_1_4_data", "Objective_00_Bridge Objective_01_Leader")]
	[InlineData("Mission_1_5_data", "Objective_00_Nest_000 Objective_01_Hunt Objective_02_Survive")]
	[InlineData("Mission_1_6_data", "Objective_00_Boss Objective_01_Loot")]
	public void EachTestLevelIsWonThroughEveryOneOfItsObjectives(string missionData, string objectives)
	{
		PlayPastOnboarding(missionData);
		Assert.Equal(objectives, string.Join(" ", ObjectiveManager.get().Objectives.Select(o => o.name)));
		for (int i = 0; i < 60 && !MissionManagerScript.get().HaveWonTheGame(); i++)
		{
			Objective current = ObjectiveManager.get().GetCurrent();
			if (current is Objective_Survive)
			{
				// The last stand ends only with the car, and then as a win.
				Car.Kill(MissionManagerScript.EFinishReason.KILLED);
			}
			else
			{
				FinishOffAtGoal(current);
			}
			Host.RunFrames(30);
		}
		Assert.True(MissionManagerScript.get().HaveWonTheGame());
		// Every objective was done (the last stand stays the current one to the end).
		Assert.InRange(ObjectiveManager.get().GetCurrentObjectiveIndex(), ObjectiveManager.get().Objectives.Count - 1, ObjectiveManager.get().Objectives.Count);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void ARammedGooberSplattersAndCountsForTheHunt()
	{
		PlayPastOnboarding("Mission_1_5_data");
		Objective_Hunt hunt = FinishOffUntilTheHunt();
		// The hunted Goober, kept just ahead of the car (it flees what it sees), rammed.
		ZombieGoober goober = hunt.goal.GetComponent<ZombieGoober>();
		Hold("forward_touch");
		Assert.True(RunUntil(() =>
		{
			if (hunt.GetPercentDone() > 0f) return true;
			goober.transform.position = Car.transform.position + Car.transform.forward * 3f;
			return false;
		}, 60));
		Hold();
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void AHuntWithNoNavNodeInItsRingSpawnsNoTargetAndThrowsNothing()
	{
		PlayPastOnboarding("Mission_1_5_data");
		Objective_Hunt hunt = ObjectiveManager.get().Objectives.OfType<Objective_Hunt>().Single();
		hunt.minSpawnDistance = 1e5f;
		hunt.maxSpawnDistance = 2e5f;
		Assert.Same(hunt, FinishOffUntilTheHunt());
		Assert.Null(hunt.goal);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void EveryKindOfCharacterAttacksAtRangeWithNoException()
	{
		// The tutorial's mission, whose car is spared death, so the attacks go on.
		Play("Mission_1_1_data");
		Character[] spawned = new Character[Character.ECharacterType_Last + 1];
		for (int t = Character.ECharacterType_First; t <= Character.ECharacterType_Last; t++)
			spawned[t] = CharacterManagerScript.get().SpawnCharacter((Character.ECharacterType)t, Car.transform.position + Quaternion.Euler(0, 30 * t, 0) * new Vector3(0, 0, 12), Quaternion.identity);
		bool thrown = false;
		for (int i = 0; i < 900; i++)
		{
			// Slowed, so that they stay in range for their throws, spits and shots.
			foreach (Character c in spawned)
			{
				if (c && !c.IsDead()) c.WalkSpeed = 0.01f;
			}
			Host.RunFrames(1);
			thrown |= GameObject.Find("Projectile(Clone)") != null;
		}
		Assert.True(thrown);
		// The behemoth's throw flew from its hand and hit the car.
		Assert.True(Car.damageFromSource[(int)DamageInfo.ESource.Bemmy_Throw] > 0);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void ARandomGroupKeepsOnePickRunOneAtATimeAndAKillCountsOnlyForItsType()
	{
		Play("Mission_1_5_data");
		ObjectiveManager manager = ObjectiveManager.get();
		// The nest group gave way to one of its two nests, renamed into the group's place.
		Assert.Null(GameObject.Find("Nest_West"));
		Assert.Null(GameObject.Find("Nest_East"));
		Objective_KillZombies nest = (Objective_KillZombies)manager.Objectives[0];
		Assert.True(nest.gameObject.active);
		Assert.False(manager.Objectives[1].gameObject.active);

		Vector3 near = Car.transform.position + new Vector3(0, 0, 8);
		Kill(CharacterManagerScript.get().SpawnCharacter(Character.ECharacterType.Crawler, near, Quaternion.identity));
		Host.RunFrames(2);
		Assert.Equal(0f, nest.GetPercentDone());
		Kill(CharacterManagerScript.get().SpawnCharacter(Character.ECharacterType.Walker, near, Quaternion.identity));
		Host.RunFrames(2);
		Assert.Equal(0.25f, nest.GetPercentDone());
		Assert.Equal("1/4", Shown<BriteviaText>("value_text").Text);

		// A nest of the Random type counts a kill of any kind, as one of Any does.
		nest.typeToKill = Character.ECharacterType.Random;
		Kill(CharacterManagerScript.get().SpawnCharacter(Character.ECharacterType.Crawler, near, Quaternion.identity));
		Host.RunFrames(2);
		Assert.Equal(0.5f, nest.GetPercentDone());
	}

	[Fact]
	public void AnEquippedWeaponComesAlongAndKillsAZombieInRangeForTheGoal()
	{
		Play("Mission_1_1_data", () => Profile.Inventory.EquipItem(Profile.CurrentCar, Profile.Inventory.AddCard("MachineGun_00")));
		Assert.Single(Car.GetComponentsInChildren<WeaponBaseScript>());
		Character walker = CharacterManagerScript.get().SpawnCharacter(Character.ECharacterType.Walker, Car.transform.position + new Vector3(0, 0, 12), Quaternion.identity);
		Assert.True(RunUntil(() => walker.IsDestroyed(), 30));
		Assert.Equal(1, Car.killsByWeapon[(int)Character.ECharacterType.Walker, (int)ItemSlot.Hood - 1]);
		Host.RunFrames(1);
		Assert.Equal("1/10", Shown<BriteviaText>("value_text").Text);
	}

	[Fact]
	public void TheSpecialAttackSplattersTheBossAndSoEndsTheBossObjective()
	{
		Play("Mission_1_6_data");
		Host.RunFrames(30);
		Input.SetAxis("Fire2", 1f);
		Host.RunFrames(2);
		Input.SetAxis("Fire2", 0f);
		Assert.NotNull(Object.FindObjectOfType(typeof(RedLightningAttack)));
		// The beam meets the wandering boss in its own time; the objective ends 2 s after.
		Assert.True(RunUntil(() => ObjectiveManager.get().GetCurrent() is Objective_Loot, 240));
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void DamageStopsWhileInvincibleAndARevivedCarIsWholeUntouchableAndFacesEasierZombies()
	{
		PlayPastOnboarding("Mission_1_1_data");
		float whole = Car.GetHealth();
		Car.TakeDamage(30f, null, Vector3.zero, Vector3.zero, Bite());
		Assert.Equal(whole - 30f, Car.GetHealth(), 3);
		Car.Invincible = true;
		Car.TakeDamage(30f, null, Vector3.zero, Vector3.zero, Bite());
		Assert.Equal(whole - 30f, Car.GetHealth(), 3);
		Car.Invincible = false;

		Car.TakeDamage(whole, null, Vector3.zero, Vector3.zero, Bite());
		Assert.True(Car.HasFailed());
		Assert.Equal(MissionManagerScript.EFinishReason.KILLED, MissionManagerScript.get().FinishReason);

		GameManagerScript.get().DoRevive();
		Assert.True(RunUntil(() => !Car.HasFailed(), 120));
		Assert.Equal(whole, Car.GetHealth());
		Car.TakeDamage(30f, null, Vector3.zero, Vector3.zero, Bite());
		Assert.Equal(whole, Car.GetHealth());
		// Easy mode after a revive: the mission's zombies at a quarter of its gear score (0.5 ^ 2).
		Assert.True(MissionManagerScript.get().EasyMode);
		Assert.Equal(95, GameManagerScript.get().levelParams.missionData.MissionGearScore);
	}

	[Fact]
	public void OnceBeatenTheBossMissionAddsARematchFarFromTheCarWithItsAlert()
	{
		Play("Mission_1_6_data", () => Profile.BeatMission("Mission_1_6_data"));
		Character rematch = MissionManagerScript.get().boss;
		Assert.IsType<ZombieBehemoth>(rematch);
		Assert.True((rematch.transform.position - Car.transform.position).magnitude > 80f);
		Assert.True(RunUntil(() => GameObject.Find("BossIncoming(Clone)") != null, 90));
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void ALootDropTakesTheTablesForTheTimesBeatenAndTheReviveTablesOnceRevived()
	{
		Play("Mission_1_6_data");
		Objective_Loot loot = (Objective_Loot)ObjectiveManager.get().Objectives[1];
		LootTable standard = GameData.FindLootTable("Loot_Box_Basic");
		LootTable once = GameData.FindLootTable("Loot_Level");
		LootTable thrice = GameData.FindLootTable("Reload_Front_Common");
		LootTable revived = GameData.FindLootTable("Loot_Offer_Light");
		loot.objectiveLootTablesAfterRevive = new[] { revived };
		loot.fallbackLootTables = new[]
		{
			new Objective_Loot.FallbackLootTables { loot = new[] { once }, playCount = 1 },
			new Objective_Loot.FallbackLootTables { loot = new[] { thrice }, playCount = 3 },
		};
		Assert.Equal(standard.name, loot.TriggerPinata(Vector3.zero, null).lootTableArray[0].name);
		Profile.BeatMission("Mission_1_6_data");
		Profile.BeatMission("Mission_1_6_data");
		Assert.Same(once, loot.TriggerPinata(Vector3.zero, null).lootTableArray[0]);
		MissionManagerScript.get().OnRevive();
		Assert.Same(revived, loot.TriggerPinata(Vector3.zero, null).lootTableArray[0]);
	}
}
