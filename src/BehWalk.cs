/*
 * Moves a character along WalkDir and turns it toward TurnDir, or toward WalkDir when TurnDir is
 * zero. BatonUpdate_Internal plans one movement step: it turns the walk direction, zombie
 * avoidance and extra movement into a velocity. It tests the step's end point against a stay-in
 * radius, stay-in bounds or a sphere cast, and if nothing blocks it, stores a start/end segment
 * with a duration. Update turns the character and moves it along that segment, so the segment
 * fields are the state the two methods share. The step planner also picks the walk, run or idle
 * animation and its playback speed.
 */
using UnityEngine;

// Walking
public class BehWalk : BehBase 
{
	public bool doCollisionChecks = true;
	public bool allowMovement = true;
	public bool doAnims = true;
	
	/// <summary>
	/// The setter zeroes y so that planned movement and turning stay horizontal.
	/// </summary>
	public Vector3 WalkDir
	{
		get { return m_walkDir; }
		set
		{
			m_walkDir = value;
			m_walkDir.y = 0.0f;
		}
	}
	
	public Vector3 TurnDir
	{
		get { return m_turnDir; }
		set
		{
			m_turnDir = value;
			m_turnDir.y = 0.0f;
		}
	}
	
	public override void OnEnter(BehBase last, object obj)
	{
		base.OnEnter(last, obj);
		
		m_isCollidingWithSolid = false;
		collisionLayerBits = m_character.collisionLayerBits;
	}
	
	public override void OnExit(BehBase next)
	{
	}
	
	/// <summary>
	/// Compares the dot product of forward and the stored walk direction with the threshold. For a
	/// unit-length walk direction, the threshold is the cosine of the allowed angle.
	/// </summary>
	public bool IsFacingWalkDir(float dot)
	{
		return Vector3.Dot(transform.forward, m_walkDir) >= dot;
	}
	
	/// <summary>
	/// Subclasses can return true so that planning uses walk speed and the walk animation even
	/// while the character's Run flag is set.
	/// </summary>
	public virtual bool OnlyWalk()
	{
		return false;
	}
	
	public void Update()
	{
		// Recomputed every frame. While extraMovement exists, steps are planned here each frame;
		// otherwise Update plans only once, on its first call, and BatonUpdate plans the rest.
		doingFullUpdates = m_character.extraMovement != null;
		if(!didFirstUpdate || doingFullUpdates)
		{
			didFirstUpdate = true;
			BatonUpdate_Internal();
		}
		
		// A child BehWalk takes over turning and interpolation, so this one stops after planning.
		if(child as BehWalk)
		{
			return;
		}

		Vector3 dir = m_turnDir != Vector3.zero ? m_turnDir : m_walkDir;
		if(dir != Vector3.zero)
		{
			// Seeds the optimised heading from the transform the first time there is a direction
			// to turn toward.
			if(!didFirstRotUpdate)
			{
				didFirstRotUpdate = true;
				snapTurnHeading = transform.eulerAngles.y;	
			}
		
			float desiredHeading = MathUtil.Heading(dir);
			float curEulerY = transform.eulerAngles.y;
			
			// In optimised mode the heading is tracked separately. It is written to the transform
			// only when MathUtil.RotationDir reports a gap above 10 between them, which cuts down
			// transform writes.
			if(!m_character.ShouldDoOptimisedTurningAndMovement())
			{	
				float newHeading = Mathf.MoveTowardsAngle(curEulerY, desiredHeading, (m_character.Run ? m_character.RunTurnSpeed : m_character.TurnSpeed) * Time.deltaTime);
				transform.eulerAngles = new Vector3(0.0f, newHeading, 0.0f);
			}
			else
			{
				snapTurnHeading = Mathf.MoveTowardsAngle(snapTurnHeading, desiredHeading, (m_character.Run ? m_character.RunTurnSpeed : m_character.TurnSpeed) * Time.deltaTime);
				
				if(Mathf.Abs(MathUtil.RotationDir(curEulerY, snapTurnHeading)) > 10.0f)
				{
					transform.eulerAngles = new Vector3(0.0f, snapTurnHeading, 0.0f);
				}
			}
		}
		
		if(allowMovement && m_walkTimer < m_walkTime)
		{
			// If moved, we want to pin down our position and let movement occur on less system ticks.
			if(transform.position != m_walkLastPos)
			{
				// Something else moved the transform since this behavior last wrote it, so the
				// segment is abandoned by marking it finished.
				m_walkTimer = m_walkTime;
			}
			else
			{
				m_walkTimer += Time.deltaTime;
				// Clamps the timer so the last frame lands exactly on m_walkEndPos.
				if(m_walkTimer > m_walkTime)
				{
					m_walkTimer = m_walkTime;
				}
	
				Vector3 newPos = Vector3.Lerp(m_walkStartPos, m_walkEndPos, m_walkTimer / m_walkTime);
				
				if(!m_character.ShouldDoOptimisedTurningAndMovement())
				{
					transform.position = newPos;
					m_walkLastPos = newPos;
				}
				else if((newPos - transform.position).sqrMagnitude > .2f * 0.2f || m_walkTimer == m_walkTime)
				{					
					transform.position = newPos;
					m_walkLastPos = newPos;
				}
			}
		}
	}

