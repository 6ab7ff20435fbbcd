/*
 * Runs a throw attack as a sequence timed against the throw animation's playback time. OnEnter
 * plays the clip at the pickup rate and resets the state. Each Update turns the character toward
 * its target and moves m_state from 0 (waiting) to 1 (object spawned and held at a bone with
 * physics off) to 2 (object released as a physics projectile aimed at the target). Every threshold
 * is a character field: the grab effect fires 0.1 s before ThrowPickupTime, the spawn at
 * ThrowPickupTime, the release at ThrowReleaseTime, and playback changes to ThrowAnimRate after
 * ThrowStartThrowTime. If the behaviour exits while the object is still held, OnExit destroys it,
 * and isDone defers to the character's animation.
 */
using UnityEngine;

public class BehAttackTargetThrow : BehBase
{
	/// <summary>
	/// Tuning passed in as the OnEnter object. The Behemoth boss fills one from its character's
	/// fields.
	/// </summary>
	public class Params
	{
		public float Damage = 3f;
		public float ThrowSpeed = 15f;
		public Object ThrowObjPrefab;
		public Object GroundGrabFXPrefab;
		public float PickupAnimRate = 1.0f;
		public float ThrowAnimRate = 1.0f;
	}
	
	private Params m_params;
	private AnimationState m_animState;
	private GameObject m_throwObj;
	private int m_state;
	private bool m_spawnedGroundGrabEffect;

	public	BehAttackTargetThrow()
	{
	}

	public	override void OnEnter(BehBase last, object obj)
	{
		base.OnEnter(last, obj);

		// Callers must pass a Params, because the later steps read its fields without checking it.
		m_params = obj as Params;
		
		m_animState = m_character.PlayAnim(m_character.AnimNameAttackThrow, new MathUtil.TriBool(false));
		m_animState.speed = m_params.PickupAnimRate;
		
		// 0 means nothing is spawned yet, 1 means the object is held at the bone, and 2 means it
		// has been released.
		m_state = 0;
		m_throwObj = null;
		m_spawnedGroundGrabEffect = false;
	}
	
	public	override void OnExit(BehBase next)
	{
		// This reference is only set while the object is held. The release step clears it, so a
		// projectile already in flight outlives the behaviour.
		if (m_throwObj)
		{
			Destroy(m_throwObj);
		}
	}

