using UnityEngine;

/// <summary>
/// One stat row on the back of an item card. ItemCard_StatBlock builds the rows, fills the label
/// and number, and sets the compare icon when the row has one.
/// </summary>
public class ItemCard_Stat : MonoBehaviour
{
	public BriteviaText labelText;
	public BriteviaText numberText;
	public BriteviaSprite comparisonIcon;
}
