/*
 * Drives a weapon's auto-targeting, firing timing and turret turning from the values in data. Each
 * weapon cycles through a trigger delay, an active phase and a cooldown, tracked by the two times
 * triggerTimeDone and untriggerTime, which IsActive and IsInCoolDown read. When auto fire is on,
 * Update picks a target with UpdateTarget, arms the delay and sets isFiring from ReadyToFire.
 * UpdateHeading turns the weapon toward the target, or back to its reference direction, with
 * acceleration-limited speed. Most methods read data without a null check, so it has to be
 * assigned before they run.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponBaseScript : MonoBehaviour
{
	/// <summary>
	/// Tuning values read throughout; DamageVariance and CriticalChance are percentages, and
	/// TriggerTime, ActiveTime and CoolDownTime are compared against Time.time.
	/// </summary>
	public class Data
	{
		public float Damage;
		
		public float FireRate;

		public float ShootRange;
		public float ShootSpeed;
		
		public float DistToFrontOfProjectile;

		public float EffectScale;
		public float RandomSpread;
		
		
		public float TurnAccelaration;
		public float DetectionAngle;
		public float TriggerTime;
	
		public float AccuracyPercent;
		public float SpreadAngle;
		public float SplashRadius;
		
		public float ActiveTime;
		public float CoolDownTime;

		public float Accelaration;
		
		public float DamageVariance;
		public float CriticalChance;
	}

	[HideInInspector] public Inventory.Card equippedItem;
	[HideInInspector] public ItemData itemData;
    private ItemMountLocation itemMountLocation;
	private SoundThemePlayer soundThemePlayer = null;
	[HideInInspector] public string AttachPointName = "set by WeaponManagerScript.cs";

	[HideInInspector] public bool playSound = true;
	[HideInInspector] public bool continuousEnergyUse = true;

	protected bool shotWeaponLastUpdate = false;
	public bool ShotWeaponLastUpdate { get { return shotWeaponLastUpdate; } } 

	[System.NonSerialized] protected Data data;
    private Character currentTarget = null;

	/// <summary>
	/// Time at which the trigger delay ends. The start value float.MinValue leaves both IsActive
	/// and IsInCoolDown false.
	/// </summary>
	private float triggerTimeDone = float.MinValue;

	/// <summary>
	/// Time at which the last active phase ended and cooldown began.
	/// </summary>
	private float untriggerTime = float.MinValue;

	public bool isFiring {get; private set;}

	public bool TwinnedWeapon {get; set;}
	public WeaponBaseScript otherWeapon {get; set;}
	public bool isPlayingSound {get; set;}

    /// <summary>
    /// Cap on turning speed while swinging back with no target.
    /// </summary>
    private const float returnSpeed = 60;
    /// <summary>
    /// Signed turning speed, changed by TurnAccelaration each frame; its sign also decides which
    /// side UpdateTarget prefers while active.
    /// </summary>
    private float headingCurrentSpeed = 0.0f;
    private const float TARGET_ANGLE_DEAD_ZONE = 0.5f;

	public float Damage
	{
		get { return data.Damage;}
	}
	
	/// <summary>
	/// The throwaway DamageInfo only receives the critical flag.
	/// </summary>
	public float AdjustedDamage()
		{
		var info = new DamageInfo();
		return AdjustedDamage(ref info);
	}
	
	/// <summary>
	/// Applies the percent variance first, then a possible doubling. Example: Damage 100 with
	/// DamageVariance 10 gives 90 to 110, and a critical hit on 110 gives 220.
	/// </summary>
	public float AdjustedDamage(ref DamageInfo info)
	{
		if (info != null)
			info.isCritical = false;
		float damage = Damage;
		// Adjust the damage by the variance stat first
		{
			if (GameData.GenericGameData.Game_allowDamageVariance)
			{
				float varianceMax = Damage * (data.DamageVariance * 0.01f);
				damage += Random.Range(-varianceMax, varianceMax);
			}
		}
		
		// Adjust the damage by crit
		{
			// Random.Range with int arguments excludes the maximum, so the roll is 1 to 99, and a
			// CriticalChance of 25 crits on 25 of those 99 values.
			if (GameData.GenericGameData.Game_allowCriticalDamage && Random.Range(1, 100) <= data.CriticalChance)
			{
				damage *= 2f;
				if (info != null)
					info.isCritical = true;
			}
		}
		
		return damage;
	}

    void Awake()
    {		
		soundThemePlayer = GetComponent<SoundThemePlayer>();
		
		// Weapons switch to simple shaders on any performance type other than FAST.
		if (GenUtil.GetPerformanceType() != GenUtil.EPerformanceType.FAST)
		{
			CarControl.SetSimpleShaders(this);
		}
    }


    public virtual void OnPostInstantiate()
    {
		// Do nothing
    }

    public void OnDisable()
    {
		// Stopping while firing records untriggerTime, so disabling a firing weapon starts its
		// cooldown.
		StopFiring();
    }
	
	public void UpdateFiring(bool firing)
	{
		isFiring = firing;
	}

	public virtual void StopFiring()
	{
		if(isFiring)
			untriggerTime = Time.time;
		isFiring = false;
	}
	
	protected void StartLoopingFiringSound()
	{
		if (playSound && soundThemePlayer)
			soundThemePlayer.PlaySoundEvent("fire_loop");
	}
	
	protected void StopLoopingFiringSound()
	{
		if (playSound && soundThemePlayer)
			soundThemePlayer.StopTrackedSoundEvent("fire_loop");
	}
	
	protected void PlayOneShotFiringSound()
	{
		if (playSound && soundThemePlayer)
			soundThemePlayer.PlaySoundEvent("fire_oneshot");
	}
	
	protected void PlayOneShotStopLoopingSound()
	{
		// Skips the end sound while AreWeGuardingOnDestroy reports true.
		if (playSound && soundThemePlayer && !GameManagerScript.AreWeGuardingOnDestroy())
			soundThemePlayer.PlaySoundEvent("fire_loop_end");
	}

    public virtual Vector3 GetForwardDirection()
    {
        // Reference direction used for targeting and for returning the turret; zero when there is
        // no car.
        return (CarControl.get() != null) ? CarControl.get().transform.forward : Vector3.zero;
    }

    public Character CurrentTarget
    {
        get
        {
            // Hides the target during the trigger delay and once it is destroyed; code in this
            // class reads the field directly instead.
            if (triggerTimeDone >= Time.time)
                return null;
            if (currentTarget && currentTarget.IsDestroyed())
                return null;

            return currentTarget;
        }
        protected set
        {
            currentTarget = value;
        }
    }
    protected virtual void OnTriggerTimeDone()
    {
    }

    protected void Update()
    {		
		if (WeaponManagerScript.autoFire)
		{
       		UpdateTarget();
	        // Arms the delay only for a live target, with no delay pending, and while neither
	        // cooling down nor active. OnTriggerTimeDone is called at arming, not when the delay
	        // ends.
	        if (currentTarget != null && !currentTarget.IsDestroyed() && triggerTimeDone < Time.time && !IsInCoolDown() && !IsActive())
	        {
				triggerTimeDone = Time.time + data.TriggerTime;
				OnTriggerTimeDone();
	        }
					
			// This overwrites, every frame, any value set through UpdateFiring.
			isFiring = ReadyToFire();
		}
    }

    /// <summary>
    /// Returns the target's heading offset from weaponHeading, or float.MaxValue when it is
    /// invisible or out of range; that value fails every half-angle test. Range is compared squared
    /// to avoid a square root.
    /// </summary>
    protected float GetRelativeHeadingIfInRange(Character ch, Vector3 weaponPos, float weaponHeading)
    {
        if (ch.IsVisible())
        {
			Vector3 curTargetPos = ch.gameObject.transform.position;
            Vector3 heading = curTargetPos - weaponPos;
            if (heading.sqrMagnitude < data.ShootRange * data.ShootRange)
            {
                float targetHeading = MathUtil.Heading(heading);
                return MathUtil.WrapDegrees(targetHeading - weaponHeading);
            }
        }
        
        return float.MaxValue;
    }
	
	public virtual bool WithinArc(Character target)
    {
		// Only twinned weapons are limited; the mount side is resolved from AttachPointName for as
		// long as it is still None.
		if (TwinnedWeapon) 
		{
			if (itemMountLocation == ItemMountLocation.None)
			{
				if (AttachPointName == ItemMountLocation.AttachPointHoodLeft.ToString())
				{
					itemMountLocation = ItemMountLocation.AttachPointHoodLeft;
				}
				if (AttachPointName == ItemMountLocation.AttachPointHoodRight.ToString())
				{
					itemMountLocation = ItemMountLocation.AttachPointHoodRight;
				}
			}
		
			if (itemData.itemSlot != ItemSlot.Hood)
                return true;

			if (CarControl.get() == null)
				return true;
			
			Vector3 direction = target.transform.position - CarControl.get().transform.position;
			direction.y = 0;
			
			Vector3 weaponForward = GetForwardDirection();		
			weaponForward.y = 0;
			// Mapping (x, z) to (-z, x) turns forward 90 degrees left, e.g. (0, 0, 1) to (-1, 0,
			// 0); the right mount uses (z, -x). The target must then lie in the half-plane on the
			// mount's side.
			if(itemMountLocation == ItemMountLocation.AttachPointHoodLeft)
			{
				
				float forwardx = weaponForward.x;
				weaponForward.x = -weaponForward.z;
				weaponForward.z = forwardx;
			}
			if(itemMountLocation == ItemMountLocation.AttachPointHoodRight)
			{
				
				float forwardx = weaponForward.x;
				weaponForward.x = weaponForward.z;
				weaponForward.z = -forwardx;
			}
			if(Vector3.Dot(direction, weaponForward) < 0.0f )
			{
				return false;
			}
		}
		return true;
	}
 	
	public virtual void UpdateTarget()
    {
        if (data == null) 
            return;
		
		// Ends the active phase once ActiveTime has passed since the delay ended, at most once per
		// trigger. Example: triggerTimeDone 10.5, ActiveTime 3 and CoolDownTime 2 give
		// untriggerTime 13.5, with cooldown from 13.5 until 15.5.
		if (Time.time >= triggerTimeDone + data.ActiveTime && untriggerTime < triggerTimeDone)
			untriggerTime = triggerTimeDone + data.ActiveTime;
		
		if(IsInCoolDown())
		{
			// A cooling weapon drops its target, so Update cannot arm a new delay.
			currentTarget = null;
			return;
		}
		
		Vector3 weaponPos = this.transform.position;
        float weaponHeading = MathUtil.Heading(GetForwardDirection());
        // If we have a valid target, check if it is still valid
        if (currentTarget != null && !currentTarget.IsDestroyed())
        {
            float targetDiff = GetRelativeHeadingIfInRange(currentTarget, weaponPos, weaponHeading);
            // Keeps the current target while it stays inside half the detection angle and the arc,
            // so targets do not switch every frame.
            if (Mathf.Abs(targetDiff) < (data.DetectionAngle / 2) && WithinArc(currentTarget))
                return;
            currentTarget = null;
        }

        // Any current target has can no longer be be tracked
        List<Character> enemies = CharacterManagerScript.get().getCharacters();
        Character newCurrentTarget = null;
        // While idle, picks the enemy closest to the reference direction; the search bound starts
        // at half the detection angle, so enemies outside it are never chosen.
        if (!IsActive())
        {
            // Find the enemy closest enemy hooking around from certain angle
            float closestToDetectionCenter = data.DetectionAngle/2;
            foreach (Character enemy in enemies)
            {
                if (!enemy || !enemy.CanBeAutoTargetted || !WithinArc(enemy))
                    continue;
                float enemyDiff = GetRelativeHeadingIfInRange(enemy, weaponPos, weaponHeading);
                if (Mathf.Abs(enemyDiff) < Mathf.Abs(closestToDetectionCenter))
                {
                    newCurrentTarget = enemy;
                    closestToDetectionCenter = enemyDiff;
                }
            }
        }
        else
        {
            // Find the enemy closest to being just clockwise or counter-clockwise from the muzzle
            float muzzleHeading = MathUtil.WrapDegrees(MathUtil.Heading(this.transform.forward) - weaponHeading);
            // While active, offsets are measured from the muzzle and the nearest enemy on each
            // side is kept: closestCounterClockWise holds the smallest non-negative offset, and
            // closestClockwise holds the negative offset nearest zero.
            float closestCounterClockWise = float.MaxValue;
            float closestClockwise = float.MinValue;
            Character closestCounterClockWiseEnemy = null;
            Character closestClockwiseEnemy = null;
            foreach (Character enemy in enemies)
            {
                if (!enemy || !enemy.CanBeAutoTargetted || !WithinArc(enemy))
                    continue;
                float enemyDiff = GetRelativeHeadingIfInRange(enemy, weaponPos, weaponHeading);
                if (Mathf.Abs(enemyDiff) < (data.DetectionAngle / 2))
                {
                    float enemyMuzzleDiff = MathUtil.WrapDegrees(enemyDiff - muzzleHeading);
                    if (enemyMuzzleDiff >= 0 && closestCounterClockWise > enemyMuzzleDiff)
                    {
                        closestCounterClockWiseEnemy = enemy;
                        closestCounterClockWise = enemyMuzzleDiff;
                    }
                    else if (enemyMuzzleDiff < 0 && closestClockwise < enemyMuzzleDiff)
                    {
                        closestClockwiseEnemy = enemy;
                        closestClockwise = enemyMuzzleDiff;
                    }
                }
            }
            // Prefers the side the turret is already turning toward, and falls back to the other
            // side, so the turn is not reversed while a target lies ahead of it.
            if (headingCurrentSpeed >= 0)
            {
                newCurrentTarget = (closestCounterClockWiseEnemy != null) 
                  ? closestCounterClockWiseEnemy : closestClockwiseEnemy;
            }
            else
            {
                newCurrentTarget = (closestClockwiseEnemy != null) 
                  ? closestClockwiseEnemy : closestCounterClockWiseEnemy;
            }
        }
		currentTarget = newCurrentTarget;
    }
	
	protected bool IsActive()
	{
		if(Time.time < triggerTimeDone) return false;
		// Active from the end of the delay until an untrigger time is recorded after it, or while
		// untriggerTime lies in the future. Example: with triggerTimeDone 10.5 and untriggerTime
		// 13.5, the weapon is active at 12 but not at 14.
		return triggerTimeDone > untriggerTime || untriggerTime > Time.time;
	}

	public bool IsInCoolDown()
	{
		if (data == null) return false;
		// The NoSleepForTheWicked power-up removes the cooldown entirely.
		if (CarControl.get() != null && CarControl.get().GetCurrentPowerUp() == PowerUpData.Type.NoSleepForTheWicked) 
			return false;
		
		// Return true if we are between 0 and cooldown time
		var deltaTime = Time.time - untriggerTime;
		return deltaTime >= 0 && deltaTime < data.CoolDownTime;
	}

    public virtual bool ReadyToFire()
    {
        return IsActive();
    }

    private bool BrakeForTarget(float headingDiff)
    {
        // Brakes once speed squared reaches 2 × TurnAccelaration × remaining angle, and always
        // when moving away from the target. Example: speed 60 and TurnAccelaration 360 need 3600 /
        // 720 = 5 to stop, so braking starts at 5 or less. At zero speed it is true only for an
        // exact zero.
        if (headingCurrentSpeed > 0)
        {
            if (headingDiff < 0)
                return true;
            return headingCurrentSpeed * headingCurrentSpeed >= (2.0f * data.TurnAccelaration * headingDiff);
        }
        else if (headingCurrentSpeed < 0)
        {
            if (headingDiff > 0)
                return true;
            return headingCurrentSpeed * headingCurrentSpeed >= (2.0f * data.TurnAccelaration * -headingDiff);
        }
        return headingDiff == 0.0f;
    }

    /// <summary>
    /// Requires currentTarget to be non-null.
    /// </summary>
    protected float CalculateTargetHeadingRelativeToMuzzle()
    {
        float muzzleHeading = MathUtil.Heading(this.transform.forward);
        float targetHeading = MathUtil.Heading(currentTarget.transform.position - this.transform.position);
        return MathUtil.WrapDegrees(targetHeading - muzzleHeading);
    }

    private float GetTargetHeading()
    {
        // Falls back to the reference direction, so without a target the turret swings back to
        // forward.
        if (CurrentTarget != null && !currentTarget.IsDestroyed())
            return MathUtil.Heading(currentTarget.transform.position - this.transform.position);
        return MathUtil.Heading(GetForwardDirection());
    }
		
	protected void UpdateHeading()
    {
		if (CarControl.get() == null)
			return;
        float muzzleHeading = MathUtil.Heading(this.transform.forward);
        float targetHeading = GetTargetHeading();
        float targetDiff = MathUtil.WrapDegrees(targetHeading - muzzleHeading);

        // Be close enough to targte to avoid jitter
        if (Mathf.Abs(targetDiff) < TARGET_ANGLE_DEAD_ZONE)
            return;

        if (targetDiff > 0.0f)
        {
            if (BrakeForTarget(targetDiff))
            {
                // Braking moves the speed toward zero without passing it, so braking never
                // reverses the turn.
                headingCurrentSpeed = Mathf.Max(headingCurrentSpeed - (data.TurnAccelaration*Time.deltaTime), 0);
            }
            else
            {
                headingCurrentSpeed += (data.TurnAccelaration*Time.deltaTime);
                // Without a target the speed is capped at returnSpeed; with one it keeps growing
                // until braking starts.
                if (CurrentTarget == null && headingCurrentSpeed > returnSpeed)
                    headingCurrentSpeed = returnSpeed;
            }
        }
        else
        {
            if (BrakeForTarget(targetDiff))
            {
                headingCurrentSpeed = Mathf.Min(headingCurrentSpeed + (data.TurnAccelaration*Time.deltaTime), 0);
            }
            else
            {
                headingCurrentSpeed -= (data.TurnAccelaration*Time.deltaTime);
                if (CurrentTarget == null && headingCurrentSpeed < -returnSpeed)
                    headingCurrentSpeed = -returnSpeed;
            }
        }

        Vector3 localEuler = transform.localEulerAngles;
        // Rotates only the local yaw, by speed times frame time.
        localEuler.y = MathUtil.WrapDegrees(localEuler.y + headingCurrentSpeed*Time.deltaTime);
        transform.localEulerAngles = localEuler;
    }

    /// <summary>
    /// Red shows muzzle direction and range, white the reference direction, blue the edges of the
    /// detection arc, and yellow the line to the current target.
    /// </summary>
    void OnDrawGizmos()
    {
        if (data == null) 
            return;
        Vector3 weaponPos = this.transform.position;
        Gizmos.color = Color.red;
        Gizmos.DrawLine(weaponPos, weaponPos + this.transform.forward * data.ShootRange);
        float weaponHeading = MathUtil.Heading(GetForwardDirection());
        Vector3 startArc = MathUtil.HeadingToVector3(weaponHeading - (data.DetectionAngle / 2));
        Vector3 endArc = MathUtil.HeadingToVector3(weaponHeading + (data.DetectionAngle / 2));
        Gizmos.color = Color.white;
        Gizmos.DrawLine(weaponPos, weaponPos + GetForwardDirection()*data.ShootRange);
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(weaponPos, weaponPos + startArc * data.ShootRange);
        Gizmos.DrawLine(weaponPos, weaponPos + endArc * data.ShootRange);

        if (currentTarget != null && !currentTarget.IsDestroyed())
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(weaponPos, currentTarget.transform.position);
        }
    }
}
