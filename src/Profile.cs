/*
 * Keeps the player's persistent state in static members, most of them backed by PlayerPrefs keys:
 * currencies, level and XP, mission progress, collectibles, timestamps, counters, power-up levels
 * and store sticker settings. Some setters save and notify backup and analytics at once, while
 * others only write to PlayerPrefs and rely on a later Save call. Loot gathered in a run is
 * buffered in memory by AddLoot and converted into cards, currency and collectibles by
 * TransferLoot, which then clears it. XP, counter and loot paths drive achievement checks, debug
 * options edit the same state, and Reset rebuilds the inventory and starting car while keeping
 * hard currency.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class Profile
{
    // this option WIPES all save data
    private static DebugOptionBool resetAllSaveItems = new DebugOptionBool("Save/Reset All Save Data",
                                    false,
                                    resetAllSaveItemsCB,
                                    false, null, "resetsavedata");
    
    private static void resetAllSaveItemsCB(bool b, DebugOptionBool debugOption)
    {
        // Turning the toggle back off first makes it act as a one-shot action rather than a
        // setting that stays on.
        resetAllSaveItems.Set(false);
        Profile.Reset();
    }

    /// <summary>
    /// Also used as the 500 target for every Defeat500 achievement check in the counter code below,
    /// not only as a collectible limit.
    /// </summary>
    public const int MaxCollectibles = 500;

    public const float HealthMax = 100.0f;

	public const int MaxInventory = 64;
	/// <summary>
	/// Debug.isDebugBuild is true in the editor and in development builds, so those get 999;
	/// release builds get 99.
	/// </summary>
	public static int UltimateMaxInventory
	{
		get
		{
			if(Debug.isDebugBuild)
				return 999;

			return 99;
		}
	}

    /// <summary>
    /// A mutable static, not a const. Static initializers run in textual order, so it must stay
    /// declared above s_levelOverride and s_levelCheat, whose ranges read it; moved below them,
    /// they would see 0.
    /// </summary>
    public static int MaxPlayerLevel = 50;
	
	/// <summary>
	/// Assigned in the static constructor and replaced by Reset; every inventory access in this
	/// class goes through this property.
	/// </summary>
	public static Inventory Inventory { get; private set; }

    public const int MaxCardsPerMission = 6;
    public const int MaxCars = 5;
    public const int MaxLevels = 6;
    public const int MaxMissions = 6;
	
    /// <summary>
    /// Loot picked up during a run, held in memory only, so it is lost if the process ends before
    /// TransferLoot runs.
    /// </summary>
    static List<string> loot = new List<string>();
    /// <summary>
    /// Counts only entries added with isCard true, while LootCount counts every entry.
    /// </summary>
    static int numCardsInLoot = 0;
	/// <summary>
	/// Extra soft currency paid by TransferLoot on top of the loot entries, then zeroed by
	/// ClearLoot.
	/// </summary>
	static int bonusSoftCurrency=0;

    public static bool LoadoutIsDirty
    {
        // Bools are stored as ints with nonzero meaning true; Played, Rated and the other flags
        // below use the same pattern.
        get { return (PlayerPrefs.GetInt("LoadoutIsDirty", 0) != 0); }
        set { PlayerPrefs.SetInt("LoadoutIsDirty", value ? 1 : 0); }
    }

    /// <summary>
    /// Scans the inventory for any card whose data is CarData; only when none exists does it make
    /// index 0 current and add and select the Medium_00 car, so the player always has a car.
    /// </summary>
    public static void GuaranteeCar()
    {
        var cards = Inventory.AsList();
        foreach (var card in cards)
        {
            if (card.CardData is CarData)
                return;
        }

        CurrentCar = 0;
        var startingCar = Inventory.AddCard("Medium_00");
        Inventory.SelectCarAt(CurrentCar, startingCar);
    }

    /// <summary>
    /// Outside the editor the PlayerPrefs store is left intact; only the inventory, onboarding,
    /// achievements, cached level and challenge flag are reset, the Finished_Game key is deleted
    /// and hard currency is written back.
    /// </summary>
    public static void Reset()
    {
		// Read before anything is cleared so the balance can be restored at the end.
		int currentHardCurrency = HardCurrency;
        if (Application.isEditor)
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
        }

        Inventory = new Inventory();

        OnboardingData.Reset();
        Achievements.Reset();

        challengeInfoLoaded = false;
        // -1 is the not-loaded sentinel, so the next PlayerLevel read reloads the level from
        // PlayerPrefs.
        playerLevel = -1;

		// Must run after the new Inventory is created so the fresh inventory gets the starting
		// car.
		GuaranteeCar();
        OnboardingData.GuaranteeInstance();

        Flurry.ResetMainBlock();
        
		// We don't want hard currency to be reset by the reset.
		HardCurrency = currentHardCurrency;

        PlayerPrefs.DeleteKey("Finished_Game");
    }
    
    /// <summary>
    /// Flushes pending PlayerPrefs writes to disk and notifies the backup system; setters such as
    /// CurrentCar, mission progress and collectibles only write to PlayerPrefs and need a call like
    /// this to persist.
    /// </summary>
    public static void Save()
    {
        PlayerPrefs.Save();

		AJavaTools.Backup.DataChanged();
    }
       
    public static bool Played
    {
        get { return (PlayerPrefs.GetInt("Played", 0) != 0); }
        set { PlayerPrefs.SetInt("Played", value ? 1 : 0); }
    }

    public static bool Rated
    {
        get { return (PlayerPrefs.GetInt("Rated", 0) != 0); }
        set { PlayerPrefs.SetInt("Rated", value ? 1 : 0); }
    }

    public static void SetFirstRunTime()
    {
        // The current UTC date is written only when no value exists, so later calls keep the first
        // launch's date.
        string firstRun = PlayerPrefs.GetString("FirstRunTime", string.Empty);
        if(firstRun == string.Empty)
        {
            PlayerPrefs.SetString("FirstRunTime", DateTime.UtcNow.ToShortDateString());
        }
    }
    
    public static DateTime GetFirstRunTime()
    {
        // Ensures the key exists before DateTime.Parse runs; the stored string is a short date, so
        // the result has no time of day.
        SetFirstRunTime();
        string firstRun = PlayerPrefs.GetString("FirstRunTime", string.Empty);
        DateTime resultTime = DateTime.Parse(firstRun);
        L.Log("FirstRunTime:" + firstRun +"  DateTime:" + resultTime.ToString());
        return resultTime;
    }
    
    /// <summary>
    /// Numeric fields start at -1 and name at null until the caller fills them in.
    /// </summary>
    public class EquippedItem
    {
        public string name;
        public int power = -1;
        public int xp = -1;
        public int level = -1;
    }

    static bool storeHasNewItems = true;   // dirty bit used to test if new items have been earned
    static bool collectionHasNewItems = true;   // dirty bit used to test if new items have been earned
    /// <summary>
    /// Both new-item flags live in memory only: they start true on each launch and are never saved.
    /// </summary>
    public static bool StoreHasNewItems
    {
        get { return storeHasNewItems; }
        set { storeHasNewItems = value; }
    }
    public static bool CollectionHasNewItems
    {
        get { return collectionHasNewItems; }
        set { collectionHasNewItems = value; }
    }

    public static bool TiltControls
    {
        get { return (PlayerPrefs.GetInt("UseTiltControls", 0) != 0); }
        set
        {
            PlayerPrefs.SetInt("UseTiltControls", value ? 1 : 0);
            // Each change of the setting is also reported to analytics as 1 or 0.
            Flurry.LogEvent("Control_Changed_Use_Tilt", value ? 1 : 0);
        }
    }

    public static float MusicVolume
    {
        // Both volumes default to 1.0 when never set.
        get { return PlayerPrefs.GetFloat("MusicVolume", 1.0f); }
        set { PlayerPrefs.SetFloat("MusicVolume", value); }
    }

    public static float GameVolume
    {
        get { return PlayerPrefs.GetFloat("GameVolume", 1.0f); }
        set { PlayerPrefs.SetFloat("GameVolume", value); }
    }

    public static bool Notifications
    {
        // Unlike the other flags, this defaults to on when the key is missing.
        get { return (PlayerPrefs.GetInt("Notifications", 1) != 0); }
        set {
            PlayerPrefs.SetInt("Notifications", value ? 1 : 0);
        }
    }
    
    public static int NumLaunchesAndResumes
    {
        get { return PlayerPrefs.GetInt("NumLaunchesAndResumes", 0); }
        set {
            PlayerPrefs.SetInt("NumLaunchesAndResumes", value);

            // Raises the featured-app flag on the 2nd count and on every multiple of 7 (7, 14,
            // 21...); setting 0 also triggers it, since 0 % 7 is 0. The flag is never cleared
            // here, only through ShouldShowFeaturedApp's own setter.
            if (value == 2 || (value % 7) == 0)
            {
                Profile.ShouldShowFeaturedApp = true;
            }
        }
    }
    
    public static bool ShouldShowFeaturedApp
    {
        get { return (PlayerPrefs.GetInt("ShouldShowFeaturedApp", 0) != 0); }
        set { PlayerPrefs.SetInt("ShouldShowFeaturedApp", value ? 1 : 0); }
    }

    /// <summary>
    /// Sum of the current car's gear score and the score of each item equipped on that car. Slots
    /// run from 1 up to NumSlots - 1, so slot value 0 is not counted, and empty slots add nothing.
    /// Example: a car of 120 with items of 30 and 15 gives 165.
    /// </summary>
    public static int GearScore
    {
        get
        {
            Inventory.Card carCard = Inventory.GetCarAt(Profile.CurrentCar);
            int gearScore = carCard.GearScore;
            for (int slotInt = 1; slotInt < (int)ItemSlot.NumSlots; slotInt++)
            {
                ItemSlot slot = (ItemSlot)slotInt;
                Inventory.Card itemCard = Inventory.GetEquippedItem(Profile.CurrentCar, slot);
                if (itemCard != null)
                {
                    gearScore += itemCard.GearScore;
                }
            }
            return gearScore;
        }
    }

    #region Debug/Cheat Item Setup

    /// <summary>
    /// Shared tint for the level-related debug entries.
    /// </summary>
    public static Color levelRelatedDebugItemTextColor = new Color(0.5f, 1.0f, 0.5f, 1.0f);

    /// <summary>
    /// Range 0 to MaxPlayerLevel; any value above 0 replaces the real level in the PlayerLevel
    /// getter without touching the saved level.
    /// </summary>
    public static DebugOption s_levelOverride = new DebugOption("Player/Level Override", 0.0f, 0.0f, Profile.MaxPlayerLevel,
                                                    OnPlayerLevelOverrideChangeCB,
                                                    false, null, null, levelRelatedDebugItemTextColor);

    private static void OnPlayerLevelOverrideChangeCB(float value, DebugOption debugOption)
    {
        MissionManagerScript.@get().UpdateEnemyAndPlayerLevelDebugText(true);
    }

    public static DebugOption s_levelCheat = new DebugOption("Player/Level Cheat", 0.0f, 0.0f, Profile.MaxPlayerLevel,
                                                OnPlayerLevelCheatCB,
                                                false, null, null, levelRelatedDebugItemTextColor);

    private static void OnPlayerLevelCheatCB(float value, DebugOption debugOption)
    {
        // Unlike the override, this goes through the PlayerLevel setter, so raising it fires
        // level-up effects and the value is stored.
        PlayerLevel = (int)value;
        PlayerPrefs.Save();
        MissionManagerScript.@get().UpdateEnemyAndPlayerLevelDebugText(true);
    }

    public static DebugOption s_gearScoreOverride = new DebugOption("Player/GearScore Override", 0.0f, 0.0f, 10000.0f,
                                                        null,
                                                        false, null, null, levelRelatedDebugItemTextColor);

    public static DebugOptionBool s_GiveAllItemsAndCars = new DebugOptionBool("Player/Give All Items & Cars & Treasure",
                                                            false,
                                                            OnPlayerGiveAllItemsAndCars);

    private static void OnPlayerGiveAllItemsAndCars(bool value, DebugOptionBool optBool)
    {
        // Resetting the toggle makes it a one-shot action.
        optBool.Set(false, false);

        // Each car and item in GameData gets an AddCard call and each treasure goes through
        // AddCollectible, which ignores names already stored; the collection achievement is
        // checked afterwards because every collectible may now be present.
        Array.ForEach(GameData.Cars,
                                (CarData car) =>
                                {
                                    Inventory.AddCard(car.name);
                                });
        Array.ForEach(GameData.Items,
                            (ItemData item) =>
                            {
                                Inventory.AddCard(item.name);
                            });
        Array.ForEach(GameData.Treasures,
                            (TreasureData treasure) =>
                            {
                                Profile.AddCollectible(treasure.name);
                            });

        Profile.CheckForCollectionAchievement();
    }

    public static DebugOptionBool s_GiveLotsOfSoftCurrency = new DebugOptionBool("Player/Give Lots of Soft Currency (10000)",
                                                                false,
                                                                OnPlayerGive10000SC);
    
    private static void OnPlayerGive10000SC(bool value, DebugOptionBool optBool)
    {
        // Goes through the SoftCurrency setter, so the new value is saved, backed up and reported;
        // this toggle is not switched back off.
        Profile.SoftCurrency += 10000;
    }

    public static DebugOptionBool s_RemoveAllSoftCurrency = new DebugOptionBool("Player/Remove All Soft Currency",
                                                              false,
                                                              OnPlayerRemoveSC);

    private static void OnPlayerRemoveSC(bool value, DebugOptionBool optBool)
    {
        Profile.SoftCurrency = 0;
    }

    public static DebugOptionBool s_RemoveAllItemsAndCars = new DebugOptionBool("Player/Remove All Items And Cars",
                                                                false,
                                                                OnPlayerRemoveItemsAndCars);

    private static void OnPlayerRemoveItemsAndCars(bool value, DebugOptionBool optBool)
    {
        // Unequips the current car's slots before clearing, then gives back Medium_00 at car index
        // 0 as GuaranteeCar does; CurrentCar itself is not changed.
        Inventory.UnequipAllSlots(CurrentCar);
        Inventory.Clear();
        Inventory.Card startingCar = Inventory.AddCard("Medium_00");
        Inventory.SelectCarAt(0, startingCar);
    }

    public static DebugOptionBool s_GiveLotsOfHardCurrency = new DebugOptionBool("Player/Give Lots of Hard Currency (10000)",
                                                                false,
                                                                OnPlayerGive10000HC);

    private static void OnPlayerGive10000HC(bool value, DebugOptionBool optBool)
	{
		// On devices the wallet service supports, hard currency lives in the wallet, so the credit
		// goes there; otherwise it goes to the Profile balance, whose setter also raises
		// TotalHardCurrency by 10000.
		if (GWallet.IsDeviceSupported())
		{
			GWalletHelper.AddCurrency(10000, "CREDIT_CHEAT_MENU", "cheat");
		}
		else
		{
			Profile.HardCurrency += 10000;
		}
    }

    public static DebugOptionBool s_RemoveAllHardCurrency = new DebugOptionBool("Player/Remove All Hard Currency",
                                                              false,
                                                              OnPlayerRemoveHC);

    private static void OnPlayerRemoveHC(bool value, DebugOptionBool optBool)
	{
		// On wallet devices the whole current balance is subtracted to reach zero; otherwise the
		// Profile value is set to 0, which leaves TotalHardCurrency as is because only increases
		// are added to it.
		if(GWallet.IsDeviceSupported())
		{
			int balance = GWalletHelper.GetBalance();
			GWalletHelper.SubtractCurrency(balance, "ZERO_BALANCE_CHEAT_MENU", "cheat");
		}
		else
		{
			Profile.HardCurrency = 0;
		}
    }

    public static DebugOption s_NearClippingPlaneFloat = new DebugOption("Camera/NearClipPlaneFloat", 1.9f, 0f, 5f,
                                                        null,
                                                        true, null, null, new Color(1.0f, 0.85f, 0.85f, 1.0f));

    public static DebugOption s_RoadMarkingsY = new DebugOption("Camera/RoadMarkingsY", 0.03f, -1f, 5f,
                                                        null,
                                                        true, null, null, new Color(1.0f, 0.85f, 0.85f, 1.0f));

    #endregion

    /// <summary>
    /// Cache of the saved level; -1 means it has not been read from PlayerPrefs yet.
    /// </summary>
    static int playerLevel = -1;

    public static int PlayerLevel
    {
        get
        {
			// A debug override above 0 wins over the saved level and is returned without loading
			// or changing the cache.
			if (s_levelOverride > 0)
				return (int)(float)s_levelOverride;
				
            if (playerLevel == -1)
            {
                // The level defaults to 1 when no save exists.
                playerLevel = PlayerPrefs.GetInt("PlayerLevel", 1);
            }
            return playerLevel;
        }
        set
        {            
            // Clamped to MaxPlayerLevel only; no lower bound is applied.
            int leveledUp = Mathf.Min(value, MaxPlayerLevel);

            // Level-up effects run only when the new level is above the cached one; if the cache
            // is still -1, any value of 0 or more counts as a rise. Example: cached 4, set 6 gives
            // one analytics event and one HUD OnLevelUp(6), not one per level.
            if (leveledUp > playerLevel)
            {
                Flurry.UpdateBlockItem(Flurry.EMainBlockItem.PlayerLevel, leveledUp);
                Flurry.LogEvent("Level_Achieved", leveledUp);
                if (HUD.Instance != null)
                {
                    HUD.Instance.OnLevelUp(leveledUp);
                }
                // carControl is looked up only while the game is playing; a level-up repairs the
                // car.
                if (Application.isPlaying)
                {
                    var control = GameManagerScript.@get().carControl;
                    if (control != null)
                    {
                        control.Repair();
                    }
                }
            }
            playerLevel = leveledUp;
            PlayerPrefs.SetInt("PlayerLevel", playerLevel);
            // Saved immediately, unlike many other setters in this class.
            PlayerPrefs.Save();

        }
    }

    public static DebugOptionBool s_CompleteAllMissions = new DebugOptionBool("Player/Unlock All Missions",
                                                            false,
                                                            OnCompleteAllMissions);

    private static void OnCompleteAllMissions(bool value, DebugOptionBool optBool)
    {
        optBool.Set(false, false);

        // Unlocks every mission in GameData; the writes are not flushed here.
        foreach (var mission in GameData.Missions)
        {
            UnlockMission(mission.name);
        }
    }

    /// <summary>
    /// Same lazy load as PlayerLevel but ignores s_levelOverride, for code that needs the real
    /// saved level.
    /// </summary>
    public static int PlayerLevel_NoCheat
    {
        get
        {
            if (playerLevel == -1)
            {
                playerLevel = PlayerPrefs.GetInt("PlayerLevel", 1);
            }
            return playerLevel;
        }
    }

    public static int XPThisLevel
    {
        get
        {
            // XP is stored relative to the current level, not as a lifetime total, and reads 0
            // when missing.
            return PlayerPrefs.GetInt("XPThisLevel");
        }
        set
        {
            // At max level the incoming XP is dropped and the stored value is left unchanged.
            if (PlayerLevel == MaxPlayerLevel)
                return;

            int levelsGained = 0;
            // Each pass spends the XP needed for the current level and raises the level through
            // the PlayerLevel setter, so one assignment can gain several levels. Example at level
            // 1 with 600: 500 is needed, leaving 100 at level 2, where 1100 is needed, so the loop
            // stops and 100 is stored.
            while (PlayerLevel < MaxPlayerLevel && value >= XPForNextLevel)
            {
                value -= XPForNextLevel;
                PlayerLevel++;
                levelsGained++;
                // Checks use >= so reaching a level also completes every lower milestone, and the
                // calls repeat on each later level-up.
                if (PlayerLevel >= 5)
                    Achievements.Complete(Achievements.ID.ReachLevel5);
                if (PlayerLevel >= 10)
                    Achievements.Complete(Achievements.ID.ReachLevel10);
                if (PlayerLevel >= 20)
                    Achievements.Complete(Achievements.ID.ReachLevel20);
                if (PlayerLevel >= 30)
                    Achievements.Complete(Achievements.ID.ReachLevel30);
                if (PlayerLevel >= 40)
                    Achievements.Complete(Achievements.ID.ReachLevel40);
                if (PlayerLevel >= 50)
                    Achievements.Complete(Achievements.ID.ReachLevel50);
            }

            // The mission manager is told once with the total gained, and only when its instance
            // exists.
            if (levelsGained > 0 && MissionManagerScript.@get())
            {
                MissionManagerScript.@get().OnPlayerLeveledUp(levelsGained);
            }

            PlayerPrefs.SetInt("XPThisLevel", value);

            if (HUD.Instance != null && HUD.Instance.XPMeter)
            {
                // The meter takes progress as a 0 to 1 fraction; in the example above 100 / 1100
                // is about 0.09.
                HUD.Instance.XPMeter.EaseTo((float)(value) / (float)XPForNextLevel);
            }
        }
    }

    public static int XPForNextLevel
    {
        get
        {
            // At max level 0 is returned, meaning no further XP is needed.
            if (PlayerLevel == MaxPlayerLevel)
                return 0;

            // Quadratic curve: level squared times 200 plus 300, so level 1 needs 500, level 5
            // needs 5300 and level 10 needs 20300. It uses the playerLevel cache, not the override
            // value.
            float f = Mathf.Pow(playerLevel, 2) * 200 + 300;
            return (int)f;
        }
    }

    public static int SoftCurrency
    {
        get 
        {
            return PlayerPrefs.GetInt("SoftCurrency");
        }
        set
        {
            // Negative values are logged and clamped to 0, so spending past zero leaves 0. Every
            // assignment saves, notifies backup and updates analytics, so each += in TransferLoot
            // writes separately.
            if (value < 0)
            {
                L.LogError("SoftCurrency set to less than 0");
                value = 0;
            }

            PlayerPrefs.SetInt("SoftCurrency", value);
            PlayerPrefs.Save();

			AJavaTools.Backup.DataChanged();

            Flurry.UpdateBlockItem(Flurry.EMainBlockItem.SoftCurrency, value);
        }
    }

    public static int HardCurrency
    {
		get { return PlayerPrefs.GetInt("HardCurrency"); }
        set
        {
			// Called before the clamp and before the new value is stored, so HardCurrency still
			// returns the old balance inside it.
			AdjustTotalHardCurrency (value);
			
            if (value < 0)
            {
                L.LogError("HardCurrency set to less than 0");
                value = 0;
            }

            PlayerPrefs.SetInt("HardCurrency", value);
            PlayerPrefs.Save();

			AJavaTools.Backup.DataChanged();

            Flurry.UpdateBlockItem(Flurry.EMainBlockItem.HardCurrency, value);

            // The lifetime total, not the current balance, is sent to iCloud as the int's 4 bytes
            // in machine byte order.
            byte[] byteValue = System.BitConverter.GetBytes(TotalHardCurrency);
            iCloudSave.ICloudSave(byteValue);
        }
    }

	public static int TotalHardCurrency
	{
		// Lifetime hard currency received; starts at the configured initial amount when never
		// written.
		get { return PlayerPrefs.GetInt("TotalHardCurrency", GameData.GenericGameData.Initial_HardCurrency); }
	}

	private static void AdjustTotalHardCurrency(int newValue)
	{
		// Only increases count: a balance of 50 set to 80 adds 30 to the total, while 80 set to 20
		// leaves it unchanged.
		int diff = newValue - HardCurrency;
		if(diff > 0)
		{
			int newTotalHardCurrency = TotalHardCurrency + diff;
			PlayerPrefs.SetInt("TotalHardCurrency", newTotalHardCurrency);
			Debug.Log(" $$$$$$$$$$$$ TOTAL HARD CURRENCY CHANGED: " + newTotalHardCurrency + " $$$$$$$$$$$$ ");
		}
	}

    public static int Revives
    {
        // Players start with one revive when the key is missing.
        get { return PlayerPrefs.GetInt("Revives", 1); }
        set
        {
            if (value < 0)
            {
                L.LogError("Revives set to less than 0");
                value = 0;
            }

            PlayerPrefs.SetInt("Revives", value);
            PlayerPrefs.Save();

			AJavaTools.Backup.DataChanged();

            Flurry.UpdateBlockItem(Flurry.EMainBlockItem.NumRevives, value);
        }
    }

    public static bool CanAfford(StoreData item)
    {
		return CanAfford(item.Price, item.currency);
    }
    
    public static bool CanAfford(int price, StoreData.Currency currency)
	{
		// Hard prices are checked against the wallet balance on supported devices and the Profile
		// balance otherwise, soft prices against SoftCurrency. A price equal to the balance is
		// affordable, and a currency that is neither Hard nor Soft always returns true.
		if(currency == StoreData.Currency.Hard)
		{
			// If the device supports Google Wallet, use the balance of the wallet instead of the profile.
			if (GWallet.IsDeviceSupported())
			{
				if (price > GWalletHelper.GetBalance())
					return false;
			}
			else if(price > HardCurrency)
			return false;
		}
		if(currency == StoreData.Currency.Soft)
		{
			if(price > SoftCurrency)
			return false;
		} 
		
		return true;
	}

    /// <summary>
    /// Held in memory only and never saved.
    /// </summary>
    public static string CurrentMission
    {
        get; set;
    }
 
    public static bool CanItemGainXP(ItemSlot slot)
    {
        // False when the current car's slot is empty, the item has no ItemData, its level has
        // reached numLevels, or soft currency is below the upgrade cost at its current level, so
        // an item the player cannot pay for cannot gain XP either.
        Inventory.Card itemCard = Inventory.GetEquippedItem(CurrentCar, slot);
        if (itemCard != null)
        {
            ItemData itemData = GameData.Find<ItemData>(itemCard.Name);
            if (itemData != null)
            {
                if (itemCard.Level >= itemData.numLevels)
                    return false;

                if (SoftCurrency < itemData.GetUpgradeCost(itemCard.Level))
                    return false;

                return true;
            }
        }
        return false;
    }
    
    public static bool CanItemLevelUp(ItemSlot slot)
    {
        // Adds an XP check on top of CanItemGainXP: the card's XP must reach GetXPNeededToLevelUp
        // for its current level.
        if (!CanItemGainXP(slot))
            return false;
        
        Inventory.Card itemCard = Inventory.GetEquippedItem(CurrentCar, slot);
        if (itemCard != null)
        {
            ItemData itemData = GameData.Find<ItemData>(itemCard.Name);
            if (itemData != null)
            {
                if (itemCard.XP >= itemData.GetXPNeededToLevelUp(itemCard.Level))
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    public static int ItemLevelUpCost(ItemSlot slot)
    {
        // Returns 0 for an empty slot or an unknown item.
        Inventory.Card itemCard = Inventory.GetEquippedItem(CurrentCar, slot);
        if (itemCard != null)
        {
            ItemData itemData = GameData.Find<ItemData>(itemCard.Name);
            if (itemData != null)
            {
                return itemData.GetUpgradeCost(itemCard.Level);
            }
        }
        return 0;
    }

    public static int CurrentCar
    {
        get
        {
            // Index of the selected car, default 0; the setter does not save, so it persists only
            // on a later Save.
            return PlayerPrefs.GetInt("CurrentCar", 0);
        }
        set
        {
            PlayerPrefs.SetInt("CurrentCar", value);
        }
    }

    public static void UnlockMission(string name)
    {
        // Mission state lives under the mission name plus a suffix: _Unlocked as a flag, _Played
        // and _Beaten as counts.
        PlayerPrefs.SetInt(name + "_Unlocked", 1);
    }
    public static bool IsMissionUnlocked(string name)
    {
        return (PlayerPrefs.GetInt(name + "_Unlocked", 0) != 0);
    }
    public static bool IsMissionUnlocked(int levelID, int missionID)
    {
        string missionName = GetMissionName(levelID, missionID);
        if (!String.IsNullOrEmpty(missionName))
        {
            return IsMissionUnlocked(missionName);
        }
        else
        { 
            return false;
        }
    }

    public static string GetMissionName(int levelID, int missionID)
    {
        // Level 0 mission 0 returns the tutorial name without searching; otherwise the first
        // mission with both matching IDs wins, and null is returned when none matches, which the
        // int overloads treat as locked and never beaten.
        if (levelID == 0 && missionID == 0)
            return "Mission_0_0_TUT_data";

        for (int i = 0; i < GameData.Missions.Length; ++i)
        {
            if (GameData.Missions[i].levelID == levelID && GameData.Missions[i].missionID == missionID)
            {
                return GameData.Missions[i].name;
            }
        }

        return null;
    }

    public static void PlayMission(string name)
    {
        // Play and beat counts are read-modify-write increments, so each call adds exactly one.
        int playCount = GetMissionPlayCount(name);
        PlayerPrefs.SetInt(name + "_Played", playCount + 1);
    }

    public static bool IsMissionPlayed(string name)
    {
        return (GetMissionPlayCount(name) != 0);
    }

    public static int GetMissionPlayCount(string name)
    {
        return PlayerPrefs.GetInt(name + "_Played", 0);
    }

    public static void BeatMission(string name)
    {
        int beatenCount = GetMissionBeatenCount(name);
        PlayerPrefs.SetInt(name + "_Beaten", beatenCount + 1);
    }

    public static int GetMissionBeatenCount(string name)
    {
        return PlayerPrefs.GetInt(name + "_Beaten", 0);
    }

    public static int GetMissionBeatenCount(int levelID, int missionID)
    {
        string missionName = GetMissionName(levelID, missionID);
        if (!String.IsNullOrEmpty(missionName))
        {
            return GetMissionBeatenCount(missionName);
        }
        return 0;
    }

    public static void AddLoot(string name, bool isCard)
    {
        // Entries may repeat; each call appends one entry and TransferLoot pays out each entry
        // separately.
        loot.Add(name);
        if (isCard)
            numCardsInLoot++;
    }

    public static void ClearLoot()
    {
        loot.Clear();
        numCardsInLoot = 0;
		bonusSoftCurrency=0;
    }

    public static int LootCount
    {
        get { return loot.Count; }
    }
    public static int BonusSoftCurrency
    {
    get { return bonusSoftCurrency; }
    set { bonusSoftCurrency=value;}
    }
    
    public static int NumCardsInLoot
    {
        get { return numCardsInLoot; }
    }
    

    public static string GetLoot(int n)
    {
        // The List indexer throws ArgumentOutOfRangeException for n outside 0 to LootCount - 1.
        return loot[n];
    }

    public static bool HasLoot(string name)
    {
        // Find returns null when no entry matches, which makes this false.
        return (loot.Find((string n) => { return (n == name); }) != null);
    }

    public static void UpdateAchievements(Rarity rarity)
    {
        // Only four rarities map to achievements, with Superior mapping to UnlockRare; any other
        // rarity completes nothing.
        switch (rarity)
        {
            case Rarity.Uncommon:
                Achievements.Complete(Achievements.ID.UnlockUncommon);
                break;
            case Rarity.Superior:
                Achievements.Complete(Achievements.ID.UnlockRare);
                break;
            case Rarity.Epic:
                Achievements.Complete(Achievements.ID.UnlockEpic);
                break;
            case Rarity.Legendary:
                Achievements.Complete(Achievements.ID.UnlockLegendary);
                break;
        }
    }

    public static void TransferLoot()
    {
        // Each name is resolved by trying ItemData, then TrinketData, then TreasureData, then
        // CarData; the first match handles the entry and continue skips the rest, while a name
        // matching none is ignored. Items and cars become cards with rarity achievements, trinkets
        // pay soft currency, and treasures are recorded and paid.
        foreach (string name in loot)
        {
            {
                ItemData itemData = GameData.Find<ItemData>(name);
                if (itemData != null)
                {
                    Inventory.AddCard(itemData.name);
                    UpdateAchievements(itemData.rarity);
                    continue;
                }
            }
            {
                TrinketData trinketData = GameData.Find<TrinketData>(name);
                if (trinketData != null)
                {
                    SoftCurrency += trinketData.CurrencyValue;
                    continue;
                }
            }
            {
                TreasureData treasureData = GameData.Find<TreasureData>(name);
                if (treasureData != null)
                {
                    // A treasure already owned is not recorded again, but its currency is still
                    // paid each time it is looted.
                    AddCollectible(name);
					int treasureValue = treasureData.currencyValue;

                    // add currency to soft or hard currency based on current power ups
                    if (HasPermanentUpgrade(PermanentUpgrade.Currency_Quadrupler) && !GameData.GenericGameData.Loot_hardCurrencyTreasures)
                    {
                        // Example: a treasure worth 25 pays 100 with the quadrupler, or 50 with
                        // only the doubler.
                        treasureValue *= 4;
                    }
                    //Quadrupler and Doubler are NOT cumulative, hence the else
                    else if (HasPermanentUpgrade(PermanentUpgrade.Currency_Doubler) && !GameData.GenericGameData.Loot_hardCurrencyTreasures)
                    {
                        treasureValue *= 2;
                    }

					// When treasures pay hard currency the multipliers above never apply; the
					// credit goes to the wallet on supported devices and to the Profile balance
					// otherwise.
					if(GameData.GenericGameData.Loot_hardCurrencyTreasures)
					{
						if(GWallet.IsDeviceSupported())
						{
	                    	GWalletHelper.AddCurrency(treasureValue, "CREDIT_IN_GAME_AWARD", "Treasure Item");
						}
						else
						{
							HardCurrency += treasureValue;
						}
					}
					else
					{
						SoftCurrency += treasureValue;
					} 
                    continue;
                }
            }
            {
                CarData carData = GameData.Find<CarData>(name);
                if (carData != null)
                {
                    Inventory.AddCard(name);
                    UpdateAchievements(carData.rarity);
                    continue;
                }
            }
        }
		// The bonus is added after every entry, then ClearLoot empties the buffer, so a second
		// call pays nothing twice.
		SoftCurrency += bonusSoftCurrency;

        // Checked after all treasures from this loot have been recorded.
        Profile.CheckForCollectionAchievement();

        ClearLoot();
    }

    #region PermanentUpgrades

    /// <summary>
    /// Upgrade key format; Currency_Doubler, for example, is stored under Permanent_Upgrade
    /// [Currency_Doubler].
    /// </summary>
    static readonly string saveKey_PermanentUpgrade = "Permanent_Upgrade [{0}]";
    /// <summary>
    /// Member names are part of the save keys, so renaming one makes existing saves lose that
    /// upgrade.
    /// </summary>
    public enum PermanentUpgrade
    {
        Currency_Doubler,
        Weapon_Doubler,
        Currency_Quadrupler
    }

    public static bool HasPermanentUpgrade(PermanentUpgrade upgrade)
    {
        // A missing key reads as -1, so only a stored value above 0 counts as owned;
        // SetPermanentUpgrade writes 1 and ClearPermanentUpgrade deletes the key.
        int value = PlayerPrefs.GetInt(CreateUpgradeKey(upgrade), -1);
        if (value <= 0)
        {
            return false;
        }
        return true;
    }
    public static void SetPermanentUpgrade(PermanentUpgrade upgrade)
    {
        PlayerPrefs.SetInt(CreateUpgradeKey(upgrade), 1);
        PlayerPrefs.Save();

		AJavaTools.Backup.DataChanged();
    }
    public static void ClearPermanentUpgrade(PermanentUpgrade upgrade)
    {
        PlayerPrefs.DeleteKey(CreateUpgradeKey(upgrade));
        PlayerPrefs.Save();

		AJavaTools.Backup.DataChanged();
    }
    private static string CreateUpgradeKey(PermanentUpgrade upgrade)
    {
        return String.Format(saveKey_PermanentUpgrade, upgrade.ToString());
    }

    #endregion
    
    /// <summary>
    /// Collectibles form a dense list in PlayerPrefs: Collectible_0 to Collectible_{count-1} plus a
    /// CollectibleCount key. A duplicate is rejected by a linear scan; otherwise the name goes at
    /// index count and the count grows by one, with nothing saved here.
    /// </summary>
    public static void AddCollectible(string name)
    {
        if (HasCollectible(name))
            return;

        PlayerPrefs.SetString("Collectible_" + CollectibleCount, name);
        PlayerPrefs.SetInt("CollectibleCount", CollectibleCount + 1);
    }

    public static void RemoveCollectible(string name)
    {
        // The list is rebuilt in memory, skipping blank entries, and the first match is removed. A
        // skipped blank also shortens the list, so blanks are compacted away even when name is not
        // found.
        int collectibleCount = CollectibleCount;
        List<string> collectibles = new List<string>();
        for (int n = 0; n < collectibleCount; ++n)
        {
            string collectible = PlayerPrefs.GetString("Collectible_" + n);
            if (string.IsNullOrEmpty(collectible))
                continue;

            collectibles.Add(collectible);
        }
        int index = collectibles.IndexOf(name);
        if (index >= 0)
        {
            collectibles.RemoveAt(index);
        }
        if (collectibles.Count == collectibleCount)
            return;

        // Survivors are rewritten from index 0, keys past the new length are deleted, and the count
        // becomes the new length.
        for (int n = 0; n < collectibleCount; ++n)
        {
            if (n < collectibles.Count)
            {
                PlayerPrefs.SetString("Collectible_" + n, collectibles[n]);
            }
            else
            {
                PlayerPrefs.DeleteKey("Collectible_" + n);
            }
        }
        PlayerPrefs.SetInt("CollectibleCount", collectibles.Count);
    }

    public static int CollectibleCount
    {
        get
        {
            return PlayerPrefs.GetInt("CollectibleCount", 0);
        }
    }

    public static string GetCollectible(int n)
    {
        // Out-of-range indexes return null without reading a key.
        if (n < 0 || n >= CollectibleCount)
        {
            return null;
        }

        return PlayerPrefs.GetString("Collectible_" + n, null);
    }

    public static bool HasCollectible(string name)
    {
        // Linear scan of every stored key, so cost grows with the collection; AddCollectible runs
        // it once per call and CheckForCollectionAchievement once per collectible.
        int num = CollectibleCount;
        for (int n = 0; n < num; ++n)
        {
            if (PlayerPrefs.GetString("Collectible_" + n, null) == name)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Completion flag for one challenge, indexed by the Challenges.Type value.
    /// </summary>
    private struct ChallengeInfo
    {
        public bool completed;
    }

    /// <summary>
    /// Fixed at 4 entries, so any Challenges.Type used as an index must be below 4.
    /// </summary>
    static ChallengeInfo[] challenges = new ChallengeInfo[4];
    static bool challengeInfoLoaded = false;
    static bool showedNotLoadingWarning = false;
    
    public static void InitChallengeInfo()
    {
        // The warning is logged once per process, guarded by showedNotLoadingWarning.
        if (!showedNotLoadingWarning)
        {
            L.LogWarning("WARNING: Loading of achievements is DISABLED!!!");
            showedNotLoadingWarning = true;
        }

        // Remove this when wanting to reload the achievements
        challengeInfoLoaded = true;

        if (challengeInfoLoaded) return;

        challengeInfoLoaded = true;
        for (int n = 0; n < (int)Challenges.Type.NUM_ENTRIES; ++n)
        {
            string key = "Challenge:";
            key += Enum.GetName(typeof(Challenges.Type), (Challenges.Type)n);
            int value = PlayerPrefs.GetInt(key);
            challenges[n].completed = (value == 1) ? true : false;
        }
    }

    public static bool ChallengeCompleted(Challenges.Type type)
    {
        InitChallengeInfo();

        // Before indexing, verifies that the Challenges entry for this type reports the same type,
        // logging an error and returning false on a mismatch.
        if (Challenges.instance.GetChallenge(type).type != type)
        {
            L.LogError("Challenges enum/list mismatch!");
            return false;
        }
        return challenges[(int)type].completed;
    }

    public static void MarkChallengeAsComplete(Challenges.Type type)
    {
    }

    /// <summary>
    /// Timestamps are stored per name under Timestamp_[name], holding a DateTime string or the
    /// CANCELLED marker.
    /// </summary>
    static readonly string timestampEntry = "Timestamp_[{0}]";
    static readonly string timestampCancelled = "CANCELLED";

    //Will return Nullable<DateTime> 
    //Will return null when cancelled
    //Will return DateTime.MinValue when never set
    public static DateTime? GetTimestamp(string name)
    {
        string timestamp = PlayerPrefs.GetString(String.Format(timestampEntry, name),String.Empty);
        if(timestamp == timestampCancelled)
        {
            return null;
        }
        else if (timestamp == String.Empty)
        {
            return DateTime.MinValue;
        }

        // Parsed with the current culture, matching the DateTime.ToString used by ResetTimestamp.
        return DateTime.Parse(timestamp);
    }

    //return true when no waiting time is left
    public static bool IsTimestampAvailable(string name)
    {
        TimeSpan? timeUntilAvailable = TimeUntilTimestamp(name);
        // Null means cancelled, which is never available.
        if (timeUntilAvailable == null)
            return false;

        // Only days, hours, minutes and seconds are compared, so a remainder under one second
        // already counts as available.
        if (timeUntilAvailable.Value.Days == 0 && timeUntilAvailable.Value.Hours == 0 &&
            timeUntilAvailable.Value.Minutes == 0 && timeUntilAvailable.Value.Seconds == 0)
            return true;

        return false;
    }

    //Get the TimeSpan until a specific timestamp is available to perform the task
    //Will return null if cancelled
    public static TimeSpan? TimeUntilTimestamp(string name)
    {
        DateTime? timestamp = GetTimestamp(name);
        if (timestamp == null)
            return null;

        // A stored time later than now yields zero, meaning available at once.
        if (timestamp.Value > DateTime.Now)
            return TimeSpan.Zero;

        // The wait is a fixed 24 hours from the stored time. Example: reset 18 hours ago leaves 6
        // hours; more than a day ago gives zero. A never-set timestamp is DateTime.MinValue, so
        // the span is huge and it is available.
        TimeSpan span = DateTime.Now - timestamp.Value;
        TimeSpan dayLong = new TimeSpan(1, 0, 0, 0);

        if (span > dayLong)
            return TimeSpan.Zero;
        else
            return dayLong - span;
    }

    public static void ResetTimestamp(string name)
    {
        // Stores local time, which TimeUntilTimestamp compares against DateTime.Now.
        PlayerPrefs.SetString(String.Format(timestampEntry, name), DateTime.Now.ToString());
        PlayerPrefs.Save();

		AJavaTools.Backup.DataChanged();
    }
    public static void ResetTimestamp(string name, DateTime dateTime)
    {
        PlayerPrefs.SetString(String.Format(timestampEntry, name), dateTime.ToString());
        PlayerPrefs.Save();

		AJavaTools.Backup.DataChanged();
    }

    public static void CancelTimestamp(string name)
    {
        PlayerPrefs.SetString(String.Format(timestampEntry, name), timestampCancelled);
        PlayerPrefs.Save();

		AJavaTools.Backup.DataChanged();
    }

    public static void DeleteTimestamp(string name)
    {
        PlayerPrefs.DeleteKey(String.Format(timestampEntry, name));
        PlayerPrefs.Save();

		AJavaTools.Backup.DataChanged();
    }

    #region Counters

    /// <summary>
    /// Member names form the save keys through ToString, so renaming one resets that counter in
    /// existing saves.
    /// </summary>
    public enum Counter
    {
        DefeatedTotal,
        DefeatedWalkers,
        DefeatedCrawlers,
        DefeatedGoobers,
        DefeatedRunners,
        DefeatedChuckers,
        DefeatedBruisers,
        DefeatedWithPowerslides,
        DefeatedWithMissiles,
        DefeatedAttached,
        DefeatedWithLightVehicle,
        DefeatedBehemoths,
        DefeatedTaratulas,
        FoundHiddenCrates,
        
    }

    public static int GetCount(Counter counter)
    {
        // Keys are Counters plus the enum name with no separator, for example
        // CountersDefeatedTotal.
        string key = "Counters" + counter.ToString();
        return (PlayerPrefs.GetInt(key, 0));
    }

    private static void SetCount(Counter counter, int n)
    {
        string key = "Counters" + counter.ToString();
        PlayerPrefs.SetInt(key, n);
    }

    static void UpdateAchievementsPercent(Counter counter, Achievements.ID id, int targetNum)
    {
        // Partial progress is reported only while the count is below the target; at or above it,
        // Increment completes the achievement. Example: 25 defeats toward 50 reports 50.0 percent.
        int value = GetCount(counter);
        if (value < targetNum)
        {
            double percent = (value * 100.0) / (double)targetNum;
            Achievements.Complete(id, percent);
        }
    }

    public static void UpdateAchievementsPercentages()
    {
        UpdateAchievementsPercent(Counter.DefeatedTotal, Achievements.ID.Defeat50Zombies, 50);
        UpdateAchievementsPercent(Counter.DefeatedTotal, Achievements.ID.Defeat100Zombies, 100);
		UpdateAchievementsPercent(Counter.DefeatedTotal, Achievements.ID.Defeat500Zombies, Profile.MaxCollectibles);
        UpdateAchievementsPercent(Counter.DefeatedTotal, Achievements.ID.Defeat1000Zombies, 1000);
        UpdateAchievementsPercent(Counter.DefeatedTotal, Achievements.ID.Defeat5000Zombies, 5000);
        UpdateAchievementsPercent(Counter.DefeatedTotal, Achievements.ID.Defeat10000Zombies, 10000);
        UpdateAchievementsPercent(Counter.DefeatedTotal, Achievements.ID.Defeat53597Zombies, 53597);
        UpdateAchievementsPercent(Counter.DefeatedWalkers, Achievements.ID.Defeat500Walkers, Profile.MaxCollectibles);
        UpdateAchievementsPercent(Counter.DefeatedCrawlers, Achievements.ID.Defeat500Crawlers, Profile.MaxCollectibles);
        UpdateAchievementsPercent(Counter.DefeatedGoobers, Achievements.ID.Defeat500Goobers, Profile.MaxCollectibles);
        UpdateAchievementsPercent(Counter.DefeatedRunners, Achievements.ID.Defeat500Runners, Profile.MaxCollectibles);
        UpdateAchievementsPercent(Counter.DefeatedChuckers, Achievements.ID.Defeat500Chuckers, Profile.MaxCollectibles);
        UpdateAchievementsPercent(Counter.DefeatedBruisers, Achievements.ID.Defeat500Bruisers, Profile.MaxCollectibles);
        UpdateAchievementsPercent(Counter.DefeatedWithPowerslides, Achievements.ID.Defeat1000WithPowerslides, 1000);
        UpdateAchievementsPercent(Counter.DefeatedWithMissiles, Achievements.ID.Defeat2000WithMissiles, 2000);
        UpdateAchievementsPercent(Counter.DefeatedAttached, Achievements.ID.Defeat500Attached, Profile.MaxCollectibles);
        UpdateAchievementsPercent(Counter.DefeatedWithLightVehicle, Achievements.ID.Defeat300WithLightVehicle, 300);
        UpdateAchievementsPercent(Counter.FoundHiddenCrates, Achievements.ID.Discover10HiddenCrates, 10);
        UpdateAchievementsPercent(Counter.FoundHiddenCrates, Achievements.ID.Discover40HiddenCrates, 40);
    }
    
    static DebugOptionBool debugAchievementsCounters = new DebugOptionBool("Achievements/Counters cheat", false, (bool value, DebugOptionBool opt) =>
    {
        // counters just below their achievement targets
        if (value)
        {
            // Each counter is set one below a target, so the next Increment crosses it;
            // DefeatedTotal 9999 becomes 10000. Switching off changes nothing, and the boss
            // counters are left alone.
            SetCount(Counter.DefeatedTotal, 9999);
            SetCount(Counter.DefeatedWalkers, 499);
            SetCount(Counter.DefeatedCrawlers, 499);
            SetCount(Counter.DefeatedGoobers, 499);
            SetCount(Counter.DefeatedRunners, 499);
            SetCount(Counter.DefeatedChuckers, 499);
            SetCount(Counter.DefeatedBruisers, 499);
            SetCount(Counter.DefeatedWithPowerslides, 999);
            SetCount(Counter.DefeatedWithMissiles, 1999);
            SetCount(Counter.DefeatedAttached, 499);
            SetCount(Counter.DefeatedWithLightVehicle, 299);
            SetCount(Counter.FoundHiddenCrates, 39);
        }
    });

    public static void Increment(Counter counter)
    {
        // Reads, adds one and writes the counter without saving, then checks that counter's
        // thresholds. Every check uses >=, so once a target is passed its achievement is completed
        // again on every later increment.
        string key = "Counters" + counter.ToString();
        int n = PlayerPrefs.GetInt(key, 0) + 1;
        PlayerPrefs.SetInt(key, n);

        switch (counter)
        {
            case Counter.DefeatedTotal:
                if (n >= 50)
                    Achievements.Complete(Achievements.ID.Defeat50Zombies);
                if (n >= 100)
                    Achievements.Complete(Achievements.ID.Defeat100Zombies);
				if(n >= Profile.MaxCollectibles)
                    Achievements.Complete(Achievements.ID.Defeat500Zombies);
                if (n >= 1000)
                    Achievements.Complete(Achievements.ID.Defeat1000Zombies);
                if (n >= 5000)
                    Achievements.Complete(Achievements.ID.Defeat5000Zombies);
                if (n >= 10000)
                    Achievements.Complete(Achievements.ID.Defeat10000Zombies);
                if (n >= 53597)
                    Achievements.Complete(Achievements.ID.Defeat53597Zombies);
                    
                break;
            case Counter.DefeatedWalkers:
				if(n >= Profile.MaxCollectibles)
                    Achievements.Complete(Achievements.ID.Defeat500Walkers);
                break;
            case Counter.DefeatedCrawlers:
				if(n >= Profile.MaxCollectibles)
                    Achievements.Complete(Achievements.ID.Defeat500Crawlers);
                break;
            case Counter.DefeatedGoobers:
				if(n >= Profile.MaxCollectibles)
                    Achievements.Complete(Achievements.ID.Defeat500Goobers);
                break;
            case Counter.DefeatedRunners:
				if(n >= Profile.MaxCollectibles)
                    Achievements.Complete(Achievements.ID.Defeat500Runners);
                break;
            case Counter.DefeatedChuckers:
				if(n >= Profile.MaxCollectibles)
                    Achievements.Complete(Achievements.ID.Defeat500Chuckers);
                break;
            case Counter.DefeatedBruisers:
				if(n >= Profile.MaxCollectibles)
                    Achievements.Complete(Achievements.ID.Defeat500Bruisers);
                break;
            case Counter.DefeatedWithPowerslides:
                if (n >= 1000)
                    Achievements.Complete(Achievements.ID.Defeat1000WithPowerslides);
                break;
            case Counter.DefeatedWithMissiles:
                if (n >= 2000)
                    Achievements.Complete(Achievements.ID.Defeat2000WithMissiles);
                break;
            case Counter.DefeatedAttached:
				if(n >= Profile.MaxCollectibles)
                    Achievements.Complete(Achievements.ID.Defeat500Attached);
                break;
            case Counter.DefeatedWithLightVehicle:
                if (n >= 300)
                    Achievements.Complete(Achievements.ID.Defeat300WithLightVehicle);
                break;
            case Counter.DefeatedBehemoths:
            case Counter.DefeatedTaratulas:
                // Both boss counters share this case: any boss defeat completes DefeatABoss, while
                // DefeatBothBossesTwice needs at least 2 of each kind, so 3 and 1 is not enough.
                int numBehemoths = GetCount(Counter.DefeatedBehemoths);
                int numTaratulas = GetCount(Counter.DefeatedTaratulas);
                if (numBehemoths + numTaratulas >= 1)
                    Achievements.Complete(Achievements.ID.DefeatABoss);
                if (numBehemoths >= 2 && numTaratulas >= 2)
                    Achievements.Complete(Achievements.ID.DefeatBothBossesTwice);
                break;
            case Counter.FoundHiddenCrates:
                if (n >= 10)
                    Achievements.Complete(Achievements.ID.Discover10HiddenCrates);
                if (n >= 40)
                    Achievements.Complete(Achievements.ID.Discover40HiddenCrates);
                break;
        }
    }

    #endregion

    public static void CheckForDoubleRainbow()
    {
        // Checks only while that achievement is incomplete and the Weapon_Doubler upgrade is
        // owned; then the current car's Hood slot must hold the card named Laser_12a.
        if (!Achievements.IsComplete(Achievements.ID.EquipAPBWithWeapon2x) &&
                Profile.HasPermanentUpgrade(Profile.PermanentUpgrade.Weapon_Doubler))
        {
            Inventory.Card itemCard = Inventory.GetEquippedItem(CurrentCar, ItemSlot.Hood);
            if (itemCard != null && itemCard.Name == "Laser_12a")
            {
                Achievements.Complete(Achievements.ID.EquipAPBWithWeapon2x);
            }
        }
    }

    public static void CheckForCollectionAchievement()
    {
        // Stops at the first collectible not yet owned; the achievement completes only when every
        // entry of Collection_V2.AllCollectibles is stored, so an empty list completes it at once.
        if (!Achievements.IsComplete(Achievements.ID.CompleteCoreCollection))
        {
            List<CardData> allCollectibles = Collection_V2.AllCollectibles();
            foreach (var c in allCollectibles)
            {
                if (!HasCollectible(c.name))
                    return;
            }
            
            Achievements.Complete(Achievements.ID.CompleteCoreCollection);
        }
    }

    public static void OverrideStoreStickerData(StoreLayout.StickerData stickerData)
    {
        // Forces the given sticker in, then sets the override flag so later non-forced updates are
        // ignored until ClearOverrideStoreStickerData runs.
        UpdateStoreStickerData(stickerData, true);
        
        PlayerPrefs.SetInt("sticker_override", 1);
    }

    public static void ClearOverrideStoreStickerData()
    {
        // The flag is cleared first, then the layout's own sticker is forced back in.
        PlayerPrefs.SetInt("sticker_override", 0);
        UpdateStoreStickerData(GameData.storeLayout.sticker, true);
    }

    public static void UpdateStoreStickerData(StoreLayout.StickerData stickerData)
    {
        UpdateStoreStickerData(stickerData, false);
    }

    public static void UpdateStoreStickerData(StoreLayout.StickerData stickerData, bool forceUpdate)
    {
        if (!forceUpdate && PlayerPrefs.GetInt("sticker_override", 0) == 1)
            return;

        // Text is written before the empty check, so empty text replaces the old text and
        // ShowStoreSticker returns false.
        PlayerPrefs.SetString("sticker_text", (string)stickerData.text);
        if (string.IsNullOrEmpty((string)stickerData.text))
        {
            // did the schedule tell us to clear it when empty?
            if (PlayerPrefs.GetInt("sticker_clearOnNextUpdate") == 1)
            {
                // The clearOnNextUpdate flag read here is the one stored by the previous update,
                // since this call returns before writing new flags.
                ClearStoreSticker();
            }
            return;
        }

        // A missing schedule bound deletes its key, which ShowStoreSticker treats as open-ended.
        if (stickerData.schedule.hasStart)
            PlayerPrefs.SetString("sticker_start", stickerData.schedule.start.ToString());
        else
            PlayerPrefs.DeleteKey("sticker_start");

        if (stickerData.schedule.hasEnd)
            PlayerPrefs.SetString("sticker_end", stickerData.schedule.end.ToString());
        else
            PlayerPrefs.DeleteKey("sticker_end");

        PlayerPrefs.SetInt("sticker_clearOnEntry", stickerData.clearOnEntry ? 1 : 0);
        PlayerPrefs.SetInt("sticker_clearOnNextUpdate", stickerData.clearOnNextUpdate ? 1 : 0);

        // A new sticker starts uncleared even if the previous one was cleared.
        PlayerPrefs.SetInt("sticker_cleared", 0);
    }

    public static void ClearStoreSticker()
    {
        PlayerPrefs.SetInt("sticker_cleared", 1);
    }

    public static bool ShowStoreSticker()
    {
        // Visible only with non-empty text, not cleared, and the current local time inside the
        // optional start and end.
        string text = PlayerPrefs.GetString("sticker_text", string.Empty);
        if (string.IsNullOrEmpty(text) || PlayerPrefs.GetInt("sticker_cleared") == 1)
            return false;

        if (PlayerPrefs.HasKey("sticker_start"))
        {
            DateTime start = DateTime.Parse(PlayerPrefs.GetString("sticker_start"));
            if (start > DateTime.Now)
                return false;
        }

        if (PlayerPrefs.HasKey("sticker_end"))
        {
            DateTime end = DateTime.Parse(PlayerPrefs.GetString("sticker_end"));
            if (end < DateTime.Now)
                return false;
        }

        return true;
    }

    public static bool ClearStoreStickerOnEntry()
    {
        return (PlayerPrefs.GetInt("sticker_clearOnEntry") != 0);
    }

    public static string GetStoreStickerText()
    {
        return PlayerPrefs.GetString("sticker_text");
    }

    public static int GetPowerUpLevel(PowerUpData.Type type)
    {
        // Power-up levels are stored under powerUp_ plus the type name, default 0; the debug
        // options below set them from 0 to 3, truncating the float.
        return PlayerPrefs.GetInt("powerUp_" + type.ToString(), 0);
    }

    public static void SetPowerUpLevel(PowerUpData.Type type, int value)
    {
        PlayerPrefs.SetInt("powerUp_" + type.ToString(), value);
    }


    static DebugOption debugPowerUpInvulnerability = new DebugOption("Player/Power Up Invulnerability", 0, 0, 3,
                                        (float value, DebugOption debugOption) =>
                                        {
                                            Profile.SetPowerUpLevel(PowerUpData.Type.Invulnerability, (int)value);
                                        },
                                        false, null, "powinv");
    static DebugOption debugPowerUpDamage4X = new DebugOption("Player/Power Up DamageX", 0, 0, 3,
                                        (float value, DebugOption debugOption) =>
                                        {
                                            Profile.SetPowerUpLevel(PowerUpData.Type.DamageX, (int)value);
                                        },
                                        false, null, "powd4");
    static DebugOption debugPowerUpNoSleep = new DebugOption("Player/Power Up No-sleep", 0, 0, 3,
                                        (float value, DebugOption debugOption) =>
                                        {
                                            Profile.SetPowerUpLevel(PowerUpData.Type.NoSleepForTheWicked, (int)value);
                                        },
                                        false, null, "powslp");

    
    /// <summary>
    /// Both flags start true and are only read; nothing in this class changes them.
    /// </summary>
    static bool allowPlayHaven = true;
    public static bool AllowPlayHaven
    {
        get { return allowPlayHaven; }
    }


    static bool allowTapJoy = true;
    public static bool AllowTapJoy
    {
        get { return allowTapJoy; }
    }

    public static bool DidiCloudRestore
    {
        get { return (PlayerPrefs.GetInt("DidiCloudRestore", 0) != 0); }
        set
        {
            PlayerPrefs.SetInt("DidiCloudRestore", value ? 1 : 0);
            
            // Saved immediately so the flag persists even if the app stops right after.
            PlayerPrefs.Save();
        }
    }

    static Profile()
    {
        // Static field initializers above run before this body in textual order; Inventory is
        // created here so it exists before any static member uses it.
        Inventory = new Inventory();
        debugAchievementsCounters.Get();
    }
}
