/*
 * Gives mission scripts one static entry point for finding scene objects by name and for driving
 * the player, enemies, camera, message boxes, count goals, timers and navigation, mostly by
 * forwarding to singleton managers. Name lookups go through FindGameObjectByName, which checks
 * inactiveList so that objects switched off through ActivateGameObject can still be found by name.
 * Only ActivateGameObject and ClearInactiveGameObjectList change that list, and it persists across
 * calls until it is cleared.
 */
using System.Collections.Generic;
using UnityEngine;
//-----------------------------------------------------------------------------
public class Commands
{
	static public void Log(string str)
	{
		L.Log( str );
	}

	/// <summary>
	/// Debug toggle whose callback, OnWinMissionCB, resets the toggle and starts a successful level
	/// exit.
	/// </summary>
	static DebugOptionBool s_WinMission = new DebugOptionBool( "Player/Win Mission", false, OnWinMissionCB, true, null, "win" );

	// ---------------------------------------------------------------------------
	//  Find GameObjects by name
	// ---------------------------------------------------------------------------
	static Dictionary<string,GameObject> inactiveList = new Dictionary<string,GameObject>();
	/// <summary>
	/// Returns the inactive object remembered under this name if there is one; otherwise it returns
	/// a live scene object, and lookup problems are logged under the "FindGameObject" label.
	/// </summary>
	static public GameObject FindGameObject(string gameObjectName)
	{
		return FindGameObjectByName( gameObjectName, "FindGameObject" );
	}

	/// <summary>
	/// Returns null either when no object has the name or when the object has no WaveManagerScript.
	/// Only the missing component is logged here, because a missing name is already logged by the
	/// lookup.
	/// </summary>
	static public WaveManagerScript FindWaveSpawner( string gameObjectName )
	{
		GameObject gob = FindGameObjectByName( gameObjectName, "FindWaveSpawner" );
		if ( gob )
		{
			WaveManagerScript spawner = gob.GetComponent<WaveManagerScript>();
			if ( !spawner )
			{
				Commands.Log( "FindWaveSpawner: no spawner attached to game object '" + gameObjectName + "'" );
			}
			return spawner;
		}
		return null;
	}


	// ---------------------------------------------------------------------------
	//  Player
	// ---------------------------------------------------------------------------
	static public CarControl GetPlayer()
	{
		return GameManagerScript.get().carControl;
	}

	static public GameObject GetPlayerGameObject()
	{
		return GameManagerScript.get().player;
	}


	// ---------------------------------------------------------------------------
	//  Objectives
	// ---------------------------------------------------------------------------
	static public Objective Objective_GetCurrent()
	{
		return ObjectiveManager.get().GetCurrent();
	}

	// ---------------------------------------------------------------------------
	//  Enemy trickle
	// ---------------------------------------------------------------------------
	static public void TrickleSpawner_Enable(bool enable)
	{
		Commands.Log( "Trickle:EnableTrickleSpawner:" + enable );
		EnemyTrickleScript script = EnemyTrickleScript.get();
		if ( script )
		{
			script.enabled = enable;
		}
	}

	static public void TrickleSpawner_BackToDefaultSettings()
	{
		TrickleSpawner_Enable( true );
		EnemyTrickleScript script = EnemyTrickleScript.get();
		if ( script )
		{
			script.BackToDefaultSettings();
		}
	}


	// ---------------------------------------------------------------------------
	//  Game Objects & Enableing
	// ---------------------------------------------------------------------------
	static public void KillGameObject(GameObject gameObject)
	{
		GameObject.Destroy( gameObject );
	}

	/// <summary>
	/// The name is resolved the same way as in FindGameObject, so an object that was deactivated
	/// through ActivateGameObject can still be destroyed by name.
	/// </summary>
	static public void KillGameObject(string gameObjectName)
	{
		GameObject.Destroy( FindGameObjectByName( gameObjectName, "KillGameObject" ) );
	}

