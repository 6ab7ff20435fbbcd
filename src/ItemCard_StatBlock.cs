/*
 * Builds and fills a card's stat rows from static lookup tables. The static constructor registers,
 * for each back card face, an ordered list of stat names to display and a value and comparison
 * function for each stat name. SetCardData picks the face for the card, and CreateStatObjects
 * rebuilds one labelled row per listed stat only when the face changes. Each row then gets its
 * number from the value function and an equal, better or worse icon from the comparison function.
 * Comparisons read the player's current car and equipped items through Profile. Treasure cards
 * skip rows and show flavor text instead.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ItemCard_StatBlock : MonoBehaviour {
    public BriteviaText     textAnchor;
    public BriteviaText     numberAnchor;

    public Texture2D    compareEqualTexture;
    public Texture2D    compareBetterTexture;
    public Texture2D    compareWorseTexture;

    /// <summary>
    /// Vertical distance between stat rows. Each row sits this far below the previous one.
    /// </summary>
    public float        statSpacing = 60.0f;

    private List<ItemCard_Stat> stats = new List<ItemCard_Stat>();

    private Action<ItemCard_Stat> setComparisonIcon;

    /// <summary>
    /// One dictionary per CardFace, indexed by the enum's int value, mapping a stat name to its
    /// value and comparison functions.
    /// </summary>
    private static Dictionary<string, StatFunctions>[] statConversions;
    /// <summary>
    /// Keyed by the CardFace enum name, not the enum value. The order of each list is the order in
    /// which rows are created.
    /// </summary>
    private static Dictionary<string, List<string>> statsByType;

    /// <summary>
    /// The face whose rows currently exist. CreateStatObjects compares against it to skip
    /// rebuilding.
    /// </summary>
    private ItemCard.CardFace cardFace;

    private List<string>    statistics;
    private GameObject      statParent;

    public ItemCard_StatBlock() {

    }

    /// <summary>
    /// Comparison functions return the current value minus the card's value. Zero means equal,
    /// positive means the card is worse, negative means the card is better.
    /// </summary>
    private delegate int ValueFunction(Inventory.Card card);
    private delegate int ComparisonFunction(Inventory.Card card);

    private struct StatFunctions {
        public ValueFunction value;
        public ComparisonFunction comparison;
    }

    /// <summary>
    /// Runs once before the class is first used, so both tables are complete before any SetCardData
    /// call reads them.
    /// </summary>
    static ItemCard_StatBlock() {
        statConversions = new Dictionary<string, StatFunctions>[Enum.GetNames(typeof(ItemCard.CardFace)).Length];
        statsByType = new Dictionary<string, List<string>>();

        for (int i = 0; i < statConversions.Length; i++) {
            statConversions[i] = new Dictionary<string, StatFunctions>();
        }

        string[]  types = Enum.GetNames(typeof(ItemCard.CardFace));

        List<string> carCategory = new List<string>();

        carCategory.Add("Speed");
        carCategory.Add("Handling");
        carCategory.Add("Armor");
        carCategory.Add("Slots");

        statsByType.Add(types[(int)ItemCard.CardFace.Back_Car], carCategory);

        List<string> armorCategory = new List<string>();

        armorCategory.Add("Damage");
        armorCategory.Add("Toughness");
        armorCategory.Add("Weight");

        statsByType.Add(types[(int)ItemCard.CardFace.Back_Armor], armorCategory);

        List<string> weaponCategory = new List<string>();

        weaponCategory.Add("Cooldown");
        weaponCategory.Add("Damage");
        weaponCategory.Add("Rate of Fire");

        // Only these three weapon stats get rows. The other weapon functions registered below are
        // looked up only if a row with their name exists.
        statsByType.Add(types[(int)ItemCard.CardFace.Back_Weapon], weaponCategory);

        List<string> treasureCategory = new List<string>();

        treasureCategory.Add("Value");

        statsByType.Add(types[(int)ItemCard.CardFace.Back_Treasure], treasureCategory);

        AddStatFunctions(ItemCard.CardFace.Back_Car, "Speed",    new ValueFunction(SpeedValue),     new ComparisonFunction(SpeedComparison));
        AddStatFunctions(ItemCard.CardFace.Back_Car, "Handling", new ValueFunction(HandlingValue),  new ComparisonFunction(HandlingComparison));
        AddStatFunctions(ItemCard.CardFace.Back_Car, "Armor",    new ValueFunction(ArmorValue),     new ComparisonFunction(ArmorComparison));
        AddStatFunctions(ItemCard.CardFace.Back_Car, "Slots",    new ValueFunction(SlotsValue),     new ComparisonFunction(SlotsComparison));

        AddStatFunctions(ItemCard.CardFace.Back_Armor, "Damage",      new ValueFunction(DamageValue),      new ComparisonFunction(DamageComparison));
        AddStatFunctions(ItemCard.CardFace.Back_Armor, "Toughness",   new ValueFunction(ToughnessValue),   new ComparisonFunction(ToughnessComparison));
        AddStatFunctions(ItemCard.CardFace.Back_Armor, "Weight",      new ValueFunction(WeightValue),      new ComparisonFunction(WeightComparison));

        AddStatFunctions(ItemCard.CardFace.Back_Weapon, "Accuracy",      new ValueFunction(AccuracyValue),    new ComparisonFunction(AccuracyComparison));
        AddStatFunctions(ItemCard.CardFace.Back_Weapon, "Area",          new ValueFunction(AreaValue),        new ComparisonFunction(AreaComparison));
        AddStatFunctions(ItemCard.CardFace.Back_Weapon, "Cooldown",      new ValueFunction(CooldownValue),    new ComparisonFunction(CooldownComparison));
        AddStatFunctions(ItemCard.CardFace.Back_Weapon, "Damage",        new ValueFunction(DamageValue),      new ComparisonFunction(DamageComparison));
        AddStatFunctions(ItemCard.CardFace.Back_Weapon, "Range",         new ValueFunction(RangeValue),       new ComparisonFunction(RangeComparison));
        AddStatFunctions(ItemCard.CardFace.Back_Weapon, "Rate of Fire",  new ValueFunction(RateOfFireValue),  new ComparisonFunction(RateOfFireComparison));
        AddStatFunctions(ItemCard.CardFace.Back_Weapon, "Speed",         new ValueFunction(WeaponSpeedValue), new ComparisonFunction(WeaponSpeedComparison));
        AddStatFunctions(ItemCard.CardFace.Back_Weapon, "Splash",        new ValueFunction(SplashValue),      new ComparisonFunction(SplashComparison));
        AddStatFunctions(ItemCard.CardFace.Back_Weapon, "Spread",        new ValueFunction(SpreadValue),      new ComparisonFunction(SpreadComparison));

        // Treasure registers no comparison. SetComparisonIcon treats a null comparison as equal
        // and hides the icon.
        AddStatFunctions(ItemCard.CardFace.Back_Treasure, "Value",    new ValueFunction(TreasureValue),    null);
    }

    private static int SpeedValue(Inventory.Card card) {
        return (int)(GameData.Find<CarData>(card.Name).SpeedScore(card.Level) * GameData.GenericGameData.CarScore_SpeedDisplayModifier);
    }

    /// <summary>
    /// Compares against the car at Profile.CurrentCar. If the current speed is 120 and this card's
    /// speed is 150, the result is -30, which shows the better icon. With no current car, the
    /// result is 0.
    /// </summary>
    private static int SpeedComparison(Inventory.Card card) {
        Inventory.Card currentCar = Profile.Inventory.GetCarAt(Profile.CurrentCar);

        if (currentCar == null) {
            return 0;
        }

        int currentSpeed    = SpeedValue(currentCar);
        int carSpeed        = SpeedValue(card);

        return currentSpeed - carSpeed;
    }

    private static int HandlingValue(Inventory.Card card) {
        return (int)(GameData.Find<CarData>(card.Name).HandlingScore(card.Level) * GameData.GenericGameData.CarScore_HandlingDisplayModifier);
    }

    private static int HandlingComparison(Inventory.Card card) {
        Inventory.Card currentCar = Profile.Inventory.GetCarAt(Profile.CurrentCar);

        if (currentCar == null) {
            return 0;
        }

        int currentSpeed    = HandlingValue(currentCar);
        int carSpeed        = HandlingValue(card);

        return currentSpeed - carSpeed;
    }

    private static int ArmorValue(Inventory.Card card) {
        return (int)(GameData.Find<CarData>(card.Name).ArmorScore(card.Level) * GameData.GenericGameData.CarScore_ArmorDisplayModifier);
    }

    private static int ArmorComparison(Inventory.Card card) {
        Inventory.Card currentCar = Profile.Inventory.GetCarAt(Profile.CurrentCar);

        if (currentCar == null) {
            return 0;
        }

        int currentSpeed    = ArmorValue(currentCar);
        int carSpeed        = ArmorValue(card);

        return currentSpeed - carSpeed;
    }

    private static int SlotsValue(Inventory.Card card) {
        return GameData.Find<CarData>(card.Name).SlotCount(card.Level);
    }

    private static int SlotsComparison(Inventory.Card card) {
        Inventory.Card currentCar = Profile.Inventory.GetCarAt(Profile.CurrentCar);

        if (currentCar == null) {
            return 0;
        }

        int currentSpeed    = GameData.Find<CarData>(currentCar.Name).SlotCount(currentCar.Level);
        int carSpeed        = SlotsValue(card);

        return currentSpeed - carSpeed;
    }

    private static int ToughnessValue(Inventory.Card card) {
        return GetTunableValue<ItemData>(card, id => id.AccuracyPercent);
    }

    private static int ToughnessComparison(Inventory.Card card) {
        return GetTunableComparison<ItemData>(card, id => id.AccuracyPercent);
    }

    private static int WeightValue(Inventory.Card card) {
        return GetTunableValue<ItemData>(card, id => id.AccuracyPercent);
    }

    private static int WeightComparison(Inventory.Card card) {
        return GetTunableComparison<ItemData>(card, id => id.AccuracyPercent);
    }

    private static int AccuracyValue(Inventory.Card card) {
        return GetTunableValue<ItemData>(card, id => id.AccuracyPercent);
    }

    private static int AccuracyComparison(Inventory.Card card) {
        return GetTunableComparison<ItemData>(card, id => id.AccuracyPercent);
    }

    private static int AreaValue(Inventory.Card card) {
        return GetTunableValue<ItemData>(card, id => id.SpreadAngle);
    }

    private static int AreaComparison(Inventory.Card card) {
        return GetTunableComparison<ItemData>(card, id => id.SpreadAngle);
    }

    private static int CooldownValue(Inventory.Card card) {
        return GetTunableValue<ItemData>(card, id => id.CoolDownTime);
    }

    private static int CooldownComparison(Inventory.Card card) {
        return GetTunableComparison<ItemData>(card, id => id.CoolDownTime);
    }

    private static int DamageValue(Inventory.Card card) {
        return GetTunableValue<ItemData>(card, id => id.Damage);
    }

    private static int DamageComparison(Inventory.Card card) {
        return GetTunableComparison<ItemData>(card, id => id.Damage);
    }

    private static int RangeValue(Inventory.Card card) {
        return GetTunableValue<ItemData>(card, id => id.ShootRange);
    }

    private static int RangeComparison(Inventory.Card card) {
        return GetTunableComparison<ItemData>(card, id => id.ShootRange);
    }

    private static int RateOfFireValue(Inventory.Card card) {
        return GetTunableValue<ItemData>(card, id => id.FireRate);
    }

    private static int RateOfFireComparison(Inventory.Card card) {
        return GetTunableComparison<ItemData>(card, id => id.FireRate);
    }

    private static int WeaponSpeedValue(Inventory.Card card) {
        return GetTunableValue<ItemData>(card, id => id.ShootSpeed);
    }

    private static int WeaponSpeedComparison(Inventory.Card card) {
        return GetTunableComparison<ItemData>(card, id => id.ShootSpeed);
    }

    private static int SplashValue(Inventory.Card card) {
        return GetTunableValue<ItemData>(card, id => id.SplashRadius);
    }

    private static int SplashComparison(Inventory.Card card) {
        return GetTunableComparison<ItemData>(card, id => id.SplashRadius);
    }

    private static int SpreadValue(Inventory.Card card) {
        return GetTunableValue<ItemData>(card, id => id.SpreadAngle);
    }

    private static int SpreadComparison(Inventory.Card card) {
        return GetTunableComparison<ItemData>(card, id => id.SpreadAngle);
    }

    private static int TreasureValue(Inventory.Card card) {
        return card.GetData<TreasureData>().currencyValue;
    }

    /// <summary>
    /// Reads one Tunable from the card's data, calls Evaluate with 1, the card's MaxLevel, the
    /// card's Level and 0, and truncates the float to int. A missing Tunable yields 0.
    /// </summary>
    private static int GetTunableValue<T>(Inventory.Card card, Func<T, Tunable> getTunable) where T : CollectibleData {
        Tunable tunable = getTunable(card.GetData<T>());

        if (tunable == null) {
            return 0;
        }

        return (int)tunable.Evaluate(1, card.MaxLevel, card.Level, 0.0f);
    }

    /// <summary>
    /// For a car card, the baseline is the current car's Tunable. For an item card, the baseline is
    /// the item equipped in the same slot on the current car. The result is the baseline minus the
    /// card's value, and any other card kind uses 0 as the baseline.
    /// </summary>
    private static int GetTunableComparison<T>(Inventory.Card card, Func<T, Tunable> getTunable) where T : CollectibleData {
        Inventory.Card currentCar = Profile.Inventory.GetCarAt(Profile.CurrentCar);

        if (currentCar == null) {
            return 0;
        }

        int tunable = 0;

        if (card.IsCar) {
            tunable = GetTunableValue(currentCar, getTunable);
        }
        else if (card.IsItem) {
            Inventory.Card equippedItem = Profile.Inventory.GetEquippedItem(Profile.CurrentCar, card.ItemSlot);

            // With nothing equipped, the baseline is 0. Any positive stat on the card then
            // compares as better.
            if (equippedItem == null) {
                tunable = 0;
            }
            else {
                tunable = GetTunableValue(equippedItem, getTunable);
            }
        }

        int cardValue = GetTunableValue(card, getTunable);

        return tunable - cardValue;
    }

    public void SetCardData(Inventory.Card card) {
        SetCardData(card, true);
    }

    /// <summary>
    /// The card overload of this method reads the card's own level through the value functions. The
    /// CollectibleData overload below wraps the data in a temporary card instead.
    /// </summary>
    public void SetCardData(Inventory.Card card, bool showComparison) {
        // Treasure shows flavor text through textAnchor and hides the number. It also destroys any
        // existing rows so that none from a previous card remain.
        if (card.IsTreasure) {
            textAnchor.SetLocText(card.CardData.flavorText, card.CardData.flavorTextLocalized);
            numberAnchor.SetVisible(false, false);

            stats.Clear();

            if (statParent != null) {
                Destroy(statParent);
                statParent = null;
            }
            
            return;
        }

        // Rows are rebuilt only if the back face differs from the last one, and values and icons
        // are refreshed on every call.
        CreateStatObjects(ItemCard.GetBackCardFace(card.CollectibleData));

        foreach (ItemCard_Stat stat in stats) {
            stat.numberText.Text = GetValue(card, stat).ToString();

            SetComparisonIcon(card, stat, showComparison);
        }
    }

    public void SetCardData(CollectibleData collectibleData) {
        SetCardData(collectibleData, true);
    }

    /// <summary>
    /// Unlike the card path, the treasure case here leaves existing rows and stats in place.
    /// </summary>
    public void SetCardData(CollectibleData collectibleData, bool showComparison) {
        if (collectibleData as TreasureData != null) {
            textAnchor.SetLocText(collectibleData.flavorText, collectibleData.flavorTextLocalized);
            numberAnchor.SetVisible(false, false);

            return;
        }

        CreateStatObjects(ItemCard.GetBackCardFace(collectibleData));

        foreach (ItemCard_Stat stat in stats) {
            stat.numberText.Text = GetValue(collectibleData, stat).ToString();

            SetComparisonIcon(collectibleData, stat, showComparison);
        }
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate name within one face, so each stat name is registered
    /// once per face.
    /// </summary>
    private static void AddStatFunctions(ItemCard.CardFace card, string name, ValueFunction value, ComparisonFunction comparison) {
        StatFunctions    statFunctions;

        statFunctions         = new StatFunctions();
        statFunctions.value   = value;
        statFunctions.comparison = comparison;

        statConversions[(int)card].Add(name, statFunctions);
    }

    private void CreateStatObjects(ItemCard.CardFace cardFace) {
        // Same face as last time means the existing rows already match, so they are reused and
        // only their values change.
        if (this.cardFace == cardFace) {
            return;
        }

        this.cardFace = cardFace;

        this.stats.Clear();

        if (statParent != null) {
            Destroy(statParent);
            statParent = null;
        }


        // Converts the face to its enum name because statsByType is keyed by name. A face with no
        // registered list makes the indexer throw.
        string type = Enum.GetNames(typeof(ItemCard.CardFace))[(int)cardFace];

        if (statsByType[type].Count > 0) {
            // A fresh parent holds all rows, so destroying it on the next rebuild removes every
            // row at once.
            statParent = new GameObject("stat_parent");
            statParent.AddComponent<BriteviaWidget>();
            statParent.transform.parent         = transform;
            statParent.transform.localPosition  = Vector3.zero;
            statParent.transform.localScale     = Vector3.one;
    
            foreach (string stat in statsByType[type]) {
                // The object name "stat_" plus the stat name is what GetStatName later turns back
                // into the lookup key.
                GameObject statParentObject = new GameObject("stat_" + stat);
                statParentObject.AddComponent<BriteviaWidget>();
                statParentObject.transform.parent         = statParent.transform;
                statParentObject.transform.localPosition  = Vector3.zero;
                statParentObject.transform.localScale     = Vector3.one;

                GameObject statName = new GameObject("stat_name");
                statName.transform.parent           = statParentObject.transform;
                statName.transform.localPosition    = Vector3.zero;
                statName.transform.localScale       = Vector3.one;

                GameObject statNumber = new GameObject("stat_number");
                statNumber.transform.parent           = statParentObject.transform;
                statNumber.transform.localPosition    = Vector3.zero;
                statNumber.transform.localScale       = Vector3.one;

                ItemCard_Stat newStat = statParentObject.AddComponent<ItemCard_Stat>();

                newStat.labelText       = statName.AddComponent<BriteviaText>();
                newStat.numberText      = statNumber.AddComponent<BriteviaText>();

                // The hidden anchors act as templates, so the new label and number texts copy
                // their font, size and alignment.
                CopyTextProperties(textAnchor, newStat.labelText);
                CopyTextProperties(numberAnchor, newStat.numberText);

                // Spaces become underscores in the localization key. For example, "Rate of Fire"
                // looks up "ItemCard_Stat_Rate_of_Fire".
                string key = "ItemCard_Stat_"+stat.Replace(' ', '_');
                string locString = BriteviaCore.FindString(key, true);

                newStat.labelText.Text = locString;

                // Matches each new row's active state to this object's, so rows built while the
                // card is inactive stay inactive.
                statParentObject.SetActiveRecursively(gameObject.active);

                stats.Add(newStat);
            }

            if (stats.Count == 0) {
                return;
            }

            // Orders rows by world y, with the difference truncated to int, before they are
            // repositioned below.
            stats.Sort(delegate(ItemCard_Stat lhs, ItemCard_Stat rhs) {return (int)(lhs.transform.position.y - rhs.transform.position.y); });

            Vector3 textAnchorPosition = textAnchor.transform.localPosition;
            Vector3 numberAnchorPosition = numberAnchor.transform.localPosition;

            // Each row starts at the anchor positions and steps down by statSpacing. With spacing
            // 60, the three weapon rows sit at the anchor y, then 60 below it, then 120 below it.
            foreach (ItemCard_Stat stat in stats) {
                stat.labelText.transform.localPosition = textAnchorPosition;
                stat.numberText.transform.localPosition = numberAnchorPosition;

                textAnchorPosition.y -= statSpacing;
                numberAnchorPosition.y -= statSpacing;
            }
        }

        // The anchors only supply position and style, so they are hidden once rows exist or after
        // an empty list.
        textAnchor.Visible = false;
        numberAnchor.Visible = false;
    }

    /// <summary>
    /// Drops the 5-character prefix and restores spaces. For example, "stat_Rate of Fire" becomes
    /// "Rate of Fire", which is the key into statConversions.
    /// </summary>
    private string GetStatName(ItemCard_Stat stat) {
        // Strip stat_
        return stat.name.Substring(5).Replace('_', ' ');
    }

    private int GetValue(CollectibleData collectibleData, ItemCard_Stat stat) {
        // Wraps the data in a temporary card with InvalidGuid so the same card-based value
        // functions can be used.
        return GetValue(new Inventory.Card(collectibleData.name, Inventory.InvalidGuid), stat);
    }

    private int GetValue(Inventory.Card card, ItemCard_Stat stat) {
        if (card == null) {
            return 0;
        }

        // The face is derived from the card's own data rather than the cached cardFace, so a stat
        // missing for that face returns 0 instead of throwing.
        CollectibleData collectibleData = GameData.Find<CollectibleData>(card.Name);

        if (collectibleData == null) {
            return 0;
        }

        ItemCard.CardFace backCard = ItemCard.GetBackCardFace(collectibleData);

        Dictionary<string, StatFunctions> statFuncs = statConversions[(int)backCard];

        string statName = GetStatName(stat);

        StatFunctions statFunc;

        // Both an unknown stat name and a registered null value function give 0.
        if (!statFuncs.TryGetValue(statName, out statFunc) || statFunc.value == null) {
            return 0;
        }

        return statFunc.value(card);
    }

    private void SetComparisonIcon(CollectibleData collectibleData, ItemCard_Stat stat, bool showComparison) {
        Inventory.Card card = new Inventory.Card(collectibleData.name, Inventory.InvalidGuid);

        SetComparisonIcon(card, stat, showComparison);
    }

    /// <summary>
    /// Rows without a comparison icon are left alone. When showComparison is false, the icon is
    /// hidden and no comparison runs.
    /// </summary>
    private void SetComparisonIcon(Inventory.Card card, ItemCard_Stat stat, bool showComparison) {
        if (stat.comparisonIcon == null) {
            return;
        }

        stat.comparisonIcon.Visible = showComparison;

        if (!showComparison) {
            return;
        }

        CollectibleData collectibleData = GameData.Find<CollectibleData>(card.Name);

        ItemCard.CardFace backCard          = ItemCard.GetBackCardFace(collectibleData);

        // The indexer throws if this stat name was not registered for the card's face, unlike the
        // TryGetValue lookup in GetValue.
        StatFunctions statFunctions = statConversions[(int)backCard][GetStatName(stat)];

        // No comparison function, as with treasure Value, hides the icon and sets the equal
        // texture.
        if (statFunctions.comparison == null) {
            stat.comparisonIcon.Visible = false;

            Debug.LogWarning("Invalid statFunction.comparison, using equal comparison");

            stat.comparisonIcon.Texture  = compareEqualTexture;

            return;
        }

        int comparison      = statFunctions.comparison(card);

        // A positive result means the current car or equipped item has more of this stat than the
        // card does, so the card is shown as worse.
        if (comparison == 0) {
            stat.comparisonIcon.Texture  = compareEqualTexture;
        }
        else if (comparison > 0) {
            stat.comparisonIcon.Texture  = compareWorseTexture;
        }
        else {
            stat.comparisonIcon.Texture  = compareBetterTexture;
        }
    }

    /// <summary>
    /// Copies only formatting. Text content and position are set separately by the caller.
    /// </summary>
    private void CopyTextProperties(BriteviaText source, BriteviaText target) {
        target.Localize                 = source.Localize;
        target.GlyphScale               = source.GlyphScale;
        target.FontName                 = source.FontName;
        target.Size                     = source.Size;
        target.Justification     = source.Justification;
        target.HorizontalAnchor  = source.HorizontalAnchor;
        target.VerticalAnchor    = source.VerticalAnchor;
    }
}
