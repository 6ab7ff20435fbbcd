/*
 * Store card view; the write-only Visible shows or hides the icon and frame and activates or
 * deactivates the text object.
 */
using UnityEngine;

public class StoreCard : MonoBehaviour {
	public BriteviaSprite icon;
	public BriteviaFrame  frame;
	public BriteviaText   text;

	public CollectibleData data;
	public LootTable table;

	public float flipTimer = 0.0f;
	public float fxTimer = 0.0f;

	public bool Visible{
		set { 
				icon.Visible = value; 
				frame.Visible = value; 
				text.gameObject.active = value;
		}
	}
		
}