	static public void ClearInactiveGameObjectList()
	{
		// Replaces the dictionary instead of clearing it. After this, deactivated objects can no
		// longer be found by name until they are deactivated again through ActivateGameObject.
		inactiveList = new Dictionary<string,GameObject>();
	}

	static public void ActivateGameObject(string gameObjectName, bool active)
	{
		GameObject go = FindGameObjectByName( gameObjectName, "ActivateGameObject" );
		if ( go )
		{
			ActivateGameObject( go, active );
		}
	}
	/// <summary>
	/// Inactive objects are remembered by name so later lookups by name can still reach them.
	/// Deactivating a name already held keeps the object that was remembered first.
	/// </summary>
	static public void ActivateGameObject(GameObject gob, bool active)
	{
		// The object's active state is set first; the name bookkeeping below only records the
		// change.
		gob.SetActiveRecursively( active );
		
		GameObject dupe;
		// A different object already recorded under the same name means name lookups are
		// ambiguous, so the clash is logged, but the recorded object is kept.
		if ( inactiveList.TryGetValue( gob.name, out dupe ) && dupe != gob )
		{
			L.LogError( "ActivateGameObject: More than one GameObject of name " + gob.name + " being bandied around" );
		}

		if ( active )
		{
			// Removal is by name, so it drops whatever object is recorded under that name, even if
			// that object is not gob.
			inactiveList.Remove( gob.name );
		}
		else if ( !inactiveList.ContainsKey( gob.name ) )
		{
			inactiveList.Add( gob.name, gob );
		}
	}


	// ---------------------------------------------------------------------------
	//  Enable/Disable Player controls
	// ---------------------------------------------------------------------------
	static public void Player_EnableControl(bool enable)
	{
		GameManagerScript.get().carControl.inputEnabled = enable;
	}

	static public void Player_Invincible(bool invincible)
	{
		GameManagerScript.get().carControl.Invincible = invincible;
	}


	// ---------------------------------------------------------------------------
	//  Enable/Disable Enemy control
	// ---------------------------------------------------------------------------
	static public void Enemy_EnableMovement(bool enable)
	{
		CharacterManagerScript.get().enableMovement = enable;
	}



	// ---------------------------------------------------------------------------
	//  Enemies all destroyed
	// ---------------------------------------------------------------------------
	static public void AddObjectsAllDestroyedCB(string gameObjectName, CallScriptWhenChildObjsGone.ChildObjsGoneCB callBack)
	{
		GameObject gameObject = FindGameObjectByName( gameObjectName, "SetEnemiesAllDeadCB" );
		if ( gameObject )
		{
			AddObjectsAllDestroyedCB( gameObject, callBack );
		}
	}

	/// <summary>
	/// Each call adds another CallScriptWhenChildObjsGone component instead of reusing an existing
	/// one, so two calls on one object leave two callbacks attached.
	/// </summary>
	static public void AddObjectsAllDestroyedCB(GameObject gameObject, CallScriptWhenChildObjsGone.ChildObjsGoneCB callBack)
	{
		CallScriptWhenChildObjsGone destroyedCB = gameObject.AddComponent<CallScriptWhenChildObjsGone>();
		destroyedCB.callBack = callBack;
	}


	// ---------------------------------------------------------------------------
	//  AI
	// ---------------------------------------------------------------------------
	static public void SetOnAnyZombieDestroyedCallBack(Character.OnDestroyDelegate callBack)
	{
		if ( CharacterManagerScript.get() )
		{
			CharacterManagerScript.get().m_onAnyCharacterDestroyedCB = callBack;
		}
	}


	// ---------------------------------------------------------------------------
	//  Camera
	// ---------------------------------------------------------------------------
	static public void Camera_ToPoint(string gameObjectName, float time)
	{
		Camera_ToPoint( gameObjectName, time, null );
	}

