/*
 * When collected, adds a card with a fixed name to the profile's inventory.
 */
using UnityEngine;

public class BlueprintScript : PickupBaseScript
{
	public override void OnPickedUp() {
		Profile.Inventory.AddCard("PLACEHOLDER");
	}
}
