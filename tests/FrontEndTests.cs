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
		LoadoutScreen_V2 loadout = PickAGrill(1);
		Inventory.Card grill = Profile.Inventory.AsList()[1];
		Assert.Equal(grill, Profile.Inventory.GetEquippedItem(0, ItemSlot.Front));
		// The garage car shows it.
		Assert.NotNull(GameObject.Find("Grill_00(Clone)"));
		TapItem(loadout.loadoutFolder, 0);
		Assert.Null(Profile.Inventory.GetEquippedItem(0, ItemSlot.Front));
		Assert.Null(GameObject.Find("Grill_00(Clone)"));
		TapItem(loadout.loadoutFolder, 1);
		Tap("back_button");
		Assert.Equal("CarSelect", ScreenManager_V2.Instance.CurrentScreen);
		Assert.Equal(grill, Profile.Inventory.GetEquippedItem(0, ItemSlot.Front));
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void AMergeSpendsBoltsAndEndsWithALevelUpThroughTheEffectsAnimationEvents()
	{
		LoadoutScreen_V2 loadout = PickAGrill(2);
		// Each is one XP short of its level-up, so the merge levels up the one that absorbs.
		foreach (Inventory.Card grill in Profile.Inventory.AsList().FindAll(c => c.Name == "Grill_00"))
			Profile.Inventory.SetCardXP(grill, grill.LevelUpXP - 1);
		Profile.SoftCurrency = 1000;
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
		PickAGrill(1);
		Inventory.Card grill = Profile.Inventory.AsList()[1];
		Tap("sell_button");
		Tap("ok_button");
		Assert.Equal(grill.SellValue, Profile.SoftCurrency);
		Assert.DoesNotContain(grill, Profile.Inventory.AsList());
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void AfterTheOptionsResetTheTitlesStartWorksAgain()
	{
		ToGarage();
		Tap("options_button");
		Tap("reset_button");
		Tap("yes_button");
		Assert.Equal("Title", ScreenManager_V2.Instance.CurrentScreen);
		// The reset starts the tutorial over: stopped, Start leads to the garage.
		OnboardingData.s_StopOnboarding.Set(true);
		Tap("start_button");
		Assert.Equal("CarSelect", ScreenManager_V2.Instance.CurrentScreen);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void TheDebugMenuOpensByKeyAndItsPlayerPageGivesBolts()
	{
		ToGarage();
		Key(KeyCode.BackQuote);
		Assert.True(DebugMenuScript.Get().IsOpen);
		// Down to the line of the Player page, into it, down to the option's line, choose it.
		ChooseLine(DebugMenuScript.Get().GetPage("").IndexOf("Player/"));
		ChooseLine(DebugMenuScript.Get().GetPage("Player").IndexOf("Player/Give Lots of Soft Currency (10000) = False"));
		Assert.Equal(10000, Profile.SoftCurrency);
		Key(KeyCode.Backspace);
		Key(KeyCode.BackQuote);
		Assert.False(DebugMenuScript.Get().IsOpen);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void APermanentUpgradeFromTheStoreChargesItsPriceInTokens()
	{
		ToGarage();
		Profile.HardCurrency = 100;
		Tap("store_button");
		StoreScreen store = (StoreScreen)Object.FindObjectOfType(typeof(StoreScreen));
		StoreData doubler = System.Array.Find(GameData.Products, p => p.name == "Upgrade_Doubler");
		// The list shows three of its products: two drags bring the doubler on screen.
		for (int drag = 0; drag < 2; drag++)
		{
			for (int i = 0; i <= 10; i++)
			{
				Input.SetMouse(new Vector3(800 - 70 * i, 300, 0), true);
				Host.RunFrames(1);
			}
			Input.SetMouse(new Vector3(100, 300, 0), false);
			Host.RunFrames(45);
		}
		BriteviaButton buy = System.Array.Find(store.productList.Items[8].gameObject.GetComponentsInChildren<BriteviaButton>(), b => b.name == "buy_button");
		TapAt(BriteviaCore.Camera.WorldToScreenPoint(buy.transform.position));
		Tap("ok_button");
		Assert.True(Profile.HasPermanentUpgrade(doubler.permanentUpgrade));
		Assert.Equal(100 - doubler.Price, Profile.HardCurrency);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void TheHeadersCollectionAndStoreButtonsSwitchBetweenThemAndBackReturnsToTheGarage()
	{
		ToGarage();
		// Each pops one screen and pushes the other in one frame: two screen loads at once.
		Tap("collection_button");
		Tap("store_button");
		Assert.Equal("Store", ScreenManager_V2.Instance.CurrentScreen);
		Tap("collection_button");
		Assert.Equal("Collection", ScreenManager_V2.Instance.CurrentScreen);
		Tap("back_button");
		Assert.Equal("CarSelect", ScreenManager_V2.Instance.CurrentScreen);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void LeavingASaleCarShowsTheWarningWithItsName()
	{
		ToGarage();
		// The sales drawn for this fresh profile, as a first start draws them when the game data
		// loads (the process keeps the game data, and so an earlier test's sales).
		LoadoutSale.LoadSaleData();
		Tap("loadout_button");
		Tap("tab_Car_button");
		LoadoutScreen_V2 loadout = (LoadoutScreen_V2)Object.FindObjectOfType(typeof(LoadoutScreen_V2));
		GameObject sale = loadout.loadoutFolder.scrollList.Items.Find(i => i.gameObject.name.StartsWith("LoadoutIcon_Sale")).gameObject;
		TapAt(BriteviaCore.Camera.WorldToScreenPoint(sale.transform.position));
		Tap("back_button");
		Assert.Equal("Buy the Light to drive it.", Shown<BriteviaText>("body_text").Text);
		Assert.Equal("Loadout", ScreenManager_V2.Instance.CurrentScreen);
	}

	static void ChooseLine(int line)
	{
		Assert.True(line >= 0);
		for (int i = 0; i < line; i++)
			Key(KeyCode.DownArrow);
		Key(KeyCode.Return);
	}

	static void Key(KeyCode key)
	{
		Input.PressKey(key);
		Host.RunFrames(2);
	}

	// Boot, the update notice, Start and the control choice lead to the garage.
	static void ToGarage()
	{
		Application.LoadLevel("FrontEnd");
		Host.RunFrames(90);
		Tap("yes_button");
		Tap("start_button");
		// Else a fresh profile's Start launches the tutorial's first mission.
		OnboardingData.s_StopOnboarding.Set(true);
		Tap("touch_button");
		Assert.Equal("CarSelect", ScreenManager_V2.Instance.CurrentScreen);
	}

	// The garage, then a profile with that many grills, the loadout's Front tab and its first grill.
	static LoadoutScreen_V2 PickAGrill(int grills)
	{
		ToGarage();
		for (int i = 0; i < grills; i++)
			Profile.Inventory.AddCard("Grill_00");
		Tap("loadout_button");
		Tap("tab_Front_button");
		LoadoutScreen_V2 loadout = (LoadoutScreen_V2)Object.FindObjectOfType(typeof(LoadoutScreen_V2));
		TapItem(loadout.loadoutFolder, 1);
		return loadout;
	}

	// The index-th entry, leaving out the sale offers that come due once the onboarding is over.
	static void TapItem(LoadoutFolder folder, int index)
	{
		GameObject item = folder.scrollList.Items.FindAll(i => !i.gameObject.name.StartsWith("LoadoutIcon_Sale"))[index].gameObject;
		TapAt(BriteviaCore.Camera.WorldToScreenPoint(item.transform.position));
	}
}
