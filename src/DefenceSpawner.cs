/*
 * Soldier spawner settings; soldiers read shootRange and sandBagHeight, and the constructor sets
 * the spawn type to Soldier.
 */
using UnityEngine;

public class DefenceSpawner : GroupSpawner 
{			
	public float shootRange = 20.0f;
	public float accuracyPercent = 50.0f;
	public float damage = 1.0f;
	public float sandBagHeight = 3.0f;
	
	private DefenceSpawner()
	{
		type = Character.ECharacterType.Soldier;
	}

	// Use this for initialization
	void Start () 
	{
		
	}

}
