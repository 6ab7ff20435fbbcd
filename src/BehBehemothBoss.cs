/*
 * Boss AI for the Behemoth: a state machine run each Update that starts and stops child
 * behaviours. With no live target it drops to random wandering and hides the health bar. WANDER
 * turns into CHASE inside detectRadius. In CHASE, once timeBetweenAttacks has passed since m_time,
 * the boss starts a melee attack in melee range, or a random throw or spit in ranged range. An
 * expired invulnerableTimer can replace that attack with a roar, which leaves the boss standing
 * for vulnerableTime. Each finished attack or roar returns through SwitchToWALK, which restarts
 * the attack clock.
 */
using UnityEngine;
using System.Collections.Generic;

public class BehBehemothBoss : BehBoss
{
	private	ZombieBehemoth behemoth;
	
	/// <summary>
	/// Counts down only on frames where an attack has just been chosen. The first roar can come
	/// once one second of those frames has gone by.
	/// </summary>
	private	float invulnerableTimer = 0;
	private	float m_time;
	
	private	enum State
	{
		NONE,
		WANDER,
		CHASE,
		ATTACK,
		ROAR,
		THROW,
		SPIT
	}
	
	private	State state = State.NONE;
	
	/// <summary>
	/// Allows one scream per roar cycle, because entering ROAR clears it.
	/// </summary>
	private bool screamed;
	
	
	/// <summary>
	/// A walk behaviour nested under the melee attack, which drags the boss toward the target while
	/// it swings. It is null once its timer has expired.
	/// </summary>
	private	BehWalkToTarget behWalkWhileAttacking;
	private	float walkWhileAttackingTimer = 0;

	public	BehBehemothBoss()
	{
	}

	public override void OnEnter(BehBase last, object obj)
	{
		base.OnEnter(last, obj);
		
		this.behemoth = this.m_character as ZombieBehemoth;
	
		invulnerableTimer = 1f;
	}
	
	public override void OnExit(BehBase next)
	{
		base.OnExit(next);
	}
	
	public override void OnTakeDamage(float damage, DamageInfo info)
	{
		if (screamed)
		{
			return ;
		}
		screamed = true;
		
		m_character.GetComponent<SoundThemePlayer>().PlaySoundEvent("scream");
	}
	
