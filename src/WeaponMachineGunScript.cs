/*
 * Fires a machine gun from Update. A timer allows one FireBullet call per 1/FireRate seconds while
 * firing. When firing starts, recycled muzzle effects spawn at one or two spawn points; when it
 * stops, StopFiring removes them and ends the sounds. FireBullet spawns a visual bullet but
 * resolves damage instantly with raycasts. A Default-layer ray shortens the range at the first
 * obstacle. A RaycastAll against the Zombies layer then damages every zombie along that shortened
 * range, using one accuracy roll per shot.
 */
using UnityEngine;

[AddComponentMenu("Weapons/WeaponMachineGunScript")]
public class WeaponMachineGunScript : TunableWeaponScript<WeaponMachineGunScript> {
	public GameObject BulletPrefab;
	public GameObject FireEffectPrefab;

	private ParticleSystemRecycler.OwnedObject m_fireEffect;
	private ParticleSystemRecycler.OwnedObject m_fireEffect2;
	private bool m_isFiringLast;
	private float m_shootTimer;
	private Transform m_fireLoc;
	private Transform m_fireLoc2;

	private	Quaternion	startRotation;
	private	Quaternion	goalRotation;
		
	// Use this for initialization
	void Start ()
	{
		GameObject child = GenUtil.findChild(gameObject, "Spawn_Projectile_Point");
		if (child)
			m_fireLoc = child.transform;
		child = GenUtil.findChild(gameObject, "Spawn_Projectile_Point2");
		if (child)
			m_fireLoc2 = child.transform;
	}
	
	// Update is called once per frame
	void Update () 
	{
		base.Update();
		UpdateHeading ();

		if (data == null)
			return;

		// The timer keeps growing while idle and is reset only by FireBullet. So after a pause,
		// the first shot goes out on the first firing frame. With FireRate 10, shots are at least
		// 0.1 s apart.
		if ((m_shootTimer = m_shootTimer + Time.deltaTime) >= 1.0f / (float)data.FireRate)
		{
			if (isFiring)
				FireBullet();
		}

		if (isFiring && !m_isFiringLast)
		{
			if (FireEffectPrefab)
			{
				m_fireEffect = ObjectRecycler.Instantiate_Owned(FireEffectPrefab, m_fireLoc.position, m_fireLoc.rotation);
				m_fireEffect.spawnedObject.transform.parent = m_fireLoc.transform;

				// A second muzzle effect is made only when a "Spawn_Projectile_Point2" child was
				// found in Start.
				if (m_fireLoc2 != null)
				{
					m_fireEffect2 = ObjectRecycler.Instantiate_Owned(FireEffectPrefab, m_fireLoc2.position, m_fireLoc2.rotation);
					m_fireEffect2.spawnedObject.transform.parent = m_fireLoc2.transform;
				}
			}
		}
		else if (!isFiring && m_isFiringLast)
		{
			StopFiring();
		}

		if (isFiring && !isPlayingSound && ((otherWeapon == null) || !otherWeapon.isPlayingSound))
		{
			StartLoopingFiringSound();
			PlayOneShotFiringSound();
			isPlayingSound = true;
		}
		else if (!isFiring && isPlayingSound) 
		{
			StopLoopingFiringSound();
	
			if ((otherWeapon == null) || !otherWeapon.isPlayingSound)
			{
				PlayOneShotStopLoopingSound();
			}

			isPlayingSound = false;
		}
		// Unlike the side-mounted weapons, this holds last frame's input. That is what the start
		// and stop edge tests above rely on.
		m_isFiringLast = isFiring;
	}

	public override void StopFiring()
	{
		if (isPlayingSound) 
		{
			StopLoopingFiringSound();
			PlayOneShotStopLoopingSound();
			isPlayingSound = false;
		}

		m_isFiringLast = false;

		if (m_fireEffect)
		{
			m_fireEffect.Destroy();
			m_fireEffect = null;
		}
		
		if (m_fireEffect2)
		{
			m_fireEffect2.Destroy();
			m_fireEffect2 = null;
		}
		
		base.StopFiring();
	}

