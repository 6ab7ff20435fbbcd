using UnityEngine;
using static MathUtil;

/// <summary>
/// Wanders, chases once the target is within detectRadius, then either jumps onto the car or leaps
/// and misses.
/// </summary>
public class BehZombieRunner : BehBase {
	private enum EState
	{
		NONE,
	
		WANDER,
		CHASE,
		
		JUMP_ON_TARGET,
		JUMP_AND_MISS,
		STRETCH,
	};
	
	private ZombieRunner runner;
	/// <summary>
	/// Resetting this to 0 counts all elapsed game time as wander time, so chasing can start at
	/// once.
	/// </summary>
	private float wanderTimeStart = 0;
	
	private EState state;
	
	public override void OnEnter( BehBase last, object obj )
	{
		runner = m_character as ZombieRunner;
	}
	
	public void Update ()
	{
		// Don't do anything if we don't know if we are dead, or we are dead
		if (m_character.IsDead() || !GameManagerScript.s_enableEnemyAI) {
			return;
		}

		// Cache updated distance
		float dist = m_character.lastDistFromTarget;
		
		// Check if the target went away or is dead
		if (!m_character.Target || m_character.TargetIsDead()) {
			// Wander around
			if (state != EState.WANDER) {
				StartChildBehavior<BehRandomWander>();
				
				state = EState.WANDER;
				wanderTimeStart = 0;
			}
			return;
		}

		if (state == EState.WANDER) {
			// Chasing needs the target within detectRadius and at least minWanderTime spent
			// wandering.
			if ((dist < m_character.detectRadius) && ((Time.time - wanderTimeStart) > runner.minWanderTime)) {
				StartChildBehavior<BehChaseTarget>();
				state = EState.CHASE;
				
				runner.didSomeChasing = true;
				
				// Once chasing, it drops its radius and bounds limits so it can follow anywhere.
				if (runner.stayInRadius != null || runner.StayInBounds.center != Vector3.zero) {
					runner.stayInRadius = null;
					runner.StayInBounds.center = Vector3.zero;
				}
			} else {
				// If we were activated, then deactivated, then we should destroy ourselves
				if (runner.didSomeChasing && 
				    m_character.spawner != null &&
				    m_character.spawner.enabled == false &&
				    m_character.IsVisible() == false) {
					
					m_character.DestroyCharacter();
				}
			}
		} else if (state == EState.CHASE) {
			// Check if we can jump on top of our hunter!
			if (dist < runner.jumpDistance) {

				// oddsAttachAtCarHalfSpeed is a percentage, hence the /100. The odds are scaled
				// from normalized car speed between 0 and 0.5, with 1.0 at the low end.
				float oddsOfAttachingToPlayer = MathUtil.ClampScale(GameManagerScript.get().carControl.currentSpeedNormalized, 0,0.5f,1.0f,runner.oddsAttachAtCarHalfSpeed/100f);
				if ( Random.value < oddsOfAttachingToPlayer ) {
					// Get the direction vector for the jump
					BehJumpOnTarget.Init jumpInit = new BehJumpOnTarget.Init();
					if ( BehJumpOnTarget.tryJumpOnCar( zombieBase, ref jumpInit ) ) {
						// Use the damage from the zombie
						jumpInit.damage = m_character.Damage;
					
						jumpInit.delayBeforeFirstAttack = runner.delayBeforeFirstAttack;
						jumpInit.timeBetweenAttacks = runner.timeBetweenAttacks;
					
						// Jump me!!
						m_character.m_behManager.SwitchToBehavior<BehJumpOnTarget>(jumpInit);
					
						// We do some of our internal state and then start the jump
						state = EState.JUMP_ON_TARGET;
						
						if (m_character.soundThemePlayer) {
							m_character.soundThemePlayer.PlaySoundEvent("leap");
						}
						
					} else {
						// Couldn't jump, just move on
						StartChildBehavior<BehRandomWander>();
						state = EState.WANDER;
						wanderTimeStart = Time.time;
					}

				} else {
					// Jump, but subtly miss
					BehMoveWithAnim bmwa = StartChildBehavior<BehMoveWithAnim>();
					// The missed leap moves at 1.75 times run speed with the anim at half rate.
					bmwa.moveSpeed = m_character.RunSpeed * 1.75f;
					bmwa.animRate = 0.5f;

					state = EState.JUMP_AND_MISS;
					
					if (m_character.soundThemePlayer) {
						m_character.soundThemePlayer.PlaySoundEvent("leap");
					}
				}
			} else if (dist > m_character.undetectRadius || GetChildBehavior().isDone()) {
				StartChildBehavior<BehRandomWander>();
				state = EState.WANDER;
				wanderTimeStart = Time.time;
			}
		} else if (state == EState.JUMP_ON_TARGET) {
			// Let the jump state go, and do its own control
		} else if (state == EState.JUMP_AND_MISS) {
			// Wait until we are done with our move just past the car
			if (GetChildBehavior().isDone()) {
				// It stretches 30% of the time after a miss.
				if (UnityEngine.Random.value < 0.3f) {
					StopChildBehavior();
					m_character.PlayAnim("idle_stretch", new TriBool(false), 0.25f);
					state = EState.STRETCH;
				} else {
					// Then go back into wandering
					StartChildBehavior<BehRandomWander>();
					state = EState.WANDER;
				}
			}
		} else if (state == EState.STRETCH) {
			if (m_character.IsAnimDone()) {
				StartChildBehavior<BehRandomWander>();
				state = EState.WANDER;
			}
		}else {
			// Something went wrong, reset everything
			StartChildBehavior<BehRandomWander>();
			state = EState.WANDER;
			wanderTimeStart = 0;
		}
	}
	
	/// <summary>
	/// The runner can't be knocked down during a missed leap.
	/// </summary>
	public override bool CanDoKnockDown() {
		return state != EState.JUMP_AND_MISS;
	}
}
