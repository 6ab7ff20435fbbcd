using UnityEngine;

[AddComponentMenu("Objectives/ObjectiveDelivery")]
public class ObjectiveDelivery : Objective
{
	public GameObject objectToCreateAtGoal;
	public GameObject objectToDestroyOnArrival;	//For odd stuff that arises where people reinvent how we do auto-destruction..
	public bool destroyAutoCreatedItemOnArrival;
	public bool incrementCountBasedGoalOnSuccess = false;
	public bool doHeroCinematic = false;
	
	GameObject autoCreatedObject;	//Destroy on arrival based on destroyAutoCreatedItemOnArrival
	
	void Awake()
	{
		// Set in Awake so the weight is in place before any ObjectiveStart.
		weight = 4.0f;
	}
	
	//Invoked when this objective starts
	public override void ObjectiveStart()
	{
		//STANDARD START..
		base.ObjectiveStart();
		
		// A missing goal is only warned about. Nothing is created, and progress reads 0.5.
		if( !goal )
		{
			//Ack, did we forget to set the 'goal'...
			L.LogWarning( "No goal set for ObjectiveDelivery, for some reason.." );
		}
		else
		{
			if( objectToCreateAtGoal )
			{
				autoCreatedObject = (GameObject)Instantiate( objectToCreateAtGoal, 
					goal.transform.position, goal.transform.rotation );
			}
		}
	}
	
	//Invoked when this objective ends
	public override void ObjectiveEnd()
	{
		//standard reactions
		if( goal && doHeroCinematic )
			CameraHeroMgr.get().DoCameraHero( goal, CameraHeroMgr.EType.SMASH, -1.0f );
		if( objectToDestroyOnArrival )
			Destroy( objectToDestroyOnArrival );
		if( destroyAutoCreatedItemOnArrival && autoCreatedObject )
			Destroy( autoCreatedObject );
		if( incrementCountBasedGoalOnSuccess )
			Commands.CountBasedGoal_Increment();
		
		//STANDARD END...
		base.ObjectiveEnd();
	}
	
	public override float GetPercentDone()
	{
		// Example: 30 left to the goal after moving 70 from playerLocSave gives 1 - 30/70, about
		// 0.57.
		if( goal )
			return Mathf.Clamp01( 1.0f - lastDistFromGoal / (GameManagerScript.get().player.transform.position - playerLocSave).magnitude );
		else
			return 0.5f;
	}
}
