using UnityEngine;
using static MathUtil;

/// <summary>
/// Walks toward the target, spits goo at range and melees up close. With no living target it
/// wanders.
/// </summary>
public class BehZombieGoober : BehBase
{
	private enum State
	{
		NONE,
		WALKING,
		MELEE_ATTACK,
		RANGED_ATTACK,
		RANDOM_WANDER,
	};
	
	private ZombieGoober goober;
	/// <summary>
	/// Starting at 0 lets the first spit fire as soon as the target is in range.
	/// </summary>
	private float timer = 0;
	private State state;
	int moveACoupleMoreTimes;
	
	public override void OnEnter( BehBase last, object obj )
	{
		goober = m_character as ZombieGoober;
		// Gives 0 to 2 extra walks against targets that are not the player.
		moveACoupleMoreTimes = Random.Range(0,3);
	}
	
	public void Update ()
	{
		// Don't do anything if we don't know if we are dead, or we are dead
		if (m_character.IsDead() || !GameManagerScript.s_enableEnemyAI) {
			return;
		}
		
		// Check if the target went away or is dead
		if (!m_character.Target || m_character.TargetIsDead()) {
			// Wander around
			if (state != State.RANDOM_WANDER) {
				StartChildBehavior<BehRandomWander>();
				state = State.RANDOM_WANDER;
			}
			return;
		}

		float dist = m_character.lastDistFromTarget;
		
		// If in melee attack state
		if (state == State.MELEE_ATTACK) {
			// The extra 0.5 keeps it from flipping between melee and walking at the boundary.
			if (dist > m_character.MeleeAttackDistance + 0.5f) {
				StartChildBehavior<BehWalkToTargetWithWander>();
				state = State.WALKING;
			}
			
		} else if ( state == State.RANGED_ATTACK ) {
			// Wait until the ranged attack is done
			if ( GetChildBehavior().isDone() ) {
			
				bool shouldWalk = true;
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
				
				state = State.WALKING;
			
				// The next spit comes after 0.8 to 1.2 times rangedAttackDelay.
				timer = goober.rangedAttackDelay * UnityEngine.Random.Range( 0.8f, 1.2f );
			}
		} else if (state == State.WALKING) {
			if (!GameManagerScript.get().IsSoftPaused) {
				timer -= Time.deltaTime;
				
				// Ranged is checked first. Melee does not wait for the timer.
				if ( timer <= 0 && dist < m_character.RangedAttackDistance && !CharacterManagerScript.s_disableRangeAttacks ) {
					// Wind up a shot of goo!

					StartChildBehavior<BehSpitGoo>();
					state = State.RANGED_ATTACK;
				} else if (dist < m_character.MeleeAttackDistance) {
					// He got the player, let him do his attack
					StartChildBehavior<BehAttackTarget>();
					state = State.MELEE_ATTACK;
				}
			}
		} else {
			// Something went wrong with our logic tests, so we should just get back on track
			StartChildBehavior<BehWalkToTargetWithWander>();
			state = State.WALKING;
		}
	}
}
