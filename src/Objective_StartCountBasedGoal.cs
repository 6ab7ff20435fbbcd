/*
 * Objective that starts a count-based goal when it begins and clears stopCountBasedGoalOnExit
 * after the base start. It then calls ObjectiveManager.SetNext on every frame it updates.
 */
using UnityEngine;
 
[AddComponentMenu("Objectives/Objective_StartCountBasedGoal")]
public class Objective_StartCountBasedGoal : Objective
{
	public string countMessage;
	public int count;

	public override void ObjectiveStart()
	{
		base.ObjectiveStart();
		Commands.CountBasedGoal_Start(countMessage, count);
		stopCountBasedGoalOnExit = false;
	}

	public void Update()
	{
		ObjectiveManager.SetNext();
	}
}
