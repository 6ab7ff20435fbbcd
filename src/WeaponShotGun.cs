/*
 * Fires a shotgun from Update whenever there is a CurrentTarget and 1/FireRate seconds have passed
 * since fireTime. Damage is applied at once to every character within ShootRange on the flat
 * plane. A character counts if it lies within 1.5 units sideways of the weapon's line or inside
 * half of SpreadAngle. shotWeaponLastUpdate is true only on frames where a shot was taken.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Weapons/WeaponShotGun")]
public class WeaponShotGun : TunableWeaponScript<WeaponShotGun> {
	public Object 	FXPrefab;
	private GameObject fireLoc;
	private GameObject attackObj;
	private int attackObjFrameCount;

	public float fireTime { get; private set; }

	void Start ()
	{
		// Energy is treated as per shot rather than continuous.
		continuousEnergyUse = false;
		fireLoc = GenUtil.findChild(gameObject, "Spawn_Projectile_Point");
	}
	
	void Update ()
	{
		base.Update();
		UpdateHeading();

		bool doFire = (CurrentTarget != null);

		if(doFire && Time.time < (fireTime + (1.0f / data.FireRate)))
		{
			doFire = false;
		}

		shotWeaponLastUpdate = false;

		if(!doFire)
		{
			return;
		}

		WeaponShotGun otherShotGun = otherWeapon as WeaponShotGun;
		// The firing sound is skipped if the other shotgun fired within the last 0.15 s, so paired
		// shots sound once.
		if (otherShotGun == null || (Time.time - otherShotGun.fireTime) > 0.15f) {
			PlayOneShotFiringSound ();
		}
		fireTime = Time.time;

		GameObject fxObj = (GameObject)Instantiate (FXPrefab, fireLoc.transform.position, fireLoc.transform.rotation);
		fxObj.transform.parent = transform;

		float halfPanWidth = 1.5f;
		float spreadAngle = data.SpreadAngle / 2.0f;
		float shootRange = data.ShootRange;

		Vector3 flatForward = transform.forward;
		Vector3 flatRight = transform.right;
		flatForward.y = 0;
		flatForward.Normalize();

		Vector3 weaponPosition = transform.position;

		float cosAngle = Mathf.Cos(spreadAngle * Mathf.Deg2Rad);

		DamageInfo damageInfo = new DamageInfo();
		bool velocitySet = false;

		List<Character> zombieList = CharacterManagerScript.get().getCharacters();

		for (int i = 0; i < zombieList.Count; ++i) {
			Character zombie = zombieList[i];
			if (!zombie) {
				continue;
			}

			Vector3 toZombie = zombie.transform.position - weaponPosition;
			toZombie.y = 0;
			float dist = toZombie.magnitude;

			if(dist > shootRange) {
				continue;
			}

			float rightDist = Mathf.Abs(Vector3.Dot(toZombie, flatRight));

			// Zombies inside the 1.5-unit corridor are hit regardless of angle. For example, with
			// SpreadAngle 30, a zombie 2 ahead and 1 to the side sits at about 27°, outside the
			// 15° half-cone, yet is still hit.
			if(rightDist > halfPanWidth) {
				Vector3 toZombieNormalized = toZombie / dist;
				float cos = Vector3.Dot(toZombieNormalized, flatForward);
				if(cos < cosAngle) {
					continue;
				}
			}

			if(!velocitySet) {
				velocitySet = true;
				// The knockback direction runs from the car to the first zombie hit, and all
				// others share it. The int overload of Random.Range gives a speed of 12 to 21.
				damageInfo.velocity = (zombie.gameObject.transform.position - CarControl.get().transform.position).normalized * Random.Range(12,22);
			}

			// Unlike the machine gun, accuracy is rolled separately for each zombie.
			zombie.TakeDamage((Random.Range(0.0f, 100.0f) < (float)data.AccuracyPercent) ? AdjustedDamage(ref damageInfo) : 0, damageInfo);
		}

		shotWeaponLastUpdate = true;
	}

	public override bool ReadyToFire () {
		if (CurrentTarget != null) {
			// Ready only while the heading to the target from the muzzle is within 5.
			return CalculateTargetHeadingRelativeToMuzzle() <= 5.0f;
		}

		return false;
	}


}
