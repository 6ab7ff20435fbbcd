/*
 * Tuning data for the chucker zombie: Tunable pairs for base stats, plus TimeBetweenThrows, whose
 * second value is lower than its first.
 */
using UnityEngine;

[AddComponentMenu("Game Data/Zombies/ZombieChucker_Data")]
public class ZombieChucker_Data : ZombieBase_Data
{
    private ZombieChucker_Data()
    {
        health = new Tunable(10f, 40f);
        walkSpeed = new Tunable(1f, 2f);
        damage = new Tunable(2f, 8f);
        damageRanged = new Tunable(1f, 6f);
        turnSpeed = new Tunable(100f, 300f);
    }
    public Tunable TimeBetweenThrows = new Tunable(1.5f, 0.75f);
}
