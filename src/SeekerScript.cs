/*
 * Flies a homing projectile toward a target and explodes when it arrives, overshoots, hits
 * geometry or runs out of lifetime. Start caches the target's Character, rolls whether the shot is
 * a dud against the weapon's accuracy and records the initial horizontal aim. Each FixedUpdate
 * refreshes the aim, turns the heading toward it, widens the turn rate when the turn looks too
 * slow, ramps up speed and sets vertical speed so the height is reached on arrival, then moves and
 * raycasts along the step. Die runs once, spawning effects and splash damage unless the shot is a
 * dud.
 */
using UnityEngine;
using System;

public class SeekerScript : MonoBehaviour
{
	[NonSerialized]
	public GameObject Target;
	[NonSerialized]
	public WeaponBaseScript.Data data;
	[NonSerialized]
	public GameObject OwnerWeapon;

	[NonSerialized]
	public GameObject DeathEffect;
	[NonSerialized]
	public GameObject DudEffect;
	
	// Horizontal velocity
	[NonSerialized]
	public float heading;
	
	[NonSerialized]
	public float speed;
	
	// Vertical velocity
	float verticalSpeed = 0;

	// Target being tracked
	Character targetCharacter;
	[NonSerialized]
	public Vector3 targetOffset;
	[NonSerialized]
	public float targetDamage;
	
	// Precalculated target stats
	Vector3 targetPosition;
	Vector3 targetVec;
	float targetArrivalTime;
	float targetHeading;
	float targetHorizontalDistance;

	public float CollisionRadius;

	public float Acceleration = 50;
	public float IgnitionTime = 0.5f;
	public float MaxVelocity = 100;
	public float Lifetime = 3;
	float maxSpeed = 10;
	float TURN_SPEED = 30; // this is good for making the rockets zigzag
	float TURN_SPEED_ACC = 360;

	float startTime;
	private bool isDud;
	private bool isDead;
	private Vector3 targetVecAtSpawn;

	//==========
	// Helpers
	//==========
	static float GetSpeed(float speed0, float distance, float acc)
	{
		// Uniform-acceleration speed after covering a distance, v1² = v0² + 2ad. For example, v0 =
		// 0, d = 8 and a = 50 give about 28.3.
		return Mathf.Sqrt(speed0*speed0 + 2*distance*acc);
	}

	static float GetTime(float speed0, float speed1, float acc)
	{
		// Time to reach speed1 from speed0: with the numbers above, 28.3 / 50 ≈ 0.57 s.
		return (speed1 - speed0)/acc;
	}

	//==========
	// Update loop
	//==========
	void Start()
	{
		if (Target != null)
			targetCharacter = Target.GetComponent<Character>();

		startTime = Time.time;

		// A draw above AccuracyPercent makes a dud, so an accuracy of 80 gives roughly 20% duds.
		isDud = UnityEngine.Random.Range(0.0f,100.0f) > data.AccuracyPercent;

		TURN_SPEED_ACC = Acceleration * 6;
		UpdateTarget();
		// Kept flat and compared with targetVec each step; a negative dot product means the
		// projectile has passed its target.
		targetVecAtSpawn = targetVec;
		targetVecAtSpawn.y = 0;
	}

	void UpdateHeading()
	{
		// Steps the heading toward targetHeading by at most TURN_SPEED·dt, clamped at the target
		// so it cannot overshoot. The ±360 shift puts both angles on the same side of the wrap
		// before Min or Max.
		if(MathUtil.WrapDegrees(targetHeading - heading) >= 0)
		{
			if(heading > targetHeading) heading -= 360;
			heading = MathUtil.WrapDegrees(Mathf.Min(heading + TURN_SPEED * Time.deltaTime, targetHeading));
		}
		else
		{
			if(heading < targetHeading) heading += 360;
			heading = MathUtil.WrapDegrees(Mathf.Max(heading - TURN_SPEED * Time.deltaTime, targetHeading));
		}
	}

