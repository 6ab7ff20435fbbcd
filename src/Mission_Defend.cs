using UnityEngine;
using System.Collections.Generic;
 
//Owned by mission manager, calls onto objective_Defend
[AddComponentMenu("Objectives/Mission_Defend")]
public class Mission_Defend : MonoBehaviour
{
	/// <summary>
	/// Per-object defence state. prefabSave is an inactive clone kept only so OnRevive can rebuild
	/// the object at its saved pose.
	/// </summary>
	class ObjectInfo
	{
		public GameObject prefabSave;
		public Vector3 prefabSave_Position;
		public Quaternion prefabSave_Rotation;
		
		public GameObject gameObject;
		public AttackableObject attackableObject;
		public HUD.SideIndicatorArrow sideIndicatorArrow;
		public float lastHealth;
		public MultiSpawnManager spawnManager;
	};
	
	public GameObject[] objectsToAttack = null;
	public string onSuccessMessage = "Mission Success!";	
	public string failMessage = "Mission Failed";
	public float killZombiesInRadius = 22.0f;
	public string waveCountText = "ObjectiveDefend_wave";

	bool didWinOrLose = false;
	ObjectInfo currentOI = null;
	
	GameObject currentTarget = null;
	int objectiveDefenseCounter = 0;
	int objectiveDefenseTotal = 0;
	ObjectInfo[] objects = null;

	//Call this from the objective 
	public MultiSpawnManager SpawnWave(Objective_Defend objectiveDefend)
	{
		//Interesting problem here: if we try to init earlier, the objective with somehow
		//not have a reference to the mission manager, due to spaghetti code..
		if( objects == null )
			Init();
		
		// An empty objectsToAttack starts no wave, and callers get null.
		if( objects.Length == 0 )
			return null;
		
		ObjectInfo oi = null;
		// An explicit targetToAttack overrides targetSelection. It must be one of objectsToAttack,
		// or no wave starts.
		if( objectiveDefend.targetToAttack )
		{
			//Find associated ObjectInfo using this gameobject
			foreach( ObjectInfo someOI in objects )
			{
				if( someOI.attackableObject.gameObject == objectiveDefend.targetToAttack )
				{
					oi = someOI;
					break;
				}
			}
			if( oi == null )
			{
				L.LogError( "No ObjectInfo match for gameobject:" + objectiveDefend.targetToAttack.name );
				return null;
			}
		}
		else if( objectiveDefend.targetSelection == Objective_Defend.ETargetSelection.STAY_ON_CURRENT && currentTarget )
		{
			//Find associated ObjectInfo using this gameobject
			foreach( ObjectInfo someOI in objects )
			{
				if( someOI.attackableObject.gameObject == currentTarget )
				{
					oi = someOI;
					break;
				}
			}
			if( oi == null )
			{
				L.LogError( "No ObjectInfo match for gameobject:" + objectiveDefend.targetToAttack.name );
				return null;
			}
		}
		else
		{
			//Pick one at random
			List<ObjectInfo> candidates = new List<ObjectInfo>();			
			// With PICK_RANDOM_ANY the current target stays a candidate and can be picked again.
			foreach( ObjectInfo someOI in objects )
			{
				//Watch for filtering out existing target
				if( currentTarget && objectiveDefend.targetSelection == Objective_Defend.ETargetSelection.PICK_RANDOM_ANY_BUT_CURRENT &&
					someOI.attackableObject.gameObject == currentTarget )
					continue;
				candidates.Add( someOI );
			}
			
			//Only the existing target exists, lets just keep that existing one..
			if( candidates.Count == 0 )
				candidates.Add( objects[0] );
			
			// The int overload of Random.Range excludes the upper bound, so 3 candidates give an
			// index of 0 to 2.
			oi = candidates[ UnityEngine.Random.Range( 0, candidates.Count ) ];
		}
		
		// Set before spawning, because the arrow code below and the kill queries all read
		// currentOI.
		currentTarget = oi.attackableObject.gameObject;
		currentOI = oi;
	
		// Assigned, not added, so repeated waves on the same object never stack handlers.
		oi.spawnManager.onSpawnedCharacterDestroyedCB = OnCharacterDestroyed;
		
		oi.spawnManager.InitiateSpawning( objectiveDefend.numZombiesTotal, objectiveDefend.numZombies,
											objectiveDefend.typesToSpawn );
		
		EnableSideArrowIndicators( true );
		oi.sideIndicatorArrow.Pulse( 5.0f );
		
		return oi.spawnManager;
	}
	
