/*
 * Treasure card data, adding a currency value to what CardData holds.
 */
using UnityEngine;

[AddComponentMenu("Game Data/Treasure")]
public class TreasureData : CardData
{
	public int currencyValue = 0;
}
