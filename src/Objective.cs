/*
 * Drives one step of the objective sequence held by ObjectiveManager. ObjectiveStart sets up the
 * timer, goal, start message, goal triggers, navigation and enemy trickle settings. Update watches
 * goal distances, the HUD countdown and a short success delay. ObjectiveEnd tears these down and
 * spawns an XP orb. Completion calls ObjectiveManager.SetNext from the goal trigger callback, from
 * endImmediately, or once the success delay passes. Previous, next and last are found by searching
 * the manager's Objectives list by reference.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

[AddComponentMenu("Objectives/Objective")]
public class Objective : MonoBehaviour {
	public bool skipThisObjective = false;
	public bool autoTriggerAtGoal = false;
	public float autoTriggerAtGoal_Radius = 4.0f;
	public bool startCountBasedGoalOnEnter = true;
	public bool stopCountBasedGoalOnExit = true;
	public bool trickleSpawnEnabled = true;
	public GameObject goal = null;
	public string startMessage = "";
	public string failMessage = "";
	public bool pickRandomGoalPosition = false;
	/// <summary>
	/// Trigger created when autoTriggerAtGoal is set. This objective owns it and destroys it when
	/// it is hit or in ObjectiveEnd.
	/// </summary>
	protected TriggerCallScript triggerObject = null;

	/// <summary>
	/// Scene triggers that ObjectiveStart rewires so their single target is this object and their
	/// enter callback is OnHitGoalTrigger.
	/// </summary>
	public TriggerCallScript[] triggers;
	public bool navToDest = false;
	public bool navUsingHeatIndicator = false;
	/// <summary>
	/// Percent of the start-to-goal distance after which callFuncOnWayToGoal_Func is sent to the
	/// ObjectiveManager object.
	/// </summary>
	public int callFuncOnWayToGoal_Pct;
	public string callFuncOnWayToGoal_Func;
	/// <summary>
	/// Distance below which callFuncOnDistFromGoal_Func is sent to the ObjectiveManager object.
	/// </summary>
	public int callFuncOnDistFromGoal_Dist;
	public string callFuncOnDistFromGoal_Func;
	/// <summary>
	/// A positive value starts a fresh HUD countdown. Otherwise timeLimit_Persistant unpauses a
	/// countdown left running by an earlier objective.
	/// </summary>
	public int timeLimitSeconds = 0;
	public bool timeLimit_Persistant = false;
	public bool useTrickleOverrideSettings = false;
	public EnemyTrickleScript.Settings trickleOverrideSettings;
	public GameObject[] persistentObjects = null;
	/// <summary>
	/// Multiplies the XP orb value in ObjectiveEnd; zero or less spawns no orb.
	/// </summary>
	public float XPScale;
	public bool endImmediately = false;

	/// <summary>
	/// Reset in OnEnable and OnRevive and read by TimeFromStart.
	/// </summary>
	private float startTime = 0;
	/// <summary>
	/// Player position at ObjectiveStart, the origin for the way-to-goal percentage in Update.
	/// </summary>
	protected Vector3 playerLocSave;
	/// <summary>
	/// Zero means idle. Any positive value counts up in Update until it passes 0.5 seconds, and
	/// then the objective advances.
	/// </summary>
	private float successTimer = 0;

	public virtual void ObjectiveStart() {
		successTimer = 0;
		if ( timeLimitSeconds > 0 ) {
			Timer_Start(timeLimitSeconds);
		}
		else if (timeLimit_Persistant) {
			if (!HUD.TimerIsOn()) {
				L.LogWarning("Objective has persistent timer checked, but timer isn't current on!  Investigate!..");
			}
			Commands.Timer_Pause(false);
		}
		// An assigned goal is kept. A randomly picked goal is moved to the scene root, which also
		// removes it from the holder's children, so later picks cannot choose it again.
		if ( goal ) { }
		else if ( pickRandomGoalPosition ) {
			goal = PickRandomGoalLocation();
			if ( goal ) {
				goal.transform.parent = null;
			}
		}
		if ( startMessage != null && startMessage.Length > 0) {
			Commands.MessageBox(startMessage, 5.0f, null, MenuMessageBox.Priority.HIGH, false);
		}

		if ( triggers != null ) {
			foreach ( TriggerCallScript trigger in triggers ) {
				// Replaces each trigger's targets with this object and sets OnHitGoalTrigger as
				// its enter callback.
				trigger.SetCallback(gameObject, "OnHitGoalTrigger");
			}
		}

		if ( autoTriggerAtGoal && goal ) {
			// goal is non-null here, so the sphere is always placed on the goal and parented to
			// it.
			triggerObject = TriggerCallScript.CreateTrigger(goal ? goal : this.gameObject, gameObject, "OnHitGoalTrigger", autoTriggerAtGoal_Radius);
		}

		// Update measures progress toward the goal from this point.
		playerLocSave = GameManagerScript.get().player.transform.position;

		Navigate_NavToGoal();

		if ( useTrickleOverrideSettings && trickleOverrideSettings != null ) {
			EnemyTrickleScript.SetFromSettings(trickleOverrideSettings);
		}

		// Applied on every start, so an objective with trickleSpawnEnabled off keeps spawning off
		// until a later objective turns it back on.
		EnemyTrickleScript.get().enabled = trickleSpawnEnabled;

		// Placed after all setup, so a pass-through objective still applies its timer, message and
		// trickle settings before advancing.
		if ( endImmediately ) {
			ObjectiveManager.SetNext();
		}
	}

	/// <summary>
	/// Returns null for the first objective, or when this one is not in the list, because FindIndex
	/// then gives 0 or -1.
	/// </summary>
	private Objective GetPrevious() {
		var objectives = ObjectiveManager.get().Objectives;
		int index = objectives.FindIndex(item => item == this);
		return index > 0 ? objectives[index - 1] : null;
	}

	/// <summary>
	/// Chooses where the XP orb appears: the goal, otherwise the only child. With zero or several
	/// children, or when skipped, it makes the same choice for the previous objective, recursively,
	/// and the first objective falls back to its own GameObject.
	/// </summary>
	private GameObject GetXPSpawner() {
		if ( ! skipThisObjective ) {
			// Goal
			if ( goal ) {
				return goal;
			}
			else {
				// First child
				if ( this.transform.GetChildCount() == 1 ) {
					return this.transform.GetChild(0).gameObject;
				}
			}
		}

		Objective prev = GetPrevious();
		return prev != null ? prev.GetXPSpawner() : this.gameObject;
	}

	public virtual void ObjectiveEnd() {
		Commands.Navigate_Stop();
		if (HUD.TimerIsOn()) {
			// A persistent countdown is left running for the next objective, except after the last
			// one.
			if (IsLastObjective() || !timeLimit_Persistant) {
				Timer_End();
			}
		}

		if ( stopCountBasedGoalOnExit ) {
			Commands.CountBasedGoal_Stop();
		}

		float gearScore =
			GameManagerScript.get().levelParams.missionData.GetMissionGearScoreAsLevel();
		// Equals gearScore^0.8 × 100 × XPScale. For example, gear score 10 and XPScale 1 give
		// about 6.31 × 100 = 630.96, which truncates to 630. A gear score of 0 gives NaN, which
		// fails the check below, so no orb spawns.
		float xp = (Mathf.Pow(gearScore, 1.8f) / gearScore) * 100.0f * XPScale;
		if (xp > 0) {
			XPOrb.Spawn(GetXPSpawner(), (int)xp);
		}

		if ( triggerObject ) {
			Destroy(triggerObject.gameObject);
			triggerObject = null;
		}
	}

	/// <summary>
	/// Compares by reference against the final entry; an empty list gives false.
	/// </summary>
	public bool IsLastObjective() {
		var objectives = ObjectiveManager.get().Objectives;
		return objectives.Count > 0 ? this == objectives[objectives.Count - 1] : false;
	}

	/// <summary>
	/// Returns null when this is the last objective or is not in the list.
	/// </summary>
	public Objective GetNextObjective() {
		var objectives = ObjectiveManager.get().Objectives;
		for (int i = 0; i < objectives.Count; ++i) {
			if (objectives[i] == this) {
				return i + 1 < objectives.Count ? objectives[i + 1] : null;
			}
		}
		return null;
	}

	/// <summary>
	/// Picks a random child of the scene object named RandomGoalLocations, preferring children that
	/// no objective already uses as its goal. If every child is taken, any child can be picked.
	/// With no holder or no children, the result is null.
	/// </summary>
	public GameObject PickRandomGoalLocation() {
		GameObject goalLocation = null;

		GameObject parent = GameObject.Find("RandomGoalLocations");
		if ( parent && parent.transform.GetChildCount() > 0 ) {
			List<GameObject> _goalLocations = new List<GameObject>();
			for ( int i=0, c=parent.transform.GetChildCount(); i<c; ++i ) {
				GameObject child = parent.transform.GetChild(i).gameObject;
				bool isSkip = false;
				for ( int j=0; j<ObjectiveManager.get().Objectives.Count; ++j ) {
					if ( ObjectiveManager.get().Objectives[j].goal == child ) {
						isSkip = true;
						break;
					}
				}
				if ( ! isSkip ) {
					_goalLocations.Add(child);
				}
			}
			if ( _goalLocations.Count > 0 ) {
				// Integer Random.Range excludes its upper bound, so every index from 0 to Count-1
				// can come up.
				goalLocation = _goalLocations[UnityEngine.Random.Range(0, _goalLocations.Count)];
			}
			else {
				goalLocation = parent.transform.GetChild(
					UnityEngine.Random.Range(0, parent.transform.GetChildCount())).gameObject;
			}
		}
		else {
			L.LogWarning("WARNING: No 'RandomGoalLocations' object, or no children beneath it...");
		}

		return goalLocation;
	}

	public void Update() {

		if ( GameManagerScript.get().player == null ) {
			return;
		}

		if ( goal ) {
			Vector3 playerLoc = GameManagerScript.get().player.transform.position;
			// Kept in the protected lastDistFromGoal for subclasses.
			lastDistFromGoal = (goal.transform.position - playerLoc).magnitude;

			if ((callFuncOnWayToGoal_Func != null) && (callFuncOnWayToGoal_Func.Length > 0))
				{
				float currentDist = (playerLoc - playerLocSave).magnitude;
				float goalDist = (goal.transform.position - playerLocSave).magnitude;
				// Straight-line distance moved from the start point, as a percentage of the
				// start-to-goal distance. For example, 30 units moved toward a goal 120 away is
				// 25%, which fires when callFuncOnWayToGoal_Pct is below 25.
				if ((currentDist / goalDist) * 100 > callFuncOnWayToGoal_Pct)
					{
					ObjectiveManager.get().gameObject.SendMessage(callFuncOnWayToGoal_Func);
					// Clearing the name makes the message fire at most once; the distance callback
					// below does the same.
					callFuncOnWayToGoal_Func = null;
					}		
				}
																	
			if ((callFuncOnDistFromGoal_Func != null) && (callFuncOnDistFromGoal_Func.Length > 0))
				{
				float playerDist = (GameManagerScript.get().player.transform.position - goal.transform.position).magnitude;
				if (playerDist < callFuncOnDistFromGoal_Dist)
					{
					ObjectiveManager.get().gameObject.SendMessage(callFuncOnDistFromGoal_Func);
					callFuncOnDistFromGoal_Func = null;
					}		
				}
			
		}

		if ( HUD.TimerIsOn() ) {
			// Fails the mission when the countdown reads exactly zero. The HasFailed check keeps
			// an already failed car from being failed again.
			if ( ObjectiveManager.get().loseMissionOnTimeOut && Timer_Get() == 0.0f && ! CarControl.get().HasFailed() ) {

				if ( failMessage != null && failMessage.Length > 0 ) {
					Commands.MessageBox(failMessage, 5.0f);
				}

				Commands.Mission_DoPlayerFail(MissionManagerScript.EFinishReason.TIME_OUT);
			}
		}

		// While the car is missing or has failed, the timer is held at its start value. The delay
		// therefore needs about half a second of uninterrupted play before SetNext runs.
		if ( successTimer > 0 ) {
			bool proceed = true;
			if ( ! CarControl.get() ) {
				proceed = false;
			}
			else if ( CarControl.get().HasFailed() ) {
				proceed = false;
			}
			if ( ! proceed ) {
				successTimer = 0.001f;
			}
			else if ( (successTimer += Time.deltaTime) > 0.5f ) {
				ObjectiveManager.SetNext();
			}
		}
	}

	/// <summary>
	/// Arms the success delay that Update counts. The car is made invincible when this is the last
	/// objective, or when the next one is last and already reports exactly 1.0 done.
	/// </summary>
	protected void StartSuccessTimer() {
		successTimer = 0.001f;

		// Invincible
		Objective next = IsLastObjective() ? null : GetNextObjective();
		if (IsLastObjective()
			|| (!IsLastObjective() && next.IsLastObjective() && next.GetPercentDone() == 1.0f)) {
			CarControl.get().Invincible = true;
		}
	}

	/// <summary>
	/// Seconds since the objective was last enabled or revived.
	/// </summary>
	public float TimeFromStart {
		get { return Time.time - startTime; }
	}

	/// <summary>
	/// Returns 0 when there is no player or no goal, a value that cannot be told apart from
	/// standing on the goal.
	/// </summary>
	public float GetDistanceToGoal() {
		float dist = 0.0f;

		GameObject player = GameManagerScript.get().player;
		if ( player != null ) {
			Vector3 playerLoc = player.transform.position;
			if ( goal != null ) {
				dist += (goal.transform.position - playerLoc).magnitude;
			}
		}

		return dist;
	}

	/// <summary>
	/// Shared callback for scene triggers and the auto-created trigger. It destroys the auto
	/// trigger so it cannot fire again, then advances.
	/// </summary>
	public void OnHitGoalTrigger(TriggerCallScript.Params prms) {
		if ( triggerObject != null ) {
			Destroy(triggerObject.gameObject);
		}
		triggerObject = null;
		ObjectiveManager.SetNext();
	}

	private void OnEnable() {
		startTime = Time.time;
	}

	/// <summary>
	/// Restarts the countdown from Commands.Timer_GetGoal, truncated to whole seconds; for example,
	/// 90.7 restarts at 90.
	/// </summary>
	public virtual void OnRevive() {
		startTime = Time.time;
		if ( timeLimitSeconds > 0 || timeLimit_Persistant ) {
			float goal = Commands.Timer_GetGoal();
			Timer_Start((int)goal);
		}
	}

	public void Timer_Start(float timeSeconds) {
		Timer_Start(timeSeconds, null);
	}

	/// <summary>
	/// Zero or negative lengths end the timer instead. Exactly -1 is the exception and is
	/// forwarded, as Objective_Survive passes it.
	/// </summary>
	public void Timer_Start(float timeSeconds, HUD.OnTimerDone onTimerDoneFn) {
		if ( timeSeconds <= 0.0f && timeSeconds != -1.0f ) {
			Timer_End();
			return;
		}
		
		Commands.Timer_Start(timeSeconds, onTimerDoneFn);
	}

	public void Timer_Pause(bool pause) {
		Commands.Timer_Pause(pause);
	}

	public void Timer_End() {
		Commands.Timer_End();
	}

	public float Timer_Get() {
		return Commands.Timer_Get();
	}

	// Objective completion percent utilities

	protected float lastDistFromGoal = float.MaxValue;
	/// <summary>
	/// Returned by GetPercentDone_Weight; stays 1 unless a subclass changes it.
	/// </summary>
	protected float weight = 1.0f;

	public float GetPercentDone_Weight() {
		return weight;
	}
	/// <summary>
	/// Base objectives report 0; StartSuccessTimer treats the next objective as finished only at
	/// exactly 1.0.
	/// </summary>
	public virtual float GetPercentDone() {
		return 0.0f;
	}

	/// <summary>
	/// Does nothing without a goal. When both flags are set, the heat indicator is used.
	/// </summary>
	protected void Navigate_NavToGoal() {
		if (navToDest || navUsingHeatIndicator) {
			if ( goal ) {
				if ( navUsingHeatIndicator ) {
					Commands.Navigate_NavToGameObjectUsingHeatIndicator(goal);
				}
				else {
					Commands.Navigate_NavToGameObject(goal);
				}
			}
		}
	}
}
