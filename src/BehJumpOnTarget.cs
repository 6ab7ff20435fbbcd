/*
 * Drives a zombie that has latched onto a car. tryJumpOnCar asks the target's CarControl for an
 * attach slot and fills an Init, and OnEnter takes that Init to plan the jump and turn the
 * collider off. Update then runs in three phases: it blends the zombie from where it started to
 * the slot on the car, parents it there, and alternates timed attack swings with idle lean
 * animations. OnExit turns the collider back on.
 */
using UnityEngine;

public class BehJumpOnTarget : BehBase
{
	public class Init
	{
		/// <summary>
		/// Local offset and rotation relative to the car body. Update turns it into world space
		/// every frame.
		/// </summary>
		public MathUtil.PosRot posRot;
		/// <summary>
		/// When it is 1, the car's lean is negated and the R_ animations are used instead of the L_
		/// ones.
		/// </summary>
		public int whichSide;
		public float delayBeforeFirstAttack = 2f;
		public float timeBetweenAttacks = 1f;
		public float damage = 5f;
	}
	CarControl carControl;
	Init vars;

	MathUtil.PosRot startPosRot;
	MathUtil.PosRot endPosRot;

	MathUtil.InterpFloat jumpTimer;
	
	Transform parentTransform;

	float m_attackDelay;
	bool m_doingAttack;
	bool m_didDamage;
	AnimationState m_animState;

	bool m_restartIdleAnims;
	float m_lastLean;

	/// <summary>
	/// Fails with no target or a target without CarControl. Otherwise the car decides whether a
	/// slot is free and writes posRot and whichSide into init.
	/// </summary>
	public static bool tryJumpOnCar(ZombieBase zombie, ref Init init)
	{
		if (!zombie.Target)
		{
			return false;
		}
		CarControl car = zombie.Target.GetComponent<CarControl>();
		if (!car)
		{
			return false;
		}
		return car.tryAttachZombie(zombie, out init.posRot, out init.whichSide);
	}

	public override void OnEnter(BehBase last, object obj)
	{
		base.OnEnter(last, obj);
		
		EnemyTrickleScript.get().OrphanZombie( m_character.gameObject );
		
		vars = obj as Init;
		if (vars == null)
		{
			L.LogError(" BehJumpOnTarget: obj needs to be an Init object!!");
		}
		
		// Randomized by ±20%, so the default 2 s first delay lands somewhere between 1.6 and 2.4
		// s.
		m_attackDelay = vars.delayBeforeFirstAttack * UnityEngine.Random.Range(0.8f,1.2f);
		
		if (m_character.Target)
		{
			carControl = m_character.Target.GetComponent<CarControl>();
			m_character.spawnerCanDeleteUs = false; //this is not a guy who well trickle IMMEDIATELY and die in the middle of his JOB.. give him some time to clip his bomb
			
			endPosRot = vars.posRot;
			startPosRot = new MathUtil.PosRot(transform.position, transform.rotation);
			
			if (carControl && carControl.m_carBody)
			{
				parentTransform = carControl.m_carBody.transform;
			}
			else
			{
				parentTransform = m_character.Target.transform;
			}

			// Jump length is straight-line distance over 2.5× run speed. For example, 10 m at
			// RunSpeed 4 gives speed 10 and a 1 s jump.
			Vector3 endPos = parentTransform.TransformPoint(endPosRot.pos);
			float dist = (endPos-startPosRot.pos).magnitude;
			float speed = m_character.RunSpeed*2.5f;
			float time = dist / speed;
			
			jumpTimer = new MathUtil.InterpFloat();
			jumpTimer.InterpTo(1,time);
			
			AnimationState animState = m_character.PlayAnim("attachtocar",
			                                                new MathUtil.TriBool(true),
			                                                time);
			animState.speed *= UnityEngine.Random.Range(0.5f,0.8f);
			
			collider.enabled = false; //gotta turn the collider off so he doesn't collide with car, and we can just force his pos and rot relatively.  we want to rely on mathy results for that.
			
			GameObject shadow = GenUtil.findChild(gameObject,"shadow", false);
			if (shadow)
			{
				GameObject.Destroy(shadow);
			}
		}
		
		m_doingAttack = false;
	}

