/*
 * Holds the display data shared by collectible game data: names, flavor text, rarity, localization
 * flags, collection visibility and three icon links.
 */
using UnityEngine;

[ AddComponentMenu("Game Data/Do Not Use/Base Collectible") ]
public class CollectibleData : BaseData
{
	[HideInInspector] public string fancyName;
	[HideInInspector] public string flavorText;
	[HideInInspector] public Rarity rarity;
	[HideInInspector] public bool fancyNameLocalized;
	[HideInInspector] public bool flavorTextLocalized;
	[HideInInspector] public bool showInCollection;
	[HideInInspector] public AssetLink iconLocked;
	[HideInInspector] public AssetLink iconUnlocked;
	[HideInInspector] public AssetLink iconTransparent;
	
	/// <summary>
	/// Returns -1 for every level unless a subclass overrides it.
	/// </summary>
	public virtual int ItemScore(int level)
	{
		return -1;
	}
};