	public void Update()
	{
		if (m_character.IsDead() || !GameManagerScript.s_enableEnemyAI)
		{
			return ;
		}
		
		float dist = m_character.lastDistFromTarget;
		
		BehBase beh = this.child;
		
		// Losing the target resets to NONE, and the final else branch later restarts wandering
		// with the health bar shown.
		if (!m_character.Target || m_character.TargetIsDead())
		{
			if (state != State.NONE)
			{
				this.StartChildBehavior<BehRandomWander>();
				EnableHealthBar(false);
				state = State.NONE;
			}
			return ;
		}
		
		if (state == State.ATTACK)
		{
			if (child.isDone())
			{
				SwitchToWALK();
			}
			else if (behWalkWhileAttacking)
			{
				walkWhileAttackingTimer -= Time.deltaTime;
				// Within the move window, walking pauses under 0.5 and resumes over 0.6. The gap
				// stops it from toggling every frame around a single threshold.
				if (walkWhileAttackingTimer <= 0)
				{
					behWalkWhileAttacking.Kill();
					behWalkWhileAttacking = null;
				}
				else if (dist < 0.5f)
				{
					behWalkWhileAttacking.enabled = false;
				}
				else if (dist > 0.6f)
				{
					behWalkWhileAttacking.enabled = true;
				}
			}
		}
		else if (state == State.SPIT)
		{
			if (child.isDone())
			{
				SwitchToWALK();
			}
		}
		else if (state == State.THROW)
		{
			if (child.isDone())
			{
				SwitchToWALK();
			}
		}
		else if (state == State.WANDER)
		{
			if (dist < m_character.detectRadius)
			{
				state = State.CHASE;
				BehWalkToTarget b = StartChildBehavior<BehWalkToTarget>();
				b.navWhenStuck = true;
			}
		}
		else if (state == State.CHASE)
		{
			// While soft-paused, the boss neither attacks nor smashes things in its path.
			if (!GameManagerScript.@get().IsSoftPaused)
			{
				if (Time.time - m_time > behemoth.timeBetweenAttacks)
				{
					if (dist < m_character.MeleeAttackDistance)
					{
						state = State.ATTACK;
						BehAttackTarget.Init init = new BehAttackTarget.Init();
						init.loopAnim = false;
						BehAttackTarget behAttack = StartChildBehavior<BehAttackTarget>(init);
						behAttack.onHitTargetCB = OnHitTarget;
						
						// The walk runs as the attack's own child and without walk animations, so
						// it moves the boss without overriding the swing animation.
						behWalkWhileAttacking = behAttack.StartChildBehavior<BehWalkToTarget>();
						behWalkWhileAttacking.doAnims = false;
						walkWhileAttackingTimer = behemoth.moveWhileAttackingTime;
					}
					else if (dist < m_character.RangedAttackDistance)
					{
						// Only attacks whose animation names are set can be picked. If neither is
						// set, nothing starts and the state stays CHASE.
						List<State> states = new List<State>();
						if (!string.IsNullOrEmpty(m_character.AnimNameAttackThrow))
						{
							states.Add(State.THROW);
						}
						if (!string.IsNullOrEmpty(m_character.AnimNameAttackSpit))
						{
							states.Add(State.SPIT);
						}
						if (states.Count > 0)
						{
							State s = states[Random.Range(0, states.Count)];
							if (s == State.THROW)
							{
								state = State.THROW;
								BehAttackTargetThrow.Params p = new BehAttackTargetThrow.Params();
								p.ThrowObjPrefab = m_character.ThrowObjPrefab;
								// The Behemoth's throw never spawns a ground-grab effect.
								p.GroundGrabFXPrefab = null;
								p.ThrowSpeed = m_character.ThrowSpeed;
								p.PickupAnimRate = m_character.PickupAnimRate;
								p.ThrowAnimRate = m_character.ThrowAnimRate;
								p.Damage = m_character.DamageRanged;
								StartChildBehavior<BehAttackTargetThrow>(p);
							}
							else if (s == State.SPIT)
							{
								state = State.SPIT;
								BehSpitGoo spit = StartChildBehavior<BehSpitGoo>();
								spit.spitTime = m_character.AttackHitTime;
							}
						}
					}
				}
				
				// Reached only when an attack was just started this frame. The walk child from
				// before that switch is checked to decide whether a roar replaces the attack.
				if (state != State.CHASE)
				{
					BehWalkToTarget b = beh as BehWalkToTarget;
					if (!b.isWandering && !b.isNavigating)
					{
						invulnerableTimer -= Time.deltaTime;
						if (invulnerableTimer <= 0)
						{
							if (m_character.m_animations.GetClip("kingkong"))
							{
								state = State.ROAR;
								// The next roar comes after 0.8 to 1.2 times invulnerableTime of
								// countdown.
								invulnerableTimer = behemoth.invulnerableTime * Random.Range(0.8f, 1.2f);
								
								m_character.GetComponent<SoundThemePlayer>().PlaySoundEvent("roar");
								
								// Stopping the child cancels the attack that was just started.
								StopChildBehavior();
								
								m_character.PlayAnim("kingkong", new MathUtil.TriBool(true), 0.5f);
								m_character.m_currentAnimState.normalizedSpeed = 0.25f;
								m_time = Time.time;
								screamed = false;
							}
						}
					}
				}
				else
				{
					BehWalk b = beh as BehWalk;
					if (b.m_lastHitInfo != null)
					{
						if (b.m_lastHitInfo.Value.collider)
						{
							GameObject hitGO = b.m_lastHitInfo.Value.collider.gameObject;
							
							// Anything the chase walk bumps into is knocked along the walk
							// direction with the walk speed.
							Vector3 force = b.WalkDir.normalized * m_character.WalkSpeed;
							
							ZombieBase zb = hitGO.GetComponent<ZombieBase>();
							if (zb)
							{
								zb.Splatter(null, force);
							}
							else
							{
								SmashableScript ss = hitGO.GetComponent<SmashableScript>();
								if (ss)
								{
									ss.OnHit(hitGO, force);
								}
							}
						}
					}
					
					// Giving up past undetectRadius sends the boss back to WANDER, which re-checks
					// detectRadius.
					if (dist > m_character.undetectRadius)
					{
						SwitchToWALK();
					}
				}
			}
		}
		else if (state == State.ROAR)
		{
			if (Time.time - m_time > behemoth.vulnerableTime)
			{
				SwitchToWALK();
			}
		}
		else
		{
			// Reached from NONE, the first time the boss sees a live target.
			SwitchToWALK();
			EnableHealthBar(true);
		}
	}
	
	void SwitchToWALK()
	{
		state = State.WANDER;
		this.StartChildBehavior<BehRandomWander>();
		// Restarts the clock that both timeBetweenAttacks and vulnerableTime measure against.
		m_time = Time.time;
	}
	
	void OnHitTarget(GameObject target)
	{
		Rigidbody rb = target.rigidbody;
		if (!rb)
		{
			return ;
		}
		
		// Positive when the boss outranks the player's level. Otherwise the weaker melee force is
		// used.
		float enemyLevel = GenericGameData.GearScoreToEnemyLevel(m_character.gearScore) - CarControl.@get().GetGearScore_PlayerLevel();
		float mag;
		if (enemyLevel <= 0)
		{
			// Force divided by mass gives the speed. For example, a force of 1000 on mass 500 is 2
			// units/s before the random factor.
			mag = m_character.MeleeHitForceWeak / rb.mass * Random.Range(1.0f, 1.25f);
		}
		else
		{
			mag = m_character.MeleeHitForce / rb.mass * Random.Range(0.7f, 1.3f) * MathUtil.ClampScale(enemyLevel, 1.0f, 10f, 1f, 2f);
		}
		rb.velocity = (target.transform.position - transform.position).normalized * mag;
		
		const float w = 4000f;
		// The spin scales inversely with mass. For example, mass 1000 gives 4 degrees per second,
		// converted to radians when set on a plain Rigidbody.
		float spinSpeed = w / rb.mass;
		if (Random.value < 0.5f)
		{
			spinSpeed = -spinSpeed;
		}
		CarControl carControl = target.GetComponent<CarControl>();
		if (carControl)
		{
			carControl.TryStartSpin(spinSpeed, 0, false, Color.black, 12f);
		}
		else
		{
			rb.angularVelocity = new Vector3(0, spinSpeed * Mathf.Deg2Rad, 0);
		}
	}
}
