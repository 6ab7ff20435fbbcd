/*
 * Kills the player's car, reason KILLED, when the player enters this trigger.
 */
using UnityEngine;

public class KillObjectScript : MonoBehaviour {

	void OnTriggerEnter( Collider other )
	{
		if (other.gameObject != GameManagerScript.get().player)
			return;

		GameManagerScript.get().carControl.Kill(MissionManagerScript.EFinishReason.KILLED);

	}
}
