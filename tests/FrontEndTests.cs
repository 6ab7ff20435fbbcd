using UnityEngine;
using Xunit;

/// <summary>
/// The front end's jobs as Player runs them, from the garage (CarSelect) that Start leads to.
/// </summary>
public class FrontEndTests : GameTest
{
	[Fact]
	public void TheLoadoutFromTheGarageEquipsAndUnequipsAnItemThenBackReturnsToTheGarage()
	{
		ToGarage();
		Inventory.Card grill = Profile.Inventory.AddCard("Grill_00");
		LoadoutScreen_V2 loadout = ToLoadout("Front");
		TapItem(loadout.loadoutFolder, 1);
		Assert.Equal(grill, Profile.Inventory.GetEquippedItem(0, ItemSlot.Front));
		TapItem(loadout.loadoutFolder, 0);
		Assert.Null(Profile.Inventory.GetEquippedItem(0, ItemSlot.Front));
		TapItem(loadout.loadoutFolder, 1);
		Tap("back_button");
		Assert.Equal("CarSelect", ScreenManager_V2.Instance.CurrentScreen);
		Assert.Equal(grill, Profile.Inventory.GetEquippedItem(0, ItemSlot.Front));
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void AMergeSpendsBoltsAndEndsWithALevelUpThroughTheEffectsAnimationEvents()
	{
		ToGarage();
		// Each is one XP short of its level-up, so the merge levels up the one that absorbs.
		foreach (Inventory.Card grill in new[] { Profile.Inventory.AddCard("Grill_00"), Profile.Inventory.AddCard("Grill_00") })
			Profile.Inventory.SetCardXP(grill, grill.LevelUpXP - 1);
		Profile.SoftCurrency = 1000;
		LoadoutScreen_V2 loadout = ToLoadout("Front");
		TapItem(loadout.loadoutFolder, 1);
		Tap("upgrade_button");
		TapItem(loadout.upgradeFolder, 0);
		Tap("do_upgrade_button");
		// The merge's event at 1 s, the levelling, the banner's event at 1.5 s, the flashes.
		Host.RunFrames(150);
		Inventory.Card upgraded = Assert.Single(Profile.Inventory.AsList().FindAll(c => c.Name == "Grill_00"));
		Assert.Equal(2, upgraded.Level);
		Assert.Equal(1000 - upgraded.GetData<ItemData>().GetUpgradeCost(1), Profile.SoftCurrency);
		Assert.False(loadout.LockInput);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void SellingACardAddsItsValueAndRemovesIt()
	{
		ToGarage();
		Inventory.Card grill = Profile.Inventory.AddCard("Grill_00");
		LoadoutScreen_V2 loadout = ToLoadout("Front");
		TapItem(loadout.loadoutFolder, 1);
		Tap("sell_button");
		Tap("ok_button");
		Assert.Equal(grill.SellValue, Profile.SoftCurrency);
		Assert.DoesNotContain(grill, Profile.Inventory.AsList());
		Assert.Empty(Host.Exceptions);
	}

	// Boot, the update notice, Start and the control choice lead to the garage.
	static void ToGarage()
	{
		// The profile's inventory caches an earlier test's cards: it reads the fresh PlayerPrefs.
		Profile.Inventory.Clear();
		Application.LoadLevel("FrontEnd");
		Host.RunFrames(90);
		// The title shows on the process's first boot (ScreenManager_V2.sawTitle), after the update
		// notice, and for the tutorial's first mission.
		if (ScreenManager_V2.Instance.CurrentScreen != "CarSelect")
		{
			if (ScreenManager_V2.Instance.CurrentScreen != "Title")
				Tap("yes_button");
			Tap("start_button");
			// Else a fresh profile's Start launches the tutorial's first mission.
			OnboardingData.s_StopOnboarding.Set(true);
			Tap("touch_button");
		}
		Assert.Equal("CarSelect", ScreenManager_V2.Instance.CurrentScreen);
	}

	static LoadoutScreen_V2 ToLoadout(string tab)
	{
		Tap("loadout_button");
		Tap("tab_" + tab + "_button");
		return (LoadoutScreen_V2)Object.FindObjectOfType(typeof(LoadoutScreen_V2));
	}

	// The index-th entry, leaving out the sale offers that come due once the onboarding is over.
	static void TapItem(LoadoutFolder folder, int index)
	{
		GameObject item = folder.scrollList.Items.FindAll(i => !i.gameObject.name.StartsWith("LoadoutIcon_Sale"))[index].gameObject;
		TapAt(BriteviaCore.Camera.WorldToScreenPoint(item.transform.position));
	}
}
