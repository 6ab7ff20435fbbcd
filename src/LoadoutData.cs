/*
 * Holds loadout offer settings on a Unity component: per-tier rarity mappings and per-slot loot
 * tables, pricing and tolerance values, and banner text overrides keyed by collectible name. The
 * tier lookups check the tier against both `tiers` and the `offersByTier` length, and fall back to
 * Common or null when either check fails. The static helpers return the card in a slot of the
 * current car, or a placeholder card named after the slot when that slot is empty.
 */
using System;
using UnityEngine;

public class LoadoutData : MonoBehaviour
{
    [Serializable]
    public class OffersByTier
    {
        /// <summary>
        /// Sized to the number of Rarity values and indexed by the rarity cast to int.
        /// </summary>
        public Rarity[] offers = new Rarity[Enum.GetValues(typeof(Rarity)).Length];

        /// <summary>
        /// One loot table per ItemSlot value, indexed by the slot cast to int.
        /// </summary>
        public LootTable[] slotLootTables = new LootTable[Enum.GetValues(typeof(ItemSlot)).Length];
    }

    [Serializable]
    public class BannerOverride
    {
        public string collectibleName = string.Empty;

        public LocalizedString overrideText = new LocalizedString();

        public bool showGearScore;

        public bool showRarity;
    }

    public int tiers;

    public int sameRarityPriceIncrease;

    public int sameRarityPriceIncrease_SC;

    public int gearScoreTolerance_ReloadRevive;

    public int gearScoreTolerance_Loadout;

    public bool ignoreTolerance_Loadout;

    public bool ignoreTolerance_ReloadRevive;

    public int[] offerMinutes = new int[0];

    public bool[] offerRollover = new bool[0];

    public OffersByTier[] offersByTier = new OffersByTier[0];

    public Rarity lastResortRarity;

    public BannerOverride[] bannerOverrides = new BannerOverride[0];

    public LocalizedString defaultBannerText;

    public Rarity OfferTableEntry(Rarity rarity, int tier)
    {
        // Both limits apply. For example, with tiers 3 and only two entries, tier 2 returns
        // Common.
        if (tier < 0 || tier >= tiers || tier >= offersByTier.Length) return Rarity.Common;
        int idx = (int)rarity;
        // Rarity indices of 5 and above map to Common, even when the array has more entries.
        return (idx < 0 || idx >= 5 || idx >= offersByTier[tier].offers.Length) ? Rarity.Common : offersByTier[tier].offers[idx];
    }

    public LootTable OfferTableLoot(ItemSlot slot, int tier)
    {
        if (tier < 0 || tier >= tiers || tier >= offersByTier.Length || (int)slot >= 5) return null;
        return offersByTier[tier].slotLootTables[(int)slot];
    }

    public string BannerOverrideEntry(string collectibleName)
    {
        // FindIndex returns the first exact name match, or -1 when there is none.
        int overrideIndex = Array.FindIndex(bannerOverrides, (BannerOverride bo) => bo.collectibleName == collectibleName);
        if (overrideIndex >= 0 && overrideIndex < bannerOverrides.Length)
        {
            BannerOverride bannerOverride = bannerOverrides[overrideIndex];
            // Gear score takes precedence over rarity. The result looks like "label: 120".
            if (bannerOverride.showGearScore)
            {
                int gearScore = new Inventory.Card(collectibleName, Inventory.InvalidGuid).GearScore;
                string str = BriteviaCore.FindString("String_PWR");
                return string.Format("{0}: {1}", str, gearScore);
            }

            // If showRarity is set but no collectible data is found, the method returns an empty
            // string, not the default text.
            if (bannerOverride.showRarity)
            {
                CollectibleData collectibleData = GameData.Find<CollectibleData>(collectibleName);
                if (collectibleData != null)
                {
                    string text = "ItemCard_Rarity_" + collectibleData.rarity;
                    return BriteviaCore.FindString(text, true);
                }
            }
            else
            {
                // Custom text wins. An empty or missing override falls back to the shared default
                // banner.
                if (!string.IsNullOrEmpty((string)bannerOverride.overrideText)) return (string)bannerOverride.overrideText;
                return (string)defaultBannerText;
            }
        }

        return string.Empty;
    }

    public static Inventory.Card GetEquippedCard(ItemSlot slot)
    {
        Inventory.Card card = null;
        ItemSlot itemSlot = slot;

        // For the Car slot, the card is the current car itself, not an item equipped on it.
        if (itemSlot == ItemSlot.Car)
        {
            card = Profile.Inventory.GetCarAt(Profile.CurrentCar);
        }
        else
        {
            card = Profile.Inventory.GetEquippedItem(Profile.CurrentCar, slot);
        }

        if (card == null)
        {
            card = CreateEmptySlotCard(slot);
        }

        return card;
    }

    public static Inventory.Card CreateEmptySlotCard(ItemSlot slot)
    {
        // The placeholder uses the slot's enum name as the collectible name, together with the
        // invalid guid.
        return new Inventory.Card(slot.ToString(), Inventory.InvalidGuid);
    }
}
