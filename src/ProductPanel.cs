/*
 * Bundles icon, currency icon, new marker and name, info and price text for one product panel.
 */
using UnityEngine;

public class ProductPanel : MonoBehaviour
{
	public BriteviaSprite icon;

	public BriteviaSprite currencyIcon;

	public GameObject newIcon;

	public BriteviaText nameText;

	public BriteviaText infoText;

	public BriteviaText priceText;
}
