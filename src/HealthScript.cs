/*
 * When collected, finds the object named Player and repairs its CarControl by the tuned value. It
 * does nothing if either lookup fails.
 */
using UnityEngine;

public class HealthScript : PickupBaseScript
{
	public override void OnPickedUp() {
		GameObject car = GameObject.Find("Player");
		if (car != null) {
			CarControl carControl = car.GetComponent<CarControl>();
			if (carControl != null) {
				carControl.Repair(tunableData.value);
			}
		}
	}
}
