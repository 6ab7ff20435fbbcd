/*
 * Keeps a static table of loadout offers, one row per item slot and one entry per tier, and saves
 * each offer to PlayerPrefs under keys built from slot name and tier, with expirations kept as
 * Profile timestamps. LoadSaleData fills the table from saved data and rerolls a slot whose saved
 * offers are missing or fail validation. RegisterView and UpdateView restart expirations and
 * reroll expired or out-of-range offers. New offers come from a loot-table override, else from
 * card recommendations filtered by rarity and gear score, else from looser last-resort searches.
 * They are then sorted and repriced so that each later tier in a currency costs more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Provides sale information for loadout items.
/// </summary>
public class LoadoutSale
{
	public static int Tiers { get { return GameData.LoadoutData.tiers; } }

	public ItemSlot ItemSlot { get; private set; }
	public int Tier { get; private set; }
	public StoreData.Currency Currency { get; private set; }
	public int Price { get; private set; }
	public CollectibleData CollectibleData { get; private set; }
	public DateTime? Expiration { get; private set; }
	public bool Purchased { get; private set; }
	/// <summary>
	/// An offer stops being available once it is purchased or its expiration has passed. A null
	/// expiration counts as never expiring.
	/// </summary>
	public bool Available
	{
		get
		{
			if(Purchased)
				return false;

			if(Expiration != null)
			{
				if(Expiration.Value < DateTime.Now)
					return false;
			}

			return true;
		}
	}

	/// <summary>
	/// Fields follow the s_*Index order that UpdateFromPurchaseData reads back. For example, slot
	/// value 0, tier 1, Hard, price 50 and card X give "Sale:Car:1:Hard:50:X". A null card still
	/// yields six fields, with an empty last one.
	/// </summary>
	public string PurchaseData
	{
		get
		{
			string cardName = string.Empty;
			if(CollectibleData != null)
				cardName = CollectibleData.name;
			return string.Format(s_purchaseDataFormat, s_signifier, SlotToName(ItemSlot), Tier.ToString(), Currency.ToString(), Price.ToString(), cardName);
		}
	}

	/// <summary>
	/// Positions of the fields in the colon-split purchase string. Position 0 holds s_signifier.
	/// </summary>
	static readonly int s_slotIndex = 1;
	static readonly int s_tierIndex = 2;
	static readonly int s_currencyIndex = 3;
	static readonly int s_priceIndex = 4;
	static readonly int s_nameIndex = 5;
	static readonly string s_signifier = "Sale";
	static readonly string s_purchaseDataFormat = "{0}:{1}:{2}:{3}:{4}:{5}";
	/// <summary>
	/// The parsers ignore any string that does not split into exactly this many parts, so a card
	/// name containing ':' is not parsed.
	/// </summary>
	static readonly int s_purchaseDataLength = 6;
	/// <summary>
	/// Same pattern as the purchase-data key. This one is passed only to Profile timestamp calls,
	/// the other only to PlayerPrefs.
	/// </summary>
	static readonly string s_timestampKey = "Loadout_Sale:{0}:{1}";
	static readonly string s_purchaseDataKey = "Loadout_Sale:{0}:{1}";
	static readonly string s_purchaseCompletedKey = "Loadout_Sale_Purchased:{0}:{1}";

	/// <summary>
	/// Indexed by (int)slot. A row stays null until LoadSaleData or ResetSaleData fills it, and
	/// rows for slot values of 5 or more are never filled. A filled row holds Tiers entries, or
	/// none when no card was equipped or sales were disallowed, and may contain null gaps.
	/// </summary>
	static LoadoutSale[][] s_saleData = new LoadoutSale[System.Enum.GetValues(typeof(ItemSlot)).Length][];
	/// <summary>
	/// Requires a slot value from 0 to 4, a tier below Tiers, a card, and Hard or Soft currency. A
	/// string that failed to parse leaves CollectibleData null and so fails here.
	/// </summary>
	public bool IsValid { get {
			if((int)ItemSlot < 0 || (int)ItemSlot >= 5 || Tier < 0 || Tier >= Tiers || CollectibleData == null)
				return false;
			if(Currency == StoreData.Currency.Hard || Currency == StoreData.Currency.Soft)
				return true;
			return false;
	}}

	/// <summary>
	/// Fields stay at their defaults if the string does not have six parts. int.Parse throws on a
	/// non-numeric tier or price.
	/// </summary>
	LoadoutSale(string purchaseData)
	{
		UpdateFromPurchaseData(purchaseData);
	}

	/// <summary>
	/// When the slot, tier or card fails IsDataValid, every field keeps its default, and the null
	/// card then makes IsValid false. Price and currency are not checked.
	/// </summary>
	LoadoutSale(ItemSlot slot, int tier, StoreData.Currency currency, int price, CollectibleData collectibleData)
	{
		if(!IsDataValid(slot, tier, price, collectibleData))
			return;

		ItemSlot = slot;
		Tier = tier;
		Currency = currency;
		Price = price;
		CollectibleData = collectibleData;
		Expiration = null;
		Purchased = false;
	}

	/// <summary>
	/// Rebuilds a saved offer from three stores: the expiration from Profile, the fields from the
	/// PlayerPrefs string, and the purchased flag from a PlayerPrefs int. Slot and tier end up as
	/// parsed from the stored string.
	/// </summary>
	LoadoutSale(ItemSlot slot, int tier)
	{
		if(!IsDataValid(slot, tier))
			return;

		string timestampKey = CreateTimestampKey(slot, tier);
		if(string.IsNullOrEmpty(timestampKey))
			return;
		Expiration = Profile.GetTimestamp(timestampKey);

		string purchaseDataKey = CreatePurchaseDataKey(slot, tier);
		if(string.IsNullOrEmpty(purchaseDataKey))
			return;
		string purchaseData = PlayerPrefs.GetString(purchaseDataKey, string.Empty);
		UpdateFromPurchaseData(purchaseData);

		string purchaseCompletedKey = CreatePurchaseCompletedKey(slot, tier);
		if(string.IsNullOrEmpty(purchaseCompletedKey))
			return;
		Purchased = PlayerPrefs.GetInt(purchaseCompletedKey, 0) != 0;
	}

	public static void LoadSaleData()
	{
		ItemSlot[] slots = (ItemSlot[])System.Enum.GetValues(typeof(ItemSlot));
		for(int s = 0; s < slots.Length; ++s)
		{
			ItemSlot slot = slots[s];
			if(!IsDataValid(slot))
				continue;

			// Set once a saved tier loads validly. An invalid saved tier clears it and stops the
			// scan, so that slot is rerolled in full, as is a slot with no saved tiers.
			bool foundData = false;
			s_saleData[s] = new LoadoutSale[Tiers];
			for(int i = 0; i < Tiers; ++i)
			{
				string purchaseDataKey = CreatePurchaseDataKey(slot, i);
				// Tiers with no saved key stay null in the freshly allocated row.
				if(PlayerPrefs.HasKey(purchaseDataKey))
				{
					LoadoutSale sale = new LoadoutSale(slot, i);
					if(sale.IsValid)
					{
						foundData = true;
						s_saleData[s][i] = new LoadoutSale(slot, i);
					}
					else
					{
						foundData = false;
						break;
					}
				}
			}

			if(!foundData)
				ResetSaleData(slot);
		}
		PlayerPrefs.Save();
	}

	public static void RegisterView(ItemSlot slot)
	{
		bool needsSave = false;

		int slotIdx = (int)slot;
		if(!IsDataValid(slot) || s_saleData.GetLength(0) <= slotIdx)
			return;

		// UpdateView may reroll the slot first, so the loop below restarts timers on the new
		// offers.
		if(UpdateView(slot))
			needsSave = true;

		// reset timeouts
		foreach(LoadoutSale sale in s_saleData[slotIdx])
		{
			if(sale == null || !IsDataValid(slot, sale.Tier))
				continue;

			int offerMinutes = GameData.LoadoutData.offerMinutes[sale.Tier];

			bool reset = false;
			// The timer restarts when the expiration is missing, equals DateTime.MinValue, or lies
			// more than one window ahead. For example, with offerMinutes 60, an expiration 90
			// minutes ahead is pulled back to 60 minutes from now, while one 30 minutes ahead is
			// kept.
			if(sale.Expiration == null)
				reset = true;
			else if(sale.Expiration.Value == DateTime.MinValue)
				reset = true;
			else if(DateTime.Now + new TimeSpan(0, offerMinutes, 0) < sale.Expiration.Value)
				reset = true;

			if(reset)
			{
				sale.Expiration = DateTime.Now + new TimeSpan(0, offerMinutes, 0);
				sale.Save();
				needsSave = true;
			}
		}

		if(needsSave)
			PlayerPrefs.Save();
	}

	public static bool UpdateView(ItemSlot slot)
	{
		if(!OnboardingData.AllowLoadoutSale)
			return false;

		int slotIdx = (int)slot;
		if(!IsDataValid(slot) || s_saleData.GetLength(0) <= slotIdx)
			return false;

		// An empty row, left when no card was equipped or sales were disallowed at build time,
		// gets a full reroll.
		if(s_saleData == null || s_saleData.Length < slotIdx || s_saleData[slotIdx].Length == 0)
		{
			ResetSaleData(slot);
			return true;
		}

		foreach(LoadoutSale sale in s_saleData[slotIdx])
		{
			if(sale == null)
				continue;

			int offerMinutes = GameData.LoadoutData.offerMinutes[sale.Tier];

			if(sale != null)
			{
				if(sale.Expiration != null)
				{
					// Any offer expiring more than one full window from now causes a reroll of the
					// whole slot, and true is returned at once.
					if(DateTime.Now + new TimeSpan(0, offerMinutes, 0) < sale.Expiration.Value)
					{
						// default configuration changed, so reroll
						ResetSaleData(slot);
						return true;
					}
				}
			}
		}

		bool needsInventoryRefresh = false;
		// Each expired tier is rerolled on its own. Each reroll re-sorts and re-tiers this same
		// row, so later indices in this loop may hold entries that moved.
		for(int j = 0; j < Tiers; ++j)
		{
			LoadoutSale sale = s_saleData[slotIdx][j];
			if(sale != null)
			{
				if(sale.Expiration != null)
				{
					if(DateTime.Now >= sale.Expiration.Value)
					{
						ResetSaleData(slot, j);
						needsInventoryRefresh = true;
						// don't break here, because we need to make sure we reset everything properly
					}
				}
			}
		}
		// True when at least one tier was rerolled.
		return needsInventoryRefresh;
	}

	public static void RegisterPurchase(string purchaseData)
	{
		// The parsed string is used only to find the slot and tier. Its price, currency and card
		// are not compared with the stored offer.
		LoadoutSale sale = new LoadoutSale(purchaseData);
		if(!IsDataValid(sale.ItemSlot, sale.Tier))
		{
			Debug.LogError("Invalid loadout purchase: " + purchaseData + " (invalid slot or tier)");
			return;
		}

		LoadoutSale[] a = GetSaleData(sale.ItemSlot);
		if(a == null || sale.Tier >= a.Length)
		{
			Debug.LogError("Invalid loadout purchase: " + purchaseData + " (invalid tier)");
			return;
		}

		LoadoutSale s = a[sale.Tier];
		if(s == null)
		{
			Debug.LogError("Invalid loadout purchase: " + purchaseData + " (s_saleData doesn't contain a sale)");
			return;
		}

		// Rollover tiers get a fresh offer at once instead of being marked purchased. A tier past
		// the end of offerRollover counts as not rolling over.
		if(sale.Tier < GameData.LoadoutData.offerRollover.Length && GameData.LoadoutData.offerRollover[sale.Tier])
			ResetSaleData(sale.ItemSlot, sale.Tier);
		else
		{
			// The saved flag makes IsPurchased skip this tier when the slot is rebuilt.
			s.Purchased = true;
			s.Save();
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Returns null when sales are disallowed or the slot value is 5 or more. Otherwise returns the
	/// row, which is null until LoadSaleData or a reroll fills it.
	/// </summary>
	public static LoadoutSale[] GetSaleData(ItemSlot slot)
	{
		if(!OnboardingData.AllowLoadoutSale)
			return null;

		if(!IsDataValid(slot))
			return null;
		return s_saleData[(int)slot];
	}

	public static LoadoutSale GetSaleData(ItemSlot slot, int tier)
	{
		// Going through the row lookup applies the onboarding and slot checks. A tier past the
		// row's end gives null.
		LoadoutSale[] a = GetSaleData(slot);
		if(a == null || a.Length <= tier)
			return null;
		return s_saleData[(int)slot][tier];
	}

	public static LoadoutSale CreateSaleData(string purchaseData)
	{
		return new LoadoutSale(purchaseData);
	}

	public static bool IsSaleData(string purchaseData)
	{
		if(string.IsNullOrEmpty(purchaseData))
			return false;
		// Matches the "Sale:" prefix that PurchaseData writes.
		return purchaseData.StartsWith(s_signifier + ":");
	}

	/// <summary>
	/// The card's name is the whole purchase string, unlike CreateNormalCard, which uses the real
	/// card name.
	/// </summary>
	public Inventory.Card CreateSaleCard()
	{
		// just want the item slot
		string itemSlot = SlotToName(ItemSlot);

		string cardName = string.Empty;
		if(CollectibleData != null)
			cardName = CollectibleData.name;
		string purchaseData = string.Format(s_purchaseDataFormat, s_signifier, itemSlot, Tier.ToString(), Currency.ToString(), Price.ToString(), cardName);
		return new Inventory.Card(purchaseData, Inventory.InvalidGuid);
	}

	public Inventory.Card CreateNormalCard()
	{
		if(CollectibleData == null)
			return null;

		return new Inventory.Card(CollectibleData.name, Inventory.InvalidGuid);
	}

	public static Inventory.Card CreateNormalCard(string purchaseData)
	{
		// Only the card-name field is read. Null on a wrong field count or an unknown name.
		string[] a = purchaseData.Split(':');
		if(a.Length != s_purchaseDataLength)
			return null;

		CollectibleData c = GameData.Find<CollectibleData>(a[s_nameIndex]) as CollectibleData;
		if(c == null)
			return null;

		return new Inventory.Card(c.name, Inventory.InvalidGuid);
	}

	void UpdateFromPurchaseData(string purchaseData)
	{
		// A non-numeric tier throws after ItemSlot has already been overwritten.
		string[] a = purchaseData.Split(':');
		if(a.Length != s_purchaseDataLength)
			return;

		ItemSlot = NameToSlot(a[s_slotIndex]);
		Tier = int.Parse(a[s_tierIndex]);
		Currency = NameToCurrency(a[s_currencyIndex]);
		Price = int.Parse(a[s_priceIndex]);
		CollectibleData = GameData.Find<CollectibleData>(a[s_nameIndex]);
	}

	/// <summary>
	/// Keys use the offer's current slot and tier, so an offer re-tiered by UpdateTierAndPrice is
	/// stored under its new tier. A null expiration deletes the timestamp.
	/// </summary>
	void Save()
	{
		string timestampKey = CreateTimestampKey(ItemSlot, Tier);
		string purchaseDataKey = CreatePurchaseDataKey(ItemSlot, Tier);
		string purchaseCompletedKey = CreatePurchaseCompletedKey(ItemSlot, Tier);

		PlayerPrefs.SetString(purchaseDataKey, PurchaseData);
		PlayerPrefs.SetInt(purchaseCompletedKey, Purchased ? 1 : 0);

		if(Expiration != null)
			Profile.ResetTimestamp(timestampKey, Expiration.Value);
		else
			Profile.DeleteTimestamp(timestampKey);

		PlayerPrefs.Save();
	}

	static bool IsDataValid(ItemSlot slot)
	{
		// Accepts any slot value below 5. Every other check in the class builds on this bound.
		if((int)slot >= 5)
			return false;
		return true;
	}

	static bool IsDataValid(ItemSlot slot, int tier)
	{
		if(!IsDataValid(slot) || tier < 0 || tier >= Tiers)
			return false;
		return true;
	}

	static bool IsDataValid(ItemSlot slot, int tier, int price, CollectibleData collectibleData)
	{
		if(!IsDataValid(slot, tier) || collectibleData == null)
			return false;
		return true;
	}

	static string CreateTimestampKey(ItemSlot slot, int tier)
	{
		if(!IsDataValid(slot, tier))
			return null;
		// For example, slot value 0 and tier 2 give "Loadout_Sale:Car:2". Null for invalid input,
		// which the string-loading constructor tests before use.
		return string.Format(s_timestampKey, SlotToName(slot), tier.ToString());
	}

	static string CreatePurchaseDataKey(ItemSlot slot, int tier)
	{
		if(!IsDataValid(slot, tier))
			return null;
		return string.Format(s_purchaseDataKey, SlotToName(slot), tier);
	}

	static string CreatePurchaseCompletedKey(ItemSlot slot, int tier)
	{
		if(!IsDataValid(slot, tier))
			return null;
		return string.Format(s_purchaseCompletedKey, SlotToName(slot), tier);
	}

	/// <summary>
	/// Reverses SlotToName. "Car" gives ItemSlot.None, other names must match an enum name exactly,
	/// and anything else gives ItemSlot.Count.
	/// </summary>
	static ItemSlot NameToSlot(string name)
	{
		switch(name)
		{
			case "Car":
				return ItemSlot.None;

			default:
				string[] a = System.Enum.GetNames(typeof(ItemSlot));
				ItemSlot[] b = (ItemSlot[])System.Enum.GetValues(typeof(ItemSlot));
				for(int i = 0; i < a.Length; ++i)
				{
					if(a[i] == name)
						return b[i];
				}
				return ItemSlot.Count;
		}
	}

	static string SlotToName(ItemSlot slot)
	{
		// Slot value 0 is written as "Car" rather than its enum name. Values of 5 or more give
		// null, which string.Format writes as an empty field.
		if((int)slot == 0)
			return "Car";

		if((int)slot >= 5)
			return null;

		return slot.ToString();
	}

	static StoreData.Currency NameToCurrency(string name)
	{
		string[] a = System.Enum.GetNames(typeof(StoreData.Currency));
		StoreData.Currency[] b = (StoreData.Currency[])System.Enum.GetValues(typeof(StoreData.Currency));
		for(int i = 0; i < a.Length; ++i)
		{
			if(a[i] == name)
				return b[i];
		}
		// Unknown names fall to Currency.None, which IsValid rejects.
		return StoreData.Currency.None;
	}

	static bool IsPurchased(ItemSlot slot, int tier)
	{
		if(!IsDataValid(slot, tier))
			return false;

		// Reads the flag from PlayerPrefs, not from s_saleData, so it reflects the last Save.
		string purchaseDataKey = CreatePurchaseCompletedKey(slot, tier);
		if(PlayerPrefs.GetInt(purchaseDataKey, 0) == 0)
			return false;
		return true;
	}

	/// <summary>
	/// Lets configuration pin a tier's offer to one random roll from a slot and tier loot table. An
	/// empty roll, or one already offered, gives null instead of rolling again, and the caller then
	/// uses recommendations.
	/// </summary>
	static CardRecommendation.RecommendedData GetLootTableOverride(Inventory.Card card, int tier, List<string> alreadyPicked)
	{
		if(card == null)
			return null;

		ItemSlot slot = GetEquippedItemSlot(card);
		LootTable lootTable = GameData.LoadoutData.OfferTableLoot(slot, tier);
		if(lootTable == null)
			return null;

		CollectibleData randomItem = lootTable.Roll();
		if(randomItem == null || string.IsNullOrEmpty(randomItem.name) || alreadyPicked.Contains(randomItem.name))
			return null;

		return new CardRecommendation.RecommendedData()
		{
			lootTable = lootTable,
			owned = card,
			recommendation = new Inventory.Card(randomItem.name, Inventory.InvalidGuid)
		};
	}

	static LoadoutSale CreateSaleData(Inventory.Card equippedCard, int tier)
	{
		if(equippedCard == null || !OnboardingData.AllowLoadoutSale)
			return null;

		ItemSlot slot = GetEquippedItemSlot(equippedCard);
		int index = (int)slot;
		// A purchased tier that does not roll over gets null, which ResetSaleData stores in the
		// row.
		if(!GameData.LoadoutData.offerRollover[tier] && IsPurchased(slot, tier))
			return null;

		// Holds every offer still in the row, including the one being replaced, so the new pick
		// differs from all of them.
		List<string> alreadyPicked = new List<string>();
		foreach(LoadoutSale sale in s_saleData[(int)slot])
		{
			if(sale != null && sale.CollectibleData != null && !string.IsNullOrEmpty(sale.CollectibleData.name))
				alreadyPicked.Add(sale.CollectibleData.name);
		}

		CardRecommendation.RecommendedData bestRecommendation = GetLootTableOverride(equippedCard, tier, alreadyPicked);

		if(bestRecommendation == null)
		{
			// start with the existing gear score minimum
			int currentGearScore = equippedCard.GearScore;
			// check all the previously computed recommendations
			// for a better GS, as long as it's not our current card
			if(tier > 0)
			{
				// The baseline becomes the gear score of the last non-null offer among tiers 0 to
				// tier - 1.
				for(int i = 0; i < tier; ++i)
				{
					if(s_saleData[index] != null && s_saleData[index].Length > i && s_saleData[index][i] != null)
					{
						Inventory.Card checkCard = s_saleData[index][i].CreateNormalCard();
						if(checkCard != null)
							currentGearScore = checkCard.GearScore;
					}
				}
			}

			// The rarity floor comes from the configured table, keyed by the equipped card's
			// rarity (Common when it has none) and by this tier.
			Rarity rarity = Rarity.Common;
			if(equippedCard.CollectibleData != null)
				rarity = equippedCard.CollectibleData.rarity;

			Rarity desiredRarity = GameData.LoadoutData.OfferTableEntry(rarity, tier);
			// create a filter that accepts items of the correct rarity with a better
			// gear score by at least the customizable tolerance
			CardRecommendation.RecommendationFilter filter = new CardRecommendation.RecommendationFilter(
				delegate(Inventory.Card ownedCard, Inventory.Card checkCard)
				{
					if(checkCard.CollectibleData == null ||
						checkCard.CollectibleData.rarity < desiredRarity ||
						(!GameData.LoadoutData.ignoreTolerance_Loadout && checkCard.GearScore - currentGearScore < GameData.LoadoutData.gearScoreTolerance_Loadout) ||
						alreadyPicked.Contains(checkCard.Name) ||
						Profile.Inventory.AsList().FindIndex(delegate(Inventory.Card anyCard)
							{
								return anyCard.Name == checkCard.Name;
							}) > -1)
					{
						return false;
					}
					return true;
				});
			bestRecommendation = CardRecommendation.GetRecommendation(equippedCard, filter);

			// When no acceptable recommendation remains, the last-resort search supplies the
			// offer, and that result may itself be null.
			if(bestRecommendation == null || bestRecommendation.recommendation == null || Profile.Inventory.ContainsByName(bestRecommendation.recommendation.Name))
				return GetLastResort(equippedCard, alreadyPicked);
		}

		LootTable lootTable = bestRecommendation.lootTable;

		// Tier 0 is set here, and the caller's UpdateTierAndPrice assigns the real tier after
		// sorting.
		return new LoadoutSale(slot, 0, lootTable.currency, lootTable.price, bestRecommendation.recommendation.CollectibleData);
	}

	static LoadoutSale[] CreateSaleData(Inventory.Card equippedCard)
	{
		List<LoadoutSale> saleData = new List<LoadoutSale>();
		if(equippedCard == null || !OnboardingData.AllowLoadoutSale)
			return saleData.ToArray();

		ItemSlot slot = GetEquippedItemSlot(equippedCard);
		int currentGearScore = equippedCard.GearScore;
		Rarity desiredRarity = Rarity.Common;
		if(equippedCard.CollectibleData != null)
			desiredRarity = equippedCard.CollectibleData.rarity;
		// check all the previously computed recommendations
		// for a better GS, as long as it's not our current card
		List<string> alreadyPicked = new List<string>();
		foreach(LoadoutSale sale in s_saleData[(int)slot])
		{
			if(sale != null && sale.CollectibleData != null && !string.IsNullOrEmpty(sale.CollectibleData.name))
				alreadyPicked.Add(sale.CollectibleData.name);
		}

		// Tiers are filled in order. Each pick raises the gear-score baseline to its own score, so
		// the next recommendation must beat the previous offer by the tolerance.
		for(int i = 0; i < Tiers; ++i)
		{
			// A purchased tier adds nothing here, and the padding loop below fills its place.
			if(IsPurchased(slot, i))
				continue;

			CardRecommendation.RecommendedData bestRecommendation = GetLootTableOverride(equippedCard, i, alreadyPicked);
			if(bestRecommendation == null)
			{
				Rarity rarity = GameData.LoadoutData.OfferTableEntry(desiredRarity, i);
				// create a filter that accepts items of the correct rarity with a better
				// gear score by at least the customizable tolerance
				CardRecommendation.RecommendationFilter filter = new CardRecommendation.RecommendationFilter(
					delegate(Inventory.Card ownedCard, Inventory.Card checkCard)
					{
						if(checkCard.CollectibleData == null ||
							checkCard.CollectibleData.rarity < rarity ||
							(!GameData.LoadoutData.ignoreTolerance_Loadout && checkCard.GearScore - currentGearScore < GameData.LoadoutData.gearScoreTolerance_Loadout) ||
							alreadyPicked.Contains(checkCard.Name) ||
							Profile.Inventory.AsList().FindIndex(delegate(Inventory.Card anyCard)
								{
									return anyCard.Name == checkCard.Name;
								}) > -1)
						{
							return false;
						}
						return true;
					});
				bestRecommendation = CardRecommendation.GetRecommendation(equippedCard, filter);
				// A tier with no usable recommendation is skipped, and the padding loop makes up
				// for it.
				if(bestRecommendation == null || bestRecommendation.recommendation == null || Profile.Inventory.ContainsByName(bestRecommendation.recommendation.Name))
					continue;
			}

			LootTable lootTable = bestRecommendation.lootTable;
			LoadoutSale sale = new LoadoutSale(slot, 0, lootTable.currency, lootTable.price, bestRecommendation.recommendation.CollectibleData);
			saleData.Add(sale);
			alreadyPicked.Add(bestRecommendation.recommendation.Name);
			currentGearScore = new Inventory.Card(bestRecommendation.recommendation.Name, Inventory.InvalidGuid).GearScore;
		}

		// Pads the list to exactly Tiers entries. For example, with 3 tiers and one recommendation
		// found, two last-resort entries are appended, and either may be null.
		for(int i = 0, e = Tiers - saleData.Count; i < e; ++i)
		{
			AddLastResort(equippedCard, saleData, alreadyPicked);
		}

		// first sort array to get the prices in the right order
		// then set the tier to the index in the array
		saleData.Sort(LoadoutSaleComparer);
		LoadoutSale[] finalSaleData = saleData.ToArray();
		UpdateTierAndPrice(finalSaleData);

		return finalSaleData;
	}

	/// <summary>
	/// Each currency is raised on its own. For example, Hard prices 50, 40, 60 with an increase of
	/// 10 become 50, 60, 70: 40 ≤ 50 becomes 60, then 60 ≤ 60 becomes 70. Null entries are skipped
	/// but still use up an index.
	/// </summary>
	static void UpdateTierAndPrice(LoadoutSale[] saleData)
	{
		LoadoutSale last = null;
		LoadoutSale lastSoft = null;
		for(int i = 0; i < saleData.Length; ++i)
		{
			LoadoutSale sale = saleData[i];
			if(sale == null)
				continue;

			// set tier to correct index
			sale.Tier = i;

			// now correct for the prices
			if(sale.Currency == StoreData.Currency.Hard)
			{
				if(last != null)
				{
					if(sale.Price <= last.Price)
						sale.Price = last.Price + GameData.LoadoutData.sameRarityPriceIncrease;
				}
				last = sale;
			}
			else if(sale.Currency == StoreData.Currency.Soft)
			{
				if(lastSoft != null)
				{
					if(sale.Price <= lastSoft.Price)
						sale.Price = lastSoft.Price + GameData.LoadoutData.sameRarityPriceIncrease_SC;
				}
				lastSoft = sale;
			}
		}
	}

	static int LoadoutSaleComparer(LoadoutSale lhs, LoadoutSale rhs)
	{
		// Null or cardless entries compare lower than a valid one, so they sort to the front.
		// Otherwise entries order by rarity, then by gear score within a rarity.
		if(lhs == null || string.IsNullOrEmpty(lhs.PurchaseData) || lhs.CollectibleData == null)
			return -1;
		if(rhs == null || string.IsNullOrEmpty(rhs.PurchaseData) || rhs.CollectibleData == null)
			return 1;

		if(lhs.CollectibleData.rarity == rhs.CollectibleData.rarity)
		{
			return lhs.CreateNormalCard().GearScore - rhs.CreateNormalCard().GearScore;
		}
		return lhs.CollectibleData.rarity  - rhs.CollectibleData.rarity;
	}

	static void ResetSaleData(ItemSlot slot, int tier)
	{
		if(!IsDataValid(slot, tier))
			return;

		int index = (int)slot;
		LoadoutSale[] saleData = s_saleData[index];
		// A row too short for the tier, such as an empty one, is rebuilt in full.
		if(tier >= saleData.Length)
		{
			ResetSaleData(slot);
			return;
		}

		Inventory.Card equippedCard = LoadoutData.GetEquippedCard(slot);
		// Only this tier is rerolled. Sorting and re-tiering then move the new offer into price
		// order, and every entry is saved under its possibly new tier.
		saleData[tier] = CreateSaleData(equippedCard, tier);
		Array.Sort<LoadoutSale>(saleData, LoadoutSaleComparer);
		UpdateTierAndPrice(saleData);
		foreach(LoadoutSale sale in s_saleData[index])
		{
			if(sale != null)
				sale.Save();
		}
		PlayerPrefs.Save();
	}

	static void ResetSaleData(ItemSlot slot)
	{
		if(!IsDataValid(slot))
			return;

		Inventory.Card equippedCard = LoadoutData.GetEquippedCard(slot);

		int index = (int)slot;
		// An empty array comes back when no card is equipped or sales are disallowed, which leaves
		// a zero-length row.
		s_saleData[index] = CreateSaleData(equippedCard);
		if(s_saleData[index] == null)
			s_saleData[index] = new LoadoutSale[1];

		foreach(LoadoutSale sale in s_saleData[index])
		{
			if(sale != null)
				sale.Save();
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Runs up to three searches, each looser than the last. Every search needs a rarity above
	/// lastResortRarity and a card not already offered. The first also needs a higher gear score
	/// than the owned card and a card absent from the inventory. The second drops the gear score
	/// test, and the third also allows owned cards. Returns null when all three fail.
	/// </summary>
	static LoadoutSale GetLastResort(Inventory.Card equippedCard, List<string> alreadyPicked)
	{
		CardRecommendation.RecommendationFilter lastResortFilter = new CardRecommendation.RecommendationFilter(
			delegate(Inventory.Card ownedCard, Inventory.Card checkCard)
			{
				if(checkCard.CollectibleData.rarity > GameData.LoadoutData.lastResortRarity && // must be strictly better
					checkCard.GearScore > ownedCard.GearScore &&
					!alreadyPicked.Contains(checkCard.Name) &&
					Profile.Inventory.AsList().FindIndex(delegate(Inventory.Card anyCard)
						{
							return anyCard.Name == checkCard.Name;
						}) == -1)
				{
					return true;
				}
				return false;
			});
		CardRecommendation.RecommendedData bestLastResort = CardRecommendation.GetRecommendation(equippedCard, lastResortFilter, true);

		if(bestLastResort == null || bestLastResort.recommendation == null)
		{
			// drop the gear score requirement
			lastResortFilter = new CardRecommendation.RecommendationFilter(
				delegate(Inventory.Card ownedCard, Inventory.Card checkCard)
				{
					if(checkCard.CollectibleData.rarity > GameData.LoadoutData.lastResortRarity && // must be strictly better
						!alreadyPicked.Contains(checkCard.Name) &&
						Profile.Inventory.AsList().FindIndex(delegate(Inventory.Card anyCard)
							{
								return anyCard.Name == checkCard.Name;
							}) == -1)
					{
						return true;
					}
					return false;
				});
			bestLastResort = CardRecommendation.GetRecommendation(equippedCard, lastResortFilter, true);

			if(bestLastResort == null || bestLastResort.recommendation == null)
			{
				// drop the ownership requirement
				lastResortFilter = new CardRecommendation.RecommendationFilter(
					delegate(Inventory.Card ownedCard, Inventory.Card checkCard)
					{
						if(checkCard.CollectibleData.rarity > GameData.LoadoutData.lastResortRarity && // must be strictly better
							!alreadyPicked.Contains(checkCard.Name))
						{
							return true;
						}
						return false;
					});
				bestLastResort = CardRecommendation.GetRecommendation(equippedCard, lastResortFilter, true);

				if(bestLastResort == null || bestLastResort.recommendation == null)
					return null;
			}
		}


		ItemSlot slot = GetEquippedItemSlot(equippedCard);
		LootTable lt = bestLastResort.lootTable;

		// The offer takes the loot table's currency and price at tier 0. The caller re-tiers and
		// reprices it.
		return new LoadoutSale(slot, 0, lt.currency, lt.price, bestLastResort.recommendation.CollectibleData);
	}

	static void AddLastResort(Inventory.Card equippedCard, List<LoadoutSale> saleData, List<string> alreadyPicked)
	{
		LoadoutSale lastResortSale = GetLastResort(equippedCard, alreadyPicked);
		// Null results are still appended so the list reaches Tiers entries. Only real picks go
		// into alreadyPicked.
		saleData.Add(lastResortSale);
		if(lastResortSale != null)
			alreadyPicked.Add(lastResortSale.CollectibleData.name);
	}

	static ItemSlot GetEquippedItemSlot(Inventory.Card equippedCard)
	{
		// impossible that we'd be generating sales for specific cars or items
		if(!equippedCard.IsCar && !equippedCard.IsItem)
		{
			var c = Enum.GetNames(typeof(ItemSlot));
			// For a card that is neither car nor item, a name exactly matching an ItemSlot name
			// selects that slot through NameToSlot. Otherwise the card's own ItemSlot is used.
			var index = Array.IndexOf(c, equippedCard.Name);
			if(index > -1)
				return NameToSlot(c[index]);
		}
		return equippedCard.ItemSlot;
	}
}
