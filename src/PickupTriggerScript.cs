/*
 * Trigger child that calls the parent pickup's OnPickedUp when the player car's trigger collider
 * enters or stays inside it, then destroys both objects.
 */
using UnityEngine;

public class PickupTriggerScript : MonoBehaviour
{
	PickupBaseScript parentScript;

	void Awake() {
		parentScript = transform.parent.GetComponent<PickupBaseScript>();
	}

	void OnTriggerEnter(Collider other) {
		CarTriggerScript playerCar = GameManagerScript.get().player.GetComponentInChildren<CarTriggerScript>();
		if (other == playerCar.collider) {
			parentScript.OnPickedUp();

			Destroy(parentScript.gameObject);
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Also collects when the car is already inside as the trigger appears.
	/// </summary>
	void OnTriggerStay(Collider other) {
		OnTriggerEnter(other);
	}
}
