using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules the end-of-mission loot and the loadout store rest on.
/// </summary>
public class RulesTestsA : GameTest
{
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
		string dir = Path.Combine(tempDir, "Tunables");
		Directory.CreateDirectory(dir);
		foreach (string file in Directory.GetFiles(Path.Combine(ShippedResources, "Tunables")))
		{
			File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
		}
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
}
