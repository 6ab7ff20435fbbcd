using System;
using UnityEngine;

/// <summary>
/// BehRandomWander - random wandering behavior
/// </summary>
public class BehRandomWander : BehWalk
{
    #region Variables

    /// <summary>
    /// timeBeforeDirChange : how often to change direction
    /// </summary>
    public float timeBeforeDirChange = 1.5f;

    /// <summary>
    /// Random wander direction vector
    /// </summary>
    private Vector3 m_wanderDir = new Vector3(0, 0, 0);
    /// <summary>
    /// avoid direction, so when close to walls we can force a turn
    /// </summary>
    [HideInInspector]
    public Vector3 m_avoidDir = Vector3.zero;
    /// <summary>
    /// Timer for wander
    /// </summary>
    private float m_wanderingTimer;

    /// <summary>
    /// Counter, if we're random wandering once, choose an angle less than 90 deg from current heading, if we have to turn again choose a random direction
    /// </summary>
    private int m_counter;

    #endregion
    
    #region BehRandomWander Functions
    public override void OnEnter(BehBase last, object obj)
    {
        base.OnEnter(last, obj);
    }

    public override void OnExit(BehBase next)
    {
        base.OnExit(next);
    }

    public override bool OnlyWalk()
    {
        return m_character.WalkWhenWandering;
    }

    /// <summary>
    /// The behavior of the zombie wandering, it updates their walk vector so they pick a new direction after roughly timeBeforeDirChange seconds
    /// </summary>
    public void Update()
    {
        // After the first pick, the timer only counts down while facing the walk direction, so
        // time spent turning does not count.
        if (m_wanderingTimer == 0 || IsFacingWalkDir(0.9f))
        {
            // A zero direction forces an immediate pick without touching the timer.
            if (m_wanderDir == Vector3.zero || (m_wanderingTimer -= Time.deltaTime) <= 0)
            {
                if (m_avoidDir != Vector3.zero)
                {
                    // Take avoid direction into consideration 
                    float heading = MathUtil.Heading(-m_avoidDir);
                    // The first pick lands within -60 to 59 degrees of straight away from
                    // m_avoidDir. Later picks land within -120 to 119.
                    if (m_counter == 0)
                    {
                        // first turn is less than 90 degrees
                        heading += UnityEngine.Random.Range(-60, 60);
                    }
                    else
                    {
                        // second turn is more random
                        heading += UnityEngine.Random.Range(-120, 120);
                    }
                    m_wanderDir = MathUtil.HeadingToVector3(heading);
                }
                else
                {
                    // Random direction
                    m_wanderDir = UnityEngine.Random.onUnitSphere;
                    // For example, (0.6, 0.8, 0) becomes (1, 0, 0). A purely vertical pick
                    // normalizes to zero, which forces a new pick next frame.
                    m_wanderDir.y = 0.0f;   // don't go up or down
                    m_wanderDir.Normalize();  // that flungs out the y val, needs to be normalized
                }

                m_counter++;
                // With the default 1.5, the next change comes after roughly 1.05 to 2.0 seconds.
                m_wanderingTimer = timeBeforeDirChange * UnityEngine.Random.Range(0.7f, 1.33f);
            }
        }

        WalkDir = m_wanderDir;

        base.Update();
    }

    public void StartWandering()
    {
        // A zero timer makes the next Update pick a new direction.
        m_wanderingTimer = 0.0f;
    }
    #endregion

}