	void	Update()
	{
		// Without a target or an animation state nothing advances, and isDone reports done in the
		// same case.
		if (!m_character.Target || !m_animState)
		{
			return;
		}
		
		Vector3 v = m_character.Target.transform.position - transform.position;
		float newHeading = MathUtil.Heading(v);
		// The turn is limited to TurnSpeed degrees per second, and pitch and roll are dropped. For
		// example, 180 at 60 fps gives 3 degrees per frame.
		float h = Mathf.MoveTowardsAngle(transform.eulerAngles.y, newHeading, m_character.TurnSpeed * Time.deltaTime);
		transform.eulerAngles = new Vector3(0, h, 0);
		
		// The flag is set even when particles are off, so this check passes at most once per
		// throw.
		if (!m_spawnedGroundGrabEffect && m_animState.time >= m_character.ThrowPickupTime - 0.1f)
		{
			m_spawnedGroundGrabEffect = true;			
			if (PerfManagerScript.s_enableParticles && m_params.GroundGrabFXPrefab)
			{
				Instantiate(m_params.GroundGrabFXPrefab, transform.position, transform.rotation);
			}
		}
		
		if (m_state == 0 && m_animState.time >= m_character.ThrowPickupTime)
		{
			m_state = 1;
			
			GameObject bone = m_character.ThrowBone;
			// Without a throw bone, the object spawns at and follows the character's root.
			if (!bone)
			{
				bone = m_character.gameObject;
			}
			
			Quaternion rot;
			if (m_character.GetCharacterType() == Character.ECharacterType.Behemoth)
			{
				rot = Quaternion.LookRotation(FollowCamera.instance.transform.position - bone.transform.position);
			}
			else
			{
				rot = bone.transform.rotation;
			}
			m_throwObj = (GameObject)Instantiate(m_params.ThrowObjPrefab, bone.transform.position, rot);
			// Collision is off and the Rigidbody is kinematic, so the parented object rides the
			// bone without being pushed or hitting anything.
			m_throwObj.collider.enabled = false;
			
			Rigidbody rb = m_throwObj.GetComponent<Rigidbody>();
			if (rb)
			{
				rb.isKinematic = true;
			}
			
			m_throwObj.transform.parent = bone.transform;
			m_throwObj.collider.enabled = false;
			
			AttackScript attackScript = m_throwObj.GetComponent<AttackScript>();
			if (attackScript)
			{
				attackScript.Damage = m_params.Damage;
   				// The damage source is tagged by thrower type. Any other type logs an error but
   				// still deals the damage.
   				Character.ECharacterType t = m_character.GetCharacterType();
				if (t == Character.ECharacterType.Chucker)
				{
					attackScript.damageSource = DamageInfo.ESource.Chucker_Throw;
				}
				else if (t == Character.ECharacterType.Behemoth)
				{
					attackScript.damageSource = DamageInfo.ESource.Bemmy_Throw;
				}
				else 
				{
					L.LogError ("Missing throw type!!");
				}
			}
			
			if (m_character.GetCharacterType() == Character.ECharacterType.Behemoth)
			{
				// The Behemoth's object is 20% larger than the prefab.
				m_throwObj.transform.localScale *= 1.2f;
			}
		}
		
		if (m_state == 1 && m_throwObj != null && m_animState.time >= m_character.ThrowReleaseTime)
		{
			m_state = 2;
			m_throwObj.collider.enabled = true;
			m_throwObj.transform.parent = null;
			
			Rigidbody rb = m_throwObj.GetComponent<Rigidbody>();
			if (!rb)
			{
				// A prefab without a Rigidbody gets one with mass 100, so it can be launched.
				rb = m_throwObj.AddComponent<Rigidbody>();
				rb.mass = 100f;
			}
			rb.isKinematic = false;
			
			// The aim point is one unit above the target's pivot, and the arc uses gravity 9.8.
			Vector3 targetPos = m_character.Target.transform.position + new Vector3(0, 1, 0);
			Vector3 velocity = MathUtil.computeTrajectoryBySpeed(rb.position, targetPos, m_params.ThrowSpeed, 9.8f);
			
			if (m_character.Target == GameManagerScript.@get().player)
			{
				// Against the player, each velocity axis is scaled independently by 0.9 to 1.1, so
				// throws can stray. Other targets get the exact arc.
				velocity.Scale(new Vector3(Random.Range(0.9f, 1.1f), Random.Range(0.9f, 1.1f), Random.Range(0.9f, 1.1f)));
			}
			rb.velocity = velocity;
			
			if (m_character.GetCharacterType() == Character.ECharacterType.Behemoth)
			{
				// The Behemoth's object is tipped 90 degrees either way on X. Its spin is 10 to 17
				// rad/s with a random sign on X and Z, plus an integer 60 to 99 on Y.
				Quaternion q = Quaternion.Euler(new Vector3((Random.value < 0.5f ? 90 : -90), 0, 0));
				m_throwObj.transform.rotation = q;
				
				const float kMinSpin = 10f;
				const float kMaxSpin = 17f;
				rb.angularVelocity = new Vector3((Random.value > 0.5f?1f:-1f) * Random.Range(kMinSpin, kMaxSpin), Random.Range(60, 100), (Random.value > 0.5f?1f:-1f) * Random.Range(kMinSpin, kMaxSpin));
			}
			else
			{
				rb.angularVelocity = Random.insideUnitSphere * 15f;
			}
			
			m_throwObj.collider.enabled = true;
			// Dropping the reference hands the projectile off, so OnExit leaves it alone.
			m_throwObj = null;
			
			if (m_character.soundThemePlayer) m_character.soundThemePlayer.PlaySoundEvent("throw");
		}
		
		// The speed is only assigned when it differs, so this runs once after the threshold is
		// passed.
		if (m_animState.time > m_character.ThrowStartThrowTime)
		{
			if (m_animState.speed != m_params.ThrowAnimRate)
			{
				m_animState.speed = m_params.ThrowAnimRate;
			}
		}
	}

	public	override bool isDone()
	{
		if (!m_character.Target || !m_animState)
		{
			L.Log("BATT:isDone bad..");
			return true;
		}
		return m_character.IsAnimDone();
	}
}
