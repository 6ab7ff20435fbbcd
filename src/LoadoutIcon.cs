using UnityEngine;

/// <summary>
/// One entry of the loadout and upgrade scroll lists: the card's icon and gear score, with a glow
/// that can be switched on. A sale entry shows the item it sells, and an empty-slot entry has no
/// data.
/// </summary>
public class LoadoutIcon : MonoBehaviour
{
	/// <summary>
	/// Debug switch: cards show their Guid where the gear score would be.
	/// </summary>
	public static DebugOptionBool s_showCardGuid = new DebugOptionBool("UI/Show Card Guid", false);

	public BriteviaSprite iconSprite;
	public BriteviaText scoreText;
	public GameObject glow;

	private bool glowing;

	public CollectibleData CollectibleData { get; private set; }

	/// <summary>
	/// Index of this entry in the list of cards that the loadout screen built the scroll list from.
	/// </summary>
	public int LoadoutInventoryIndex { get; set; }

	public bool Glowing
	{
		get
		{
			return glowing;
		}
		set
		{
			glowing = value;
			if (glow != null)
				glow.SetActiveRecursively(value);
		}
	}

	public void SetCardData(Inventory.Card card)
	{
		Inventory.Card shownCard = card;
		if (card != null && LoadoutSale.IsSaleData(card.Name))
			shownCard = LoadoutSale.CreateNormalCard(card.Name);

		CollectibleData = (shownCard != null) ? shownCard.CollectibleData : null;

		if (iconSprite != null)
		{
			iconSprite.Visible = (CollectibleData != null);
			if (CollectibleData != null)
				iconSprite.Texture = (Texture2D)CollectibleData.iconUnlocked;
		}

		if (scoreText != null)
		{
			scoreText.Visible = (CollectibleData != null);
			if (CollectibleData != null)
				scoreText.Text = s_showCardGuid ? card.Guid.ToString() : shownCard.GearScore.ToString();
		}

		Glowing = false;
	}

	/// <summary>
	/// An unavailable entry is greyed out, children included.
	/// </summary>
	public void SetAvailable(bool available)
	{
		BriteviaWidget widget = GetComponent<BriteviaWidget>();
		if (widget != null)
			widget.SetColor(available ? Color.white : Color.gray, true);
	}
}
