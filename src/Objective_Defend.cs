using UnityEngine;

//Just set the time delay now..
[AddComponentMenu("Objectives/Objective_Defend")]
public class Objective_Defend : Objective
{
	/// <summary>
	/// Ignored when targetToAttack is set.
	/// </summary>
	public enum ETargetSelection
	{
		STAY_ON_CURRENT,
		PICK_RANDOM_ANY_BUT_CURRENT,
		PICK_RANDOM_ANY,
	};
	
	public float timeDelayBeforeSpawn = 3.0f;
	public int numZombies = 10;			//Num zombies to keep in level at the same time
	public int numZombiesTotal = 20;	//Num zombies to spawn
	public WaveManagerScript.TypeToSpawnInfo[] typesToSpawn = null;
	public ETargetSelection targetSelection = ETargetSelection.PICK_RANDOM_ANY_BUT_CURRENT;
	public string countBasedGoalText = "Kills:";	//Just count zombies killed? They don't get removed from the counter..
	public GameObject targetToAttack = null;		//Attack this target, overrides targetSelection
	
	Mission_Defend missionDefend = null;
	
	private float timer = 0;
	/// <summary>
	/// 0 counts down to the spawn, 1 runs the wave, 2 is finished and does nothing more.
	/// </summary>
	private int state = 0;
	
	//Invoked when this objective starts
	public override void ObjectiveStart()
	{
		// Cleared before base.ObjectiveStart so no timeout is armed.
		timeLimitSeconds = 0;	//Disable any automatic timeouts..
		
		//STANDARD START..
		base.ObjectiveStart();
		
		//Find the mission manager..
		missionDefend = ObjectiveManager.get().gameObject.GetComponent<Mission_Defend>();
		
		//Start the timers
		timer = timeDelayBeforeSpawn;
		
		// Needs a Mission_Defend on the ObjectiveManager's GameObject, or missionDefend is null
		// here.
		missionDefend.OnObjectiveDefendStart( this );
		
		//HACK: always disable the kill counter at the start of each wave.
		Commands.CountBasedGoal_Stop( 1 );
	}
	
	public void Update()
	{
		//STANDARD UPDATE
		base.Update();
		
		//Stop spawning once we've failed..
		if( CarControl.get().HasFailed() )
			return;
		
		if( state == 0 )
		{
			//Countdown before we get started
			timer -= Time.deltaTime;
			if( timer <= 0 )
			{
				missionDefend.SpawnWave( this );				
				
				//Display our kill count
				Commands.CountBasedGoal_Start( 1, countBasedGoalText, numZombiesTotal, 0 );
				
				// Reused in state 1 as a 1 second delay after the last kill, before the objective
				// advances.
				timer = 1.0f;	//Start on next state, give it some time fo the zoompan
				state++;
			}
		}
		else if( state == 1 )
		{
			//Running
			int numZKilled = Commands.CountBasedGoal_GetCount( 1 );
			int numZKilled_Missions = missionDefend.GetNumKilledZombies();
			// Counter 1 is rewritten only when the mission's count differs, not every frame.
			if( numZKilled_Missions != numZKilled )
			{
				numZKilled = numZKilled_Missions;
				Commands.CountBasedGoal_Start( 1, countBasedGoalText, numZombiesTotal, numZKilled );
			}
			
			if( numZKilled >= numZombiesTotal )
			{
				//Wait until after the zoom pan finishes..
				timer -= Time.deltaTime;
				if( timer <= 0 )
				{
					// The last objective does not advance. It only drops its arrow and stops
					// updating.
					if( !IsLastObjective() )
						ObjectiveManager.SetNext();
					missionDefend.EnableSideArrowIndicators( false );
					
					state++;
				}
			}
		}
	}

	public override void OnRevive()
	{
		base.OnRevive();
		missionDefend.OnRevive();
	}
	
	//Invoked when this objective ends
	public override void ObjectiveEnd()
	{
		//STANDARD END...
		base.ObjectiveEnd();
	}
	
	//return 1.0f when done
	public override float GetPercentDone()
	{
		// Returns 0 before ObjectiveStart has found the mission.
		return missionDefend ? missionDefend.GetPercentDone_CurrentObjective() : 0.0f;
	}
}
