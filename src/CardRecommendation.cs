/*
 * Picks an upgrade suggestion for owned cars or items by drawing from per-slot, per-rarity loot
 * tables. Every public GetRecommendation overload funnels into the list version, which asks
 * GetRecommendedData for one candidate per card and sorts the candidates to return the best. Cars
 * and items each wrap the caller's filter with their own validity rule and pass it to
 * GetRecommendedValidation. That method scans rarities in order, copies the first table with any
 * passing rows into a temporary LootTable component and rolls it. Loot tables come from a static
 * cache built on first use, and the temporary components live on one lazily created GameObject.
 */
using System.Collections.Generic;
using System;
using Renvarix;
using UnityEngine;

public class CardRecommendation
{
	/// <summary>
	/// Result of one recommendation: the card being compared against, the suggested card (built by
	/// name with Inventory.InvalidGuid), and the filtered LootTable the suggestion was rolled from.
	/// </summary>
	public class RecommendedData
	{
		public LootTable lootTable = null;
		public Inventory.Card recommendation = null;
		public Inventory.Card owned = null;
	}

	/// <summary>
	/// Returns true when checkCard may be suggested for ownedCard; car and item lookups consult it
	/// only after their own name and type checks pass.
	/// </summary>
	public delegate Boolean RecommendationFilter(Inventory.Card ownedCard, Inventory.Card checkCard);

	/// <summary>
	/// Keyed first by slot name ("Car" or an ItemSlot name), then by Rarity name. It is filled once
	/// by GuaranteeLootTables and never rebuilt, and values can be null when GameData has no table
	/// for a key.
	/// </summary>
	static Dictionary<String, Dictionary<String, LootTable>> lootTablesBySlotByRarity = null;
	/// <summary>
	/// Formatted with the slot first and the rarity name second, so the car table for a rarity
	/// named R is looked up as "Reload_Car_R".
	/// </summary>
	static readonly String lootTableKey = "Reload_{0}_{1}";
	/// <summary>
	/// Shared host for the LootTable components added by GetRecommendedValidation; GuaranteeParent
	/// recreates it when it is null or destroyed.
	/// </summary>
	static GameObject recommendationParent = null;

	public static RecommendedData GetRecommendation(Inventory.Card ownedCard, RecommendationFilter filter)
	{
		return GetRecommendation(ownedCard, filter, false);
	}
	
	public static RecommendedData GetRecommendation(Inventory.Card ownedCard, RecommendationFilter filter, Boolean reverseRarity)
	{
		var ownedCards = new List<Inventory.Card>();
		ownedCards.Add(ownedCard);

		return GetRecommendation(ownedCards, filter, reverseRarity);
	}

	public static RecommendedData GetRecommendation(Inventory.Card ownedCard)
	{
		return GetRecommendation(ownedCard, false);
	}
	
	public static RecommendedData GetRecommendation(Inventory.Card ownedCard, Boolean reverseRarity)
	{
		var ownedCards = new List<Inventory.Card>();
		ownedCards.Add(ownedCard);
		
		return GetRecommendation(ownedCards, null, reverseRarity);
	}
	
	public static RecommendedData GetRecommendation(List<Inventory.Card> cards)
	{
		return GetRecommendation(cards, false);
	}
	
	public static RecommendedData GetRecommendation(List<Inventory.Card> cards, Boolean reverseRarity)
	{
		return GetRecommendation(cards, null, reverseRarity);
	}
	
	public static RecommendedData GetRecommendation(List<Inventory.Card> cards, RecommendationFilter filter)
	{
		return GetRecommendation(cards, filter, false);
	}
	
