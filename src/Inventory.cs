/*
 * Stores a player's cards in PlayerPrefs, one numbered slot per card holding name, guid, level and
 * XP. It also stores car selections and the guids of equipped items for five car indices. Keys
 * come from format strings, prefixed with the inventory's name when it has one, so several
 * inventories can share storage. A slot is free when its guid reads as -1, which is also what a
 * missing key returns. Card is a detached snapshot whose derived values come from GameData lookups
 * by name. AsList caches cards rebuilt from storage, and card writes set cache_dirtyArray so the
 * next read rebuilds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Inventory {
    /// <summary>
    /// Outside code can change it only through the Internal_ setters. Equality and hash use Guid
    /// alone, so two cards with the same guid but different levels compare equal.
    /// </summary>
    public class Card {
        public Card(string name, int guid)
            : this(name, guid, 1, 0) {
        }

        /// <summary>
        /// Owned is set true here, so cards rebuilt by AsList and GetCard report true.
        /// </summary>
        public Card(string name, int guid, int level, int xp) {
            Name = name;
            Level = level;
            XP = xp;
            Guid = guid;
            Owned = true;
        }

        public string Name { get; private set; }
        public int Level { get; private set; }
        public int XP { get; private set; }
        public int Guid { get; private set; }
        public bool Owned { get; private set; }

        /// <summary>
        /// Returns ItemSlot.None when the name has no ItemData.
        /// </summary>
        public ItemSlot ItemSlot {
            get {
                var itemData = GameData.Find<ItemData>(Name);

                if (itemData == null) {
                    return ItemSlot.None;
                }

                return itemData.itemSlot;
            }
        }

        public bool IsItem {
            get { return GameData.Find<ItemData>(Name) != null; }
        }

        public bool IsCar {
            get { return GameData.Find<CarData>(Name) != null; }
        }

        public bool IsTreasure {
            get { return GameData.Find<TreasureData>(Name) != null; }
        }

        public int MaxLevel {
            get {
                return GetValue(itemData => itemData.numLevels,
                                carData => carData.numLevels);
            }
        }

        public int GearScore {
            get {
                return GetValue(itemData => itemData.ItemScore(Level),
                                carData => carData.ItemScore(Level));
            }
        }

        public bool CanLevelUp {
            get {
                // LevelUpXP is 0 for cards with neither item nor car data, so those report true
                // for any XP of 0 or more.
                return XP >= LevelUpXP;
            }
        }

        public int LevelUpXP {
            get {
                return GetValue(itemData => itemData.GetXPNeededToLevelUp(Level),
                                carData => carData.GetXPNeededToLevelUp(Level));
            }
        }

        public int BurnXP {
            get {
                return GetValue(itemData => itemData.GetBurnXPAtLevel(Level),
                                carData => carData.GetBurnXPAtLevel(Level));
            }
        }

        public int UpgradeCost {
            get {
                return GetValue(itemData => itemData.GetUpgradeCost(Level),
                                carData => carData.GetUpgradeCost(Level));
            }
        }

        public int SellValue {
            get {
                return GetValue(itemData => itemData.GetSellValue(Level),
                                carData => carData.GetSellValue(Level));
            }
        }

        public CollectibleData CollectibleData {
            get {
                return GameData.Find<CollectibleData>(Name);
            }
        }

        /// <summary>
        /// Checks ItemData, then CarData, then TreasureData, and returns the first found, or null.
        /// </summary>
        public CardData CardData {
            get {
                var itemData = GetData<ItemData>();

                if (itemData != null) {
                    return itemData;
                }

                var carData = GetData<CarData>();

                if (carData != null) {
                    return carData;
                }

                var treasureData = GetData<TreasureData>();

                if (treasureData != null) {
                    return treasureData;
                }

                return null;
            }
        }

        public T GetData<T>() where T : CollectibleData {
            return GameData.Find<T>(Name);
        }

        public Card Copy() {
            return new Card(Name, Guid, Level, XP);
        }

        /// <summary>
        /// The -1 guid makes RemoveCard ignore this copy and makes GetCard return null for it.
        /// </summary>
        public Card CopyAsInvalid() {
            return new Card(Name, Inventory.InvalidGuid, Level, XP);
        }

        /// <summary>
        /// True for the same guid or the same name, for two cars, or for two items in the same
        /// slot. A null card gives false.
        /// </summary>
        public bool IsSameCategory(Card card) {
            if (card == null) {
                return false;
            }

            if (Guid == card.Guid ||
                Name == card.Name) {
                return true;
            }

            if (IsCar && card.IsCar) {
                return true;
            }

            if (IsItem && card.IsItem && ItemSlot == card.ItemSlot) {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj) {
            var card = obj as Card;

            if (card == null) {
                return false;
            }

            return Guid == card.Guid;
        }

        public bool Equals(Card rhs) {
            return Guid == rhs.Guid;
        }

        public override int GetHashCode() {
            return Guid;
        }

        // Only the inventory class should use this
        public void Internal_SetXP(int xp) {
            XP = xp;
        }

        public void Internal_SetLevel(int level) {
            Level = level;
        }

        public void Internal_SetOwned(bool owned) {
            Owned = owned;
        }

        /// <summary>
        /// Item data wins over car data when both exist for the name. When neither exists the
        /// result is default(T), so a treasure card reports 0 for MaxLevel, GearScore, LevelUpXP,
        /// BurnXP, UpgradeCost and SellValue.
        /// </summary>
        T GetValue<T>(Func<ItemData, T> itemAction, Func<CarData, T> carAction) {
            var itemData = GameData.Find<ItemData>(Name);

            if (itemData != null) {
                return itemAction(itemData);
            }

            var carData = GameData.Find<CarData>(Name);

            if (carData != null) {
                return carAction(carData);
            }

            return default(T);
        }
    }

    /// <summary>
    /// Card count from the last rebuild, or the running count kept by AddCard. It is null until
    /// first computed.
    /// </summary>
    Nullable<int> cache_cardCount;
    /// <summary>
    /// List built by AsList, returned as it is while cache_dirtyArray is false.
    /// </summary>
    List<Card> cache_cardList;

    public Inventory()
        : this(string.Empty) {
    }

    /// <summary>
    /// Empty for the default inventory, whose keys carry no prefix.
    /// </summary>
    string uniqueName = string.Empty;
    bool cache_dirtyArray = true;

    public Inventory(string uniqueName) {
        this.uniqueName = uniqueName;
    }

    /// <summary>
    /// Wraps a key for a named inventory: name "A" and key "Inventory_007_GUID" give
    /// "[Inv:A]_Inventory_007_GUID".
    /// </summary>
    static readonly string uniqueNameFormat = "[Inv:{0}]_{1}";

    // 1. GUID 
    // 2. LEVEL
    // 3. XP
    // 4. NAME
    static readonly string guidKey = "Inventory_{0:d03}_GUID";
    /// <summary>
    /// The d03 format pads the slot index to three digits, so index 7 becomes 007.
    /// </summary>
    static readonly string levelKey = "Inventory_{0:d03}_Level";
    static readonly string xpKey = "Inventory_{0:d03}_XP";
    static readonly string nameKey = "Inventory_{0:d03}_Name";

    // 1. CAR INDEX 
    // 2. SLOT EQUIPPED
    static readonly string carSlotKey = "Car_{0}_{1}";

    // 1. CAR INDEX 
    static readonly string carKey = "Car_{0}_GUID";

    static readonly string ownedKey = "Inventory_{0:d03}_Owned";

    /// <summary>
    /// Stored number of slots in use, freed ones included. When it is missing, GetInventoryCount
    /// recomputes it.
    /// </summary>
    static readonly string inventoryCountKey = "Inventory_Count";

    public static int InvalidGuid {
        get { return -1; }
    }

    public int Count {
        get {
            // Rebuilds through AsList whenever the list is dirty, so the value follows storage.
            if (cache_dirtyArray || !cache_cardCount.HasValue) {
                cache_cardCount = AsList().Count;
            }

            return cache_cardCount.Value;
        }
    }

    /// <summary>
    /// Profile.AddCollectible runs before any check, so it happens even when this returns null. The
    /// card takes the first free slot and grows the stored count when it lands at the end. It gets
    /// the lowest unused guid: with guids 0, 1 and 3 in use, the new card gets 2.
    /// </summary>
    public Card AddCard(string name) {
        Profile.AddCollectible(name);

        int invIndx = FindFreeInventorySlot();

        if (invIndx == -1) {
            return null;
        }

        if (invIndx >= GetInventoryCount()) {
            SetInventoryCount(invIndx + 1);
        }

        int guid = FindFreeGuid();

        if (guid == InvalidGuid) {
            L.LogError("Could not find a valid guid");
            return null;
        }

        var card = new Card(name, guid);

        // Marked dirty before saving so the next AsList includes the new card.
        cache_dirtyArray = true;
        SaveCard(card, invIndx);

        if (!cache_cardCount.HasValue) {
            cache_cardCount = 0;
        }

        ++cache_cardCount;

        // Only the unnamed default inventory marks the Profile loadout dirty, and only for car or
        // item cards.
        if (string.IsNullOrEmpty(uniqueName)) {
            if (card.IsCar || card.IsItem) {
                Profile.LoadoutIsDirty = true;
            }
        }

        return card;
    }

    /// <summary>
    /// Deselects the card from each of the five car indices holding it, which also clears that
    /// car's item slots. Then it frees the first slot holding its guid. The stored count is not
    /// lowered, so the freed slot is reused by the next AddCard.
    /// </summary>
    public void RemoveCard(Card card) {
        if (card.Guid == InvalidGuid) {
            return;
        }

        if (card.IsCar) {
            for (int carIndx = 0; carIndx < 5; ++carIndx) {
                if (IsCarSelected(carIndx, card)) {
                    DeselectCarAt(carIndx);
                }
            }
        }

        for (int i = 0; i < GetInventoryCount(); ++i) {
            if (GetValue<int>(guidKey, i) == card.Guid) {
                ClearCard(i);
                break;
            }
        }

        cache_dirtyArray = true;
    }

    /// <summary>
    /// Only slots below the stored count are touched, and only name and guid are reset. Level, XP
    /// and the count key keep their values. Each key is written only when its value differs.
    /// </summary>
    public void Clear() {
        for (int i = 0; i < GetInventoryCount(); ++i) {
            if (GetValue<string>(nameKey, i) != string.Empty) {
                SetValue<string>(nameKey, i, string.Empty);
            }

            if (GetValue<int>(guidKey, i) != InvalidGuid) {
                SetValue<int>(guidKey, i, InvalidGuid);
            }
        }

        cache_dirtyArray = true;
        cache_cardCount = 0;
    }

    public bool SetCardOwned(Card card, bool owned) {
        return SetCardAction(card, owned, ownedKey, () => card.Internal_SetOwned(owned));
    }

    public bool SetCardLevel(Card card, int level) {
        return SetCardAction(card, level, levelKey, () => card.Internal_SetLevel(level));
    }

    public bool SetCardXP(Card card, int xp) {
        return SetCardAction(card, xp, xpKey, () => card.Internal_SetXP(xp));
    }

    /// <summary>
    /// Rebuilds from slots 0 up to the stored count, skipping those whose guid is -1. It returns
    /// the cached list object itself, so callers get the same instance until the next rebuild.
    /// </summary>
    public List<Card> AsList() {
        if (cache_dirtyArray) {
            var cardList = new List<Card>();

            for (int invIndx = 0; invIndx < GetInventoryCount(); ++invIndx) {
                if (!IsValid(invIndx)) {
                    continue;
                }

                string name = GetValue<string>(nameKey, invIndx);

                int guid = GetValue<int>(guidKey, invIndx);

                if (guid == InvalidGuid) {
                    continue;
                }

                var card = new Card(
                    name: name,
                    guid: guid,
                    level: GetValue<int>(levelKey, invIndx),
                    xp: GetValue<int>(xpKey, invIndx));

                cardList.Add(card);
            }

            cache_cardList = cardList;
            cache_cardCount = cardList.Count;

            cache_dirtyArray = false;
        }

        return cache_cardList;
    }

    /// <summary>
    /// Scans all UltimateMaxInventory slots for the guid and builds a fresh Card from storage on
    /// each call. Returns null for -1 or when no slot matches.
    /// </summary>
    public Card GetCard(int guid) {
        if (guid == InvalidGuid) {
            return null;
        }

        for (int i = 0; i < Profile.UltimateMaxInventory; ++i) {
            if (!IsValid(i)) {
                continue;
            }

            if (guid != GetValue<int>(guidKey, i)) {
                continue;
            }

            string name = GetValue<string>(nameKey, i);

            int level = GetValue<int>(levelKey, i);

            int xp = GetValue<int>(xpKey, i);

            return new Card(name, guid, level, xp);
        }

        return null;
    }

    public Card GetCarAt(int carIndex) {
        if (!IsValidCar(carIndex)) {
            return null;
        }

        int guid = GetValue<int>(carKey, carIndex);

        return GetCard(guid);
    }

    /// <summary>
    /// Only the car index and the card's CarData are checked. The guid is written without looking
    /// for the card in this inventory.
    /// </summary>
    public bool SelectCarAt(int carIndex, Card card) {
        if (!IsValidCar(carIndex)) {
            return false;
        }

        if (!GameData.Find<CarData>(card.Name)) {
            L.LogError("Card (" + card.Name + ") is not a car");
            return false;
        }

        SetValue<int>(carKey, carIndex, card.Guid);

        return true;
    }

    /// <summary>
    /// Item slots are cleared before the car guid, so no equipped guids stay under the index.
    /// </summary>
    public bool DeselectCarAt(int carIndex) {
        if (!IsValidCar(carIndex)) {
            return false;
        }

        UnequipAllSlots(carIndex);

        SetValue(carKey, carIndex, InvalidGuid);

        return true;
    }

    public bool IsCarSelected(Card card) {
        for (int i = 0; i < 5; ++i) {
            if (IsCarSelected(i, card)) {
                return true;
            }
        }

        return false;
    }

    public bool IsCarSelected(int carIndex, Card card) {
        if (!IsValidCar(carIndex) || !card.IsCar) {
            return false;
        }

        if (GetValue<int>(carKey, carIndex) == card.Guid) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The item's guid goes into the slot named by its ItemData and replaces any item already
    /// there. The car must have CarData, but HasSlot is not consulted here. GetEquippedItem hides
    /// items in slots the car lacks.
    /// </summary>
    public bool EquipItem(int carIndex, Card card) {
        if (!IsValidCar(carIndex) || !card.IsItem) {
            return false;
        }

        var iData = GameData.Find<ItemData>(card.Name);
        if (iData == null) {
            L.LogError("Card (" + card.Name + ") is not an item");
            return false;
        }

        var carCard = GetCarAt(carIndex);
        if (carCard == null) {
            L.LogError("No car found at index (" + carIndex + ")");
            return false;
        }

        var carData = GameData.Find<CarData>(carCard.Name);
        if (carData == null) {
            L.LogError("No car data found for car at (" + carIndex + ")");
            return false;
        }

        SetCarSlot(carIndex, iData.itemSlot, card.Guid);

        return true;
    }

    public void UnequipItem(int carIndex, Card card) {
        var data = GameData.Find<ItemData>(card.Name);

        if (data == null) {
            L.LogError("Card (" + card.Name + ") is not an item");
            return;
        }

        UnequipItem(carIndex, data.itemSlot);
    }

    public void UnequipItem(int carIndex, ItemSlot slot) {
        SetCarSlot(carIndex, slot, InvalidGuid);
    }

    /// <summary>
    /// Clears the ItemSlot values 1 through 4; value 0 is not written.
    /// </summary>
    public void UnequipAllSlots(int carIndex) {
        for (int i = 1; i < 5; ++i) {
            ItemSlot slot = (ItemSlot)i;

            UnequipItem(carIndex, slot);
        }
    }

    /// <summary>
    /// Null when the index holds no car or the car lacks the slot. Otherwise the stored guid goes
    /// through GetCard, so an empty slot (-1) gives null.
    /// </summary>
    public Card GetEquippedItem(int carIndex, ItemSlot slot) {
        var carCard = GetCarAt(carIndex);

        if (carCard == null || !carCard.IsCar) {
            return null;
        }

        if (!carCard.GetData<CarData>().HasSlot(slot)) {
            return null;
        }

        int guid = GetCarSlot(carIndex, slot);

        return GetCard(guid);
    }

    /// <summary>
    /// Counts how many of the ItemSlot values 0 through 4 the car's data reports through HasSlot.
    /// </summary>
    public int GetNumSlots(int carIndex) {
        var carCard = GetCarAt(carIndex);

        if (carCard == null || !carCard.IsCar) {
            return 0;
        }

        int numSlots = 0;
        for (int slotIndx = 0; slotIndx != 5; ++slotIndx) {
            if (carCard.GetData<CarData>().HasSlot((ItemSlot)slotIndx)) {
                ++numSlots;
            }
        }

        return numSlots;
    }

    public int GetNumEquippedItems(int carIndex) {
        int num = 0;

        for (int i = 0; i != 5; ++i) {
            if (GetEquippedItem(carIndex, (ItemSlot)i) != null) {
                ++num;
            }
        }

        return num;
    }

    /// <summary>
    /// Unlike GetEquippedItem, this reads the slot without checking the car or its slots.
    /// </summary>
    public Card GetItemAtSlot(int carIndex, ItemSlot slot) {
        int guid = GetCarSlot(carIndex, slot);

        return GetCard(guid);
    }

    public bool IsItemEquipped(Card card) {
        for (int i = 0; i < 5; ++i) {
            if (IsItemEquipped(i, card)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Looks only in the slot named by the card's ItemData and compares guids there.
    /// </summary>
    public bool IsItemEquipped(int carIndex, Card card) {
        if (!IsValidCar(carIndex)) {
            return false;
        }

        if (card == null) {
            return false;
        }

        var itemData = GameData.Find<ItemData>(card.Name);
        if (itemData == null) {
            return false;
        }

        var itemCard = GetEquippedItem(carIndex, itemData.itemSlot);
        if (itemCard == null) {
            return false;
        }

        if (itemCard.Guid == card.Guid) {
            return true;
        }

        return false;
    }

    public bool IsEquippedOrSelected(int carIndex, Card card) {
        if (card.IsCar) {
            return IsCarSelected(carIndex, card);
        }

        if (card.IsItem) {
            return IsItemEquipped(carIndex, card);
        }

        return false;
    }

    public bool IsEquippedOrSelected(Card card) {
        if (card.IsCar) {
            return IsCarSelected(card);
        }

        if (card.IsItem) {
            return IsItemEquipped(card);
        }

        return false;
    }

    public bool ContainsByName(string name) {
        int index = AsList().FindIndex(card => card.Name == name);

        if (index >= 0) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Clears the target, then writes this inventory's cards to target slots 0 through n-1, keeping
    /// their guids, and sets the target's count to n. Cards at source slots 0 and 2 land at target
    /// slots 0 and 1. The target's car selections and equipped slots are left as they were.
    /// </summary>
    public Inventory CopyTo(Inventory inventory) {
        inventory.Clear();

        var cardList = AsList();

        if (!inventory.cache_cardCount.HasValue) {
            inventory.cache_cardCount = 0;
        }

        for (int cardIndx = 0; cardIndx < cardList.Count; ++cardIndx) {
            inventory.SaveCard(cardList[cardIndx], cardIndx);

            if (inventory.cache_cardCount.HasValue) {
                ++inventory.cache_cardCount;
            }
        }

        inventory.SetInventoryCount(inventory.cache_cardCount.Value);

        return inventory;
    }

    /// <summary>
    /// Compacts storage: the list is rebuilt, storage is cleared, and cards are rewritten from slot
    /// 0, so gaps left by RemoveCard close. The stored count is not lowered, and slots past the
    /// list keep the guid -1 set by Clear.
    /// </summary>
    public void Save() {
        cache_dirtyArray = true;
        var cardList = AsList();

        Clear();

        for (int i = 0; i < cardList.Count; ++i) {
            SaveCard(cardList[i], i);
        }

        cache_dirtyArray = true;
        cache_cardCount = cardList.Count;
    }

    /// <summary>
    /// Writes name, guid, XP and level but not the owned flag. Then it flushes PlayerPrefs and
    /// calls Backup.DataChanged, once per card in both Save and CopyTo.
    /// </summary>
    void SaveCard(Card card, int index) {
        SetValue<string>(nameKey, index, card.Name);
        SetValue<int>(guidKey, index, card.Guid);
        SetValue<int>(xpKey, index, card.XP);
        SetValue<int>(levelKey, index, card.Level);

        PlayerPrefs.Save();

        AJavaTools.Backup.DataChanged();
    }

    void ClearCard(int index) {
        SetValue(nameKey, index, string.Empty);
        SetValue(guidKey, index, InvalidGuid);
        SetValue(xpKey, index, 0);
        SetValue(levelKey, index, 0);
    }

    /// <summary>
    /// The in-memory card changes before storage is searched. It keeps the new value even when no
    /// slot holds its guid and the method returns false. The search covers all UltimateMaxInventory
    /// slots, not only the stored count.
    /// </summary>
    bool SetCardAction<T>(Card card, T val, string saveKey, Action setAction) {
        if (string.IsNullOrEmpty(saveKey) || setAction == null) {
            return false;
        }

        if (card == null) {
            L.LogError("Invalid card");
            return false;
        }

        // Update the card in memory
        setAction();

        // Update the card on disk
        int i = 0;
        for (; i < Profile.UltimateMaxInventory; ++i) {
            if (GetValue<int>(guidKey, i) == card.Guid) {
                break;
            }
        }

        if (i < Profile.UltimateMaxInventory) {
            SetValue<T>(saveKey, i, val);
            cache_dirtyArray = true;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the first empty index, or the stored count when none is empty. It returns -1 when
    /// that count has reached UltimateMaxInventory.
    /// </summary>
    int FindFreeInventorySlot() {
        int i = 0;
        for (; i < GetInventoryCount(); ++i) {
            if (!IsValid(i)) {
                return i;
            }
        }

        // With a stored count of 3 and all three slots valid, this returns 3 as long as
        // UltimateMaxInventory is larger.
        return i < Profile.UltimateMaxInventory ? i : -1;
    }

    /// <summary>
    /// Returns the lowest non-negative guid not held by any valid slot up to UltimateMaxInventory.
    /// </summary>
    int FindFreeGuid() {
        int guid = 0;

        var guids = new List<int>();
        for (int invIndx = 0; invIndx < Profile.UltimateMaxInventory; ++invIndx) {
            if (IsValid(invIndx)) {
                guids.Add(GetValue<int>(guidKey, invIndx));
            }
        }

        while (guids.FindIndex(rhs => rhs == guid) != -1) {
            ++guid;
        }

        return guid;
    }

    /// <summary>
    /// A missing guid key reads as -1, so slots never written count as free.
    /// </summary>
    bool IsValid(int index) {
        if (GetValue<int>(guidKey, index) == InvalidGuid) {
            return false;
        }

        return true;
    }

    bool IsValidCar(int carIndex) {
        if (carIndex < 0 || carIndex >= 5) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// int and bool are stored with SetInt, bool as 1 or 0. Any other type only logs an error.
    /// </summary>
    void SetValue<T>(string key, int index, T val) {
        Type t = typeof(T);
        string keyStr = ConstructKey(key, index);

        if (t == typeof(int)) {
            PlayerPrefs.SetInt(keyStr, (int)(object)val);
        } else if (t == typeof(string)) {
            PlayerPrefs.SetString(keyStr, (string)(object)val);
        } else if (t == typeof(bool)) {
            PlayerPrefs.SetInt(keyStr, (bool)(object)val ? 1 : 0);
        } else {
            L.LogError("Invalid value type (" + t + ")");
        }
    }

    /// <summary>
    /// Missing keys give -1 for int, an empty string for string and false for bool. Other types log
    /// an error and return default(T).
    /// </summary>
    T GetValue<T>(string key, int index) {
        Type t = typeof(T);
        string keyStr = ConstructKey(key, index);

        if (t == typeof(int)) {
            return (T)(object)PlayerPrefs.GetInt(keyStr, -1);
        } else if (t == typeof(string)) {
            return (T)(object)PlayerPrefs.GetString(keyStr, string.Empty);
        } else if (t == typeof(bool)) {
            return (T)(object)(PlayerPrefs.GetInt(keyStr, -1) == 1 ? true : false);
        }

        L.LogError("Invalid value type (" + t + ")");
        return default(T);
    }

    void SetCarSlot(int carIndex, ItemSlot slot, int guid) {
        PlayerPrefs.SetInt(ConstructSlotKey(carSlotKey, carIndex, slot), guid);
    }

    int GetCarSlot(int carIndex, ItemSlot slot) {
        return PlayerPrefs.GetInt(ConstructSlotKey(carSlotKey, carIndex, slot), InvalidGuid);
    }

    string ConstructKey(string key) {
        var str = key;

        if (!string.IsNullOrEmpty(uniqueName)) {
            str = string.Format(uniqueNameFormat, uniqueName, str);
        }

        return str;
    }

    string ConstructKey(string key, int index) {
        return ConstructKey(string.Format(key, index));
    }

    /// <summary>
    /// Uses the slot's enum name, so car index 2 gives "Car_2_" followed by that name. A named
    /// inventory gets the same prefix as in ConstructKey.
    /// </summary>
    string ConstructSlotKey(string carSlotKey, int cardIndex, ItemSlot slot) {
        var str = string.Format(carSlotKey, cardIndex, slot.ToString());

        if (!string.IsNullOrEmpty(uniqueName)) {
            str = string.Format(uniqueNameFormat, uniqueName, str);
        }

        return str;
    }

    void SetInventoryCount(int count) {
        PlayerPrefs.SetInt(ConstructKey(inventoryCountKey), count);
    }

    /// <summary>
    /// When the count key is missing, this counts the valid guids across UltimateMaxInventory and
    /// stores that number. It counts entries rather than the highest index plus one, so valid slots
    /// 0 and 5 give 2.
    /// </summary>
    int GetInventoryCount() {
        int strIndx = PlayerPrefs.GetInt(ConstructKey(inventoryCountKey), -1);

        if (strIndx == -1) {
            // Calculate
            strIndx = 0;

            for (int i = 0; i < Profile.UltimateMaxInventory; ++i) {
                if (!IsValid(i)) {
                    continue;
                }

                int guid = GetValue<int>(guidKey, i);

                if (guid == InvalidGuid) {
                    continue;
                }

                ++strIndx;
            }

            SetInventoryCount(strIndx);
        }

        return strIndx;
    }
}
