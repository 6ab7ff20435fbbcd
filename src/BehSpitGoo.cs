/*
 * Runs one ranged spit attack for the owning character. Start plays the spit animation and may
 * replace the default wind-up delay with spitTime. Each Update turns toward the target and counts
 * the timer down; once the character faces the target closely enough and the timer has run out, it
 * launches a single projectile on a ballistic arc. The projectile's AttackScript calls back into
 * OnGooHit, which strips the projectile's first child and its collider and lets it linger briefly.
 * isDone watches the same timer, so firing and completion are linked only through it.
 */
using UnityEngine;

public class BehSpitGoo : BehBase {
	
	public override void OnEnter(BehBase last, object obj)
    {
        base.OnEnter(last, obj);
    }
	
	private void Start()
	{
		if(!string.IsNullOrEmpty(m_character.AnimNameAttackSpit))
		{
			m_character.PlayAnim(m_character.AnimNameAttackSpit, new MathUtil.TriBool(false));
		}
		
		// A positive spitTime replaces the default 0.1 second delay, and Update then scales the
		// countdown by the animation speed.
		if(spitTime > 0)
		{
			timer = spitTime;
		}
	}
	
	public float timeBetweenGoo = 0.30f;
	public float spitTime;
	float timer = 0.1f;
	bool didProjectile = false;
	
	void Update()
	{
		if(!m_character.Target)
		{
			return;	
		}
		
		float dt = Time.deltaTime;
		if(spitTime > 0)
		{
			// Ties the countdown to animation playback: at an animation speed of 2, a spitTime of
			// 1 runs out after 0.5 real seconds.
			dt *= m_character.m_currentAnimState.speed;
		}
		
		timer -= dt;

		Vector3 v3_dir = m_character.Target.transform.position - transform.position;
		v3_dir.y = 0;
		float desiredHeading = MathUtil.Heading(v3_dir);
		float newHeading = Mathf.MoveTowardsAngle(transform.eulerAngles.y, desiredHeading, m_character.TurnSpeed * Time.deltaTime);
		transform.eulerAngles = new Vector3(0.0f, newHeading, 0.0f);
		
		Vector3 normDir = v3_dir.normalized;
		// A dot product below 0.7 means the target is more than roughly 45 degrees off the forward
		// axis. The timer has already been decremented above, so it keeps running while the
		// character turns.
		if(Vector3.Dot(normDir, transform.forward) < 0.7f)
		{
			return;
		}

		if(timer > 0)
		{
			return;	
		}
		
		// The flag limits each behavior instance to one projectile, even though Update keeps
		// running until isDone reports true.
		if(!didProjectile)
		{
			didProjectile = true;


			Vector3 pos;
			if(m_character.SpitBone)
			{
				pos = m_character.SpitBone.transform.position;	
			}
			else
			{
				pos = transform.position;
				pos.y += 2.0f;	
			}
			pos += normDir * 0.5f;
			// Keeps the launch point at least 1 unit high, even when the spit bone sits lower.
			if(pos.y < 1.0f)
			{
				pos.y = 1.0f;
			}

			GameObject projectile = (GameObject) Instantiate(m_character.spitProjectilePrefab, pos, Quaternion.identity);
			
			if(PerfManagerScript.s_enableParticles == false)
			{
				ParticleEmitter particleEmitter = projectile.GetComponentInChildren<ParticleEmitter>();
				if(particleEmitter)
				{
					particleEmitter.enabled = false;
				}
				ParticleSystem particleSystem = projectile.GetComponentInChildren<ParticleSystem>();
				if(particleSystem)
				{
					particleSystem.enableEmission = false;
				}
			}

			// Aims 1 unit above the target's pivot and passes 9.8 as gravity to the trajectory
			// solver.
			Vector3 targVel = MathUtil.computeTrajectoryBySpeed(pos, m_character.Target.transform.position + new Vector3(0,1f,0), m_character.spitSpeed, 9.8f);
			projectile.rigidbody.velocity = targVel;
			AttackScript attackScript = projectile.GetComponent<AttackScript>();
			if(attackScript)
			{
				attackScript.SetOnHitCB(OnGooHit);
				attackScript.Damage = m_character.DamageRanged;
				attackScript.damageSource = DamageInfo.ESource.Goober_Spit;
				if(m_character.spitImpactPrefab)
				{
					attackScript.DestroyEffect = m_character.spitImpactPrefab;
				}
			}

		}
	}
	
	public override bool isDone()
	{
		// The timer keeps falling after the shot, so the behavior finishes once it drops below
		// -0.1. That happens only while a target exists, because Update returns early without one.
		if(timer < -0.1f)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Runs when the projectile hits something. It destroys the projectile's first child and
	/// disables its collider, so the projectile cannot hit again. It then starts a 0.5 second
	/// destroy timer unless a destroy timer is already set.
	/// </summary>
	public void OnGooHit(GameObject other, AttackableObject attackableObject, AttackScript attackScript)
	{
		if(attackScript.transform.GetChildCount() > 0)
		{
			GameObject fxChild = attackScript.transform.GetChild(0).gameObject;
			Destroy(fxChild);
		}

		Collider c = attackScript.gameObject.GetComponent<Collider>();
		if(c)
		{
			c.enabled = false;
		}

		if(attackScript.destroyTimer == 0)
		{
			attackScript.destroyTimer = 0.5f;
		}
	}
		
}
