using UnityEngine;
using System.Collections.Generic;

//---------------------------------------------------------------------------------------------------
[AddComponentMenu("Weapons/WeaponMissileSwarm")]
public class WeaponMissileSwarm : TunableWeaponScript<WeaponMissileSwarm>
{
	public GameObject MissilePrefab;
	[SerializeField]private GameObject Origin;
	public GameObject MissileDeathEffect;
	public GameObject MissileDudEffect;
	public GameObject MuzzleFlashFX;

	//Autoloaded from data
	public int NumTargets = 1;
	public float PackRadius = 3.0f;

	//Runtime bools
	private float fireTimer = 0; 
	private Character prevTarget = null;
	private bool isFiringLast = false;
	private bool reverseSweep = false;

	//---------------------------------------------------------------------------------------------------
	void Start()
	{
		if (!Origin)
		{
			Origin = GenUtil.findChild(gameObject, "Spawn_Projectile_Point");
		}

		if (MissileDudEffect == null)
			MissileDudEffect = CommonPrefabsScript.get().GenericExplosionSmall;
	}
	
	//---------------------------------------------------------------------------------------------------
	void Update()
	{
		base.Update();

		if (data == null)
			return; //data not loaded yet :(

		// fireTimer keeps growing while not firing and is reset only in FireMissiles, so the first
		// shot after idling is immediate. A FireRate of 4 gives one volley every 0.25 s.
		if ((fireTimer += Time.deltaTime) >= (1.0f / data.FireRate))
		{
			if (isFiring)
			{
				FireMissiles();
				
				// With NumTargets above 0 the one-shot sound plays on every volley. Otherwise it
				// plays only on the first volley of a burst.
				bool onceFlag = !isFiringLast;
				if (NumTargets > 0)
					onceFlag = true;
					
				if (onceFlag)
					PlayOneShotFiringSound();
				
				if (!isFiringLast)
					StartLoopingFiringSound();
				isFiringLast = true;
			}
		}
		
		// On the frame firing stops, the stop sound plays and the loop ends.
		if (!isFiring && isFiringLast)
		{
			PlayOneShotStopLoopingSound();
			StopLoopingFiringSound();
		}
		
		if (!isFiring)
			isFiringLast = false;
	}

	//---------------------------------------------------------------------------------------------------
	public override void StopFiring()
	{
		// Mirrors the stop in Update for when firing is cut from outside. Clearing isFiringLast
		// keeps Update from stopping the sounds a second time.
		if (isFiringLast)
		{
			StopLoopingFiringSound();
			PlayOneShotStopLoopingSound();
		}
		isFiringLast = false;
		base.StopFiring();
	}
	
	//---------------------------------------------------------------------------------------------------
	void FireMissiles()
	{

		fireTimer = 0;


		// Every missile in a volley gets the same target. A pack is covered by the random offsets
		// below. One-target weapons use the left/right sweep instead.
		Character target = (NumTargets > 1) ? PickTarget() : PickTargetInSweep();

		float originHeading = MathUtil.Heading(gameObject.transform.forward);

		//Fire a missile at each target
		for (int i = 0; i != NumTargets; ++i)
		{
			
			// Fans launch directions evenly over 180 degrees centred on forward. With NumTargets
			// 3, relative headings are 30, 90 and 150, giving -60, 0 and +60 from forward.
			float relativeHeading = (i + 0.5f) * 180.0f / NumTargets;
			Vector3 initialDir = MathUtil.HeadingToVector3(MathUtil.WrapDegrees(originHeading - 90.0f + relativeHeading));
			Vector3 targetOffset = Vector3.zero;


			//If we're firing into a pack, give the missile a random target offset...
			if (NumTargets != 1)
			{
				// Random point within PackRadius on the ground plane, so missiles spread over the
				// pack.
				Vector2 circleOffset = Random.insideUnitCircle * PackRadius;
				targetOffset.x = circleOffset.x;
				targetOffset.z = circleOffset.y;
			}
			
			//Damage for each shot will be lower when targeting a larger pack
			FireMissile(target, initialDir, targetOffset, AdjustedDamage() / NumTargets);
		}

		if (MuzzleFlashFX != null)
		{
			GameObject muzzleFlash = ObjectRecycler.Instantiate_OneShot(
				MuzzleFlashFX
				,Origin.transform.position
				,transform.rotation);
			muzzleFlash.transform.parent = transform;
		}
	}


