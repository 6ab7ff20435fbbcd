using UnityEngine;

/// <summary>
/// A loot pickup spawned by PickupManager from the Tunables/PickupData children, one per category.
/// It carries the CollectibleData it stands for and hands it over when the player's car collects
/// it: cards go into the mission's loot, buffs repair or recharge the car, power-ups start on the
/// car. A power-up pickup flies to the car once it is within the power-up's vacuum distance and
/// vanishes after its lifetime; an autoVacuum pickup (e.g. pinata loot) flies to the car at once.
/// </summary>
public class Pickup : PickupBaseScript
{
	/// <summary>
	/// HUD.pickupEffects is indexed by these values.
	/// </summary>
	public enum Category
	{
		None,
		Health,
		Energy,
		Item,
		Car,
		Treasure,
		Trinket,
		Invulnerability,
		QuadDamage,
		NoSleep,
	}

	/// <summary>
	/// The power-up pickup lying in the world, if any; PickupManager spawns no other meanwhile.
	/// </summary>
	public static Pickup ExistingPowerUp = null;

	/// <summary>
	/// Card pickups spawned but not yet collected. PickupManager caps the cards in loot plus
	/// these.
	/// </summary>
	public static int NumCardsInProgress = 0;

	public Category category = Category.None;
	public bool autoVacuum = false;
	public float vacuumAcceleration = 40.0f;

	private CollectibleData m_collectibleData = null;
	private bool m_countedAsCard = false;
	private bool m_pickedUp = false;
	private float m_vacuumSpeed = 0.0f;

	public CollectibleData CollectibleData
	{
		get { return m_collectibleData; }
		set
		{
			Uncount();
			m_collectibleData = value;
			if (value is CardData)
			{
				m_countedAsCard = true;
				++NumCardsInProgress;
			}
			if (value is PowerUpData)
			{
				ExistingPowerUp = this;
			}
		}
	}

	public new void Update()
	{
		base.Update();

		PowerUpData powerUp = m_collectibleData as PowerUpData;
		if (powerUp != null && Time.time - StartTime > powerUp.lifeTime)
		{
			Destroy(gameObject);
			return;
		}

		CarControl car = CarControl.get();
		if (m_pickedUp || car == null)
			return;

		Vector3 toCar = car.transform.position - transform.position;
		bool vacuum = autoVacuum || (powerUp != null && toCar.sqrMagnitude < powerUp.vacuumDistance * powerUp.vacuumDistance);
		if (!vacuum)
		{
			m_vacuumSpeed = 0.0f;
			return;
		}

		// Physics would fight the pull, so a settling rigidbody stops simulating.
		if (rigidbody != null)
		{
			rigidbody.isKinematic = true;
		}

		// Collected by the trigger child once it touches the car.
		m_vacuumSpeed += vacuumAcceleration * Time.deltaTime;
		transform.position = Vector3.MoveTowards(transform.position, car.transform.position, m_vacuumSpeed * Time.deltaTime);
	}

	/// <summary>
	/// The trigger calls this on every frame the car touches it until the pickup is gone, so the
	/// data is handed over only the first time.
	/// </summary>
	public override void OnPickedUp()
	{
		if (m_pickedUp)
			return;
		m_pickedUp = true;

		CollectibleData data = m_collectibleData;
		CarControl car = CarControl.get();

		if (data is CardData || data is TrinketData)
		{
			Profile.AddLoot(data.name, data is CardData);
		}
		else if (data is BuffData)
		{
			BuffData buff = (BuffData)data;
			if (car != null)
			{
				if (buff.buff == Buff.Health)
				{
					car.Repair(buff.amount);
				}
				else if (buff.buff == Buff.Energy)
				{
					car.Recharge(buff.amount);
				}
			}
		}
		else if (data is PowerUpData)
		{
			PowerUpData powerUp = (PowerUpData)data;
			if (car != null)
			{
				car.StartPowerUp(powerUp, GetPowerUpDuration(powerUp));
			}
		}

		if (HUD.Instance != null)
		{
			HUD.Instance.OnPickup(category, data);
		}

		Uncount();
	}

	/// <summary>
	/// The duration for the player's level of this power-up; levels past the table use its last
	/// entry.
	/// </summary>
	private static float GetPowerUpDuration(PowerUpData powerUp)
	{
		if (powerUp.durationForLevel == null || powerUp.durationForLevel.Length == 0)
			return 0.0f;

		int level = Mathf.Clamp(Profile.GetPowerUpLevel(powerUp.type), 0, powerUp.durationForLevel.Length - 1);
		return powerUp.durationForLevel[level];
	}

	private void Uncount()
	{
		if (m_countedAsCard)
		{
			m_countedAsCard = false;
			--NumCardsInProgress;
		}
		if (ExistingPowerUp == this)
		{
			ExistingPowerUp = null;
		}
	}

	/// <summary>
	/// The trigger is a child, so it goes with this object.
	/// </summary>
	void OnDestroy()
	{
		Uncount();
	}
}