	/// <summary>
	/// Valid only after SpawnWave has set currentOI.
	/// </summary>
	public bool AreAllZombiesKilled()
	{
		return currentOI.spawnManager.AreAllZombiesKilled();
	}
	
	public int GetNumKilledZombies()
	{
		return currentOI.spawnManager.GetNumKilledZombies();
	}
	
	public int GetNumRemainingZombies_ThisObjective()
	{
		return currentOI.spawnManager.GetNumRemainingZombies();
	}
	
	/// <summary>
	/// Always clears every HUD arrow first. false leaves none. true adds one arrow, only for
	/// currentOI.
	/// </summary>
	public void EnableSideArrowIndicators( bool b )
	{
		//Again, watch for objectives trying to disable first..
		if( objects == null )
			Init();
		
		HUD.Instance.ClearSideIndicatorArrows();
		if( !b )
			return;
		
		//We only do one arrow now..
		
		for( int i=0; i<objects.Length; i++ )
		{
			ObjectInfo oi = objects[i];		
			if( oi.sideIndicatorArrow != null )
				break;
		}

		//The current one..
		currentOI.sideIndicatorArrow = HUD.Instance.AddSideEnemyIndicator( currentOI.attackableObject.gameObject );
		
		//0.0 - 1.0
		currentOI.sideIndicatorArrow.healthMeter.Value = currentOI.attackableObject.health / currentOI.attackableObject.healthStart;
	}
	
	/// <summary>
	/// Defend objectives are counted once, on the first call. Each later call only advances the
	/// counter, giving "wave N of total".
	/// </summary>
	public void OnObjectiveDefendStart( Objective_Defend od )
	{
		if( objectiveDefenseCounter == 0 )
		{
			ObjectiveManager objectiveManager = gameObject.GetComponent<ObjectiveManager>();
			foreach( Objective o in objectiveManager.Objectives )
				if( o is Objective_Defend )
					objectiveDefenseTotal++;
		}
		
		objectiveDefenseCounter++;

		//Setup the counter
		Commands.CountBasedGoal_Start( 0, waveCountText, objectiveDefenseTotal, objectiveDefenseCounter );
	}
	
	/// <summary>
	/// Returns 0 until the first wave has picked a target.
	/// </summary>
	public float GetPercentDone_CurrentObjective()
	{
		if( currentOI != null && currentOI.spawnManager != null )
			return currentOI.spawnManager.GetPercentDone();
		return 0.0f;
	}

	//----

	void Init()
	{
		// Needs objectsToAttack set, with an AttackableObject under each entry. Runs lazily from
		// SpawnWave or EnableSideArrowIndicators.
		objects = new ObjectInfo[ objectsToAttack.Length ];
		for( int i=0; i<objectsToAttack.Length; i++ )
		{
			objects[i] = new ObjectInfo();
			objects[i].gameObject = objectsToAttack[i];
			
			AttackableObject attackableObject = objectsToAttack[i].GetComponentInChildren<AttackableObject>();
			objects[i].attackableObject = attackableObject;
			//Important in case we destroy the attackable object and remake it (e.g. to reset dents)
			
			objects[i].prefabSave = (GameObject)Instantiate( attackableObject.gameObject );
			// The clone captures health and dents at Init time, and OnRevive restores that state.
			// Deactivated so the copy takes no part in play.
			objects[i].prefabSave.SetActiveRecursively( false );
			objects[i].prefabSave_Position = attackableObject.gameObject.transform.position;
			objects[i].prefabSave_Rotation = attackableObject.gameObject.transform.rotation;
			
			objects[i].spawnManager = new MultiSpawnManager();		
			objects[i].spawnManager.spawners = objects[i].gameObject.GetComponentsInChildren<WaveManagerScript>();
			
			InitObject( objects[i] );			
		}
		
		currentTarget = null;
		currentOI = null;
	}
	
