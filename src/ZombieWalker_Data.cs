/*
 * Tuning data for the walker zombie: base stats plus a group of walkFast Tunables for distance,
 * speed, car-speed threshold, and start and minimum times. Unlike the other zombie data classes
 * shown, its constructor is public.
 */
using UnityEngine;

[AddComponentMenu("Game Data/Zombies/ZombieWalker_Data")]
public class ZombieWalker_Data : ZombieBase_Data
{
    public ZombieWalker_Data()
    {
        health = new Tunable(2f, 8f);
        walkSpeed = new Tunable(1.3f, 1.8f);
        damage = new Tunable(1f, 8f);
        turnSpeed = new Tunable(180f, 250f);
    }
    public Tunable walkFastDistance = new Tunable(12f, 6f);
    public Tunable walkFastSpeed = new Tunable(4f, 7f);
    public Tunable walkFastCarSpeedThreshold = new Tunable(1f, 0f);
    public Tunable walkFastMinStartTime = new Tunable(0.5f, 0.1f);
    public Tunable walkFastMaxStartTime = new Tunable(1f, 0.2f);
    public Tunable walkFastMinTime = new Tunable(2f, 4f);
}
