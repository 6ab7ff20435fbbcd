using UnityEngine;

/// <summary>
/// Health dropped by a zombie, as an orb that repairs the player's car when it arrives.
/// </summary>
public class HealthOrb : Orb
{
	public int healthToGivePlayer = 0;

	public static void Spawn(Vector3 position, int health)
	{
		Spawn<HealthOrb>(position).healthToGivePlayer = health;
	}

	public override void OnArrival()
	{
		CarControl car = CarControl.get();
		if (car != null)
		{
			car.Repair(healthToGivePlayer);
		}

		if (HUD.Instance != null)
		{
			HUD.Instance.OnPickup(Pickup.Category.Health, null);
		}
	}
}
