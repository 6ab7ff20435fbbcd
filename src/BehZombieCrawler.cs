/*
 * Runs a crawler's AI each frame. With no live target it wanders. Otherwise it walks toward the
 * target and, when the leap cooldown has run out and the target is inside the crawler's attack
 * distance, starts a leap attack set up from the crawler's tuned values. When the leap finishes it
 * returns to walking, and very close to the target it stops and idles. The SQUASHED state waits
 * out its timer, then restores normal scale and animation speed.
 */
using UnityEngine;
using static MathUtil;

public class BehZombieCrawler : BehBase
{
	private enum EState
	{
		NONE,
		
		WALK,
		ATTACK,
		IDLE,
		SQUASHED,
		RANDOM_WANDER,
	};
	
	private ZombieCrawler crawler;
	
	/// <summary>
	/// Starting at 0 lets the first leap happen as soon as the target is in range.
	/// </summary>
	private float leapDelayTimer = 0;
	private float squashedTimer = 0;
	private EState state;
	
	public override void OnEnter(BehBase last, object obj)
	{
		crawler = m_character as ZombieCrawler;
	}
	
	public void Update ()
	{
		// Don't do anything if we don't know if we are dead, or we are dead
		if (m_character.IsDead() || !GameManagerScript.s_enableEnemyAI) {
			return;
		}

		// Check if the target went away or is dead
		BehBase curChild = GetChildBehavior();
		if (!m_character.Target || m_character.TargetIsDead()) {
			// Wander around
			if (state != EState.RANDOM_WANDER) {
				StartChildBehavior<BehRandomWander>();
				state = EState.RANDOM_WANDER;
			}
			return;
		}
		
		if (state == EState.WALK) {
			float dist = m_character.lastDistFromTarget;
			// The && short-circuits, so a soft pause freezes the cooldown instead of counting it
			// down.
			if (!GameManagerScript.get().IsSoftPaused && (leapDelayTimer -= Time.deltaTime) <= 0 && dist < crawler.attackDistance) {
				state = EState.ATTACK;
				BehLeapAttack leap = StartChildBehavior<BehLeapAttack>();
				leap.leapSpeed = crawler.leapSpeed;
				leap.accuracy = crawler.accuracy;
				leap.attackDistance = crawler.attackDistance;
				leap.speedReducePerSecond = crawler.speedReducePerSecond;
				leap.thumpMagnitude = crawler.thumpMagnitude;
				leap.splatOnHit = true;
				// The cooldown is only decremented in WALK, so it effectively counts from the end
				// of the leap; a leapDelay of 1.5 gives 1.2 to 1.8 s.
				leapDelayTimer = crawler.leapDelay * UnityEngine.Random.Range(0.8f, 1.2f);
			} else if (dist < 0.5f) {
				if (curChild) {
					StopChildBehavior();
					m_character.PlayAnim( "idle", new TriBool(true) );
				}
			} else if (dist >= 0.5f && !(curChild is BehWalkToTargetWithWander)) {
				StartChildBehavior<BehWalkToTargetWithWander>();
			}
		} else if (state == EState.ATTACK) {
			if (curChild.isDone()) {
				state = EState.WALK;
				StartChildBehavior<BehWalkToTargetWithWander>();
			}
		} else if (state == EState.SQUASHED) {
			if ((squashedTimer -= Time.deltaTime) <= 0) {
				state = EState.WALK;
				StartChildBehavior<BehWalkToTargetWithWander>();
		
				if (m_character.m_currentAnimState && ZombieBase.s_enableZombieAnims) {
					m_character.m_currentAnimState.normalizedSpeed = 1;
				}
				// Scale is reset to 1 on every axis together with the animation speed.
				transform.localScale = new Vector3(1, 1, 1);
			}
		} else {
			// This is reached from NONE on the first targeted frame, or from RANDOM_WANDER once a
			// target appears.
			state = EState.WALK;
			StartChildBehavior<BehWalkToTargetWithWander>();
		}
	}
}