	//---------------------------------------------------------------------
	// returns the angle that the specified character is relative to the specified weapon, relative to its forward direction
	//---------------------------------------------------------------------
	protected float GetRelativeHeading(Character ch, Vector3 weaponPos, float weaponHeading)
	{
		// Non-visible characters get float.MaxValue, so they never win a smallest-angle comparison
		// against a visible one.
		if (ch.IsVisible())
		{
			float headingToCharacter = MathUtil.Heading((ch.transform.position - weaponPos)); //east = 0, north=90, west=+-180, south=-90
			return MathUtil.WrapDegrees(headingToCharacter - weaponHeading);
		}

		return float.MaxValue; // Dont indicate a real direction
	}


	//---------------------------------------------------------------------
	// pick the closest target, but attempt to pick a target that hasnt already been hit
	//---------------------------------------------------------------------
	Character PickTarget()
	{
		// hold onto target is still valid
		Character currtarget = CurrentTarget;
		// Keeps the current target only while no missile is already seeking it.
		if (currtarget != null && currtarget.seeker == null)
			return currtarget;

		Vector3 launchPos = transform.position;
		float launchHeading = MathUtil.Heading(GetForwardDirection());
		List<Character> enemies = CharacterManagerScript.get().getCharacters();
		if (enemies.Count == 0)
			return null;

		Character closestTarget = null;
		float closestTargetAngle = float.MaxValue;

		Character closestUntargetedTarget = null;
		float closestUntargetedTargetAngle = float.MaxValue;
		foreach (Character aTarget in enemies)
		{
			if (aTarget == null || (aTarget.seeker != null) || !aTarget.CanBeAutoTargetted)
			{
				continue; //this target has become a fried banana
			}

			float relativeHeadingDegrees = GetRelativeHeading(aTarget, launchPos, launchHeading);

			if (Mathf.Abs(relativeHeadingDegrees) < Mathf.Abs(closestTargetAngle))
			{
				closestTarget = aTarget;
				closestTargetAngle = relativeHeadingDegrees;
			}

			//check to see if this target is in the cone and doesnt already have a rocket heading toward it
			if ((prevTarget != null) && !prevTarget.IsDestroyed() && (Mathf.Abs(relativeHeadingDegrees) < Mathf.Abs(closestUntargetedTargetAngle)))
			{
				// if so, swap that baby out
				if ((aTarget.transform.position - prevTarget.transform.position).sqrMagnitude > (data.SplashRadius * data.SplashRadius))
				{
					closestUntargetedTarget = aTarget;
					closestUntargetedTargetAngle = relativeHeadingDegrees;
				}
			}
		}

		//Target the new untargeted target we found that's closest to direct forward (if we found one)
		if (closestUntargetedTarget != null)
			return closestUntargetedTarget;

		//No new targets, so instead target the closest to directly forward if found
		if (closestTarget != null)
			return closestTarget;

		//If we haven't found and target yet, use the previous one if we have one
		if (currtarget != null)
			return currtarget;

		//...and if all that fails, just pick the first one on the list...
		return enemies[0];
	}

	//---------------------------------------------------------------------------------------------------
	protected override void OnTriggerTimeDone()
	{
		// Each time the trigger time ends, the sweep reverses direction.
		reverseSweep = !reverseSweep;
	}