	public static RecommendedData GetRecommendation(List<Inventory.Card> cards, RecommendationFilter filter, Boolean reverseRarity)
	{
		// Null or empty input gives null, as does a list where no card yields a candidate; cards
		// that are neither cars nor items are skipped.
		if (cards == null || cards.Count == 0) return null;

		List<RecommendedData> recommendments = new List<RecommendedData>();

		foreach (Inventory.Card card in cards)
		{
			RecommendedData rd = GetRecommendedData(card, filter, reverseRarity);
			if (rd == null) continue;

			recommendments.Add(rd);
		}

		if (recommendments.Count == 0) return null;
		if (recommendments.Count == 1) return recommendments[0];

		// Orders candidates by the owned card's RarityPriority ascending, so the lowest-rarity
		// owned cards come first and Guid-less placeholders (-1) lead. Within one rarity, the
		// larger gear-score gain wins, then the higher suggested gear score. For example, owned 10
		// → suggested 18 (gain 8) sorts ahead of owned 20 → suggested 25 (gain 5).
		recommendments.Sort(delegate(RecommendedData lhs, RecommendedData rhs) {
			if (lhs == null && rhs == null) return 0;
			if (lhs == null) return 1;
			if (rhs == null) return -1;

			if (lhs.owned == null || rhs.owned == null || lhs.recommendation == null || rhs.recommendation == null)
				return 1;
			
			// prioritized by rarity diff
			int lhRarity = RarityPriority(lhs.owned);
			int rhRarity = RarityPriority(rhs.owned);
			
			if (lhRarity == rhRarity)
			{
				int lhsScoreDiff = lhs.recommendation.GearScore - lhs.owned.GearScore;
				int rhsScoreDiff = rhs.recommendation.GearScore - rhs.owned.GearScore;
				
				if (lhsScoreDiff == rhsScoreDiff) return -(lhs.recommendation.GearScore - rhs.recommendation.GearScore);
				return -(lhsScoreDiff - rhsScoreDiff);
			}
			
			return lhRarity - rhRarity;
		});
		
		return recommendments[0];
	}

	public static int RarityPriority(Inventory.Card card)
	{
		// Cards without a real Guid, such as placeholders named after a slot, rank -1, ahead of
		// any rarity whose value is zero or more.
		if (card == null || card.Guid == Inventory.InvalidGuid)
			return -1;
		
		return (int) card.CollectibleData.rarity;
	}

	public static int SlotPriority(Inventory.Card card)
	{
		// Placeholders carry no real slot, so their name is mapped back through NameToSlot. Hood
		// and Top rank 0, Front and Side rank 1, and every other slot, None included, ranks 3.
		ItemSlot slot = card.ItemSlot;
		if (card.Guid == Inventory.InvalidGuid)
			slot = NameToSlot(card.Name);
		
		switch (slot)
		{
			case ItemSlot.Hood:
			case ItemSlot.Top: return 0;
			case ItemSlot.Front:
			case ItemSlot.Side: return 1;
		}
		
		return 3;
	}

	static RecommendedData GetRecommendedData(Inventory.Card ownedCard, RecommendationFilter filter)
	{
		return GetRecommendedData(ownedCard, filter, false);
	}

	static RecommendedData GetRecommendedData(Inventory.Card ownedCard, RecommendationFilter filter, Boolean reverseRarity)
	{
		// The car check comes before the item check; anything else yields null and is dropped by
		// the caller.
		if (ownedCard.IsCar)
		{
			return GetRecommendedCar(ownedCard, filter, reverseRarity);
		}
		else if (IsItemOrItemPlaceholder(ownedCard))
		{
			return GetRecommendedItem(ownedCard, filter, reverseRarity);
		}
		
		return null;
	}

	static RecommendedData GetRecommendedCar(Inventory.Card ownedCar, RecommendationFilter filter)
	{
		return GetRecommendedCar(ownedCar, filter, false);
	}
	
	static RecommendedData GetRecommendedCar(Inventory.Card ownedCar, RecommendationFilter filter, Boolean reverseRarity)
	{
		if (ownedCar == null || !ownedCar.IsCar)
			return null;
		
		// The car rule runs first, so the caller's filter is only asked about cards whose name
		// differs from the owned car's; a null filter accepts all of those.
		RecommendationFilter innerFilter = delegate(Inventory.Card ownedCard, Inventory.Card checkCard)
		{
			if (IsValidCar(ownedCard, checkCard))
			{
				if (filter != null)
					return filter(ownedCard, checkCard);
				
				return true;
			}
			
			return false;
		};
		
		return GetRecommendedValidation(ownedCar, "Car", innerFilter, reverseRarity);
	}

