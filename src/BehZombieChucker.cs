/*
 * Drives a chucker's AI each frame as a small state machine. With no live target it wanders.
 * Otherwise it walks toward the target and, once a countdown expires, starts a melee attack if
 * within melee distance or a thrown ranged attack if within ranged distance. Each attack runs as a
 * child behavior. When that behavior reports done, the countdown is reset and the chucker either
 * walks again or stands idle. State starts at NONE, so the first frame with a target starts
 * walking.
 */
using UnityEngine;
using static MathUtil;

public class BehZombieChucker : BehBase
{
	private enum EState
	{
		NONE,
		
		WALK,
		ATTACK_MELEE,
		ATTACK_RANGED,
		RANDOM_WANDER,
	};

	private ZombieChucker	zombieChucker;
	private EState 			state;
	/// <summary>
	/// Set in Start. Aggressive chuckers attack after 0 to 1 s.
	/// </summary>
	private float 			m_timer;
	/// <summary>
	/// This counts the extra walks allowed after attacks on a non-player target; at 0, the chucker
	/// idles after each attack instead.
	/// </summary>
	int moveACoupleMoreTimes;
				
	public void Start ()
	{
		zombieChucker = m_character as ZombieChucker;
		if (!zombieChucker.isAggressive()) {
			// Non-aggressive chuckers wait a full throw interval scaled by 0.7 to 1.3; for
			// example, 2 s gives 1.4 to 2.6 s.
			m_timer = zombieChucker.TimeBetweenThrows * UnityEngine.Random.Range( 0.7f, 1.3f );
		} else {
			m_timer = UnityEngine.Random.Range( 0f, 1f );
		}
		
		// The integer Random.Range excludes its upper bound, so this is 0, 1 or 2.
		moveACoupleMoreTimes = Random.Range(0,3);
	}
	
	public void Update ()
	{
		// Don't do anything if we don't know if we are dead, or we are dead
		if (m_character.IsDead() || !GameManagerScript.s_enableEnemyAI) {
			return;
		}
		
		if (!m_character.Target || m_character.TargetIsDead()) {
			// Wander around
			if (state != EState.RANDOM_WANDER) {
				StartChildBehavior<BehRandomWander>();
				state = EState.RANDOM_WANDER;
			}
			return;
		}

		// Attack decisions are skipped while launching during the walk state.
		if (m_character.isLaunching && state == EState.WALK) {
			return;
		}
		
		float dist = m_character.lastDistFromTarget;

		if (state == EState.ATTACK_RANGED || state == EState.ATTACK_MELEE) {
			
			if (GetChildBehavior().isDone()) {
				bool shouldWalk = true;
				// Against the player it always walks on; against any other target, each walk uses
				// up one of moveACoupleMoreTimes.
				if (m_character.Target != GameManagerScript.get().player) {
					if (moveACoupleMoreTimes <= 0) {
						shouldWalk = false;
					} else {
						moveACoupleMoreTimes--;
					}
				}
				
				if (shouldWalk) { 
					StartChildBehavior<BehWalkToTargetWithWander>();
				} else {
					StopChildBehavior();
					m_character.PlayAnim( "idle", new TriBool(true), 0.25f );
				}
				
				// State becomes WALK even when idling, so the countdown keeps running and a later
				// attack can start from a standstill.
				state = EState.WALK;
				
				m_timer = zombieChucker.TimeBetweenThrows * UnityEngine.Random.Range( 0.8f, 1.2f );
			}
			
		} else if (state == EState.WALK) {
			if (!GameManagerScript.get().IsSoftPaused) {
				m_timer -= Time.deltaTime;

				// Melee is checked first, so inside both ranges melee wins. The timer is not reset
				// here; it is reset only when the attack's child behavior finishes.
				if (m_timer <= 0 && dist < m_character.MeleeAttackDistance) {
					state = EState.ATTACK_MELEE;
					StartChildBehavior<BehAttackTarget>();
				} else if ( m_timer <= 0 && dist < m_character.RangedAttackDistance && !CharacterManagerScript.s_disableRangeAttacks ) {
					state = EState.ATTACK_RANGED;
	
					BehAttackTargetThrow.Params p = new BehAttackTargetThrow.Params();
					p.ThrowObjPrefab = zombieChucker.ThrowObjPrefab;
					p.GroundGrabFXPrefab = zombieChucker.GroundGrabFXPrefab;
					p.ThrowSpeed = zombieChucker.ThrowSpeed;
					p.PickupAnimRate = zombieChucker.PickupAnimRate;
					p.ThrowAnimRate = zombieChucker.ThrowAnimRate;
					p.Damage = zombieChucker.DamageRanged;
					StartChildBehavior<BehAttackTargetThrow>( p );
				}
			}
		} else {
			// This is reached from NONE on the first targeted frame, or from RANDOM_WANDER once a
			// target appears.
			StartChildBehavior<BehWalkToTargetWithWander>();
			state = EState.WALK;
		}
	}
}
