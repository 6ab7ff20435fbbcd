using System.Collections.Generic;
using UnityEngine;
 
[AddComponentMenu("Objectives/PostalObjective")]
public class PostalObjective : Objective
{
	[System.Serializable]
	public class DropPoint
	{
		public GameObject gameObject;
		public string arrivalMessage;
	}

	public int numDropPoints = 6;
	public float difficultyMag = 0.325f;
	public int waypointGenerationBaseTime = 0; // if this is zero, use timeLimitSeconds instead
	public string countBasedGoalText = "Deliveries:";
	public DropPoint[] dropPoints;
	public string nextDropPointMessage;
	public string completionMessage;
	public bool doHeroCamOnLastWaypoint;

	int currentDropPoint = 0;
	GameObject triggerObj;	// going to do custom triggers so we can cleanup properly...

	void Awake()
	{
		weight = numDropPoints*10;
	}

	public override void ObjectiveStart()
	{
		if (startCountBasedGoalOnEnter) {
			Commands.CountBasedGoal_Start(countBasedGoalText, numDropPoints);
		}

		// find drop points randomly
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
				float baseTime = ((waypointGenerationBaseTime > 0) ? waypointGenerationBaseTime : timeLimitSeconds);
				float totalPathLen = c.MaxSpeedForward * difficultyMag * baseTime;
				float pathLen = totalPathLen / numDropPoints;

				dropPoints = null;
				float closestDiffInPathLen = 1000000;
				float bestPathLen = 0.0f;
				
				// generate random path, attempt many times, choosing the best one
				float minNextPointDist = Mathf.Max(pathLen - 30, 5);
				float maxNextPointDist = pathLen + 30;
				
				int numTries = 15;
				for (int tryIdx=0; tryIdx < numTries; ++tryIdx) {
					DropPoint[] testDropPoints = new DropPoint[numDropPoints];
					List<GameObject> tmpPoints = GenUtil.getChildren(allDropPoints);

					float pathLenAccum = 0.0f;
					for (int i = 0; i < numDropPoints; ++i) {
						testDropPoints[i] = new DropPoint();
						int rndChildIdx = -1;

						// get the next point closer to our objective...
						Vector3 lastPos = (i == 0) ? c.transform.position : testDropPoints[i-1].gameObject.transform.position;
						float nextDistToGo = 0.0f;
						
						// dumb hack to prevent an infinite loop...
						int it;
						for (it=0; it < 15; ++it) {
							rndChildIdx = Random.Range(0, tmpPoints.Count);
							nextDistToGo = (tmpPoints[rndChildIdx].transform.position - lastPos).magnitude;
							if (nextDistToGo < minNextPointDist)
								continue;
							if (nextDistToGo < maxNextPointDist)
								break;
						}
						
						if (it == 15)
							L.Log ("Warning! Only found 'ok' node: dist from last node: " + nextDistToGo);

						pathLenAccum += nextDistToGo;

						testDropPoints[i].gameObject = tmpPoints[rndChildIdx];
						tmpPoints.RemoveAt(rndChildIdx);
					}

					// check against other locations
					float thisDiff = Mathf.Abs(totalPathLen - pathLenAccum);
					if (thisDiff < closestDiffInPathLen) {
						closestDiffInPathLen = thisDiff;
						bestPathLen = pathLenAccum;
						dropPoints = testDropPoints;
					}
				}

				if (closestDiffInPathLen > 100) {
					L.LogWarning("Best found pathlen is " + bestPathLen  + ", but the calc'd/desired path len is " + totalPathLen
					                + "!  numDropPoints doesn't match the challenge time...");
				}
				else {
					L.Log("Best found pathlen is " + bestPathLen);
				}
			}
		}

		autoTriggerAtGoal = false;

		base.ObjectiveStart();
		
		// start the first dropPoint!
		StartNextDropPoint();
	}

	protected void StartNextDropPoint()
	{
		if ((currentDropPoint < 0) || (currentDropPoint >= numDropPoints))
			return;

		// synch up the member 'goal' so that it's, you know, the goal!
		goal = dropPoints[currentDropPoint].gameObject;
		
		// cleanup old trigger
		if(triggerObj)	// checks to see if the object still exists
			Destroy(triggerObj);

		// create trigger
		TriggerCallScript triggerScript = TriggerCallScript.CreateTrigger(goal, gameObject, "OnDropOffTrigger", autoTriggerAtGoal_Radius);
		triggerObj = triggerScript.gameObject;
		
		Navigate_NavToGoal();
	}

	void OnDropOffTrigger(TriggerCallScript.Params prms)
	{
		// prevent from accidentally going multiple frames for a single dropoff...
		if (currentDropPoint >= numDropPoints)
			return;

		++currentDropPoint;
		Commands.CountBasedGoal_Increment();

		if (currentDropPoint < numDropPoints) {
			// show message?
			string arrivalMessage = dropPoints[currentDropPoint - 1].arrivalMessage;
			if (arrivalMessage != null && arrivalMessage.Length > 0) {
				Commands.MessageBox(arrivalMessage, 5.0f);
			}

			StartNextDropPoint();
		}
		else {
			if ((dropPoints[numDropPoints-1].gameObject) && doHeroCamOnLastWaypoint) {
				CameraHeroMgr.get().DoCameraHero(dropPoints[numDropPoints-1].gameObject, CameraHeroMgr.EType.SMASH, -1);
			}

			Commands.MessageBox(completionMessage, 5.0f);
			ObjectiveManager.SetNext();

			// cleanup trigger
			Destroy(triggerObj);
		}
	}

	void OnTimerDone()
	{
		Commands.Navigate_Stop();
		Commands.MessageBox(failMessage, 5.0f);
		Commands.Mission_DoPlayerFail(MissionManagerScript.EFinishReason.TIME_OUT);
	}

	public override float GetPercentDone()
	{
		return ((float)currentDropPoint / (float)numDropPoints);
	}
}
