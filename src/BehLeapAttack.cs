/*
 * Runs a leap attack as a state machine advanced once per Update: a wind-up animation, then a leap
 * driven by a child BehMove whose velocity decays each frame, then done. During the leap a spawned
 * attack trigger, parented to the character, reports hits to OnHitAttackable, which sets hitTarget
 * so the next Update ends the leap and destroys the trigger.
 */
using UnityEngine;

public class BehLeapAttack : BehBase {
  enum EState {
    START,
    WIND_UP,
    LEAP,
    DONE,
  };
  EState state = EState.START;
  Vector3 startPos;
  Vector3 velNormal;

  public float attackDistance = 15.0f;
  public float leapSpeed = 20.0f;
  public float accuracy = 30.0f;
  public float speedReducePerSecond = 10;

	// We hit a target rigidbody, this is the scale of the remove of
	// physical force.
	public float thumpMagnitude = 0.4f;
  public bool splatOnHit = false;
  
  BehMove behMove;
  AttackScript attackScript;
  /// <summary>
  /// Destroys the trigger if the behavior is left before the leap ended on its own.
  /// </summary>
  public override void OnExit(BehBase next) {
    if (attackScript)
      Object.Destroy(attackScript.gameObject);
  }

  bool hitTarget;
  public void Update () {
    if (state == EState.START) {
      state = EState.WIND_UP;
      m_character.PlayAnim("attack_1a", new MathUtil.TriBool(false), 0.2f);
      if (m_character.soundThemePlayer) m_character.soundThemePlayer.PlaySoundEvent("attack_windup");
    } else if (state == EState.WIND_UP) {
      if (m_character.IsAnimDone()) {
        state = EState.LEAP;
        m_character.PlayAnim("attack_1b", new MathUtil.TriBool(false), 0);

        if (ZombieBase.s_enableZombieAnims)
          m_character.animSpeed = 3;

        behMove = StartChildBehavior<BehMove>();
        float heading;
        if (m_character.Target)
          heading = MathUtil.Heading(m_character.Target.transform.position - transform.position);
        else
          heading = MathUtil.Heading(transform.forward);
        // Adds a random spread of up to accuracy either way to the aim.
        heading += Random.Range(-accuracy, accuracy);

        behMove.m_velocity = MathUtil.HeadingToVector3(heading) * leapSpeed;
        startPos = transform.position;
        velNormal = behMove.m_velocity.normalized;

        startPos += Vector3.zero;

        GameObject atk = (GameObject)GameObject.Instantiate(
            CommonPrefabsScript.get().AttackTrigger, 
            transform.position, Quaternion.identity);
		    atk.transform.parent = gameObject.transform;
        attackScript = atk.GetComponent<AttackScript>();

        attackScript.SetOnHitCB(new AttackScript.OnHitCB(OnHitAttackable));
        if (m_character.soundThemePlayer) m_character.soundThemePlayer.PlaySoundEvent("attack_emote");
      }
    } else if (state == EState.LEAP) {
      // Decelerates along the leap's starting direction; with leapSpeed 20 and
      // speedReducePerSecond 10, speed falls below 3 after about 1.7 seconds.
      behMove.m_velocity -= velNormal*speedReducePerSecond*Time.deltaTime;

      bool endAction = false;
      if (behMove.m_isCollidingWithSolid != null) {
        endAction = true;
      }
      else if (behMove.m_velocity.sqrMagnitude < 9.0f) {
        endAction = true;
      } else if (hitTarget) {
        endAction = true;
      }

      if (endAction) {
        // Moves LEAP to DONE, which isDone reports.
        state++;
        StopChildBehavior();
        Object.Destroy(attackScript.gameObject);
      }
    }
  }

	void OnHitAttackable(GameObject other, AttackableObject attackableObject, AttackScript attackScript)
	{
    hitTarget = true;
		if (attackableObject) {
      DamageInfo di = new DamageInfo(gameObject, null, Vector3.zero,
                                     DamageInfo.ESource.Crawler_Melee);
      attackableObject.TakeDamage(
        m_character.Damage, 
        gameObject, 
        behMove.m_velocity * thumpMagnitude,
        di);
      // Knockback is the leap velocity scaled by thumpMagnitude, e.g. speed 20 gives a force of 8;
      // a splat also needs the current speed above 7.
      if (splatOnHit && behMove.m_velocity.magnitude > 7.0f) {
        (m_character as ZombieBase).Splatter(null, behMove.m_velocity);
      }
    }
  }

	public override bool isDone() {
    return state == EState.DONE;
  }
}
