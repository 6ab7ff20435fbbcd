/*
 * When the player collects this pickup, adds its tuned value to the car's energy.
 */
using UnityEngine;

public class AmmoScript : PickupBaseScript
{
	public override void OnPickedUp() {
		GameManagerScript.get().carControl.ChangeEnergy(tunableData.value);
	}
}
