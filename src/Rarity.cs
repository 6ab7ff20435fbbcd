/// <summary>
/// Card rarity from worst to best; the code compares rarities by value and uses the value of the
/// first five as an index (LoadoutData, ItemCard_Front). Treasure stands apart, after them.
/// </summary>
public enum Rarity
{
	Common,
	Uncommon,
	Superior,
	Epic,
	Legendary,
	Treasure
}
