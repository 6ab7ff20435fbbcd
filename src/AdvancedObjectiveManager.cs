/*
 * Adds a completion message and a time-out failure path to the procedural objective manager. When
 * the last objective ends, completionMessage is shown before the base ObjectiveEnd runs. A
 * drop-off trigger advances to the next objective. OnTimerDone stops navigation, shows failMessage
 * and fails the mission by time-out.
 */
using UnityEngine;

[AddComponentMenu("Objectives/AdvancedObjectiveManager")]
public class AdvancedObjectiveManager : ProceduralObjectiveManager {

	public string completionMessage;
	public string failMessage;

	public float difficultyMag = 0.325f;

	public float challengeTime = 2.0f * 60.0f;

	public override void ObjectiveManagerPreStart() {
	}

	public override void ObjectiveStart(int index, Objective objective) {
	}

	public override void ObjectiveEnd(int index, Objective objective) {
		if ( IsOnLastObjective() ) {
			// A null or empty message shows no box.
			if ( completionMessage != null && completionMessage.Length > 0 ) {
				Commands.MessageBox(completionMessage, 5.0f, null, MenuMessageBox.Priority.HIGH, false);
			}
		}

		base.ObjectiveEnd(index, objective);
	}

	/// <summary>
	/// Takes a TriggerCallScript.Params, the payload that DoCall sends, so a trigger can reach this
	/// method by name.
	/// </summary>
	public void OnDropOffTrigger(TriggerCallScript.Params prms ) {
		ObjectiveManager.SetNext();
	}

	private void OnTimerDone() {
		Commands.Navigate_Stop();
		Commands.MessageBox(failMessage, 5.0f, null, MenuMessageBox.Priority.HIGH, false);
		Commands.Mission_DoPlayerFail(MissionManagerScript.EFinishReason.TIME_OUT);
	}
}
