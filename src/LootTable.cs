using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Game Data/Loot Table")]
public class LootTable : BaseData
{
	// if the loot table needs to be readonly, don't show this
	// in the editor
	[HideInInspector]
	public StoreData.Currency currency;

	[HideInInspector]
	public int price;

	public bool ignoreScaler;
	public Rarity rarity;
	
	[System.Serializable]
	public class Row
	{
		public enum PlatformRestriction
		{
			None,
			iOS,
			Android,
		}
		
		public BaseData loot;
		public float odds;
		public PlatformRestriction platformRestriction;

		public float GetOdds()
		{
			return GetOdds(true);
		}

		public float GetOdds(bool checkTreasure)
		{
			// Only unrestricted and Android rows count; an iOS row has zero odds here.
			if (platformRestriction != PlatformRestriction.None
				&& platformRestriction != PlatformRestriction.Android)
			{
				return 0;
			}
			
			// Treasure the profile already holds, as loot or as a collectible, gets zero odds so
			// it is not awarded twice.
			if (checkTreasure && loot is TreasureData)
			{
				if (Profile.HasLoot(loot.name) || Profile.HasCollectible(loot.name))
				{
					return 0;
				}
			}
			
			return odds;
		}
	}
	
	public Row[] rows = new Row[0];

	// Odds that nothing will be awarded when rolling for loot
	public float nothingOdds = 100f;

	public CollectibleData Roll()
	{
		return Roll(false, 1f, true);
	}
	
	public CollectibleData Roll(bool everyonesAWinner)
	{
		return Roll(everyonesAWinner, 1f, true);
	}

	public CollectibleData Roll(float scaler)
	{
		return Roll(false, scaler, true);
	}
	
	/// <summary>
	/// r falls on a bar that starts with nothingOdds and then stacks each row's odds. Example:
	/// nothingOdds 100 with two rows of 50 gives nothing up to 100, the first row up to 150 and the
	/// second up to 200. scaler only scales CardData rows.
	/// </summary>
	public CollectibleData Roll(bool everyonesAWinner, float scaler, bool checkTreasure)
	{
		if (ignoreScaler) scaler = 1f;

		float r = Random.Range(everyonesAWinner ? nothingOdds : 0f, Range(checkTreasure));
		float prev = nothingOdds;
		if (!everyonesAWinner && r <= prev)
		{
			// Congratulations! You won nothing,
			// please come again!
			return null;
		}
		
		if (rows != null)
		{
			foreach (var chosen in rows)
			{
				if (chosen.loot == null)
				{
					L.LogWarning("LootTable contains empty entry");
					continue;
				}
				
				if (chosen.odds == 0) continue;

				// cars drop less more often when your inventory is full
				if (chosen.loot is CardData)
					prev += chosen.GetOdds(checkTreasure)*scaler;
				else
					prev += chosen.GetOdds(checkTreasure);

				if (r <= prev)
				{
					// this LootTable could contain another loot table
					LootTable table = chosen.loot as LootTable;
					if (table != null)
						return table.Roll(everyonesAWinner, scaler, checkTreasure);
					
					// should have been an itemdata, unless the loot table
					// was setup wrong
					return chosen.loot as CollectibleData;
				}
			}
		}
		
		return null;
	}

	/// <summary>
	/// Rolls count times. Nothing results and repeated non-trinket results are dropped, so the
	/// array can be shorter than count.
	/// </summary>
	public CollectibleData[] Roll(int count)
	{
		List<CollectibleData> items = new List<CollectibleData>();
		for (int x = 0; x < count; ++x)
		{
			CollectibleData collectible = Roll();
			if (collectible != null &&
				!(collectible is TrinketData) &&
				items.Contains(collectible))
				collectible = null;
			
			if (collectible != null)
				items.Add(collectible);
		}
		
		CollectibleData[] result = new CollectibleData[items.Count];
		int i = 0;
		foreach (var item in items)
		{
			result[i] = item;
			i++;
		}
		
		return result;
	}

	public float Percent(float odds)
	{
		return Percent(odds, true);
	}

	/// <summary>
	/// Share of the current range, from 0 to 1. It is 0 when the range is 0, so nothing is divided
	/// by zero.
	/// </summary>
	public float Percent(float odds, bool checkTreasure)
	{
		var r = Range(checkTreasure);
		return (r > 0)
			? odds / r
			: 0;
	}

	private float Range()
	{
		return Range(true);
	}

	private float Range(bool checkTreasure)
	{
		// The range of odds starts at nothingOdds. Imagine a bar that empty until
		// you reach nothingOdds, and then starts containing odds showing all the
		// loot that can be rolled for.
		float maxOdds = nothingOdds;
		
		if (rows != null)
		{
			foreach (var chosen in rows)
				maxOdds += chosen.GetOdds(checkTreasure);
		}

		return maxOdds;
	}
}
