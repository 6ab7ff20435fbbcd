/*
 * Drives a character's melee attack. OnEnter starts the attack clip, jumping it ahead so enemies
 * that outlevel the player strike sooner. Update turns toward the target and, once per animation
 * loop after the clip passes AttackHitTime, damages and pushes a car target or damages an
 * AttackableObject. BatonUpdate runs only on the FAST performance type and sums overlap with
 * nearby characters into an avoidance velocity, which UpdateAvoidMove plays out as short child
 * BehMove steps.
 */
using UnityEngine;

public class BehAttackTarget : BehBase
{
    /// <summary>
    /// OnEnter argument; if it is absent or is another object type, the clip loops.
    /// </summary>
    public class Init
    {
        public bool loopAnim = true;        
    }

    public delegate void OnHitTargetCB(GameObject target);
    
    /// <summary>
    /// Called with the target only when a hit lands in range, after damage has been applied.
    /// </summary>
    public OnHitTargetCB onHitTargetCB = null;

    public float pushCarForce = 5.0f;

    AudioSource m_attackCarSound = null;
    SoundThemePlayer m_attackCarSoundThemePlayer = null;
    AnimationState m_animState = null;
    /// <summary>
    /// Whole part of normalizedAnimTime at the last reset; a change means a new loop began and
    /// another hit is allowed.
    /// </summary>
    int m_currentLoop = 0;

    Vector3 m_avoidMoveVel = Vector3.zero;
    BehMove m_avoidMove = null;
    float m_avoidMoveTimer = 0.0f;
    float m_waitTimer = 0.0f;

    /// <summary>
    /// Set once this loop's hit time has passed, whether the target was in range or not;
    /// m_madeContact is set only when it was.
    /// </summary>
    public bool m_didAttack { get; private set; }
    public bool m_madeContact { get; private set; }

    public override void OnEnter(BehBase last, object obj)
    {
        base.OnEnter(last, obj);

        Init initObj = obj as Init;
        m_animState = m_character.PlayAnim(m_character.AnimNameAttackMelee, new MathUtil.TriBool(initObj != null ? initObj.loopAnim : true));
        if (ZombieBase.s_enableZombieAnims)
        {
            m_character.animSpeed *= UnityEngine.Random.Range(1.0f, 1.3f);
        }

        // Dumbish thing we can do for the new attack animations...
        //  If we're attacking a guy who's really weak compared to me
        //  attack them even faster so that they're knocked down before
        //  they can hit much
        if (GameManagerScript.get().levelParams.missionData != null)
        {
            // Enemy level minus player level. Example: 7 against 5 gives 2, so backUp is 0.3, and
            // with AttackHitTime 0.8 the clip starts at 0.5. A gap below 1, or a backUp at or past
            // the hit time, leaves the clip where it started.
            float diffCount = (GenericGameData.GearScoreToEnemyLevel(m_character.gearScore) - CarControl.get().GetGearScore_PlayerLevel());

            float backUp = 0;
            if (diffCount >= 3.0f)
                backUp = 0.150f;
            else if (diffCount >= 2.0f)
                backUp = 0.3f;
            else if (diffCount >= 1.0f)
                backUp = 0.5f;

            if (backUp > 0)
            {
                float animTime = m_character.AttackHitTime - backUp;
                if (animTime > 0.0f)
                {
                    m_character.animTime = animTime;
                }
            }
        }

        m_currentLoop = 0;
        m_didAttack = false;
        m_madeContact = false;

        if (m_character.soundThemePlayer)
        {
            m_character.soundThemePlayer.PlaySoundEvent("attack_emote");
        }
    }

    public override bool isDone()
    {
        return m_character.IsAnimDone();
    }

