/*
 * Runs a soldier's attack loop. Each frame, Update picks a child behavior: it shoots when the
 * target is close, walks toward the target when it is farther away, and drops back to idle once
 * there is no target and any shot sequence has finished. BatonUpdate runs less often. It refreshes
 * the target from ZombieWalker characters and randomly switches between idling and wandering, with
 * odds that grow with the time since the character's last baton update.
 */
using UnityEngine;

public class BehCharacterSoldierAttacking : BehTargeter
{
	const float SHOOT_RANGE = 10.0f;


	public BehCharacterSoldierAttacking()
	{
	}


	void Update()
	{
		if(m_character.IsDead())
		{
			return;
		}

		if (!GameManagerScript.s_enableEnemyAI)
			return;

		BehBase current = GetChildBehavior();
		if(m_character.Target != null && !GameManagerScript.get().IsSoftPaused)
		{
			float distSq = (m_character.Target.transform.position - transform.position).sqrMagnitude;
			// Comparing squared distances avoids a square root, so the check is against
			// SHOOT_RANGE squared, which is 100.
			if(distSq < (SHOOT_RANGE * SHOOT_RANGE))
			{
				if(!(current is BehShoot))
				{
					BehShoot shoot = StartChildBehavior<BehShoot>();
					CharacterSoldier character = m_character as CharacterSoldier;
					shoot.SetMuzzleFlash(character.muzzleFlash, character.MuzzleLocator);
				}
			}
			else
			{
				if(!(current is BehWalkToTarget))
				{
					StartChildBehavior<BehWalkToTarget>();
					m_character.Run = true;
					m_character.AnimNameRun = "walk";
				}
			}
		}
		else if(current is BehShoot == false || ((BehShoot)current).IsDone())
		{
			// This is also reached when soft-paused with a target. Wander and idle are left
			// running so BatonUpdate can keep alternating between them.
			if(current is BehRandomWander == false && current is BehIdle == false)
			{
				StartChildBehavior<BehIdle>();
			}
		}
		return;
	}


	public override void BatonUpdate() 
	{
		base.BatonUpdate();

		if(GameManagerScript.get().IsSoftPaused)
			return;
		
		UpdateTarget<ZombieWalker>();

		float timeFromLastBaton = Time.time - m_character.m_lastBatonUpdateTime;

		BehBase current = GetChildBehavior();
		// The chance rises with elapsed time: after 1 second it is 20%, and from 5 seconds on it
		// is certain.
		if(current is BehIdle && Random.value * 5.0f < timeFromLastBaton)
		{
			StartChildBehavior<BehRandomWander>();
			m_character.Run = false;
		}
		else if(current is BehRandomWander && Random.value * 5.0f < timeFromLastBaton)
		{
			StartChildBehavior<BehIdle>();
		}
	}
}