	static RecommendedData GetRecommendedItem(Inventory.Card ownedItem, RecommendationFilter filter)
	{
		return GetRecommendedItem(ownedItem, filter, false);
	}
	
	static RecommendedData GetRecommendedItem(Inventory.Card ownedItem, RecommendationFilter filter, Boolean reverseRarity)
	{
		if (ownedItem == null || !IsItemOrItemPlaceholder(ownedItem))
			return null;
		
		// A placeholder has no real Guid, so its slot comes from its name; a name that NameToSlot
		// does not accept becomes ItemSlot.None, and its ToString is then used as the cache key.
		ItemSlot slot = ownedItem.ItemSlot;
		if (ownedItem.Guid == Inventory.InvalidGuid)
			slot = NameToSlot(ownedItem.Name);
		
		String slotKey = slot.ToString();
		
		RecommendationFilter innerFilter = delegate(Inventory.Card ownedCard, Inventory.Card checkCard)
		{
			if (IsValidItem(ownedCard, checkCard))
			{
				if (filter != null)
					return filter(ownedCard, checkCard);
				
				return true;
			}
			
			return false;
		};
		
		RecommendedData rd = GetRecommendedValidation(ownedItem, slotKey, innerFilter, reverseRarity);
		return rd;
	}
		
	static bool IsValidCar(Inventory.Card ownedCard, Inventory.Card checkCard)
	{
		// A candidate with the same name as the owned card is always rejected; cars accept any
		// other name.
		if (ownedCard.Name == checkCard.Name) return false;
		
		return true;
	}
	
	static bool IsValidItem(Inventory.Card ownedCard, Inventory.Card checkCard)
	{
		// Items also require the candidate to report IsItem, which rejects slot-name placeholders
		// and any non-item loot.
		if (ownedCard.Name == checkCard.Name) return false;
		
		return checkCard.IsItem;
	}

	static RecommendedData GetRecommendedValidation(Inventory.Card ownedCard, String slot, RecommendationFilter isValidCard)
	{
		return GetRecommendedValidation(ownedCard, slot, isValidCard, false);
	}
	
	static RecommendedData GetRecommendedValidation(Inventory.Card ownedCard, String slot, RecommendationFilter isValidCard, Boolean reverseRarity)
	{
		if (ownedCard == null) return null;

		LootTable guaranteed = null;

		// Walks Rarity names by position, forward from 0 or, with reverseRarity, backward from the
		// last name. With four names, the reverse order is 3, 2, 1, 0 and the loop stops at -1.
		String[] rarity = Enum.GetNames(typeof(Rarity));

		int r = 0;
		int lastRarity = rarity.Length;
		int rarityIncrement = 1;

		if (reverseRarity)
		{
			r = lastRarity - 1;
			lastRarity = -1;
			rarityIncrement = -1;
		}

		for (; r != lastRarity; r += rarityIncrement)
		{
			String name = rarity[r];
			LootTable tableBase = GetLootTable(slot, name);
			
			// A missing or empty table for a rarity is skipped before any component is created.
			if (tableBase == null || tableBase.rows == null || tableBase.rows.Length == 0)
				continue;
			
			// Each rarity that is tried replaces and destroys the component built for the previous
			// one, so only the latest candidate table remains from this call.
			GameObject.Destroy(guaranteed);
			guaranteed = GuaranteeParent().AddComponent<LootTable>();
			guaranteed.currency = tableBase.currency;
			guaranteed.price = tableBase.price;
			// With zero nothing odds and Roll(true) starting the draw at nothingOdds, the roll
			// skips the empty band and picks among the copied rows by their odds.
			guaranteed.nothingOdds = 0;
			
			List<LootTable.Row> newRows = new List<LootTable.Row>();
			
			foreach (LootTable.Row ltr in tableBase.rows)
			{
				// Rows with no loot or zero odds are dropped. Each remaining candidate is tested
				// as a Guid-less card built from the loot's name.
				if (ltr.loot == null || ltr.odds == 0)
					continue;
				
				Inventory.Card card = new Inventory.Card(ltr.loot.name, Inventory.InvalidGuid);
				
				if (card == null)
					continue;
				
				if (!isValidCard(ownedCard, new Inventory.Card(ltr.loot.name, Inventory.InvalidGuid)))
					continue;
				
				LootTable.Row newRow = new LootTable.Row();
				
				newRow.loot = ltr.loot;
				newRow.odds = ltr.odds;
				
				newRows.Add(newRow);
			}
			
			guaranteed.rows = newRows.ToArray();
			
			// Stops at the first rarity with at least one passing row; otherwise the next rarity
			// is tried.
			if (guaranteed.rows.Length > 0)
				break;
			
		}
		
		if (guaranteed == null || guaranteed.rows == null || guaranteed.rows.Length == 0)
			return null;
		
		CollectibleData cd = guaranteed.Roll(true);
		
		// Roll can still return null, for example when Row.GetOdds zeroes treasure that is already
		// owned.
		if (cd == null)
			return null;
		
		RecommendedData rd = new RecommendedData();
		// ownedCard is non-null here, so owned is the passed card itself; the slot-name fallback
		// in GetGuaranteedCard applies only to a null card.
		rd.owned = GetGuaranteedCard(slot, ownedCard);
		rd.recommendation = new Inventory.Card(cd.name, Inventory.InvalidGuid);
		rd.lootTable = guaranteed;
		
		return rd;
	}