	//---------------------------------------------------------------------------------------------------
	// Used for Haketsu, they are fired in the order as they sweep from left to right and right to left.
	Character PickTargetInSweep()
	{
		Vector3 launchPos = transform.position;
		float launchHeading = MathUtil.Heading( GetForwardDirection() );
		List<Character> enemies = CharacterManagerScript.get().getCharacters();
		if (enemies.Count == 0)
			return null;

		// The sweep starts from one edge, -90 or +90 when reversed, unless a live previous target
		// sets where it resumes.
		float prevAngle = -90.0f;
		Character closestTarget = null;
		float closestTargetAngle = float.MaxValue;

		Character closestUntargetedTarget = null;
		float closestUntargetedTargetAngle = float.MaxValue;

		if (reverseSweep)
		{
			prevAngle = 90.0f;
			closestTargetAngle = float.MinValue;
			closestUntargetedTargetAngle = float.MinValue;
		}

		if ((prevTarget != null) && !prevTarget.IsDestroyed())
			prevAngle = GetRelativeHeading(prevTarget, launchPos, launchHeading);

		foreach (Character aTarget in enemies)
		{
			if (aTarget == null || !aTarget.CanBeAutoTargetted || aTarget.IsDestroyed())
				continue;  //this target has become a fried banana

			float relativeHeadingDegrees = GetRelativeHeading(aTarget, launchPos, launchHeading);
			// Only targets within half the detection angle on either side count. A 60 degree angle
			// allows ±30.
			if (Mathf.Abs(relativeHeadingDegrees) >= data.DetectionAngle / 2)
				continue;

			if (!reverseSweep)
			{
				if (relativeHeadingDegrees < closestTargetAngle)
				{
					closestTarget = aTarget;
					closestTargetAngle = relativeHeadingDegrees;
				}

				// The next pick is the untargeted character with the smallest angle past the
				// previous one. When none remain, the fallback above is the extreme end of the
				// sweep, which restarts it.
				if ((aTarget.seeker == null) && (relativeHeadingDegrees > prevAngle) && (relativeHeadingDegrees < closestUntargetedTargetAngle))
				{
					closestUntargetedTarget = aTarget;
					closestUntargetedTargetAngle = relativeHeadingDegrees;
				}
			}
			else 
			{
				if (relativeHeadingDegrees > closestTargetAngle)
				{
					closestTarget = aTarget;
					closestTargetAngle = relativeHeadingDegrees;
				}
				
				if ((aTarget.seeker == null) && (relativeHeadingDegrees < prevAngle) && (relativeHeadingDegrees > closestUntargetedTargetAngle))
				{
					closestUntargetedTarget = aTarget;
					closestUntargetedTargetAngle = relativeHeadingDegrees;
				}
			}			
		}

		if (closestUntargetedTarget != null)
			return closestUntargetedTarget;
		else
			return closestTarget;
	}

	//---------------------------------------------------------------------------------------------------
	void FireMissile(Character target, Vector3 initialDir, Vector3 targetOffset, float targetDamage)
	{
		if (!MissilePrefab)
			return;

		Vector3 created = Origin.transform.position;
		Vector3 ea = gameObject.transform.eulerAngles;
		Quaternion rotation = Quaternion.Euler(ea);

		// Origin must be set by now. Start looks it up by child name if it was not assigned.
		GameObject effect = (GameObject)Object.Instantiate(MissilePrefab, created, rotation);

		//[HACK] Some weapons like the spinfusor require adjusting position because of inconsistiencies in the model
		//tail used to adjust position of spinfusor only.
		if (MuzzleFlashFX != null)
		{
			// Shifts the missile so its "tail" child sits exactly on the launch point.
			Transform tail = effect.transform.Find("tail");
			if (tail != null)
				effect.transform.position += created - tail.position;
		}

		SeekerScript script = effect.GetComponent<SeekerScript>();
		if (script == null)
			script = effect.AddComponent<SeekerScript>();

		script.DeathEffect = MissileDeathEffect;
		script.DudEffect = MissileDudEffect;

		Vector3 startVelocity = initialDir;

		//Scale the power of the missile upwards (since we're relying on PhysX entirely for input)
		float injectionVelocityScale = 4.0f;
		startVelocity.Scale(new Vector3(injectionVelocityScale, injectionVelocityScale, injectionVelocityScale));
		// The missile inherits the car's last velocity on top of the scaled launch direction.
		startVelocity += CarControl.get().m_lastVelocity;

		//[HACK] The spinfusor runs backwards from everything else. Simple fix for this was to do a velocity reversal check.
		// The IInitialVelocity project should fix this issue properly as it allows us to fire missiles with external velocity but keep the engines firing forwards.
		bool velocityReversed = (Vector3.Dot(startVelocity, transform.forward)) < 0.0f;
		// When the combined velocity points behind the weapon, the heading is flipped and speed
		// made negative, so the pair still describes the same velocity.
		if (!velocityReversed)
		{
			script.heading = MathUtil.Heading(startVelocity);
			script.speed = startVelocity.magnitude;
		}
		else
		{
			script.heading = MathUtil.Heading(-startVelocity);
			script.speed = -startVelocity.magnitude; //reverse seek data to match
		}

		script.data = data;
		script.OwnerWeapon = gameObject;
		
		// Zero keeps the MaxVelocity set on the prefab.
		if (data.ShootSpeed != 0.0f)
			script.MaxVelocity = data.ShootSpeed; //Should normally use missile default speed from prefab unless extremely specific

		script.Acceleration = data.Accelaration;

		script.targetOffset = targetOffset;
		script.targetDamage = targetDamage;
		
		if (target != null)
		{
			script.Target = target.gameObject;
			// A set seeker makes PickTarget skip this character. The sweep also avoids it when
			// picking untargeted characters.
			target.seeker = script; //attach to target, causing all weapons to ignore this target, and reduce damage for other players
			prevTarget = target;
		}
	}
}
