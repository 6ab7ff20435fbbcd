/*
 * Soldier AI: while not shooting, it alternates between idle and random wandering and keeps a
 * target-search coroutine running. When the search finds the nearest non-soldier in range with a
 * clear line of sight, it targets it and starts a shooting child behaviour. The range and sandbag
 * height come from the owning DefenceSpawner when there is one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BehCharacterSoldier : BehBase
{
	const float SHOOT_RANGE = 20.0f;

	private DefenceSpawner spawner;
	private float shootRange;
	private BehShoot shootBehavior;
	/// <summary>
	/// Prevents a second PickTarget coroutine from starting while one is still yielding.
	/// </summary>
	private bool targetPickerRunning = false;

	void Start() 
	{
		// connect to the spawner
		spawner = m_character.owner as DefenceSpawner;

		shootRange = spawner != null ? spawner.shootRange : SHOOT_RANGE;
	}

	IEnumerator PickTarget () 
	{
		targetPickerRunning = true;
		Character closest = null;
		// Starting at shootRange means only characters closer than the range can be chosen.
		float closestDist = shootRange;

		Vector3 soldierDir = transform.forward;
		soldierDir.y = 0;

		List< Character > characters = CharacterManagerScript.@get().getCharacters();
		for( int i = 0; i < characters.Count; ++i )
		{
			Character character = characters[i];
			if( character == null || 
				character.GetCharacterType() == Character.ECharacterType.Soldier || 
				character.GetCharacterType() == Character.ECharacterType.SoldierAttacking )
				continue;

			Vector3 characterDir = character.transform.position - transform.position;
			characterDir.y = 0;
			float characterDist = characterDir.magnitude;

			if( characterDist < closestDist )
			{
				if( characterDist != 0)
                    characterDir /= characterDist;

				else
					characterDir = character.transform.forward;

				Vector3 from = transform.position;
				// Rays start at the sandbag height as an absolute y, or at 0.5 without a spawner.
				from.y = spawner != null ? spawner.sandBagHeight : 0.5f;
				// check collision in front
				RaycastHit hit;
				// Only layer 0 (mask 1) blocks the view; a hit before the character rejects that
				// candidate.
				if( !Physics.Raycast( from, characterDir, out hit, characterDist, 1))
				{
					closestDist = characterDist;
					closest = character;
				}

				// spread the raytraces over frames
				yield return new WaitForFixedUpdate();
			}
		}

		if( closest != null )
		{
			m_character.Target = closest.gameObject;
			shootBehavior = this.StartChildBehavior<BehShoot>();
			CharacterSoldier character = m_character as CharacterSoldier;
			shootBehavior.SetMuzzleFlash( character.muzzleFlash, character.MuzzleLocator ); 
		}

		targetPickerRunning = false;
	}

	void Update () 
	{
		if( m_character.IsDead() || !GameManagerScript.s_enableEnemyAI )
			return;

		bool isShooting = shootBehavior != null && !shootBehavior.IsDone();

		if( !isShooting && 
			!GameManagerScript.@get().IsSoftPaused && 
			!targetPickerRunning )
		{
			StartCoroutine( PickTarget() );
		}

		if( !isShooting )
		{
			BehBase child = GetChildBehavior();
			if( child is BehShoot && !((BehShoot)child).IsDone() )
			{
				// do nothing
			}
			else
			{
				if( !(child is BehRandomWander) && !(child is BehIdle) )
				{
					this.StartChildBehavior<BehIdle>();
				}
			}
		}
	}

	public override void BatonUpdate ()
	{
		base.BatonUpdate();
	
		if( GameManagerScript.@get().IsSoftPaused )
			return;
	
		float timeElapsed = Time.time - m_character.m_lastBatonUpdateTime;
		BehBase child = GetChildBehavior();
		if( child is BehIdle )
		{				
			// The chance of switching grows with time since the last baton update: with 1 s
			// elapsed, Random.value*5 < 1 holds about 20% of the time, and from 5 s on it nearly
			// always holds.
			if( Random.value * 5 < timeElapsed )
			{
				this.StartChildBehavior<BehRandomWander>();
				m_character.Run = false;
			}
		}
		else if( child is BehRandomWander )
		{
			if( Random.value * 5 < timeElapsed )
			{
				this.StartChildBehavior<BehIdle>();
			}
		}
	}
}
