/*
 * Runs a side-mounted saw. While firing, it turns on a trigger sphere that damages any ZombieBase
 * it touches, and every 0.2 s it asks the car to splatter the zombies clinging to its side. Update
 * watches isFiringLast for the start and end of a firing session. At the start it plays the "_In"
 * clip, enables the collider and starts the sounds. About half a second after firing began and the
 * trigger is released, StopFiring plays "_Out" and stops the sounds. Whenever no clip is playing,
 * the loop or idle clip follows, and entering idle turns the collider off again.
 */
using UnityEngine;

[AddComponentMenu("Weapons/WeaponBuzzSaw")]
public class WeaponBuzzSaw : WeaponSideMounted {
	public  string					AnimationPrefix;
	private Animation 				anims;
	private SphereCollider			collider;
	private float					sawAttachedZombiesTimer;
	private CarControl				carControl;
	private bool					isFiringLast;
	private bool					useLeftyAnims;

	public override void OnPostInstantiate()
	{
		base.OnPostInstantiate();

		collider = gameObject.AddComponent<SphereCollider>();
		// The radius is never below 1.25. For example, an extent x of 0.8 gives 1.25, while 2.0
		// stays 2.0.
		collider.radius = Mathf.Max(itemData.collisionExtent.x, 1.25f);
		collider.isTrigger = true;
		// The collider starts off so the saw hurts nothing until Update enables it at the start of
		// firing.
		collider.enabled = false;
	}

	void	Start()
	{
		base.Start();

		carControl = gameObject.transform.root.gameObject.GetComponent<CarControl>();
		anims = GetComponentInChildren<Animation>();
		
		// Left-side clips are used only on side -1 and only when an "_Idle_Left" clip exists.
		// Otherwise that side falls back to the unsuffixed clips.
		useLeftyAnims = (whichSide == -1) && (anims.GetClip(AnimationPrefix + "_Idle_Left") != null);
		
		anims.Play(AnimationPrefix + "_Idle" + (useLeftyAnims ? "_Left" : string.Empty));
		if (gameObject.layer != (int)LayerEnum.ELayer.PlayerTrigger)
		{
			Debug.LogWarning("Weapon " + gameObject.name + " should have layer set to PlayerTrigger!");
			gameObject.layer = (int)LayerEnum.ELayer.PlayerTrigger;
		}
	}

	void	Update()
	{
		base.Update();

		if (isFiring)
		{
			if (!isFiringLast)
			{
				triggerTime = Time.time;
				if (anims != null)
				{
					anims.Play(AnimationPrefix + "_In" + (useLeftyAnims ? "_Left" : string.Empty));
				}
				if (collider != null)
				{
					collider.enabled = true;
				}

				StartLoopingFiringSound();
				PlayOneShotFiringSound();
			}
		}
		else
		{
			// The half second is counted from when firing started, not from release. Trigger at
			// 10.0 and release at 10.1 means StopFiring runs on the first frame after 10.5.
			if (isFiringLast && (Time.time > (triggerTime + 0.5f)))
			{
				StopFiring();
			}
		}
		
		if (!anims.isPlaying)
		{
			if (isFiring) 
			{
				anims.Play(AnimationPrefix + "_Loop" + (useLeftyAnims ? "_Left" : string.Empty));
			}
			else
			{
				anims.Play(AnimationPrefix + "_Idle" + (useLeftyAnims ? "_Left" : string.Empty));
				// The collider goes off only once the "_Out" clip has finished and idle begins, so
				// the saw keeps damaging during the wind-down.
				collider.enabled = false;
			}
		}

		if (isFiring)
		{
			// The timer builds up only while firing and resets to zero otherwise. With frames of
			// about 0.016 s, the splatter call happens roughly every 13 frames.
			if ((sawAttachedZombiesTimer += Time.deltaTime) > 0.2f)
			{
				sawAttachedZombiesTimer = 0.0f;
				if (carControl)
				{
					carControl.SplatterAttachedZombies(whichSide);
				}
			}
		}
		else
		{
			sawAttachedZombiesTimer = 0.0f;
		}
		
		// This flag is cleared only by StopFiring. It therefore marks an open firing session, not
		// the previous frame's input.
		isFiringLast = isFiringLast || isFiring;
	}

	public override void  StopFiring()
	{
		// A repeat call skips the "_Out" clip and sounds but still reaches the base StopFiring.
		if (isFiringLast)
		{
			isFiringLast = false;

			if (anims)
			{
				anims.Play(AnimationPrefix + "_Out" + (useLeftyAnims ? "_Left" : string.Empty));
			}

			StopLoopingFiringSound();
			PlayOneShotStopLoopingSound();
		}
		
		base.StopFiring();
	}

	void	OnTriggerEnter(Collider other)
	{
		OnCollide(other.gameObject);
	}

	void	OnCollisionEnter(Collision collision)
	{
		OnCollide(collision.gameObject);
	}
	
	void    OnCollide(GameObject other)
	{
		ZombieBase zombieScript = other.GetComponent<ZombieBase>();
		
		if (zombieScript != null)
		{
			DamageInfo damageInfo = new DamageInfo(gameObject, null, Vector3.zero);
			zombieScript.TakeDamage(AdjustedDamage(ref damageInfo), damageInfo);
		}
	}
}
