using UnityEngine;

/// <summary>
/// Health dropped by a zombie, as an orb that repairs the player's car when it arrives.
/// </summary>
public class HealthOrb : Orb
{
	public int healthToGivePlayer = 0;

	public static void Spawn(Vector3 position, int health)
	{
		// Kept at least 1 unit up, like the XP orb.
		position.y = Mathf.Max(position.y, 1.0f);

		GameObject gob = new GameObject("HealthOrb");
		gob.transform.position = position;

		HealthOrb o = gob.AddComponent<HealthOrb>();
		o.healthToGivePlayer = health;
		o.RecycledObjStart();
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
