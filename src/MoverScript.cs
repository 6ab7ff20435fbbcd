using UnityEngine;

public class MoverScript : MonoBehaviour
{
	public Vector3 WorldVelocity;
	public float DecelTime; // 0 => doesn't decelerate
	public float Dampening; // only used when we're done decelerating, the ease-off factor
	public float MaxMoveTime;

	public float LifeSpan = 0.0f;  // 0 => unlimited
	
	private Vector3 m_velocity;
	private float   m_time    = 0.0f;
	private float   m_speed   = 0.0f;
	private Vector3 m_velN;
	private bool    m_doingMovement = true;
	private Vector3 m_startPos;
	private float   m_maxMoveDistSqr = -1.0f;
	private float   m_lifeSpanTimer = 0.0f;


	// FIXED UPDATE - for physics stuff
	void FixedUpdate()
	{
		float dt = Time.fixedDeltaTime;

		if (m_doingMovement)
		{
			m_time += dt;
			float mult = 1.0f;

			// if we're decelerating:
			if (DecelTime > 0)
			{
				// move along the path, slowing over time
				if (m_time < DecelTime)
				{
					// Speed falls linearly from full at m_time 0 to zero at DecelTime. After that
					// nothing moves, but m_doingMovement stays true.
					float decel = (1.0f - m_time / DecelTime);
					gameObject.transform.position += m_velN * m_speed * decel * dt;
				}
			}
			// else we care about exponential effects
			else 	
			{
				// compute any ease-off for this trajectory
				if (MaxMoveTime > 0)
				{
					// mult only gates movement. It reaches 0 at MaxMoveTime and stops the motion
					// there. MaxMoveTime <= 0 means no cutoff.
					mult = Mathf.Clamp01(MathUtil.EaseTo(1.0f - m_time / MaxMoveTime));
				}

				// use exponential effects until we're done moving
				if (mult > 0.0f)
				{
					// apply exponential effects
					float decel = (1.0f - Dampening * 30 * dt); // 30 is a number we don't want to tune...we can leave it here		
					m_velocity *= decel;				

					// move along the path
					gameObject.transform.position += m_velocity * dt;
				}
			}

			// When m_maxMoveDistSqr >= 0, we should stop movement when we move that distance away
			if (m_maxMoveDistSqr >= 0)
			{
				Vector3 diff = gameObject.transform.position - m_startPos;
				float magSqr = diff.sqrMagnitude;
				// Compared squared to skip a sqrt. It stays -1 (no limit) until SetMaxMoveDist is
				// called.
				if (magSqr > m_maxMoveDistSqr)
				{
					m_doingMovement = false;
				}
			}
		}

		// The timer stops counting once it reaches LifeSpan, so Destroy runs only once.
		if (LifeSpan > 0 && m_lifeSpanTimer < LifeSpan)
		{
			if ((m_lifeSpanTimer += dt) >= LifeSpan)
			{
				Destroy();
			}
		}
	}

	public void Destroy()
	{
		RecycledObject ro = gameObject.GetComponent<RecycledObject>();
		
		// A recycled object goes back through its owner, and disabling the script stops
		// FixedUpdate from running again.
		if (ro && ro.ownedObject)
		{
			ro.ownedObject.Destroy();
			enabled = false;	// so we don't keep executing this function
		}
		else 
		{
			Destroy(gameObject);
		}
	}

	public void RecycledObjStart()
	{
		// Resets all motion state so a recycled object starts fresh. Start skips this if the
		// recycler already called it.
		RecycledObjStart_alreadyCalled = true;
		
		// keep the movement horizontal
		WorldVelocity.y = 0;

		m_velocity = WorldVelocity;
		if (DecelTime > 0)
		{
			m_speed = WorldVelocity.magnitude;

			// m_velN is only set for a nonzero speed, so a zero WorldVelocity keeps the old
			// direction but moves nothing.
			if (m_speed > 0.0f)
			{
				m_velN = WorldVelocity / m_speed;
			}
		}

		m_startPos = transform.position;
		m_time = 0.0f;
		m_lifeSpanTimer = 0.0f;
		m_doingMovement = true;
		enabled = true;
	}

	public void SetMaxMoveDist(float dist)
	{
		// Negative values become 0, which stops movement once the object leaves its start point at
		// all. Example: 3 is stored as 9.
		m_maxMoveDistSqr = Mathf.Max(dist, 0);
		m_maxMoveDistSqr *= m_maxMoveDistSqr;
	}
	
	void Start()
	{
		if (!RecycledObjStart_alreadyCalled)
		{
			RecycledObjStart();	
		}
	}
	
	
	bool RecycledObjStart_alreadyCalled = false;
}
