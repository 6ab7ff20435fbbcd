/*
 * Holds a character's tunable settings as component fields, each a Tunable: walking and running
 * speeds and turn rates, health, melee and ranged damage, detect and undetect radii, melee hit
 * forces, attack distances, pickup and throw animation rates, and throw and spit speeds.
 */
using UnityEngine;

[AddComponentMenu("Game Data/Do Not Use/Character")]
public class Character_Data : BaseData
{
	public Tunable walkSpeed = new Tunable();
	public Tunable turnSpeed = new Tunable();
	public Tunable runSpeed = new Tunable();
	public Tunable runTurnSpeed = new Tunable();
	
	public Tunable health = new Tunable(2, 10);
	
	public Tunable damage = new Tunable(3, 12);
	public Tunable damageRanged = new Tunable(3, 3);
	
	public Tunable detectRadius = new Tunable(15, 25);
	public Tunable undetectRadius = new Tunable(30, 50);
	
	public Tunable MeleeHitForce = new Tunable(40, 60);
	public Tunable MeleeHitForceWeak = new Tunable(10, 20);
	
	public Tunable MeleeAttackDistance = new Tunable(0.65f, 0.65f);
	public Tunable RangedAttackDistance = new Tunable(15, 25);
	
	public Tunable PickupAnimRate = new Tunable(2, 4);
	public Tunable ThrowAnimRate = new Tunable(1.5f, 2.5f);
	
	public Tunable ThrowSpeed = new Tunable(15f, 25f);
	public Tunable SpitSpeed = new Tunable(25f, 35f);
}
