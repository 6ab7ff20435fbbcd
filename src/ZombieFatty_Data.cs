/*
 * Walker-derived zombie data that sets its own tunable ranges in the constructor.
 */
using UnityEngine;

[AddComponentMenu("Game Data/Zombies/ZombieFatty_Data")]
public class ZombieFatty_Data : ZombieWalker_Data {

	public ZombieFatty_Data()
	{
		// Replaces the inherited health, walk speed, damage and turn speed tunables with its own
		// value pairs.
		health = new Tunable( 10.0f, 40.0f );
		walkSpeed = new Tunable( 1.3f, 1.8f );
		damage = new Tunable( 1.0f, 8.0f );
		turnSpeed = new Tunable( 180.0f, 250.0f );
	}
}
