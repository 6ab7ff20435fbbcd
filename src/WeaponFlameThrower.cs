using UnityEngine;

[AddComponentMenu("Weapons/WeaponFlameThrower")]
public class WeaponFlameThrower : WeaponSideMounted {
	public Object	FXPrefab;
	public Object	FXHitPrefab;

	private GameObject		fireEffectAttachObj;
	private GameObject		fireEffect;
	private bool			isFiringLast;
	private float			burnAttachedZombiesTimer;
	private CarControl		carControl;

	// Use this for initialization
	void Start ()
	{
		base.Start();
		// The first burn of attached zombies waits 0.15 s.
		burnAttachedZombiesTimer = 0.15f;
		
		carControl = gameObject.transform.root.gameObject.GetComponent<CarControl>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		base.Update();
		
		if (isFiring)
		{
			if (!isFiringLast)
			{
				triggerTime = Time.time;
			}
		}
		else
		{
			// Releasing the trigger keeps the flame going until 0.5 s past the press.
			if (isFiringLast && (Time.time > (triggerTime + 0.5f)))
			{
				StopFiring();
			}
		}
		
		if (isFiring)
		{
			if (!fireEffectAttachObj)
			{
				fireEffectAttachObj = GenUtil.findChild(gameObject, "Spawn_Projectile_Point");
			}
			
			if (fireEffectAttachObj && !fireEffect)
			{
				fireEffect = (GameObject)Instantiate (FXPrefab, fireEffectAttachObj.transform.position, fireEffectAttachObj.transform.rotation);
				fireEffect.transform.parent = fireEffectAttachObj.transform;
				// The flame effect gets raw data.Damage, while attached zombies below get the
				// adjusted damage.
				fireEffect.GetComponent<AttackScript>().Damage = data.Damage;

				StartLoopingFiringSound();
				PlayOneShotFiringSound();
			}

			//burn all of the zombies on the car
			System.Collections.Generic.List<CarControl.ZombieAttachToCarInfo> zombiesAttachedToCar = carControl.GetZombieAttachPoints(whichSide);
			System.Collections.Generic.List<ZombieBase> filteredZombies = new System.Collections.Generic.List<ZombieBase>();
			foreach (CarControl.ZombieAttachToCarInfo zombieInfo in zombiesAttachedToCar)
			{
				//a couple of filter above that don't really belong here - but make sure the zombie isn't straight
				//dead before getting into this.  Also bail if we are already on fire
				ZombieBase zombie = zombieInfo.zombie;
				if (zombie && !zombie.IsTakingConstantDamage())
				{
					filteredZombies.Add(zombie);
				}
			}
			if (filteredZombies.Count > 0)
			{
				// The countdown runs only while an eligible zombie is attached, and isn't reset
				// between bursts.
				if ((burnAttachedZombiesTimer -= Time.deltaTime) <= 0.0f)
				{
					//burn every ~0.1 - 0.2 seconds
					burnAttachedZombiesTimer = Random.Range(0.1f, 0.2f);

					//pick a random zombie to burn
					ZombieBase zombie = filteredZombies[Random.Range(0, filteredZombies.Count)];

					DamageInfo damageInfo = new DamageInfo(gameObject, null, Vector3.zero);
					// Marked as flames so the zombie can treat this hit as burning.
					damageInfo.isFlames = true;
					zombie.TakeDamage(AdjustedDamage(ref damageInfo), damageInfo);
				}
			}
		}

		isFiringLast = isFiring || isFiringLast;
	}

	public override void StopFiring()
	{
		if(isFiringLast)
		{
			isFiringLast = false;

			if (fireEffect)
			{
				Destroy(fireEffect);
				fireEffect = null;
			}

			StopLoopingFiringSound();
			PlayOneShotStopLoopingSound();
		}

		//call base stop firing
		base.StopFiring();
	}
}
