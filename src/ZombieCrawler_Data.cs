/*
 * Tuning data for the crawler zombie: base stats plus leap values such as distance, speed, delay,
 * miss angle and thump magnitude. In randomMissAngle and leapDelay the second Tunable value is
 * lower than the first.
 */
using UnityEngine;

[AddComponentMenu("Game Data/Zombies/ZombieCrawler_Data")]
public class ZombieCrawler_Data : ZombieBase_Data
{
    private ZombieCrawler_Data()
    {
        health = new Tunable(2f, 10f);
        walkSpeed = new Tunable(1.5f, 3f);
        turnSpeed = new Tunable(100f, 300f);
        damage = new Tunable(1f, 8f);
    }
    public Tunable attackDistance = new Tunable(12f, 20f);
    public Tunable leapSpeed = new Tunable(25f, 40f);
    public Tunable randomMissAngle = new Tunable(5f, 1f);
    public Tunable speedReducePerSecond = new Tunable(30f, 40f);
    public Tunable leapDelay = new Tunable(1.5f, 0.5f);
    public Tunable thumpMagnitude = new Tunable(0.4f, 0.7f);
}