	private void FireBullet()
	{
		// The reset comes before the prefab check, so without a BulletPrefab the cadence continues
		// but no damage is dealt at all.
		m_shootTimer = 0.0f;
		if (!BulletPrefab)
			return;

		Vector3 position;
		if (m_fireLoc)
			position = m_fireLoc.position;
		else
			position = gameObject.transform.position;
		
		Vector3 rotation = gameObject.transform.eulerAngles;
		rotation.x = 0;
		// The yaw is randomised within ±RandomSpread degrees, so 5 gives -5 to 5. The spread only
		// rotates the spawned bullet: its velocity and the damage rays use the unspread forward.
		rotation.y = rotation.y + Random.Range (-data.RandomSpread, data.RandomSpread);
		Quaternion spawnRotation = Quaternion.Euler(rotation);
		
		ParticleSystemRecycler.OwnedObject ownedObject = null;
		GameObject bullet = null;
		if (BulletPrefab.GetComponent<RecycledObject>())
		{
			ownedObject = ObjectRecycler.Instantiate_Owned(BulletPrefab, position, spawnRotation);
			bullet = ownedObject.spawnedObject;
		}
		else
		{
			bullet = (GameObject)Instantiate(BulletPrefab, position, spawnRotation);
		}
		
		RecycledObject recycledObject = bullet.GetComponent<RecycledObject>();
		if (!recycledObject)
		{
			recycledObject = bullet.AddComponent<RecycledObject>();
		}
		// ownedObject stays null for bullets created with plain Instantiate.
		recycledObject.ownedObject = ownedObject;
		
		Vector3 scale = Vector3.one;
		// Only length is scaled. An EffectScale of 2 gives a scale of (1, 1, 2).
		scale.z = scale.z * data.EffectScale;
		bullet.transform.localScale = scale;
		
		MoverScript mover = bullet.GetComponent<MoverScript>();
		if (!mover)
		{
			mover = bullet.AddComponent<MoverScript>();
		}
		mover.WorldVelocity = gameObject.transform.forward * data.ShootSpeed;
		mover.Dampening = 0.01f;
		
		Vector3 offsetPosition = gameObject.transform.position;
		// The rays start at height 1 and one unit behind the weapon along its flattened forward.
		// This lets zombies right at the muzzle still fall inside the ray.
		offsetPosition.y = 1.0f;
		Vector3 projectileDirection = gameObject.transform.forward;
		projectileDirection.y = 0;
		projectileDirection.Normalize();
		offsetPosition = offsetPosition - (projectileDirection * 1.0f);
		
		RaycastHit hit;
		hit = new RaycastHit();
		float shootRange = data.ShootRange;
		// A Default-layer hit caps the range. For example, ShootRange 30 with a wall at 12 gives
		// 12, so zombies behind the wall are not hit.
		if (Physics.Raycast(offsetPosition, projectileDirection, out hit, shootRange, (1 << (int)LayerEnum.ELayer.Default )) == true)
		{
			shootRange = hit.distance;
		}
		// The visual bullet expires when it reaches that range. For example, 12 / ShootSpeed 60
		// gives 0.2 s.
		mover.LifeSpan =  shootRange / data.ShootSpeed;
		RaycastHit[] hits = Physics.RaycastAll(offsetPosition, projectileDirection, shootRange, (1 << (int)LayerEnum.ELayer.Zombies ));
		if (hits != null)
		{
			DamageInfo damageInfo = new DamageInfo(gameObject, null, mover.WorldVelocity.normalized * 10.0f);
			// One roll covers the whole shot: every zombie on the ray takes full damage, or all
			// take 0.
			float damage = (Random.Range(0.0f, 100.0f) < (float)data.AccuracyPercent) ? AdjustedDamage(ref damageInfo) : 0;
			
			for (int i = 0; i < hits.Length; i++) 
			{
				GameObject gameObject = hits[i].collider.gameObject;
				ZombieBase zombieScript = gameObject.GetComponent<ZombieBase>();
				if (zombieScript != null)
				{
					zombieScript.TakeDamage(damage, damageInfo);
				}
			}
		}
		
		if (ownedObject != null && ownedObject.isRecycledObject)
		{
			// Bullets taken from the recycler need their mover restarted, since they are reused
			// rather than freshly created.
			mover.RecycledObjStart();
		}
	}
}