    void Update()
    {
        // Hit timing reads animation time, so either an AnimationState or a flip-book animation is
        // required.
        if (!m_character.Target ||
            (!m_animState && !m_character.isUsingFlipBookAnim))
        {
            return;
        }

        UpdateAvoidMove();

        // Flattened so the heading ignores height; diff is also used below to pick the push side.
        Vector3 diff = m_character.Target.transform.position - transform.position;
        diff.y = 0.0f;

        float goalHeading = MathUtil.Heading(diff);
        float heading = Mathf.MoveTowardsAngle(transform.eulerAngles.y, goalHeading,
            (m_character.Run ? m_character.RunTurnSpeed : m_character.TurnSpeed) * Time.deltaTime);
        transform.eulerAngles = new Vector3(0, heading, 0);

        // The modulo keeps the test valid when animTime grows past animLength on a looping clip.
        if (!m_didAttack && (m_character.animTime % m_character.animLength) >= m_character.AttackHitTime)
        {
            m_didAttack = true;
            float distFromPlayer = m_character.lastDistFromTarget;
            // Allows half a unit of slack past melee range and uses the distance cached on the
            // character rather than diff.
            if (distFromPlayer < (m_character.MeleeAttackDistance + 0.5f) && !GameManagerScript.get().IsSoftPaused)
            {
                CarControl carControl = m_character.TargetCar;
                if (carControl)
                {
                    float diffCount = (GenericGameData.GearScoreToEnemyLevel(m_character.gearScore) - CarControl.get().GetGearScore_PlayerLevel());
                    float hitForce;
                    // A gap below 1 uses the weak force scaled by a random 1 to 1.5. Otherwise the
                    // full force is scaled by a random 0.7 to 1.3 and by MathUtil.ClampScale(gap,
                    // 1, 10, 1, 2). Both forces are divided by the car's mass.
                    if (diffCount < 1.0f)
                    {
                        hitForce = (m_character.MeleeHitForceWeak / carControl.rigidbody.mass) * (UnityEngine.Random.Range(1.0f, 1.5f));
                    }
                    else
                    {
                    hitForce = (m_character.MeleeHitForce / carControl.rigidbody.mass) *
                      (UnityEngine.Random.Range(0.7f, 1.3f)) *
                       MathUtil.ClampScale(diffCount, 1, 10, 1.0f, 2.0f);
                    }
                    // Pushes along the target's right axis, flipped so it points away from the
                    // attacker.
                    Vector3 hitDir = m_character.Target.transform.right;
                    if (Vector3.Dot(hitDir, diff) < 0.0f)
                        hitDir = -hitDir;
                    Vector3 hitVec = hitDir.normalized * hitForce;

                    var srcData = new DamageInfo();
                    srcData.hitSoundType = DamageInfo.EHitSoundType.LOW;
                    srcData.source = m_character.meleeDamageSource;
                    carControl.TakeDamage(m_character.Damage, m_character.gameObject, hitVec, Vector3.zero, srcData);
                    m_character.OnAttackHitTarget();
                }
                else
                {
                    AttackableObject attackableObject = m_character.Target.GetComponent<AttackableObject>();
                    if (attackableObject)
                    {
                        attackableObject.TakeDamage(m_character.Damage);
                    }
                }
                if (onHitTargetCB != null)
                {
                    onHitTargetCB(m_character.Target);
                }
                m_madeContact = true;
            }
        }

        if (m_didAttack)
        {
            // A change in the whole loop count means the clip has wrapped, so the hit flags reset
            // and the emote plays again for the next swing.
            int currentLoop = (int)m_character.normalizedAnimTime;
            if (currentLoop != m_currentLoop)
            {
                m_didAttack = false;
                m_madeContact = false;
                m_currentLoop = currentLoop;

                if (m_character.soundThemePlayer)
                {
                    m_character.soundThemePlayer.PlaySoundEvent("attack_emote");
                }
            }
        }
    }

    private void UpdateAvoidMove()
    {
        // While this timer runs, the child BehMove keeps moving. When it expires the child is
        // stopped and, if overlap remains, m_waitTimer is set to 0.5 to 0.7 s.
        if (m_avoidMoveTimer > 0.0f)
        {
            m_avoidMoveTimer -= Time.deltaTime;
            if (m_avoidMoveTimer <= 0.0f)
            {
                if (m_avoidMove)
                    StopChildBehavior();
                m_avoidMove = null;

                if (m_avoidMoveVel != Vector3.zero)
                    m_waitTimer = UnityEngine.Random.Range(0.5f, 0.7f);
            }
        }
        else
        {
            m_waitTimer -= Time.deltaTime;
            // With the timer idle and overlap pending, this starts a 0.2 to 0.4 s child move that
            // collides with characters and keeps the current facing.
            if (m_avoidMoveVel != Vector3.zero)
            {
                m_avoidMove = StartChildBehavior<BehMove>();
                m_avoidMove.collisionLayerBits |= (1 << (int)CarControl.CollisionLayer.CHARACTERS);
                m_avoidMove.turnTowardsMoveDirection = false;
                m_avoidMove.m_velocity = m_avoidMoveVel * 1.0f;
                m_avoidMoveTimer = UnityEngine.Random.Range(0.2f, 0.4f);
            }
        }
    }

    public override void BatonUpdate()
    {
        if (GenUtil.GetPerformanceType() != GenUtil.EPerformanceType.FAST)
            return;

        Vector3 moveVel = Vector3.zero;
        if (m_character.m_collisionCharacters != null)
        {
            Vector3 pos = transform.position;
            float radius = m_character.CollisionRadius;
            int numColls = m_character.m_collisionCharacters.Count;
            for (int i = 0; i < numColls; ++i)
            {
                Character ch = m_character.m_collisionCharacters[i];
                if (ch == null)
                    continue;

                Vector3 diff = ch.transform.position - pos;
                diff.y = 0.0f;
                float distance = diff.magnitude;
                float minDist = radius + ch.CollisionRadius;
                // Each overlap adds a push away from the neighbour, weighted by overlap fraction.
                // Radii of 0.5 each give minDist 1, so a distance of 0.6 adds 0.4 of a unit
                // vector. Coincident characters are given +x so normalizing has a direction.
                if (distance < minDist)
                {
                    if (diff == Vector3.zero)
                        diff.x = 1.0f;
                    moveVel -= diff.normalized * (minDist - distance) / minDist;
                }
            }
        }

        // With no overlap, the child move stops and the timer and velocity clear, so
        // UpdateAvoidMove starts nothing new.
        if (moveVel == Vector3.zero)
        {
            if (m_avoidMove)
                StopChildBehavior();
            m_avoidMove = null;
            m_avoidMoveTimer = 0.0f;
            m_waitTimer = UnityEngine.Random.Range(0.1f, 0.3f);
            m_avoidMoveVel = Vector3.zero;
        }
        else
        {
            // Steers a running child move live and keeps the velocity for the next child move to
            // start with.
            if (m_avoidMove)
                m_avoidMove.m_velocity = moveVel;
            m_avoidMoveVel = moveVel;
        }
    }
}
