/*
 * Shows one store entry's icon, plus its gear score and item slots when the entry's flags request
 * them. SetStoreData drives all three from the entry's first collectible loot, and Alpha lets a
 * crossfading owner fade the icon.
 */
using UnityEngine;

public class SaleCardIcon : MonoBehaviour
{
	public BriteviaWidget iconParent;
	public BriteviaSprite iconSprite;
	
	public ItemCard_ItemSlots itemSlots;
	
	public BriteviaWidget gearScoreParent;
	public BriteviaText gearScoreNumberText;
	
	public StoreData StoreData { get; private set; }

	/// <summary>
	/// Write-only; the fade is applied to the whole icon parent widget.
	/// </summary>
	public float Alpha
	{
		set
		{
			iconParent.SetAlpha(value);
		}
	}
	
	public void SetStoreData(StoreData data)
	{
		this.StoreData = data;
		iconSprite.Texture = data.Icon;
		
		UpdateGearScore(data);
		UpdateItemSlots(data);
	}
	
	int GetGearScore(StoreData data)
	{
		CollectibleData loot = FirstLoot(data);
		if (loot == null)
			return -1;
		else
		{
			return new Inventory.Card(loot.name, Inventory.InvalidGuid).GearScore;
		}
	}
	
	void UpdateGearScore(StoreData data)
	{
		// Optional UI: without a gear-score parent nothing is done.
		if (gearScoreParent == null)
			return;

		if (!data.CheckFlag(global::StoreData.Flag.Show_Gear_Score))
		{
			gearScoreParent.SetVisible(false);
			return;
		}

		int gearScore = GetGearScore(data);
		// Scores of zero or below, including -1 for "no loot", hide the display.
		if (gearScore <= 0)
		{
			gearScoreParent.SetVisible(false);
		}
		else
		{
			gearScoreParent.SetVisible(true);
			gearScoreNumberText.Text = GetGearScore(data).ToString();
		}
	}
	
	void UpdateItemSlots(StoreData data)
	{
		if (itemSlots == null)
			return;
		
		// Slots are hidden when the flag is absent or there is no first collectible loot;
		// otherwise they show that loot as a card with an invalid GUID.
		if (!data.CheckFlag(global::StoreData.Flag.Show_Item_Slots))
		{
			itemSlots.Hide();
			return;
		}

		CollectibleData loot = FirstLoot(data);
		if (loot == null)
		{
			itemSlots.Hide();
			return;
		}

		itemSlots.SetCardData(new Inventory.Card(loot.name, Inventory.InvalidGuid));
	}
	
	CollectibleData FirstLoot(StoreData data)
	{
		// Returns the loot of the first row of the first loot table, or null if a link is missing
		// or the loot is not a CollectibleData.
		if (data == null || data.Contents.Length == 0)
			return null; 
		LootTable table = data.Contents[0];
		if (table == null || table.rows.Length == 0 || table.rows[0] == null || table.rows[0].loot == null) 
			return null;
		return (table.rows[0].loot as CollectibleData);
	}
}