	/// <summary>
	/// Resolves the name first and does nothing if it is missing; the other overloads end in the
	/// GameObject version with a null completion callback when none is given.
	/// </summary>
	static public void Camera_ToPoint(string gameObjectName, float time, CameraBase.MoveToPointDoneCB moveToPointDoneCB)
	{
		GameObject gameObject = FindGameObjectByName( gameObjectName, "Camera_MoveToPoint" );
		if ( gameObject )
		{
			Camera_ToPoint( gameObject, time, moveToPointDoneCB );
		}
	}

	static public void Camera_ToPoint(GameObject gameObject, float time)
	{
		Camera_ToPoint( gameObject, time, null );
	}

	static public void Camera_ToPoint(GameObject gameObject, float time, CameraBase.MoveToPointDoneCB moveToPointDoneCB)
	{
		GameManagerScript.get().gameCamera.MoveToPoint(gameObject, time, moveToPointDoneCB);
	}


	static public void Camera_BackToGame(float time)
	{
		Camera_BackToGame( time, null );
	}

	static public void Camera_BackToGame(float time, CameraBase.MoveToPointDoneCB moveToPointDoneCB)
	{
		GameManagerScript.get().gameCamera.TransitionBackToGame(time, moveToPointDoneCB);
	}

	
	/// <summary>
	/// Silently does nothing when no FollowCamera instance exists.
	/// </summary>
	static public void Camera_FOV(float fov, float time)
	{
		if ( FollowCamera.instance )
		{
			FollowCamera.instance.SetFOV( fov, time );
		}
	}

	// ---------------------------------------------------------------------------
	//  Message boxes
	// ---------------------------------------------------------------------------
	static public MenuMessageBox MessageBox(string message, float time)
	{
		return MenuMessageBox.QueueMessageBox(message, time, null, MenuMessageBox.Priority.HIGH, true);
	}

	static public MenuMessageBox MessageBox(string message, float time, HUD.OnMessageBoxDoneDelegate callBack)
	{
		return MenuMessageBox.QueueMessageBox(message, time, callBack, MenuMessageBox.Priority.HIGH, true);
	}

	static public MenuMessageBox MessageBox(string message, float time, HUD.OnMessageBoxDoneDelegate callBack, MenuMessageBox.Priority priority)
	{
		return MenuMessageBox.QueueMessageBox(message, time, callBack, priority, true);
	}

	static public MenuMessageBox MessageBox(string message, float time, HUD.OnMessageBoxDoneDelegate callBack, MenuMessageBox.Priority priority, bool clickClosesMessageBox)
	{
		return MenuMessageBox.QueueMessageBox(message, time, callBack, priority, clickClosesMessageBox);
	}

	static public void MessageBox_Kill()
	{
		HUD.KillMessage( false );
	}

	static public void MessageBox_Kill(bool killAll)
	{
		HUD.KillMessage( killAll );
	}
	

	//---------------------------------------------------------------------------
	//  Count Based Monitors
	//---------------------------------------------------------------------------
	static public void CountBasedGoal_Start(string text, int countGoal)
	{
		CountBasedGoal_Start( text, countGoal, 0 );
	}

	static public void CountBasedGoal_Start(string text, int countGoal, int currentCount)
	{
		CountBasedGoal_Start( 0, text, countGoal, currentCount );
	}
	
	/// <summary>
	/// which is clamped to the two goal slots, so 5 becomes 1 and -3 becomes 0. Any goal already in
	/// that slot is stopped before the new one is installed with its count preset to currentCount.
	/// The other CountBasedGoal methods pass which on as given; only this one clamps it.
	/// </summary>
	static public void CountBasedGoal_Start(int which, string text, int countGoal, int currentCount)
	{
		if (MissionManagerScript.get() == null)
			return;
		which = Mathf.Clamp( which, 0, 1 );
		CountBasedGoal_Stop( which );
		MissionManagerScript.ProgressiveGoal goal = new MissionManagerScript.ProgressiveGoal( text, countGoal );
		goal.count = currentCount;
		MissionManagerScript.get().SetProgressiveGoal( which, goal );
	}

	static public void CountBasedGoal_Increment()
	{
		CountBasedGoal_Increment( 0 );
	}
	
