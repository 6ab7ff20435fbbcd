/*
 * Drives a continuous laser from FixedUpdate. While firing, it spawns the beam effect at the
 * muzzle point and raycasts forward up to ShootRange against the Default and Zombies layers. The
 * line renderer is stretched to the hit, a dot effect is placed there, and per-step damage goes to
 * objects tagged "Zombie". When not firing, each physics step calls StopFiring, which destroys the
 * beam and the dot. The looping sound is coordinated with otherWeapon so that two lasers do not
 * both start it.
 */
using UnityEngine;

[AddComponentMenu("Weapons/WeaponLaser")]
public class WeaponLaser : TunableWeaponScript<WeaponLaser> {
	public Object		LaserFXPrefab;
	public Object		LaserDotFXPrefab;
	
	private GameObject	fireEffectAttachObj;
	private GameObject	fireEffect;	
	private LineRenderer	lineRenderer;
	private GameObject  laserDotEffect;

	private float rayCastRefireTimer;
	private float rayCastLen;

	private void	FixedUpdate()
	{
		UpdateHeading();

		if(isFiring)
		{
			if (!fireEffectAttachObj)
			{
				fireEffectAttachObj = GenUtil.findChild(gameObject, "Spawn_Projectile_Point");
			}

			if (fireEffectAttachObj && !fireEffect && LaserFXPrefab)
			{
				fireEffect = (GameObject)Instantiate(LaserFXPrefab, fireEffectAttachObj.transform.position, fireEffectAttachObj.transform.rotation);
				lineRenderer = fireEffect.GetComponentInChildren<LineRenderer>();
			}
			
			Vector3 rotation = fireEffectAttachObj.transform.rotation.eulerAngles;
			// Zeroing pitch keeps the beam level no matter how the muzzle point tilts.
			rotation.x = 0;
			fireEffect.transform.rotation = Quaternion.Euler(rotation);
			fireEffect.transform.position = fireEffectAttachObj.transform.position;

			RaycastHit hit;
			int PlayerWeaponRayCastLayerMask = (1 << (int)LayerEnum.ELayer.Default) | (1 << (int)LayerEnum.ELayer.Zombies);
			if(Physics.Raycast(fireEffect.transform.position, fireEffect.transform.forward, out hit, data.ShootRange, PlayerWeaponRayCastLayerMask))
			{
				// Point 1 is along local z, so the drawn beam ends exactly at the hit distance.
				lineRenderer.SetPosition(1, new Vector3(0,0,hit.distance));

				if (!laserDotEffect && LaserDotFXPrefab)
				{
					laserDotEffect = (GameObject)Instantiate(LaserDotFXPrefab, hit.point, Quaternion.identity);
				}

				if (laserDotEffect)
				{
					laserDotEffect.transform.position = hit.point;
				}

				GameObject gameObject = hit.collider.gameObject;

				if (gameObject.tag == "Zombie")
				{
					Character zombieScript = gameObject.GetComponent<Character>();
					if (zombieScript != null)
					{
						DamageInfo damageInfo = new DamageInfo(gameObject, null, Vector3.zero);
						// Accuracy is rolled every physics step. With AccuracyPercent 80, rolls
						// below 80 deal full adjusted damage and the rest deal 0.
						float damage = (Random.Range(0.0f, 100.0f) < (float)data.AccuracyPercent) ? AdjustedDamage(ref damageInfo) : 0;
						damageInfo.isContinuous = true;
						// Damage is scaled by the step time, so the adjusted damage acts as a rate
						// per second. For example, 50 × 0.02 gives 1 per step.
						zombieScript.TakeDamage(damage * Time.deltaTime, damageInfo);
					}
				}
			}
			else
			{
				// With no hit, the beam is drawn to full range and the dot is removed.
				lineRenderer.SetPosition(1, new Vector3(0,0,data.ShootRange));
				if (laserDotEffect)
				{
					Destroy(laserDotEffect);
				}
			}
		}
		else
		{
			StopFiring();
		}

		// The loop starts only if the other weapon is not already playing its own loop.
		if (isFiring && !isPlayingSound && ((otherWeapon == null) || !otherWeapon.isPlayingSound))
		{
			StartLoopingFiringSound();
			PlayOneShotFiringSound();
			isPlayingSound = true;
		}
		else if (!isFiring && isPlayingSound) 
		{
			StopLoopingFiringSound();
			// The stop one-shot is skipped while the other weapon's loop still plays, so its sound
			// is not cut short audibly.
			if ((otherWeapon == null) || !otherWeapon.isPlayingSound)
			{
				PlayOneShotStopLoopingSound();
			}

			isPlayingSound = false;
		}
	}

	public override void StopFiring()
	{
		// This runs on every non-firing step, so the checks keep repeat calls cheap.
		if (fireEffect)
		{
			Destroy(fireEffect);
			fireEffect = null;

			StopLoopingFiringSound();
			PlayOneShotStopLoopingSound();
			isPlayingSound = false;
		}

		if (laserDotEffect)
		{
			Destroy(laserDotEffect);
			laserDotEffect = null;
		}

		//call base stop firing
		base.StopFiring();
	}
}
