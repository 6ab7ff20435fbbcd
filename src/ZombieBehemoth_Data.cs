using UnityEngine;


/// <summary>
///
/// Setting up zombies of type X to have the specified stats based on level:
/// In their prefabs in Resources, add a ZombieBehemoth_Data to them. 
/// pull out zombie X's data sheet into an element of Resources/Tunables/CharacterData,
/// and then change what is active in the original zombie X prefab, based on which 
/// t-shirt variant it is. (ex. variant 4 use line 1).
/// </summary>
[AddComponentMenu("Game Data/Zombies/ZombieBehemoth_Data")]
public class ZombieBehemoth_Data : ZombieBase_Data
{
	public Tunable timeBetweenAttacks = new Tunable(3.0f, 1.0f);
	public Tunable vulnerableTime     = new Tunable(4.0f, 1.7f);
	public Tunable invulnerableTime   = new Tunable(10.0f, 16.0f);
	public Tunable moveWhileAttackingTime = new Tunable(0.5f, 0.2f);
	
	/// <summary>
	/// These are defaults for new components; values serialized on a prefab replace them when it
	/// loads.
	/// </summary>
	public ZombieBehemoth_Data()
	{
		// Overrides the base defaults for health, walkSpeed, damage and turnSpeed.
		health = new Tunable(100.0f, 300.0f);
		
		walkSpeed = new Tunable(5.0f, 8.0f);
		
		damage = new Tunable(30.0f, 200.0f);
		
		turnSpeed = new Tunable(200.0f, 400.0f);
	}
}
