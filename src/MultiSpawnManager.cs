using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Spreads one wave over several WaveManagerScripts. It keeps about numAtATime alive until numTotal
/// have been spawned.
/// </summary>
public class MultiSpawnManager
{
	public WaveManagerScript[] spawners;

	public Character.OnDestroyDelegate onSpawnedCharacterDestroyedCB;			//outside callback

	/// <summary>
	/// OFF until the first InitiateSpawning, RUNNING while the wave lasts, DONE once all are
	/// spawned and killed.
	/// </summary>
	enum EState
	{
		OFF,
		RUNNING,
		DONE,
	};

	EState state = EState.OFF;
	
	WaveManagerScript.TypeToSpawnInfo[] typesToSpawn = null;
	
	int numTotal;
	int numAtATime;
	int numSpawned;
	int numKilled;
	
	//---------------

	public void InitiateSpawning( int numZombiesTotal, int numZombiesAtATime,
		 WaveManagerScript.TypeToSpawnInfo[] typesToSpawn )
	{
		InitiateSpawningImpl( numZombiesTotal, numZombiesAtATime, typesToSpawn );
	}
	
	public bool AreAllZombiesKilled()
	{
		return state == EState.DONE;
	}
	
	public int GetNumKilledZombies()
	{
		return numKilled;
	}
	
	public int GetNumRemainingZombies()
	{
		return numTotal - numKilled;
	}
	
	public void Update()
	{
		UpdateImpl();
	}
	
	public void SetAttackTarget( GameObject target )
	{
		SetAttackTargetImpl( target );
	}
	
	/// <summary>
	/// 7 killed of 20 gives 0.35.
	/// </summary>
	public float GetPercentDone()
	{
		return (float)numKilled / (float)numTotal;
	}

	//---------------
	
	void InitiateSpawningImpl( int numZombiesTotal, int numZombiesAtATime,
		 WaveManagerScript.TypeToSpawnInfo[] typesToSpawn )
	{
		// A non-positive total leaves the state and all counts as they were.
		if( numZombiesTotal <= 0 )
			return;
		
		numTotal = numZombiesTotal;
		// 10 at a time with 6 in total gives 6.
		numAtATime = Mathf.Min( numZombiesAtATime, numZombiesTotal );
		this.typesToSpawn = typesToSpawn;
		
		numSpawned = 0;
		numKilled = 0;
		
		//Reset all spawners
		foreach( WaveManagerScript spawner in spawners )
		{
			//These need to get filled in to range of 1 to spawn per call..
			spawner.NumZombiesStart = 0;
			spawner.TypesToSpawn = typesToSpawn;
			spawner.TimeBetweenEachZombieSpawn = 0;
			
			// UpdateImpl skips disabled spawners when counting alive and killed zombies.
			spawner.enabled = false;	//Stop updating it, disable these spawners..
			
			//Don't allow callback to get cluttered, watch for new onDestroy registration
			//Cannot be removed unless its already there..
			if( spawner.onDestroyCB != new Character.OnDestroyDelegate( this.OnCharacterDestroyed ) )
				spawner.onDestroyCB += this.OnCharacterDestroyed;
		}
		
		// This first batch restarts the spawners, while later batches only add to them.
		CreateGuys( numAtATime, typesToSpawn, false );
		
		state = EState.RUNNING;
	}

	void UpdateImpl()
	{
		if( state != EState.RUNNING )
			return;
		
		//Count killed, and
		//See if we should spawn any more
		
		numKilled = 0;
		// numKilled is recounted from the spawners each update, not accumulated.
		int numAlive = 0;
		foreach( WaveManagerScript spawner in spawners )
		{
			if( !spawner.enabled )	//If we disabled it, its just for extra info..
				continue;	
			
			//Count spawner's alive zombies as dead, we're just
			//trying to maintain numAtATime zombies at a time..
			if( !spawner.IsDoneSpawning() )
				numAlive += spawner.NumZombiesStart;
			else
				numAlive += spawner.GetNumZombiesAlive();
			
			numKilled += spawner.GetNumZombiesKilled();
		}
		
		// DONE needs both conditions, so kills alone never end a wave that is not fully spawned.
		if( numSpawned == numTotal )
		{
			if( numKilled >= numTotal )
				state = EState.DONE;
		}
		else
		{
			// Example: 10 at a time, 7 alive, 18 of 20 spawned gives 3, capped here to 2.
			int add = numAtATime - numAlive;
			if( numSpawned + add > numTotal )
				add = numTotal - numSpawned;
			
			if( add > 0 )
				CreateGuys( add, typesToSpawn, true );
		}	
	}
	
	/// <summary>
	/// Splits num over spawners that are not visible, or have no renderer. Example: 5 over 3
	/// spawners gives 1, 2, 2. With fewer guys than spawners, each of the first num spawners gets
	/// 1.
	/// </summary>
	void CreateGuys( int num, WaveManagerScript.TypeToSpawnInfo[] typesToSpawn, bool addToExistingSpawners )
	{
		//Delegate the spawning to many spawners, each spawner delegates further..
		//Which spawnpoints to use? Choose the ones that aren't currently visible;
		List<WaveManagerScript> lother = new List<WaveManagerScript>();
		foreach( WaveManagerScript spawner in spawners )
		{
			//HACK: use the renderer instead of renderers
			if( !spawner.m_renderer || !spawner.m_renderer.isVisible )
				lother.Add( spawner );
		}
		
		if( lother.Count == 0 )
		{
			L.LogWarning( "WARNING! All spawners visible for this spawn, zombies probably just popped into existence..." );
			// Needs at least one spawner. spawners[0] is used even though it is visible.
			lother.Add( spawners[ 0 ] );
		}
		
		int numLeft = num;
		int otherSpawnsRemaining = lother.Count;
		foreach( WaveManagerScript other in lother )
		{
			if( numLeft <= 0 )
				break;	//done
			
			int add = numLeft / otherSpawnsRemaining;
			if( add == 0 )
				add = 1;
			
			if( addToExistingSpawners )
			{
				//Just add to the existing..
				other.AddGuysToSpawn( add );
			}
			else
			{
				//Set number, and kick off the spawn
				other.Restart( false, true, add, 0, typesToSpawn );
			}

			numLeft -= add;
			otherSpawnsRemaining--;
		}
		
		// Counts what was requested, which UpdateImpl compares with numTotal.
		numSpawned += num;
		L.Log( "CreateGuys: new: " + num + "  TotalSpawned:" + numSpawned );
	}
	
	void SetAttackTargetImpl( GameObject target )
	{
		//Possible to set the target when there are zombies in flight?
		//Hold it off..
		foreach( WaveManagerScript spawner in spawners )
		{
			// Live zombies are retargeted now. AlternateTarget covers those not yet spawned.
			for( int i=0; i<spawner.GetNumZombies(); i++ )
			{
				ZombieBase zombieBase = spawner.GetZombie( i );
				if( zombieBase )
					zombieBase.Target = target;
			}
			
			//No new target for guys in flight..
			spawner.AlternateTarget = target;
		}
	}
	
	void OnCharacterDestroyed( Character character )
	{
		if( onSpawnedCharacterDestroyedCB != null )
			onSpawnedCharacterDestroyedCB( character );
	}
}