	public override void BatonUpdate()
	{
		// Skipped during full updates, because Update already plans every frame then, and a second
		// plan would restart the segment.
		if(!doingFullUpdates)
		{
			BatonUpdate_Internal();
		}
	}
	
	private void BatonUpdate_Internal()
	{
		// Marking the segment finished stops Update from interpolating while movement is off or a
		// child walk or move behavior runs.
		if(!allowMovement || child as BehWalk || child as BehMove)
		{
			m_walkTimer = m_walkTime;
			return;
		}
		
		
		// Outside FAST mode, and only if nothing else moved the character, the character is first
		// snapped to the segment's current point so that the new step starts from there.
		if(GenUtil.GetPerformanceType() != GenUtil.EPerformanceType.FAST &&
			m_walkTime > 0.0f && transform.position == m_walkLastPos)
		{		
			Vector3 newPos = Vector3.Lerp(m_walkStartPos, m_walkEndPos, m_walkTimer / m_walkTime);
			transform.position = newPos;
			m_walkLastPos = newPos;
		}

        // A freshly launched character walks along the spawner's forward axis until it is farther
        // than SpawnLaunchDistance from the spawner. Then Run and isLaunching are cleared.
        if (m_character.isLaunching && m_character.spawner)
        {
            m_walkDir = m_character.spawner.transform.forward;

            Vector3 dist = transform.position - m_character.spawner.transform.position;
            if (dist.magnitude > m_character.spawner.SpawnLaunchDistance)
	        {
		        m_character.Run = false;
                m_character.isLaunching = false;
	        }
        }


		Vector3 walkDir = m_walkDir;
		Vector3 avoidMoveDir = m_character.AvoidZombiesMoveDir;
		
		// use extra movement on zed
		Vector3 extra = Vector3.zero;
		if(m_character.extraMovement != null)
		{
			// The extra velocity fades out linearly: with timer at 0.25 of time, 75% of it is
			// applied.
			extra = m_character.extraMovement.velocity * (1.0f - m_character.extraMovement.timer / m_character.extraMovement.time); 
		}

		Vector3 normWalkDir = Vector3.zero;
		float dot = 0.0f;
		if(walkDir != Vector3.zero)
		{
			normWalkDir = walkDir.normalized;
			dot = Vector3.Dot(normWalkDir, transform.forward);
		}

		// Collision state is reset every step, so it only reflects the step planned last.
		m_isCollidingWithSolid = false;
		m_lastHitInfo = null;
		
		// The segment counts as finished unless a step is planned below, which makes the animation
		// code choose idle.
		m_walkTimer = m_walkTime;
		
		bool run = m_character.Run && !OnlyWalk();
		
		if(allowMovement && Character.s_allowMovement && !GameManagerScript.get().IsSoftPaused)
		{
			if(CharacterManagerScript.get() == null || CharacterManagerScript.get().enableMovement)
			{
				if(m_character.Run || dot > 0.9f || m_walkDir != Vector3.zero || avoidMoveDir != Vector3.zero || extra != Vector3.zero)
				{
					if(avoidMoveDir != Vector3.zero)
					{
						normWalkDir += avoidMoveDir;
						normWalkDir.y = 0;
						normWalkDir.Normalize();
					}
					
					// movement
					float speed = (run ? m_character.RunSpeed : m_character.WalkSpeed) * m_character.m_walkSpeedRandomMag * m_character.m_walkSpeedMag;
					// Scaling by max(dot, 0) keeps a character that faces away from its walk
					// direction from walking; dot 0.5 halves the speed. Extra movement is added
					// afterwards, so it still applies when dot is 0.
					Vector3 moveSpeed = normWalkDir * speed * Mathf.Max(dot, 0.0f);
					moveSpeed = moveSpeed + extra;
					moveSpeed.y = 0;

                    float len = moveSpeed.magnitude;
                    if (len > 0)
                    {
                        normWalkDir = moveSpeed / len;
                        // physics moves 0.0166 per frame, character baton updates 0.03333 s/update
                        float dt = Time.time - m_character.m_lastBatonUpdateTime;
                        if(dt <= 0)
                        {
                            dt = 0.0166666f;
                        }
                        float moveMag = len * dt;
                        Vector3 startPos = transform.position;
                        Vector3 endPos = startPos + normWalkDir * moveMag;
                        float overlap = .1f;
                        float collisionCheckRad = m_character.CollisionRadius;
						
						// If the end point lies outside the radius and the velocity points away
						// from the center, the step is flagged as blocked. The collision normal
						// points back toward the center, and the step is dropped rather than
						// clamped.
						if(m_character.stayInRadius != null)
						{
							Vector3 diff = m_character.stayInRadius.center - endPos;
							diff.y = 0;
							float dist = diff.magnitude;
							if(dist > m_character.stayInRadius.radius)
							{
								Vector3 dir = diff / dist;	
								if(Vector3.Dot(moveSpeed.normalized, dir) < 0.0f)
								{
		                           	m_isCollidingWithSolid = true;
		                            m_collidingNormal = dir;
								}
							}
						}
                        else if(m_character.StayInBounds.center != Vector3.zero)
                        {
                            Vector3 center = m_character.StayInBounds.center;
                            Vector3 ext = m_character.StayInBounds.extents;

							float fromCenterX = center.x - endPos.x;
                            float fromCenterZ = center.z - endPos.z;
							float fromCenterXMag = Mathf.Abs(fromCenterX);
                            float fromCenterZMag = Mathf.Abs(fromCenterZ);
							// The box is shrunk by the collision radius. The product tests flag a
							// hit only when the step moves farther from the center on an axis that
							// is out of range. The normal lies along the axis with the larger
							// offset and points toward the center.
							if(fromCenterXMag > ext.x - collisionCheckRad || fromCenterZMag > ext.z - collisionCheckRad)
							{
								// Only trip collision if going in direction of collision
								if(fromCenterX * (endPos.x - startPos.x) < 0 || fromCenterZ * (endPos.z - startPos.z) < 0)
								{
	                                m_isCollidingWithSolid = true;
	                                if(fromCenterXMag > fromCenterZMag)
	                                    m_collidingNormal = new Vector3(fromCenterX < 0 ? -1 : 1, 0, 0);
	                                else
	                                    m_collidingNormal = new Vector3(0, 0, fromCenterZ < 0 ? -1 : 1);
	                            }
							}
                        }
                        else
                        {
                            bool hitSomething = false;
                            RaycastHit hitInfo;
                            Vector3 checkStartPos = startPos;
                            // The cast starts at an absolute height of radius + 0.1, is pulled
                            // back 0.1 along the step, and is lengthened by 0.1 at both ends. A
                            // 0.5 step casts 0.7.
                            checkStartPos.y = collisionCheckRad + 0.1f;
                            checkStartPos -= normWalkDir * overlap;
                            float checkMag = moveMag + overlap + overlap;
                            if(doCollisionChecks && Character.s_doPhysChecks)
                            {
                                hitSomething = Physics.SphereCast(checkStartPos, collisionCheckRad, normWalkDir, out hitInfo, checkMag, collisionLayerBits);
                                if(hitSomething)
                                {
                                    // Prevent stuttering when getting close to walls
                                    float fullOverlap = overlap * 3.0f;
                                    // For steps longer than 0.3, a hit more than 0.3 beyond the
                                    // sphere's surface shortens the step instead of blocking it. A
                                    // clearance of 1.0 gives a 0.9 step, and that hit no longer
                                    // counts.
                                    if(moveMag > fullOverlap)
                                    {
                                        float dist = Vector3.Dot(hitInfo.point - checkStartPos, normWalkDir);
                                        dist -= collisionCheckRad;
                                        if(dist > fullOverlap)
                                        {
                                            moveMag = dist - overlap;
                                            endPos = startPos + normWalkDir * moveMag;
                                            hitSomething = false;
                                        }
                                    }
                                }

                                if(hitSomething)
                                {
                                    m_isCollidingWithSolid = true;
                                    m_collidingNormal = hitInfo.normal;
                                    m_lastHitInfo = hitInfo;
                                }
                            }
                        }

                        // A blocked step leaves the segment finished, so the character holds
                        // position for this step instead of sliding along the obstacle.
                        if(!m_isCollidingWithSolid)
                        {
                            m_walkStartPos = startPos;
                            m_walkEndPos = endPos;
                            m_walkLastPos = startPos;
                            // The duration keeps the speed: with len 3 and moveMag 0.1, the
                            // segment lasts about 0.033 seconds.
                            m_walkTime = moveMag / len;
                            m_walkTimer = 0.0f;
						}
					}
        		}
        	}
        }
        
        if(doAnims)
        {
			if(m_walkTimer < m_walkTime)
			{
				string animName = run ? m_character.AnimNameRun : m_character.AnimNameWalk;
				float animSpeed = run ? m_character.RunSpeed : m_character.WalkSpeed;
				bool animChanged = animName != m_character.m_currentAnimName;
				
				// the 0.25 is because right now we want almost instantaneous blending but still need it for other considerations (there's a few "hitches")
				if(animChanged)
	            {
	                m_character.PlayAnim(animName, new MathUtil.TriBool(true), 0.25f);
	            }
				
				// calculate the play speed so that we run twice as fast for running speed, at flip book anims only
				float animScaleSpeed = 1.0f;
	
				// always affect current animation, but out of range will clamp at end of animation.
				
				animScaleSpeed = ((animSpeed * m_character.m_walkSpeedRandomMag * m_character.m_walkSpeedMag)/ (run ? m_character.RunAnimRate : m_character.WalkAnimRate));
				// Caps playback speed at 2.5: a run speed of 5 with both speed factors at 1 and a
				// RunAnimRate of 2 reaches exactly the cap.
				if(animScaleSpeed > 2.5f)
				{
					animScaleSpeed = 2.5f;
				}
				
				if(m_character.isUsingFlipBookAnim)
				{
					m_character.flipBookAnimPlayer.rate = animScaleSpeed;
				}
				else if(m_character.m_currentAnimState)
				{
					if(ZombieBase.s_enableZombieAnims)
					{
						m_character.m_currentAnimState.speed = animScaleSpeed;
					}
					if(animChanged)
					{
						// A random start phase on each animation change stops nearby characters
						// from stepping in sync.
						m_character.m_currentAnimState.normalizedTime = Random.value;
					}
				}
			}
			else if(m_character.m_currentAnimName != "idle")
			{
				AnimationState animState = m_character.PlayAnim("idle", new MathUtil.TriBool(true));
				if(animState)
				{
					if(ZombieBase.s_enableZombieAnims)
					{
						animState.speed = Random.Range(0.8f, 1.1f);
					}
					animState.normalizedTime = Random.value;
				}
			}
        }
	}

	private Vector3 m_walkDir = Vector3.zero;
	private Vector3 m_turnDir = Vector3.zero;
	/// <summary>
	/// Collision results from the latest step. They are public so that subclasses such as
	/// BehWalkToTarget can react to being blocked.
	/// </summary>
	[System.NonSerialized]
	public bool m_isCollidingWithSolid = false;
	[System.NonSerialized]
	public RaycastHit? m_lastHitInfo = null;
	[System.NonSerialized]
	public Vector3 m_collidingNormal = Vector3.zero;
	[System.NonSerialized]
	public int collisionLayerBits = 0;
	
	private Vector3 m_walkStartPos;
	private Vector3 m_walkEndPos;
	private float m_walkTime = 0.0f;
	private float m_walkTimer = 0.0f;
	/// <summary>
	/// The position this behavior last wrote. Any difference means another system moved the
	/// character.
	/// </summary>
	Vector3 m_walkLastPos = Vector3.zero;

	bool didFirstUpdate = false;
	bool doingFullUpdates = false;
	
	bool didFirstRotUpdate = false;
	float snapTurnHeading = 0.0f;
}