	public override void OnExit(BehBase next)
	{
		collider.enabled = true;
	}
	
	public void Update()
	{
		// parentTransform is set only when OnEnter found a target, so without one the zombie just
		// stays put.
		if (!m_character.Target || !parentTransform) return;
		
		
		if (jumpTimer < 1f)
		{ //jumping to car
			jumpTimer.Update(Time.deltaTime);

			// Recomputed each frame because the car keeps moving during the jump.
			Vector3 endPos = parentTransform.TransformPoint(endPosRot.pos);
			Quaternion endRot = parentTransform.rotation * endPosRot.rot;
			
			transform.position = Vector3.Lerp(startPosRot.pos, endPos, jumpTimer);
			transform.rotation = Quaternion.Slerp(startPosRot.rot, endRot, jumpTimer);
			
			// Parenting and the attach sound happen only on the frame the timer reads exactly 1.
			// After that the jump branch is skipped.
			if (jumpTimer == 1f) //DONE!!
			{
				transform.parent = parentTransform; //NOW YOURE PARENTED!!!
				if (m_character.soundThemePlayer)
				{
					m_character.soundThemePlayer.PlaySoundEvent( "attach" );
				}
			}
		}
		else if (m_doingAttack)
		{
			// The flag limits each attack animation to one damage hit, applied once the clip
			// passes AttackHitTime.
			if (!m_didDamage)
			{
				if (m_animState.time >= m_character.AttackHitTime)
				{
					m_didDamage = true;
					
					DamageInfo dmgInfo = new DamageInfo();
					dmgInfo.hitSoundType = DamageInfo.EHitSoundType.LOW;
					dmgInfo.source = m_character.meleeDamageSource;
					
					carControl.TakeDamage( vars.damage, null, Vector3.zero, Vector3.zero, dmgInfo );
				}
			}
			
			if (m_character.IsAnimDone())
			{
				m_doingAttack = false;
				// Forces the idle branch to restart a lean clip even if the lean has not changed.
				m_restartIdleAnims = true;
			}
		}
		else
		{ //idle on car
			
			// While soft-paused the attack countdown freezes, but lean animations keep updating.
			if (!GameManagerScript.get().IsSoftPaused)
			{
				m_attackDelay -= Time.deltaTime;
				if (m_attackDelay <= 0f)
				{
					m_animState = m_character.PlayAnim( "attachattack", new MathUtil.TriBool(false), 0.25f );
					m_didDamage = false;
					m_doingAttack = true;
					m_attackDelay = vars.timeBetweenAttacks * UnityEngine.Random.Range(0.7f,1.2f);
					if (m_character.soundThemePlayer)
					{
						m_character.soundThemePlayer.PlaySoundEvent( "attack_emote" );
					}
					// Returning here stops the lean code from replacing the attack animation on
					// this frame.
					return;
				}
			}
			
			float lean = carControl.m_currentCarLeanLR;
			if (vars.whichSide == 1)
			{ //lean the other way
				lean = -lean;
			}
			
			// Car lean is snapped to -1, 0 or 1 using a 0.25 dead zone. For example, 0.4 becomes 1
			// and -0.1 becomes 0.
			if (lean < -0.25f)
			{
				lean = -1f;
			}
			else if (lean > 0.25f)
			{
				lean = 1f;
			}
			else
			{
				lean = 0f;
			}
			
			// A new clip starts only when the snapped lean changes or a restart is pending, so
			// clips are not restarted every frame.
			if (lean != m_lastLean || m_restartIdleAnims)
			{ //start new anims
				m_lastLean = lean;
				m_restartIdleAnims = false;
				
				string animName;
				if (lean == -1f)
				{
					animName = vars.whichSide == 1 ? "R_leanin" : "L_leanin";
				}
				else if (lean == 1f)
				{
					animName = vars.whichSide == 1 ? "R_leanout" : "L_leanout";
				}
				else
				{
					animName = "attachtocar";
				}
				
				AnimationState animState = m_character.PlayAnim(animName,
				                                                new MathUtil.TriBool(true),
				                                                UnityEngine.Random.Range(0.2f,0.4f));
				animState.speed *= UnityEngine.Random.Range(0.5f,0.8f);
			}
		}
	}
	
}
