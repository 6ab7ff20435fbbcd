/*
 * Picks a delivery goal among the children of ParentObject and keeps switching it to whichever
 * child is nearest the car. ObjectiveStart chooses the first goal and sets goal before calling the
 * base start, with pickRandomGoalPosition turned off. It then starts a coroutine that rechecks
 * every 0.2 seconds, updating navigation and moving triggerObject onto each new goal. Completion
 * can destroy the goal and bump the count-based goal.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Objectives/ObjectiveDelivery Any Child")]
public class ObjectiveDelivery_AnyChild : Objective
{
	public bool destroyObjOnArrival = false;
	public bool incrementCountBasedGoalOnSuccess = false;
	public GameObject ParentObject;					//Needed parent objective
	
	public bool doHeroCinematic = false;
	
	void Awake()
	{
		weight = 4.0f;
	}
	
	//Invoked when this objective starts
	public override void ObjectiveStart()
	{
		if( !ParentObject )
			L.LogWarning( "ERROR! Need to set ParentObject" );
		
		if( ParentObject.transform.GetChildCount() == 0 )
		{
			L.LogWarning( "ERROR! No children below " + ParentObject.name + " to choose from..." );
		}
		else
		{
			//Pick a child far enough away, set a timer to check the nearest as we move around..
			float d = 0;
			GameObject nearest = null;
			int count = ParentObject.transform.GetChildCount();
			// Keeps the child farther than any seen so far and stops at the first one beyond 30
			// units (squared 900); with children at 10, 40 and 50 units it stops at 40.
			for( int i=0; i<count; i++ )
			{
				GameObject child = ParentObject.transform.GetChild( i ).gameObject;
				float newD = (child.transform.position - CarControl.get().transform.position).sqrMagnitude;
				if( newD > d )
				{
					d = newD;
					nearest = child;
					if( d > 30 * 30 )
						break;
				}
			}
			
			goal = nearest;
			// The goal is still null only when every child has squared distance 0 from the car, so
			// the first child is used instead.
			if( !goal )
			{
				L.Log( "ERROR! No objects left to pick from!!!!" );
				goal = ParentObject.transform.GetChild( 0 ).gameObject;	//fixback..
			}
			Commands.Navigate_ShowNavDestEffect( goal );
			// Simple navigation is on only while more than one child remains.
			CarControl.simpleNavigation = count > 1;
		}
		
		//Must be set before we call the base class
		pickRandomGoalPosition = false;
		
		//STANDARD START..
		base.ObjectiveStart();
		
		StartCoroutine( UpdateCurrentDest() );
	}
	
	IEnumerator UpdateCurrentDest()
	{
		while( true )
		{
			yield return new WaitForSeconds( 0.2f );
			
			int count = ParentObject.transform.GetChildCount();
			// When no children remain, the coroutine ends and the goal stays as last set.
			if( count == 0 )
				break;
			CarControl.simpleNavigation = count > 1;
			Vector3 playerPos = CarControl.get().transform.position;
			float d = float.MaxValue;
			GameObject nearest = null;
			for( int i=0; i<count; i++ )
			{
				Transform child = ParentObject.transform.GetChild( i );
				float newD = (child.position - playerPos).sqrMagnitude;
				if( newD < d )
				{
					d = newD;
					nearest = child.gameObject;
				}
			}
			
			//Update goal
			if( nearest != goal )
			{
				goal = nearest;
				if( navToDest || navUsingHeatIndicator )
				{
					if( navUsingHeatIndicator )
						Commands.Navigate_NavToGameObjectUsingHeatIndicator( goal );
					else
						Commands.Navigate_NavToGameObject( goal );
				}
				else
					Commands.Navigate_ShowNavDestEffect( goal );
				
				// The trigger follows the goal, so arrival is detected at the newly chosen child.
				triggerObject.transform.position = goal.transform.position;
			}
		}
	}
	
	//Invoked when this objective ends
	public override void ObjectiveEnd()
	{
		//standard reactions
		if( goal && doHeroCinematic )
			CameraHeroMgr.get().DoCameraHero( goal, CameraHeroMgr.EType.SMASH, -1.0f );
		if( destroyObjOnArrival && goal )
			Destroy( goal );
		if( incrementCountBasedGoalOnSuccess )
			Commands.CountBasedGoal_Increment();
		
		//STANDARD END...
		base.ObjectiveEnd();
	}
	
	public override float GetPercentDone()
	{
		// Ratio of lastDistFromGoal to the player's distance from playerLocSave, clamped to 0..1;
		// 0.5 when there is no goal.
		if( goal )
			return Mathf.Clamp01( 1.0f - lastDistFromGoal / (GameManagerScript.get().player.transform.position - playerLocSave).magnitude );
		else
			return 0.5f;
	}
}
