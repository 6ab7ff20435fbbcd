/*
 * A component with no behavior: it only holds inspector-assigned tabs, scroll widgets and three
 * prefabs.
 */
using UnityEngine;

public class LoadoutFolder : MonoBehaviour
{
	public BriteviaTabs tabs;
	public BriteviaScrollList scrollList;
	public BriteviaScrollPicker scrollPicker;
	public GameObject iconPrefab;
	public GameObject saleIconPrefab;
	public GameObject emptySlotPrefab;
}
