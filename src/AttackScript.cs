/*
 * Deals damage when this object touches something, then optionally spawns a hit effect and removes
 * itself. Trigger and physics contacts both go through OnCollide. With HitZombies set it damages a
 * Character; otherwise it damages an AttackableObject, sending hits on the player's hierarchy to
 * the car's AttackableObject, and then calls the SetOnHitCB callback. Only physics collisions
 * spawn DestroyEffect or destroy the object; with WaitForParticles it stops child emitters and
 * Update destroys it when destroyTimer runs out.
 */
using UnityEngine;
using System.Linq;

public class AttackScript : MonoBehaviour
{
    public bool HitZombies = false;
    public bool OneTimeDamage = true;
    public float Damage = 0;

    public bool DestroyObjOnHit = true;

    public GameObject DestroyEffect = null;

	public enum EDestroyEffectRotation
	{
		NONE,
		RANDOM_FULL,
		RANDOM_AROUND_Y
	};
	public EDestroyEffectRotation DestroyEffectRotation = EDestroyEffectRotation.NONE;
	public bool SpawnDestroyEffectOnGround = false;

    public bool WaitForParticles = false;

    /// <summary>
    /// Set once the object starts waiting for particles, so it deals no more damage while
    /// lingering.
    /// </summary>
    bool ignoreCollisions = false;
	[HideInInspector]
	public float destroyTimer = 0.0f;

	public delegate void OnHitCB( GameObject other, AttackableObject attackableObject, AttackScript thisAttackScript );
	OnHitCB onHitCB;

	public bool isFlames = false;
	public DamageInfo.ESource damageSource = DamageInfo.ESource.Other;

	void OnTriggerEnter( Collider other )
	{
		if( !other.enabled )
		{
			return;
		}

		OnCollide(other.gameObject, other, null);
	}

	void OnCollisionEnter( Collision collision )
	{
		OnCollide( collision.gameObject, null, collision );
    }

	void OnCollide( GameObject other, Collider collider, Collision collision )
	{
		if( this.ignoreCollisions )
		{
			return;
		}

		if( this.HitZombies )
		{
			if( this.OneTimeDamage )
			{
				// With OneTimeDamage false this branch deals nothing; only objects with a
				// Character component are hurt.
				Character obScript =  other.GetComponent<Character>();
				if( obScript )
				{
					DamageInfo di = new DamageInfo( this.gameObject, null, Vector3.zero );
					if( true == this.isFlames )
					{
						di.isFlames = true;
					}
					obScript.TakeDamage( Damage, di );
				}
			}
		}
		else
		{
			AttackableObject atObjScript = null;
			DamageInfo damageInfo = null;

			// Compares the root, so a hit on any child collider of the player counts as hitting
			// the player.
			if( other.transform.root.gameObject == GameManagerScript.@get().player )
			{
				atObjScript = GameManagerScript.@get().carControl.attackableObject;
				
				damageInfo = new DamageInfo();
				damageInfo.source = this.damageSource;
			}
			else
			{
				atObjScript = other.GetComponent<AttackableObject>();
			}

			// Zero or negative Damage skips TakeDamage, but the callback below still fires, even
			// when atObjScript is null.
			if( 0 < Damage && atObjScript )
			{
				atObjScript.TakeDamage( Damage, null, Vector3.zero, damageInfo );
			}

			if( null != this.onHitCB )
			{
				this.onHitCB( other, atObjScript, this );
			}
		}

		// Trigger contacts pass a null collision, so they never spawn the effect or destroy this
		// object.
		if( null != collision )
		{
			if( null != this.DestroyEffect && PerfManagerScript.s_enableParticles )
			{
				Vector3 pos = this.transform.position;
				if( this.SpawnDestroyEffectOnGround )
				{
					pos.y = 0;
				}

				Quaternion rot = Quaternion.identity;
				if( this.DestroyEffectRotation == EDestroyEffectRotation.RANDOM_AROUND_Y )
				{
					rot = Quaternion.AngleAxis( UnityEngine.Random.Range( 0, 360 ), Vector3.up );
				}
				else if( this.DestroyEffectRotation == EDestroyEffectRotation.RANDOM_FULL )
				{
					rot = UnityEngine.Random.rotation;
				}
				ObjectRecycler.Instantiate_OneShot( this.DestroyEffect, pos, rot );
			}

			if( this.DestroyObjOnHit )
			{
				if( true == this.WaitForParticles )
				{
					this.ignoreCollisions = true;
					destroyTimer = 0;
					ParticleEmitter[] childEmitter = (ParticleEmitter[])this.gameObject.GetComponentsInChildren( typeof( ParticleEmitter ) );
					foreach( ParticleEmitter cur in childEmitter )
					{
						// Waits as long as the longest particle lifetime, e.g. emitters with
						// maxEnergy 1.5 and 3 give a 3-second delay.
						destroyTimer = Mathf.Max( destroyTimer, cur.maxEnergy );
						cur.emit = false;
					}
				}
				else
				{
					GameObject.Destroy(this.gameObject);
				}
			}
		}
	}

	void Update()
	{
		if( destroyTimer > 0 )
		{
			destroyTimer -= Time.deltaTime;
			if( destroyTimer <= 0 )
			{
				destroyTimer = 0;
				GameObject.Destroy( this.gameObject );
			}
		}
	}

	public void SetOnHitCB( OnHitCB cb )
	{
		onHitCB = cb;
	}
}
