/*
 * Steers a character toward the last point where its target was seen with nothing in the way, and
 * reports done once it has passed that point without a new clear sighting. Active chasers register
 * in the list held by s_chasers. Only the chaser whose index matches the static
 * s_nextUpdatedChaser does the sphere cast in a given frame, so the physics cost is spread across
 * frames. OnEnter registers and casts once. OnExit, OnDisable and OnDestroy unregister with
 * swap-with-last removal, which keeps indices dense so the counter can wrap with a modulo.
 */
using UnityEngine;
using System.Collections.Generic;

public class BehChaseTarget : BehWalk
{
	private bool targetClearOfCollision = false;
	private SharedObject<List<BehChaseTarget>> s_chasers = new SharedObject<List<BehChaseTarget>>();
	private int chaserIndex = -1;
	
	private Vector3 targetLastClearPosition = Vector3.zero;
	private Vector3 targetLastClearDir = Vector3.zero;
	
	public BehChaseTarget()
	{
	}
	
	private static int s_nextUpdatedChaser = 0;
  	
	public void Awake()
	{
	}

	public override void OnEnter(BehBase last, object obj)
	{
		base.OnEnter(last, obj);
		
		doCollisionChecks = false;
		m_character.Run = true;

		// Storing the slot lets removal find this entry without searching.
		chaserIndex = s_chasers.get().Count;
		s_chasers.get().Add(this);
		tryToUpdateTargetPosition();

		// We don't want to delete the zombie's we spawn while chasing them!
		if(m_character.spawner != null)
		{
			m_character.spawnerCanDeleteUs = false;
			m_character.StayInBounds.center = Vector3.zero;
		}
		
		if(m_character.soundThemePlayer)
			m_character.soundThemePlayer.PlaySoundEvent("start_running");
	}

	void RemoveFromChaserList()
	{
		if (chaserIndex != -1)
		{
			// Removal copies the last entry into this slot and fixes that entry's index. For
			// example, in a list of 4, removing slot 1 moves entry 3 into slot 1. Order is not
			// kept. If this entry is itself last, it copies onto itself, and the reset below
			// restores -1.
			s_chasers.get()[chaserIndex] = s_chasers.get()[s_chasers.get().Count - 1];
			s_chasers.get()[chaserIndex].chaserIndex = chaserIndex;	// YAY efficient list removal!
			s_chasers.get().RemoveAt(s_chasers.get().Count - 1);

			// Wrapping here keeps the round-robin counter pointing at a live entry after the list
			// shrinks.
			if (s_nextUpdatedChaser >= s_chasers.get().Count)
				s_nextUpdatedChaser = 0;

			chaserIndex = -1;
		}
	}
	
	public override void OnExit(BehBase next)
	{
		m_character.Run = false;
		RemoveFromChaserList();
		base.OnExit (next);
	}

	void OnDisable()
	{
		if (chaserIndex != -1)
		{
			RemoveFromChaserList();
		}
	}

	void OnDestroy()
	{
		if (chaserIndex != -1)
		{
			RemoveFromChaserList();
		}
	}

	void tryToUpdateTargetPosition()
	{
		if (m_character.Target == null)
		{
			targetClearOfCollision = false;
			return;
		}
		
		Vector3 zombiePos = this.gameObject.transform.position;
		Vector3 targetPos = m_character.Target.transform.position;
		
		// The ray starts at mid-body height rather than at the feet.
		zombiePos.y += m_character.CollisionHalfHeight;
		
		Vector3 dirToTarget = targetPos - zombiePos;
		dirToTarget.y = 0;	// ignore any y difference, we want to try and hit them..
		float distToTarget = dirToTarget.magnitude;
		
		// At zero horizontal distance the earlier clear state is kept unchanged, which also avoids
		// dividing by zero.
		if (distToTarget == 0.0f) return;
		
		Vector3 normalizedDirToTarget = dirToTarget / distToTarget;
		
		Ray rayToTarget = new Ray(zombiePos, normalizedDirToTarget);
		// The sphere is slightly thinner than the half height, and layer mask 1 tests only layer
		// 0. A hit means the path is blocked, so the last clear position stays as it was.
		if (Physics.SphereCast(rayToTarget, (m_character.CollisionHalfHeight - 0.1f), distToTarget, 1))
		{
			targetClearOfCollision = false;
		}
		else
		{
			targetClearOfCollision = true;
			
			targetLastClearPosition = targetPos;
			targetLastClearDir = normalizedDirToTarget;
			targetLastClearDir.y = 0;
		}
		
	}

	// Update is called once per frame
	public void Update ()
	{
		if (s_nextUpdatedChaser == chaserIndex)
		{
			tryToUpdateTargetPosition();
			// The modulo cannot divide by zero here, because this chaser is in the list, so the
			// count is at least 1.
			s_nextUpdatedChaser = ((s_nextUpdatedChaser + 1) % s_chasers.get().Count);
		}
		
		// The character heads for the last clear sighting, not the target's current position, so
		// it rounds the corner the target went past.
		WalkDir = (targetLastClearPosition - this.gameObject.transform.position);
		// Movement is blocked while that point lies behind the character, which lets it turn in
		// place first.
		allowMovement = (Vector3.Dot(WalkDir, transform.forward) >= 0.0f);
		
		base.Update();
	}
	
	public override bool isDone()
	{
		// once our target hasnt been clear for a certain amount of time, give up
		
		if (targetLastClearPosition == Vector3.zero)
		{
			return true;	// we havent seen the target position yet...
		}
		
		if (!targetClearOfCollision)
		{
			// This is the offset from the character to the last clear point, flattened onto the
			// ground.
			Vector3 targetLastSeenPositionLocally = targetLastClearPosition - this.gameObject.transform.position;
			targetLastSeenPositionLocally[1] = 0; // dont care about y
			
			// A non-positive dot means the character has reached or passed the last clear point
			// along the direction it was seen in.
			if (Vector3.Dot(targetLastSeenPositionLocally, targetLastClearDir) <= 0.0f)
			{
				// behind the last known depature direction, we're done!
				return true;
			}
		}
		
		return false;
	}
	
	void OnDrawGizmos ()
	{
		if (enabled)
		{
			Gizmos.color = Color.white;
			Gizmos.DrawLine(this.gameObject.transform.position, targetLastClearPosition);
			
			if (m_character.Target != null)
			{
				Gizmos.color = Color.yellow;
				Gizmos.DrawLine(targetLastClearPosition, m_character.Target.transform.position);
			}
		}
	}
}
