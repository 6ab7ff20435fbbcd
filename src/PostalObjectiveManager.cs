using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Objectives/PostalObjectiveManager")]
public class PostalObjectiveManager : ProceduralObjectiveManager
{
	[System.Serializable]
	public class DropPoint
	{
		public GameObject gameObject;
		public string arrivalMessage;
	}

	public int numDropPoints = 6;
	public float difficultyMag = 0.325f;
	public float challengeTime = 120.0f;
	public float DestTriggerRadius = 5.0f;

	public DropPoint[] dropPoints;
	public string startMessage;
	public string completionMessage;
	public string failMessage;

	public override void ObjectiveManagerPreStart() 
	{
		// setup the locations
		L.Assert((numDropPoints > 0), "Num Drop Points needs to be set in the objective manager!!");

		// randomly pick drop locations
		if ((dropPoints == null) || (dropPoints.Length == 0)) {
			GameObject allDropPoints = GameObject.Find("RandomDeliveryLocations");

			if (!allDropPoints) {
				L.LogError("Random delivery locations, but no RandomDeliveryLocations object!!");
			}
			else {
				CarControl c = GameManagerScript.get().carControl;

				// BIG assumption here: The nav graph displays nicely and leads the player where they want to go..."
				Navigator navigator = new Navigator();
				navigator.BuildGraph();
				
				// figure out dist we want
				float totalPathLen = c.MaxSpeedForward * difficultyMag * challengeTime;
				
				dropPoints = null;
				float closestDiffInPathLen = 100000;
				
				// generate random path, attempt many times, choosing the best one
				const int numPathTries = 250;
				for (int tryIdx = 0; tryIdx < numPathTries; ++tryIdx) {
					DropPoint[] testDropPoints = new DropPoint[numDropPoints];
					List<GameObject> tmpPoints = GenUtil.getChildren(allDropPoints);
					for (int i = 0; i < numDropPoints; ++i) {
						testDropPoints[i] = new DropPoint();
						int rndChildIdx = Random.Range(0, tmpPoints.Count);
						testDropPoints[i].gameObject = tmpPoints[rndChildIdx];
						tmpPoints.RemoveAt(rndChildIdx);
					}
					
					float pathLen = 0.0f;
					NavNode lastNodeVisited = null;
					for (int i = 0; i < numDropPoints; ++i) {
						NavNode start;
						if (i == 0)
							start = navigator.NearestNode(c.transform.position);
						else 
							start = lastNodeVisited;
						
						// if your current node is the closest to the target, we dont want to
						// hunt for a path with drop points further away because the goals coincide,
						// so let's go for closest node instead!
						lastNodeVisited = navigator.NearestNode(testDropPoints[i].gameObject.transform.position);
						if (start != lastNodeVisited) {
							List<NavNode> path = navigator.Evaluate(start, lastNodeVisited);
							
							for (int k = 0; k < (path.Count - 1); ++k) {
								pathLen += (path[k].gameObject.transform.position - path[k+1].gameObject.transform.position).magnitude;
							}
						}
					}
					
					// check against other locations
					float thisDiff = Mathf.Abs(totalPathLen - pathLen);
					if (thisDiff < closestDiffInPathLen) {
						closestDiffInPathLen = thisDiff;
						dropPoints = testDropPoints;
					}
				}
				L.Assert((closestDiffInPathLen < 100), "closestDiff of " + closestDiffInPathLen  + " is too big, go tell Quinlan!!");

				// setup the challenge timer!
				Commands.Timer_Start((float)((int)challengeTime), OnTimerDone);
			}
		}

		// set default messages
		if (startMessage == string.Empty) {
			startMessage = "Bad news: You've got " + ((int)challengeTime/60) + " minutes to deliver these medical supplies to these " + numDropPoints
							+ " destinations, otherwise people will die.  Go!!...";
		}
		if (completionMessage == string.Empty) {
			completionMessage = "Nice job, you did really great!  This medicine will really help those partially infected people out!";
		}
		if (failMessage == string.Empty) {
			failMessage = "Noooo! Complete fail:  You took too long, and innocent people have now become infected.  You must do better next time...";
		}

		for (int i=0; i<dropPoints.Length; ++i) {
			dropPoints[i].gameObject.name = "Objective" + i;
			dropPoints[i].gameObject.transform.parent = gameObject.transform;    // parent to our pickup manager

			if (dropPoints[i].arrivalMessage == null || dropPoints[i].arrivalMessage == string.Empty) {
				dropPoints[i].arrivalMessage = "Good job, now get to the next drop point...";
			}

			// setup trigger on point
			// It stays armed: passing a point before its turn must not use up its delivery.
			TriggerCallScript.CreateTrigger(dropPoints[i].gameObject, gameObject, "OnDropOffTrigger", DestTriggerRadius).triggerOnce = false;
		}

		Init();
	}

	public override void ObjectiveStart(int index, Objective objective)
	{
		if (index == 0) {
			Commands.MessageBox(startMessage, 5.0f);
		}			
		
		GameObject objectiveTgt = dropPoints[index].gameObject;
		Commands.Navigate_NavToGameObject(objectiveTgt);
	}

	public override void ObjectiveEnd(int index, Objective objective)
	{
		if (index < dropPoints.Length-1) {
			Commands.MessageBox(dropPoints[index].arrivalMessage, 5.0f);
		}
		else {
			Commands.MessageBox(completionMessage, 5.0f);			
			Commands.Timer_End();
		}

		base.ObjectiveEnd(index, objective);
	}

	public void OnDropOffTrigger(TriggerCallScript.Params prms)
	{
		// go to next mission, from the current objective's drop point only...
		if (prms.triggerObject.transform.parent.name == "Objective" + GetCurrentObjectiveIndex())
			ObjectiveManager.SetNext();
	}

	void OnTimerDone()
	{
		Commands.Navigate_Stop();
		Commands.MessageBox(failMessage, 5.0f);
		Commands.Mission_DoPlayerFail(MissionManagerScript.EFinishReason.TIME_OUT);
	}
}
