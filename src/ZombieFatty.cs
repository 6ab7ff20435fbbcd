/*
 * Fatty walker that sets its own character type and melee damage source. It makes its collider a
 * trigger when the car can splat fatties. On a solid hit from the car it pushes itself away,
 * delays its next attack, and may damage the car and limit its input.
 */
using System;
using UnityEngine;

public class ZombieFatty : ZombieWalker
{
    public ZombieFatty()
    {
        characterType = Character.ECharacterType.Fatty;
        meleeDamageSource = DamageInfo.ESource.Fatty_Melee;
    }

    public void Start()
    {
        base.Start();
        if (CarControl.get() && CarControl.get().CanSplatFatties)
        {
            // As a trigger, the collider lets the car pass through instead of blocking it
            // physically.
            base.collider.isTrigger = true;
        }
    }

    public override void OnSolidHit(CarControl car, bool goingFast)
    {
        extraMovement = new Character.ExtraMovement();
        extraMovement.time = 0.5f;
        // Knockback is 1.5 times the car's last velocity. A car at 1 unit/s gives 1.5, which is
        // below 2, so a 2-unit push straight away from the car is used instead.
        extraMovement.velocity = car.m_lastVelocity * 1.5f;
        if (extraMovement.velocity.magnitude < 2f)
        {
            extraMovement.velocity = (base.transform.position - car.transform.position).normalized * 2f;
        }
        extraMovement.velocity.y = 0f;
        delayAttackTimer = 0.5f;
        // The car is only hurt when the fatty's level is above the player's gear-score level: at
        // level 5 against player level 5 the difference is 0 and hitDamage becomes 0.
        float levelAbovePlayer = level_ - CarControl.get().GetGearScore_PlayerLevel();
        float hitDamage = Damage * 0.25f;
        if (levelAbovePlayer <= 0f)
        {
            hitDamage = 0f;
        }
        // A frontal hit on a car with a front weapon drops damage from a quarter to a tenth of
        // Damage, so Damage 20 gives 2 instead of 5.
        if (hitDamage > 0f && lastOnSideOfCar == Character.ESideOfCar.FRONT && car.equippedWithFrontWeapon)
        {
            hitDamage = Damage * 0.1f;
        }
        DamageInfo damage = new DamageInfo();
        damage.hitSoundType = (!goingFast) ? DamageInfo.EHitSoundType.LOW : DamageInfo.EHitSoundType.HIGH;
        damage.source = DamageInfo.ESource.Fatty_Melee;
        // A slow hit plays the subtle sound and deals 0 damage, but it still limits input when hitDamage
        // is above 0.
        car.TakeDamage((!goingFast) ? 0f : hitDamage, base.gameObject, Vector3.zero, Vector3.up * (float)UnityEngine.Random.Range(-10, 10), damage);
        if (hitDamage > 0f)
        {
            car.SetInputLimiterMag((!goingFast) ? 0.5f : 0.1f);
        }
    }
}
