/*
 * Tuning data for the runner zombie: it sets run speed and run turn speed instead of walk values,
 * plus Tunables for jump distance, attack timing and attach odds.
 */
using UnityEngine;

[AddComponentMenu("Game Data/Zombies/ZombieRunner_Data")]
public class ZombieRunner_Data : ZombieBase_Data
{
    private ZombieRunner_Data()
    {
        health = new Tunable(10f, 40f);
        runSpeed = new Tunable(10f, 15f);
        runTurnSpeed = new Tunable(200f, 400f);
        damage = new Tunable(3f, 12f);
    }
    public Tunable jumpDistance = new Tunable(1f, 4f);
    public Tunable delayBeforeFirstAttack = new Tunable(2f, 0.5f);
    public Tunable timeBetweenAttacks = new Tunable(3f, 1f);
    public Tunable oddsAttachAtCarHalfSpeed = new Tunable(10f, 20f);
}