	static public void CountBasedGoal_Increment(int which)
	{
		if (MissionManagerScript.get() == null)
			return;
		MissionManagerScript.ProgressiveGoal script = MissionManagerScript.get().GetProgressiveGoal(which);
		if (script == null)
		{
			Commands.Log("IncrementCountBasedGoal called, but no count based goal started...");
			return;
		}
		
		// A total of -1 means the goal has no ceiling. With a total of 5, a count of 4 becomes 5,
		// while a count of 5 stays put and is logged.
		if (script.total == -1 || script.count < script.total)
			++script.count;
		else
			Commands.Log("IncrementCountBasedGoal called, but we're already at the total...");
	}

	static public void CountBasedGoal_Stop()
	{
		CountBasedGoal_Stop( 0 );
	}

	static public void CountBasedGoal_Stop(int which)
	{
		if (MissionManagerScript.get() == null)
			return;
		MissionManagerScript.get().ResetProgressiveGoal(which);
	}

	static public int CountBasedGoal_GetCount()
	{
		return CountBasedGoal_GetCount( 0 );
	}
	
	/// <summary>
	/// Returns 0 both when there is no mission manager and when the slot holds no goal, so callers
	/// cannot tell an empty slot from a zero count.
	/// </summary>
	static public int CountBasedGoal_GetCount(int which)
	{
		if (MissionManagerScript.get() == null)
			return 0;
		MissionManagerScript.ProgressiveGoal script = MissionManagerScript.get().GetProgressiveGoal(which);
		if (script == null)
		{
			Commands.Log("IncrementCountBasedGoal called, but no count based goal started...");
			return 0;
		}
		
		return script.count;
	}





	//---------------------------------------------------------------------------
	//  Timers
	//---------------------------------------------------------------------------
	static public void Timer_Start(float timeSeconds)
	{
		Timer_Start( timeSeconds, null );
	}

	/// <summary>
	/// Any time of zero or less ends the timer instead of starting it, except exactly -1, which is
	/// passed through to HUD.StartTimer. So 0 or -5 ends the timer, while 30 or -1 starts it.
	/// </summary>
	static public void Timer_Start(float timeSeconds, HUD.OnTimerDone onTimerDoneFn)
	{
		if (timeSeconds <= 0.0f && timeSeconds != -1.0f)
		{
			Timer_End();
			return;
		}

		HUD.StartTimer( timeSeconds, onTimerDoneFn );
		// Unpauses after starting, so a timer paused earlier does not carry its paused state into
		// the new countdown.
		Timer_Pause(false);
	}
	
	static public void Timer_Add(float time)
	{
		HUD.Timer_Add( time );
	}
	
	static public void Timer_Pause(bool pause)
	{
		HUD.PauseTimer( pause );
	}
	
	static public void Timer_End()
	{
		HUD.EndTimer();
	}
	
	static public float Timer_Get()
	{
		return HUD.TimerRemaining();
	}
	
	static public float Timer_GetGoal()
	{
		return HUD.Timer_GetGoal();
	}




	//---------------------------------------------------------------------------
	//  Navigation
	//---------------------------------------------------------------------------
	static public void Navigate_EnableDistanceMeter(bool enable)
	{
		HUD.EnableNavDistance = enable;
	}
	
	/// <summary>
	/// These navigation helpers all call the same NavToGoal and differ only in the flags they pass;
	/// each one assumes CarControl.get() and its navToGoalScript exist.
	/// </summary>
	static public void Navigate_NavToGameObject(GameObject obj)
	{
		CarControl.get().navToGoalScript.NavToGoal(obj, true);
	}

	static public void Navigate_NavToGameObjectUsingHeatIndicator(GameObject obj)
	{
		CarControl.get().navToGoalScript.NavToGoal(obj, false);
	}

	static public void Navigate_ShowNavDestEffect(GameObject obj)
	{
		CarControl.get().navToGoalScript.NavToGoal(obj, false, true);
	}

	static public void Navigate_StopNavDestEffect()
	{
		CarControl.get().navToGoalScript.StopNavDestEffect();
	}

