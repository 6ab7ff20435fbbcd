/*
 * Tuning data for the goober zombie: base stats including ranged damage, plus spit and ranged
 * attack timing. The second value of rangedAttackDelay is smaller than its first.
 */
using UnityEngine;

[AddComponentMenu("Game Data/Zombies/ZombieGoober_Data")]
public class ZombieGoober_Data : ZombieBase_Data
{
    private ZombieGoober_Data()
    {
        health = new Tunable(10f, 40f);
        walkSpeed = new Tunable(1f, 2f);
        damage = new Tunable(0.5f, 4f);
        damageRanged = new Tunable(0.25f, 1.25f);
        turnSpeed = new Tunable(60f, 200f);
    }
    public Tunable spitGooTime = new Tunable(0.5f, 1f);
    public Tunable rangedAttackDelay = new Tunable(1.5f, 0.25f);
}