	/// <summary>
	/// A non-item counts as a placeholder when its name equals any ItemSlot name, including names
	/// that NameToSlot later maps to None.
	/// </summary>
	static bool IsItemOrItemPlaceholder(Inventory.Card card)
	{
		if (card.IsItem) return true;
		
		Array names = Enum.GetNames(typeof(ItemSlot));
		foreach (String slotName in names)
		{
			if (slotName == card.Name) return true;
		}
		
		return false;
	}
	
	static Inventory.Card GetGuaranteedCard(String name, Inventory.Card card)
	{
		if (card != null)
			return card;
		
		return new Inventory.Card(name, Inventory.InvalidGuid);
	}
	
	static ItemSlot NameToSlot(String name)
	{
		// Casts the name's position among the ItemSlot names to ItemSlot, so it relies on declared
		// values matching positions. Only positions 1 to 4 are accepted; a missing name (-1) or
		// any other position gives None.
		int enumIndex = Array.FindIndex(Enum.GetNames(typeof(ItemSlot)), delegate(String slotName) {
			return name == slotName;
		});
		
		if (enumIndex <= 0 || enumIndex >= 5)
			return ItemSlot.None;
		
		return (ItemSlot) enumIndex;
	}

	static LootTable GetLootTable(String slot, String rarity)
	{
		// Builds the cache on first call; a table found in the cache may still be null.
		GuaranteeLootTables();

		Dictionary<string, LootTable> lootTableByRarity = null;

		if (lootTablesBySlotByRarity.TryGetValue(slot, out lootTableByRarity))
		{
			LootTable lootTable = null;

			if (lootTableByRarity.TryGetValue(rarity, out lootTable))
				return lootTable;
		}
		
		return null;
	}

	static void GuaranteeLootTables()
	{
		if (lootTablesBySlotByRarity != null)
			return;

		lootTablesBySlotByRarity = new Dictionary<string, Dictionary<string, LootTable>>();

		List<String> slots = new List<String>();
		slots.Add("Car");

		String[] itemSlot = Enum.GetNames(typeof(ItemSlot));

		// Only ItemSlot names at positions 1 to 4 get tables, the same range NameToSlot accepts.
		for (int i = 1; i < 5; ++i)
		{
			slots.Add(itemSlot[i]);
		}

		String[] rarity = Enum.GetNames(typeof(Rarity));

		foreach (String slot in slots)
		{
			lootTablesBySlotByRarity.Add(slot, new Dictionary<string, LootTable>());

			foreach (String r in rarity)
			{
				String key = string.Format(lootTableKey, slot, r);
				LootTable lootTable = GameData.FindLootTable(key);
				lootTablesBySlotByRarity[slot].Add(r, lootTable);
			}
		}
	}

	static GameObject GuaranteeParent()
	{
		if (recommendationParent == null)
			recommendationParent = new GameObject("Recommendation_Parent");

		return recommendationParent;
	}
}
