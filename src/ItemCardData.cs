using System;
using UnityEngine;

/// <summary>
/// Card presentation data, loaded by GameData from Tunables/ItemCardData: each pack's icon and
/// card count, indexed by (int)CardData.PackType, and the glow shown behind a revealed card,
/// indexed by (int)Rarity.
/// </summary>
public class ItemCardData : MonoBehaviour
{
	public Texture2D[] packIcons = new Texture2D[Enum.GetNames(typeof(CardData.PackType)).Length];

	/// <summary>
	/// Collector's numbers in a pack run from 1 to its total. A pack with a total of 0 has no
	/// numbered cards.
	/// </summary>
	public int[] packTotals = new int[Enum.GetNames(typeof(CardData.PackType)).Length];

	/// <summary>
	/// An empty slot means that rarity has no glow.
	/// </summary>
	public GameObject[] rarityGlow = new GameObject[Enum.GetNames(typeof(Rarity)).Length];

	public int TotalNumber(CardData.PackType packType)
	{
		return packTotals[(int)packType];
	}

	public int TotalNumber(Inventory.Card card)
	{
		return TotalNumber(card.CardData.packType);
	}

	public Texture2D PackIcon(Inventory.Card card)
	{
		return packIcons[(int)card.CardData.packType];
	}

	public GameObject RarityGlow(Rarity rarity)
	{
		return rarityGlow[(int)rarity];
	}
}
