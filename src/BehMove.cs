using UnityEngine;

/// <summary>
/// Moves the character on the ground plane at m_velocity, turning toward the move direction and
/// refusing any step that would enter a solid.
/// </summary>
public class BehMove : BehBase
{
    public float m_turnRate = 400f;
    public Vector3 m_velocity;
    public bool doCollisionChecks = true;
    public CollisionObjManager.HitInfo m_isCollidingWithSolid;
    public Vector3 m_collidingNormal;
    public bool turnTowardsMoveDirection = true;

    public int collisionLayerBits;

    public override void OnEnter(BehBase last, System.Object obj)
    {
        base.OnEnter(last, obj);
        m_isCollidingWithSolid = null;
        // Layer bits are copied on enter. Later changes on the character are not seen until the
        // behaviour is entered again.
        collisionLayerBits = m_character.collisionLayerBits;
    }

    public void Update()
    {
        // While movement is disabled or soft paused, m_isCollidingWithSolid keeps its value from
        // the last moved frame.
        if (!CharacterManagerScript.get().enableMovement || !Character.s_allowMovement || GameManagerScript.get().IsSoftPaused)
            return;


         if(turnTowardsMoveDirection)
         {
             float dirAngle = MathUtil.Heading(m_velocity);
             // Turning is capped at m_turnRate degrees per second. For example 400 at 60 fps gives
             // about 6.7 degrees per frame.
             float newAngle = Mathf.MoveTowardsAngle(transform.eulerAngles.y, dirAngle, m_turnRate * Time.deltaTime);
             transform.eulerAngles = new Vector3(0.0f, newAngle, 0.0f);
         }

        Vector3 vel = m_velocity;
        vel.y = 0.0f;

        Vector3 startPos = transform.position;
        Vector3 dir = Vector3.zero;
        float dist = vel.magnitude;

        if (dist > 0.0f)
        {
            dir = vel / dist;
            // dist is a speed in units per second. For example 3 units/s at 0.02 s gives a 0.06
            // step, swept to 0.07.
            float timeDist = dist * Time.deltaTime;
            Vector3 targetPos = startPos + dir * timeDist;

            //
            // sweep test to see if we're gonna hit a wall
            //  we need to test 1cm past the intended end point b/c the sweep test 
            //  does not properly return the hit point in that case.  We can deal with that later.
            //  
            Vector3 extendedTargetPos = startPos + dir * (timeDist + 0.01f);
            m_isCollidingWithSolid = CollisionObjManager.sweepTo2d(startPos, extendedTargetPos, m_character.CollisionRadius, collisionLayerBits);
            // On a hit the character does not move at all this frame (no sliding), and the hit is
            // kept for other code to read.
            if (m_isCollidingWithSolid == null)
            {
                transform.position = targetPos;
            }
        }
        else
        {
            m_isCollidingWithSolid = null;
        }
    }
}