	void UpdateSpeed()
	{
		float t = (Time.time-startTime);

		// Acceleration ramps up linearly over IgnitionTime: with the defaults 50 and 0.5, it is 25
		// at t = 0.25 and full after 0.5 s. maxSpeed was already reset to MaxVelocity by
		// UpdateMaxSpeed earlier in this step.
		float acc = Mathf.Min(Acceleration * t / IgnitionTime, Acceleration);
		speed = Mathf.Min(speed + acc*Time.deltaTime, maxSpeed);
	}
	
	void UpdateVerticalSpeed()
	{
		if (targetArrivalTime > 0)
		{
			// Spreads the remaining height over the predicted arrival time; when that time is
			// zero, the previous vertical speed is kept.
			verticalSpeed = targetVec.y / targetArrivalTime;
		}
	}
	
	// If we aren't pointed towards the target enough, increase the target speed
	void UpdateMaxSpeed()
	{
		// Reset
		maxSpeed = MaxVelocity;
		
		// Acquire angle to target
		float angleToTarget;
		if(MathUtil.WrapDegrees(targetHeading - heading) >= 0)
		{
			if(targetHeading >= heading)
				angleToTarget = targetHeading - heading;
			else
				angleToTarget = targetHeading + 360 - heading;
		}
		else
		{
			if(targetHeading <= heading)
				angleToTarget = heading - targetHeading;
			else
				angleToTarget = heading + 360 - targetHeading;
		}
		
		// Are we going to be able to make the turn?
		// If not, increase max turning speed
		if(TURN_SPEED * targetArrivalTime < angleToTarget)
		{
			TURN_SPEED += TURN_SPEED_ACC * Time.deltaTime;
		}
	}

	void UpdateTarget()
	{
		// Get target vec and arrival time
		if(Target != null && !targetCharacter.IsDestroyed())
		{
			targetPosition = Target.transform.position + targetOffset;
			if(targetCharacter != null)
				targetPosition.y += targetCharacter.CollisionHalfHeight;
		}
		else
		{
			// Once the target is gone, targetPosition keeps its last value, so the projectile
			// heads for the last known point.
			Target = null;
			targetCharacter = null;
		}
		
		Vector3 testVec = targetPosition - transform.position;
		// Inside the splash radius, targetVec freezes at its last outside value, and the
		// projectile dies once the dot product shows it has passed the target.
		if (testVec.sqrMagnitude > data.SplashRadius*data.SplashRadius)
		{
			// We have not reached the target yet!
			targetVec = targetPosition - transform.position;
		}
		else if (Vector3.Dot(targetVec, testVec) < 0)
		{
			Die ();
		}
		
		// Convert to heading, speed, and time
		Vector3 tv = targetVec;
		tv.y = 0;
		targetHorizontalDistance = tv.magnitude;
		// Predicts arrival assuming full Acceleration from the current speed, without the speed
		// cap.
		float targetSpeed = GetSpeed(speed, targetHorizontalDistance, Acceleration);
		targetArrivalTime = GetTime(speed, targetSpeed, Acceleration);
		targetHeading = MathUtil.Heading(tv);
	}