	static public void Navigate_Stop()
	{
		CarControl.get().navToGoalScript.StopNav();
	}
	

	//---------------------------------------------------------------------------
	//  Misc
	//---------------------------------------------------------------------------
	static public DebugOptionBool s_logScriptStuff= new DebugOptionBool( "Debug/Log Script Events", false );
	static private void OnWinMissionCB( bool value, DebugOptionBool debugOption )
	{
		s_WinMission.GetType();
		// Setting the option back to false makes the toggle act as a one-shot trigger that can be
		// fired again.
		debugOption.Set( false );

		ObjectiveManager.StartLevelExit(true);
	}

	static public void Mission_DoPlayerFail(MissionManagerScript.EFinishReason finishReason)
	{
		GameManagerScript.get().carControl.DoPlayerFailMission(finishReason);
	}




	

	//---------------------------------------------------------------------------
//  Autonomous monster logic
//---------------------------------------------------------------------------

	// YAY for swarming zombies!
	//---------------------------------------------------------------------------
	static public void Zombie_AttackTarget(GameObject whichZombie, GameObject target)
	{
		// If the object is a Character it is retargeted directly; otherwise every child returned
		// by GenUtil.getChildren that has a Character is retargeted, which covers a group parent
		// holding several zombies.
		Character chara = whichZombie.GetComponent<Character>();
		if (chara)
		{
			chara.Target = target;
		}
		else
		{
			List<GameObject> kids = GenUtil.getChildren( whichZombie );
			
			foreach (GameObject kid in kids)
			{
				chara = kid.GetComponent<Character>();
				if (chara)
				{
					chara.Target = target;
				}
			}
		}
	}
	

	//---------------------------------------------------------------------------
	static public void CheatEquip(int itemIdx)
	{
		GameManagerScript.get().carControl.CheatEquip( itemIdx );
	}






	// ---------------------------------------------------------------------------
	//  Helper stuff
	// ---------------------------------------------------------------------------
	static GameObject FindGameObjectByName(string gameObjectName, string errorType)
	{
		// The FAST path scans the scene and checks for duplicates; the other path takes the first
		// match without any checks.
		if (GenUtil.GetPerformanceType() == GenUtil.EPerformanceType.FAST)
		{
			// FindObjectsOfType returns only active objects, so an inactive object can be counted
			// here only through inactiveList.
			Object[] objs = Object.FindObjectsOfType( typeof(GameObject) );
			GameObject inactiveObj = null;
			inactiveList.TryGetValue( gameObjectName, out inactiveObj);
			// The remembered inactive object counts as one match before the scan starts.
			int nameCount = (inactiveObj == null) ? 0 : 1;
			foreach (Object o in objs)
			{
				if ( o.name == gameObjectName )
				{
					// Seeing the remembered object among active objects means it was reactivated
					// without going through ActivateGameObject.
					if ( o == inactiveObj )
					{
						L.LogError( errorType + ": Object named " + gameObjectName + " was both inactive and active!" );
					}
					// Keeps the inactive entry if there is one, and otherwise keeps the first
					// active match. For example, an inactive entry plus one active object with the
					// same name gives a count of 2, which logs the duplicate error and returns the
					// inactive one.
					if ( !inactiveObj )
					{
						inactiveObj = (GameObject)o;
					}
					++nameCount;
				}
			}
			if (nameCount == 0)
			{
				L.LogError( errorType + ": No object named " + gameObjectName + " found!" );
			}
			else if (nameCount > 1)
			{
				L.LogError( errorType + ": More than one object found with name " + gameObjectName );
			}

			return inactiveObj;
		}
		else
		{
			GameObject inactiveObj = null;
			inactiveList.TryGetValue(gameObjectName, out inactiveObj);
			if ( inactiveObj != null )
			{
				return inactiveObj;
			}
			// GameObject.Find returns only active objects, so inactiveList has to be checked
			// before it.
			return GameObject.Find( gameObjectName );
		}
	}

}
