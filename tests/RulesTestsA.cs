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
}
