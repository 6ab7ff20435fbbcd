/*
 * Sets up a walker zombie. SetTunableData interpolates the fast-walk fields by level from a
 * ZombieWalker_Data component, then defers to the base. Start records the base walk speed as
 * walkSlowSpeed, defaults and jitters the fast-walk distance, and starts BehZombieWalker if no
 * behavior is running yet. OnRestore resets the attack delay and restarts that behavior.
 * ShouldWalkFast tells callers when the zombie may speed up.
 */
using UnityEngine;

public class ZombieWalker : ZombieBase
{
	public float walkFastSpeed = 4.0f;

	public float walkFastDistance;
	public float walkFastCarSpeedThreshold = 1.0f;

	public float walkFastMinStartTime = 0.5f;
	public float walkFastMaxStartTime = 1.0f;
	public float walkFastMinTime = 2.0f;

	[HideInInspector] public float walkSlowSpeed;

	[HideInInspector] public float delayAttackTimer;


	public ZombieWalker() : base()
	{
		characterType = ECharacterType.Walker;
		meleeDamageSource = DamageInfo.ESource.Walker_Melee;
	}


	public override void SetTunableData(GameObject tunableDataObj)
	{
		ZombieWalker_Data data = tunableDataObj.GetComponent<ZombieWalker_Data>();
		float level = level_;

		// Each field is evaluated across the level range with the current value passed in, so
		// inspector settings act as the fallback.
		walkFastDistance 				= data.walkFastDistance.Evaluate(Character.minLevel, Character.maxLevel, level, walkFastDistance);
		walkFastSpeed 					= data.walkFastSpeed.Evaluate(Character.minLevel, Character.maxLevel, level, walkFastSpeed);
		walkFastCarSpeedThreshold		= data.walkFastCarSpeedThreshold.Evaluate(Character.minLevel, Character.maxLevel, level, walkFastCarSpeedThreshold);
		walkFastMinStartTime			= data.walkFastMinStartTime.Evaluate(Character.minLevel, Character.maxLevel, level, walkFastMinStartTime);
		walkFastMaxStartTime			= data.walkFastMaxStartTime.Evaluate(Character.minLevel, Character.maxLevel, level, walkFastMaxStartTime);
		walkFastMinTime					= data.walkFastMinTime.Evaluate(Character.minLevel, Character.maxLevel, level, walkFastMinTime);
		
		base.SetTunableData(tunableDataObj);
	}


	public void Start()
	{
		base.Start();
		walkSlowSpeed = WalkSpeed;
		// Zero is treated as unset and replaced by 12.5. Jittering by 0.8 to 1.2 then gives each
		// walker a distance between 10 and 15.
		if(walkFastDistance == 0)
			walkFastDistance = 12.5f;
		walkFastDistance *= Random.Range(0.8f, 1.2f);

		if (m_behManager.GetCurrentBehavior() == null)
			m_behManager.SwitchToBehavior<BehZombieWalker>();
	}


	public override void OnRestore()
	{
		delayAttackTimer = 0.0f;
		m_behManager.SwitchToBehavior<BehZombieWalker>();
		base.OnRestore();
	}


	public bool ShouldWalkFast(float distFromCar)
	{
		// Beyond walkFastDistance the zombie never speeds up.
		if(distFromCar > walkFastDistance)
			return false;

		// Squared speed is compared with the squared threshold, so a threshold of 1 allows car
		// speeds up to 1. With no CarControl present the result is false.
		return CarControl.get() && CarControl.get().rigidbody.velocity.sqrMagnitude <= (walkFastCarSpeedThreshold * walkFastCarSpeedThreshold);
	}


	public override void OnAttackHitTarget()
	{
		// no repeat attack wait for walkers
	}
}
