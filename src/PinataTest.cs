/*
 * Registers three static debug options only while levelID is still null, so later instances reuse
 * them. Its trigger handler does nothing.
 */
using UnityEngine;

public class PinataTest : MonoBehaviour
{
	static DebugOption levelID;
	static DebugOption missionID;
	static DebugOption objectiveID;

	void Start()
	{

		if (levelID == null)
		{
			// Only add once
			levelID = new DebugOption("Pinata Test/Level ID", 1.0f, 1.0f,
				110.0f, null);

			missionID = new DebugOption("Pinata Test/Mission ID", 1.0f, 1.0f,
				110.0f, null);

			objectiveID = new DebugOption("Pinata Test/Objective ID", 0.0f, 0.0f,
				100.0f, null);

			missionID.GetType();
			objectiveID.GetType();
		}
	}
	
	public void OnTriggerEnter(Collider other) {
	}
}
