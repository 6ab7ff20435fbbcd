using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ProfileMenuTests : GameTest
{
	public ProfileMenuTests()
	{
		GameData.LoadDefaultData();
		// The common prefabs, as the front end's loader brings them in (onboarding comes from them).
		Object.Instantiate(Resources.Load("CommonObjectsAndPrefabs"));
		// The new-profile path: a fresh inventory holding the starting car, selected at car 0.
		Profile.Reset();
	}

	[Fact]
	public void CardAndLoadoutSurviveAReloadOfThePrefsFile()
	{
		Inventory.Card car = Profile.Inventory.AddCard("Light_00");
		Inventory.Card gun = Profile.Inventory.AddCard("MachineGun_00");
		Profile.Inventory.SetCardLevel(gun, 3);
		Profile.CurrentCar = 1;
		Assert.True(Profile.Inventory.SelectCarAt(1, car));
		Assert.True(Profile.Inventory.EquipItem(1, gun));
		Profile.Save();

		Host.Reset();
		GameData.LoadDefaultData();
		// As at a start: the profile's fresh inventory reads what the file holds.
		Inventory loaded = new Inventory();
		Assert.Equal(3, loaded.Count);
		Assert.Equal("Medium_00", loaded.GetCarAt(0).Name);
		Assert.Equal("Light_00", loaded.GetCarAt(Profile.CurrentCar).Name);
		Inventory.Card savedGun = loaded.GetEquippedItem(1, ItemSlot.Hood);
		Assert.Equal(gun, savedGun);
		Assert.Equal("MachineGun_00", savedGun.Name);
		Assert.Equal(3, savedGun.Level);
	}

	[Fact]
	public void RemovingTheSelectedCarEmptiesItsLoadoutAndFreesItsGuid()
	{
		Inventory inventory = Profile.Inventory;
		Inventory.Card car = inventory.AddCard("Light_00");
		Inventory.Card gun = inventory.AddCard("MachineGun_00");
		inventory.SelectCarAt(1, car);
		inventory.EquipItem(1, gun);

		inventory.RemoveCard(car);
		Assert.Null(inventory.GetCarAt(1));
		Assert.Null(inventory.GetItemAtSlot(1, ItemSlot.Hood));
		// Guid 0 is the starting car's and 2 the gun's: the next card takes the freed 1.
		Assert.Equal(1, inventory.AddCard("Rocket_00").Guid);
		Assert.Equal(3, inventory.Count);

		// A full inventory takes no more cards.
		while (inventory.Count < Profile.UltimateMaxInventory)
		{
			inventory.AddCard("Rocket_00");
		}
		Assert.Null(inventory.AddCard("Rocket_00"));
		Assert.Equal(Profile.UltimateMaxInventory, inventory.Count);
	}

	[Fact]
	public void TheLoadoutRefusesWhatDoesNotFit()
	{
		Inventory inventory = Profile.Inventory;
		Inventory.Card gun = inventory.AddCard("MachineGun_00");
		Inventory.Card rocket = inventory.AddCard("Rocket_00");
		Assert.False(inventory.EquipItem(1, gun));
		Assert.False(inventory.EquipItem(0, inventory.GetCarAt(0)));
		Assert.False(inventory.SelectCarAt(0, gun));
		Assert.False(inventory.SelectCarAt(5, inventory.GetCarAt(0)));

		// The light car has no top slot: a weapon stored there is not equipped on it.
		inventory.SelectCarAt(1, inventory.AddCard("Light_00"));
		inventory.EquipItem(1, rocket);
		Assert.Null(inventory.GetEquippedItem(1, ItemSlot.Top));
		Assert.Equal(0, inventory.GetNumEquippedItems(1));
	}

	[Fact]
	public void SpendingIsRefusedWhenShortAndTheTotalCountsOnlyGains()
	{
		int total = Profile.TotalHardCurrency;
		Profile.HardCurrency += 50;
		Profile.HardCurrency -= 20;
		Profile.HardCurrency += 30;
		Assert.Equal(total + 80, Profile.TotalHardCurrency);
		Assert.True(Profile.CanAfford(60, StoreData.Currency.Hard));
		Assert.False(Profile.CanAfford(61, StoreData.Currency.Hard));

		Profile.SoftCurrency = 500;
		Assert.False(Profile.CanAfford(501, StoreData.Currency.Soft));
		Profile.SoftCurrency -= 600;
		Assert.Equal(0, Profile.SoftCurrency);
	}

	[Fact]
	public void ExperienceCarriesAcrossLevelsAndStopsAtTheCap()
	{
		// XP comes from orbs in a mission, where the character manager stands.
		new GameObject("Characters").AddComponent<CharacterManagerScript>();
		// Level 1 needs 500: 1200 reaches level 2 and keeps 700 of the 1100 that it needs.
		Profile.XPThisLevel = 1200;
		Assert.Equal(2, Profile.PlayerLevel);
		Assert.Equal(700, Profile.XPThisLevel);

		Profile.PlayerLevel = Profile.MaxPlayerLevel - 1;
		Profile.XPThisLevel = 1000000;
		Assert.Equal(Profile.MaxPlayerLevel, Profile.PlayerLevel);
	}

	[Fact]
	public void OnboardingSparesOnlyTheFirstMissionFromDeathAndTheFailScreen()
	{
		OnboardingData onboarding = (OnboardingData)Object.FindObjectOfType(typeof(OnboardingData));
		onboarding.steps = new OnboardingData.Step[] { new OnboardingData.Step() };
		Assert.True(OnboardingData.Active);
		Assert.False(OnboardingData.AllowDeath);
		Assert.False(OnboardingData.AllowFailScreen);

		// The first mission is done.
		PlayerPrefs.SetInt("Onboarding_Mission_Count", 1);
		Assert.True(OnboardingData.AllowDeath);
		Assert.True(OnboardingData.AllowFailScreen);
	}

	[Fact]
	public void MenuEntersItsFirstStateOnUpdateAndFollowsNextStates()
	{
		List<string> log = new List<string>();
		Menu menu = new Menu();
		menu.AddState(new Menu.State("Init", "Idle"));
		menu.AddState(new Menu.State("Idle", () => log.Add("enter Idle"), () => log.Add("Idle")));
		menu.AddState(new Menu.State("Busy", "Idle", () => log.Add("enter Busy")));
		Assert.Equal("", menu.CurrentState);

		menu.Update();
		Assert.Equal("Idle", menu.CurrentState);
		menu.Update();
		menu.SetState("Busy");
		Assert.Equal("Busy", menu.CurrentState);
		menu.Update();
		Assert.Equal("Idle", menu.CurrentState);
		// Idle has no next state and "Missing" is no state: both leave Idle current.
		menu.GotoNextState();
		menu.SetState("Missing");
		Assert.Equal("Idle", menu.CurrentState);
		Assert.Equal(new[] { "enter Idle", "Idle", "enter Busy", "enter Idle" }, log);
	}

	[Fact]
	public void AStateSetBeforeTheFirstUpdateKeepsTheInitialStateOut()
	{
		int inits = 0;
		Menu menu = new Menu();
		menu.AddState(new Menu.State("Init", "Idle", () => inits++));
		menu.AddState(new Menu.State("Idle"));
		menu.AddState(new Menu.State("Busy", () => { }, () => { }));
		menu.SetState("Busy");
		menu.Update();
		Assert.Equal("Busy", menu.CurrentState);
		Assert.Equal(0, inits);
	}

	[Fact]
	public void ShuffleReachesEveryOrderAndLeavesItsInputAlone()
	{
		List<int> original = new List<int> { 1, 2, 3 };
		HashSet<string> orders = new HashSet<string>();
		for (int n = 0; n < 300; n++)
		{
			orders.Add(string.Join(",", Shuffle.ShuffleList(original)));
		}
		// Six distinct orders of 1,2,3 and nothing else: each result is a permutation.
		Assert.Equal(6, orders.Count);
		Assert.Equal(new[] { 1, 2, 3 }, original);
	}
}