	void FixedUpdate()
	{
		// Die sets Lifetime to 0 and Unity destroys the object only at the end of the frame, so
		// this guard stops further steps in between.
		if(Lifetime <= 0.0f) return;
		
		UpdateTarget();

		// Update movement
		UpdateHeading();
		UpdateMaxSpeed();
		UpdateSpeed();
		UpdateVerticalSpeed();

		var pos = gameObject.transform.position;

		// Build final velocity
		Vector3 finalVelocity = MathUtil.HeadingToVector3(heading) * speed;
		finalVelocity.y = verticalSpeed;
		var newPos = finalVelocity * Time.deltaTime;
		gameObject.transform.position += newPos;

		if (Vector3.Dot(targetVec, targetVecAtSpawn) < 0)
		{
			Die();
		}

		// RAYCAST! =D
		var layerMask = (1<<0) | (1<<10) | (1<<18);
		float newMag = newPos.magnitude;
		Vector3 newDir = newMag>0 ? newPos / newMag : Vector3.zero;

		RaycastHit hit;
		if(Physics.Raycast(pos, newDir, out hit, newMag, layerMask))
		{
			transform.position = hit.point;
			Die();
		}

		gameObject.transform.forward = (speed >= 0)
			? finalVelocity
			: -finalVelocity;
		
		if (Lifetime > 0f)
		{
			Lifetime -= Time.deltaTime;
			if (Lifetime <= 0f)
				Die();
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		// Player-tagged objects and other seekers never trigger an explosion.
		if(collision.gameObject.CompareTag("Player"))
			return;

		var seeker = collision.gameObject.GetComponent<SeekerScript>();
		if(seeker != null)
			return;

		Die();
	}

	static float DistanceFromRay(Vector3 pos, Ray ray)
	{
		// Ray normalizes its direction, so t is the distance along the ray and the result is the
		// perpendicular distance.
		float t = Vector3.Dot(pos - ray.origin, ray.direction);
		Vector3 parallelVec = ray.origin + t*ray.direction;
		return (pos - parallelVec).magnitude;
	}

	void DoSplashDamage()
	{
		var characters = CharacterManagerScript.get().getCharacters();

		for (int i = 0; i < characters.Count; i++)
		{
			var character = characters[i];
			if (!character)
				continue;

			// heroes don't get splashed
			if (character is CharacterSoldier)
				continue;

			GameObject zombie = character.gameObject;
			Vector3 displacement = zombie.transform.position - gameObject.transform.position;
			displacement.y = 0;
			float dist = displacement.magnitude;
			// Subtracting the collision radius lets large characters be splashed from farther
			// away; only ZombieBase characters actually take damage.
			dist -= character.CollisionRadius;
			if (dist < data.SplashRadius)
			{
				// "Hit" the zombie with the explosion
				var zombieBase = character as ZombieBase;
				if (zombieBase != null)
				{
					Vector3 pointDir = (zombieBase.transform.position - transform.position).normalized;
					Vector3 parallelDir = MathUtil.HeadingToVector3(heading);

					float dist1 = DistanceFromRay(zombieBase.transform.position, new Ray(transform.position, parallelDir));
					// Blends the push from the flight direction (in line with the path) to radial
					// (at or beyond the splash radius). For example, radius 4 and offset 2 give
					// half of each, scaled by 20.
					float t = Mathf.Min(dist1 / data.SplashRadius, 1);
					
					Vector3 forceDir = parallelDir * (1f-t) + pointDir * t;
					zombieBase.TakeDamage(targetDamage, new DamageInfo(OwnerWeapon, null, forceDir * 20));
				}
			}
		}
	}

	void Die()
	{
		// Several checks in one step can call Die; only the first call acts.
		if (isDead)
			return;
		isDead = true;
		Lifetime = 0f;

		if (!this.isDud)
		{
			if(DeathEffect != null && PerfManagerScript.s_enableParticles)
				ObjectRecycler.Instantiate_OneShot(DeathEffect, transform.position, transform.rotation);
	
			DoSplashDamage();
		}
		else
		{
			if(DudEffect != null && PerfManagerScript.s_enableParticles)
			{
				Vector3 pos = transform.position;
				// A dud's effect is placed just above the ground, and a dud deals no damage.
				pos.y = 0.1f;
				ObjectRecycler.Instantiate_OneShot(DudEffect, pos, transform.rotation);
			}
		}

		Destroy(gameObject);
	}

	void OnDrawGizmos()
	{
		if (Target != null)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawLine(transform.position, Target.transform.position);
		}
		else
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine(transform.position, targetPosition);
		}
	}
}