	/// <summary>
	/// Any defended object dying or being destroyed fails the mission, not only the current target.
	/// didWinOrLose keeps the fail from repeating every frame.
	/// </summary>
	void Update()
	{
		if( !didWinOrLose )
		{
			//Check to see if current target is dead
			//Watch for old objectives trying to use stuff..
			bool targetKilled = false;
			if( objects != null )
			{
				foreach( ObjectInfo oi in objects )
				{
					AttackableObject ao = oi.attackableObject;
					if( ao == null || ao.health <= 0 )
					{
						targetKilled = true;
						break;
					}
				}
			}
			
			if( targetKilled )
			{
				didWinOrLose = true;
				
				//MessageBox text
				if( failMessage != null && failMessage.Length > 0 )
					Commands.MessageBox( failMessage, 5.0f );
				
				Commands.Mission_DoPlayerFail( MissionManagerScript.EFinishReason.DEFEND_TARGET_KILLED );
			}
		}
		
		//controls the multiple objects, and decides when to spawn..
		if( objects != null )
		{
			foreach( ObjectInfo oi in objects )
			{
				// Spawn managers keep updating even after a fail.
				oi.spawnManager.Update();
				
				//Watch for objectives trying to use stuff..
				if( !oi.attackableObject )
					continue;
				
				//health bars
				if( oi.sideIndicatorArrow != null && oi.sideIndicatorArrow.healthMeter != null )
				{
					float f = oi.attackableObject.health;
					// Refreshed only on change, so Pulse fires once per hit. Health 50 of 200
					// shows 0.25.
					if( f != oi.lastHealth )
					{
						//0.0 - 1.0
						oi.sideIndicatorArrow.healthMeter.Value = oi.attackableObject.health / oi.attackableObject.healthStart;
						
						oi.sideIndicatorArrow.Pulse();
						oi.lastHealth = f;
					}
				}				
			}
		}
	}
	
	/// <summary>
	/// Needs Init and a first SpawnWave to have run. Every object is replaced, and zombies are
	/// pointed at the new instances.
	/// </summary>
	public void OnRevive()
	{
		for( int i=0; i<objects.Length; i++ )
		{
			if( objects[i].attackableObject )
				Destroy( objects[i].attackableObject.gameObject );
			
			GameObject go = (GameObject)Instantiate( objects[i].prefabSave,
				objects[i].prefabSave_Position, objects[i].prefabSave_Rotation );		
			go.transform.parent = objects[i].gameObject.transform;
			go.SetActiveRecursively( true );
			
			AttackableObject attackableObject = go.GetComponent<AttackableObject>();
			objects[i].attackableObject = attackableObject;
			
			InitObject( objects[i] );
			objects[i].spawnManager.SetAttackTarget( objects[i].attackableObject.gameObject );
		}
		// The old instance was destroyed above. Without this, the STAY_ON_CURRENT lookup would
		// find no match.
		currentTarget = currentOI.attackableObject.gameObject;
		
		//Re-enable side arrows
		HUD.Instance.ClearSideIndicatorArrows();
		EnableSideArrowIndicators( true );
		
		// Re-arms the fail check in Update.
		didWinOrLose = false;
	}
	
	void InitObject( ObjectInfo obj )
	{
		obj.lastHealth = obj.attackableObject.health;
		// The mission-wide radius is only a fallback for objects with no positive radius of their
		// own.
		if( obj.attackableObject.killZombiesInRadius <= 0 )
			obj.attackableObject.killZombiesInRadius = killZombiesInRadius;
	}
	
	//Watch character destroy individually, for a final JIB effect..
	void OnCharacterDestroyed( Character character )
	{
		ObjectiveManager objectiveManager = ObjectiveManager.get();
		if( objectiveManager.IsOnLastObjective_NotCountingLoot() )
		{
			// Counts come from the last spawn-manager update. On the final objective, 1 remaining
			// means this character is treated as the last kill.
			int num = GetNumRemainingZombies_ThisObjective();
			if( num == 1 )
			{				
				//If this is a zombie, want to focus on the jib effect..
				ZombieBase zombieBase = character as ZombieBase;	//watch for player destroyed..
				GameObject focusObj = null;
				if( zombieBase )
					focusObj = zombieBase.SpawnedJibEffect;
				// Falls back to the character itself when it is not a zombie or has no jib effect.
				if( !focusObj )
					focusObj = character.gameObject;
				CameraHeroMgr.get().DoCameraHero( focusObj, CameraHeroMgr.EType.SPLAT, 1.0f ); 
			}
		}
	}
}
