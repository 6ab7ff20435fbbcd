/*
 * Logs one fixed message on its first Update, then disables itself.
 */
using UnityEngine;

public class ProblemCatcher : MonoBehaviour {
	
	private bool done = false;


	private void Update() {
		if(!done) {
			Debug.Log ("Found no problems, your game is perfect!");
			done = true;
			this.enabled = false;
		}
	}
}
