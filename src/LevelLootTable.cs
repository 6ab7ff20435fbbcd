/*
 * Chooses a loot table by level, using the first row whose inclusive min-to-max range contains the
 * level or else defaultTable, then rolls one or count items.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

[AddComponentMenu("Game Data/Level Loot Table")]
public class LevelLootTable : MonoBehaviour
{
	[Serializable]
	public class Row
	{
		public LootTable table;
		public int minLevel;
		public int maxLevel;
	};

	public LootTable defaultTable; // use if none of the rows match the player level

	public Row[] rows = new Row[0];

	public CollectibleData Roll(int level)
	{
		Row row = FindRow(level);
		if (row != null)
			return row.table.Roll();

		return defaultTable.Roll();
	}

	public CollectibleData[] Roll(int level, int count)
	{
		Row row = FindRow(level);
		if (row != null)
			return row.table.Roll(count);

		return defaultTable.Roll(count);
	}

	Row FindRow(int level)
	{
		// Rows are checked in array order, so overlapping ranges resolve to the earlier row; with
		// rows 1–5 and 3–8, level 4 gets the first.
		foreach (Row r in rows)
		{
			if (r.minLevel <= level && r.maxLevel >= level)
				return r;
		}
		return null;
	}
}
