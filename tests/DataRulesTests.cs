using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The data, loot, reward and store-offer rules: mission earnings order, loadout sale tiers and
/// rerolls, zombie loot tables, daily reward lateness and curve tunables.
/// </summary>
public class DataRulesTests : GameTest
{
	// A copy of the shipped Tunables in tempDir, for a test to edit before pointing Resources there.
	string CopyShippedTunables()
	{
		string dir = Path.Combine(tempDir, "Tunables");
		Directory.CreateDirectory(dir);
		foreach (string file in Directory.GetFiles(Path.Combine(ShippedResources, "Tunables")))
		{
			File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
		}
		return dir;
	}

	[Fact]
	public void MissionEarningsListsTheRarestCardFirst()
	{
		// The end screens show earnings in slot order and drop what does not fit, so the rarest
		// card must come first.
		Profile.ClearLoot();
		Profile.AddLoot("Medium_00", true);    // Common
		Profile.AddLoot("Light_00", true);     // Uncommon
		try
		{
			MissionEarnings earnings = new MissionEarnings();
			Assert.Equal(new[] { "Light_00", "Medium_00" }, earnings.Cards.ConvertAll(c => c.name));
		}
		finally
		{
			Profile.ClearLoot();
		}
	}

	[Fact]
	public void SaleCardsAreValidOnlyForTiersThatExist()
	{
		// The shipped loadout data has one tier, so tier 0 is the only one a sale can hold.
		Assert.Equal(1, LoadoutSale.Tiers);
		Assert.True(LoadoutSale.CreateSaleData("Sale:Front:0:Hard:10:Grill_00").IsValid);
		Assert.False(LoadoutSale.CreateSaleData("Sale:Front:1:Hard:10:Grill_00").IsValid);
	}

	[Fact]
	public void ARerolledSaleMustBeatTheGearScoreOfTheTierBelow()
	{
		// Two tiers over an empty Front slot; the Reload tables, walked by rarity, hold Grill_00,
		// then a weaker grill, then a stronger one, then the strongest. Tier 0 offers Grill_00 and
		// tier 1 the stronger; buying tier 1 rerolls it, and the weaker grill does not beat tier 0.
		string dir = CopyShippedTunables();
		string items = "", tables = "";
		string[] rarities = { "Uncommon", "Superior", "Epic" };
		string[] names = { "Grill_Weak", "Grill_Strong", "Grill_Best" };
		float[] fudge = { 0.5f, 2.0f, 4.0f };
		for (int i = 0; i < 3; i++)
		{
			items += "{\"name\": \"" + names[i] + "\", \"components\": [{\"type\": \"ItemData\", \"itemSlot\": \"Front\", \"itemScoreFudgeFactor\": " + fudge[i]
				+ ", \"Damage\": {\"min\": 20, \"max\": 40}, \"FireRate\": {\"min\": 1, \"max\": 1}, \"ShootRange\": {\"min\": 2, \"max\": 2}}]},";
			tables += "{\"name\": \"Reload_Front_" + rarities[i] + "\", \"components\": [{\"type\": \"LootTable\", \"currency\": \"Hard\", \"price\": 10, \"rows\": [{\"loot\": \"Resources:Tunables/ItemData#"
				+ names[i] + "\", \"odds\": 100}]}]},";
		}
		File.WriteAllText(Path.Combine(dir, "ItemData.json"), File.ReadAllText(Path.Combine(dir, "ItemData.json")).Replace("{\"children\": [", "{\"children\": [" + items));
		File.WriteAllText(Path.Combine(dir, "LootTable.json"), File.ReadAllText(Path.Combine(dir, "LootTable.json")).Replace("{\"children\": [", "{\"children\": [" + tables));
		File.WriteAllText(Path.Combine(dir, "LoadoutData.json"), "{\"components\": [{\"type\": \"LoadoutData\", \"tiers\": 2, \"offerMinutes\": [60, 60], "
			+ "\"offerRollover\": [true, true], \"offersByTier\": [{}, {}], \"gearScoreTolerance_Loadout\": 1}]}");
		// The recommendation tables are cached once per run, as at the game's start; clear them so
		// these are read.
		FieldInfo cache = typeof(CardRecommendation).GetField("lootTablesBySlotByRarity", BindingFlags.NonPublic | BindingFlags.Static);
		cache.SetValue(null, null);
		Host.ResourcesRoot = tempDir;
		GameData.Reload();
		try
		{
			Assert.Equal("Grill_Strong", LoadoutSale.GetSaleData(ItemSlot.Front, 1).CollectibleData.name);
			LoadoutSale.RegisterPurchase(LoadoutSale.GetSaleData(ItemSlot.Front, 1).PurchaseData);
			Assert.Equal("Grill_00", LoadoutSale.GetSaleData(ItemSlot.Front, 0).CollectibleData.name);
			Assert.Equal("Grill_Best", LoadoutSale.GetSaleData(ItemSlot.Front, 1).CollectibleData.name);
		}
		finally
		{
			cache.SetValue(null, null);
			Host.ResourcesRoot = ShippedResources;
			GameData.Reload();
		}
	}

	[Fact]
	public void ZombieLootComesFromTheLatestTableBasedNoLaterThanTheMission()
	{
		// Level decides first, the mission only within the same level: at (2, 3) a table based at
		// (1, 5) applies, (2, 1) beats it, (2, 4) is too far.
		CopyShippedTunables();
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
	public void ACollectionIsLateOnceAWholeCalendarDayWasSkipped()
	{
		// A later streak back on day 1: collected at the very end of the day before yesterday
		// (over 24 but under 48 hours ago) skips yesterday, so it is late; collected yesterday is not.
		PlayerPrefs.SetInt("Daily_Reward_Streak_Count", 1);
		PlayerPrefs.SetInt("Daily_Reward_Last_Collected_Day", 0);
		DailyRewardData data = GameData.DailyRewardData;
		Profile.ResetTimestamp("Daily_Reward_Last_Collected", DateTime.Today.AddDays(-1).AddSeconds(-1));
		Assert.True(data.IsLateCollection());
		Profile.ResetTimestamp("Daily_Reward_Last_Collected", DateTime.Today.AddSeconds(-1));
		Assert.False(data.IsLateCollection());
	}

	[Fact]
	public void CurveTunableSpansLevelsFromMinLevelLikeItsLinearTwin()
	{
		// Levels 1 to 5: the bottom level reads the curve's start, the middle its midpoint.
		Tunable linear = new Tunable(10f, 30f);
		Tunable curved = new Tunable(10f, 30f);
		curved.useCurve = true;
		Assert.Equal(10f, linear.Evaluate(1, 5, 1, 0f), 3);
		Assert.Equal(10f, curved.Evaluate(1, 5, 1, 0f), 3);
		Assert.Equal(20f, linear.Evaluate(1, 5, 3, 0f), 3);
		Assert.Equal(20f, curved.Evaluate(1, 5, 3, 0f), 3);
	}
}
