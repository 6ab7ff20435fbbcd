/*
 * Steers BehWalk toward the character's target, or away from it, by setting WalkDir and TurnDir
 * each frame before running the base Update. When a step is blocked, it can hand control to a
 * child BehRandomWander for a random time or to a child BehNavigate aimed at the target. While a
 * child runs, its own steering stops. BatonUpdate checks with a sphere cast once per second
 * whether the direct line to the target has cleared, and if so ends the navigate child.
 */
using UnityEngine;

public class BehWalkToTarget : BehWalk {
	
	public float wanderTimeMin = 3.0f;
	public float wanderTimeMax = 6.0f;
	public float wander_timeBeforeDirChange = 1.5f;
	public bool walkAwayFromTarget = false;
	public bool wanderWhenStuck = false;
	public bool navWhenStuck = false;
	
	float randomWanderTimer = 0.0f;
	float navCheckTargetTimer = 0.25f;
	bool movingToTarget = false;
	float moveDelayStart = -1.0f;
	float moveDelay = 0.0f;
	
	public bool isWandering
	{
		get
		{
			return child ? child is BehRandomWander : false;		
		}
	}
	
	public bool isNavigating
	{
		get
		{
			return child ? child is BehNavigate : false;		
		}
	}

	new public void Update() 
	{
		if(moveDelayStart < 0.0f)
		{
			// Chosen once per instance, in the range 0.75 to 1.25 seconds, and used as the pause
			// before resuming the chase.
			moveDelayStart = Random.Range(0.75f, 1.25f);
		}
		
		if(!m_character.Target)
		{
			return;
		}
		
		if(wanderWhenStuck)
		{
			if(child)
			{
				randomWanderTimer -= Time.deltaTime;

				if(randomWanderTimer <= 0.0f)
				{
					StopChildBehavior();
					m_isCollidingWithSolid = false;		
				}
			}
			else if(m_isCollidingWithSolid)
			{
				randomWanderTimer = Random.Range(wanderTimeMin, wanderTimeMax);
				BehRandomWander beh = StartChildBehavior<BehRandomWander>();
				beh.m_avoidDir = -m_collidingNormal;
				beh.timeBeforeDirChange = wander_timeBeforeDirChange;
			}
		}
		else if(navWhenStuck && m_character.Target)
		{
			if(child)
			{
				navCheckTargetTimer -= Time.deltaTime;
			}
			else if(m_isCollidingWithSolid && (m_lastHitInfo == null || m_lastHitInfo.Value.rigidbody == null))
			{
				BehNavigate beh = StartChildBehavior<BehNavigate>();
				beh.SetGoalPosition(m_character.Target.transform.position);
			}
		}
		
		if(child)
		{
			moveDelay = 0.0f;
			movingToTarget = false;
			return;
		}

		Vector3 dirToTarget = m_character.Target.transform.position - gameObject.transform.position;
		
		if(walkAwayFromTarget)
		{
			dirToTarget = -dirToTarget;
			WalkDir = dirToTarget;
			TurnDir = Vector3.zero;
			moveDelay = 0;
			movingToTarget = false;
		}
		else
		{
			bool moveToTarget = false;
			
			// Beyond 8 units the character always chases. Between 0.25 and 8 it keeps going once
			// moving, but after stopping it waits moveDelay before starting again. Within 0.25 it
			// only turns to face the target.
			float distFromTarget = m_character.lastDistFromTarget;
			if(distFromTarget > 8.0f)
			{
				moveToTarget = true;
			}
			else if(distFromTarget > 0.25f)
			{
				// Short-circuit evaluation means moveDelay only counts down while the character is
				// not already moving.
				if(movingToTarget || ((moveDelay -= Time.deltaTime) <= 0))
				{
					moveToTarget = true;
				}
			}
			
			if(moveToTarget)
			{
				WalkDir = dirToTarget;
				TurnDir = Vector3.zero;
				moveDelay = moveDelayStart;
				movingToTarget = true;
			}
			else
			{
				WalkDir = Vector3.zero;
				TurnDir = dirToTarget;
				movingToTarget = false;
			}
		}
		
		base.Update();
	}

	public override void BatonUpdate()
	{
		base.BatonUpdate();
		
		// navCheckTargetTimer counts down only while a child runs, so the first check comes 0.25
		// seconds after navigation starts and then repeats every second.
		if(navWhenStuck && child && m_character.Target && navCheckTargetTimer <= 0.0f)
		{
			navCheckTargetTimer = 1.0f;
		
			float radius = m_character.CollisionRadius + 0.25f;
			Vector3 start = m_character.transform.position;
			start.y = radius + 0.25f;
			Vector3 end = m_character.Target.transform.position;
			end.y = start.y;
			
			Vector3 diff = end - start;
			float dist = diff.magnitude;
	

			// The start is pulled 0.35 back from the target and the cast is shortened by the
			// radius. Mask 1 tests layer 0 only.
			start = start - diff / dist * 0.35f;
			dist -= radius;
			
			RaycastHit[] hitInfo = Physics.SphereCastAll(start, radius, diff, dist, 1);
			bool wasHit = false;
			foreach(RaycastHit hi in hitInfo)
			{
				if(hi.rigidbody == null)
				{
					wasHit = true;
					break;	
				}
			}
			
			// Only hits with no rigidbody count as blocking, so a path obstructed only by
			// rigidbody objects ends navigation.
			if(!wasHit)
			{
				StopChildBehavior();
				m_isCollidingWithSolid = false;
			}
		}
	}
}
