/*
 * Shows the reminder message for four seconds, first after initialDelay seconds and then every
 * repeatDelay seconds, with the defaults giving 45, 135 and 225. No message is shown while no
 * Objective is on this object, but the loop keeps running.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("Objectives/Objective_ReminderText")]
public class Objective_ReminderText : MonoBehaviour
{
	public int initialDelay = 45;
	public int repeatDelay = 90;
	public string message;
	private bool didInitialDelay = false;

	void Start()
	{
		StartCoroutine(ReminderTextUpdate());
	}

	IEnumerator ReminderTextUpdate()
	{
		while(true) {
			yield return new WaitForSeconds(didInitialDelay
			                                ? repeatDelay
			                                : initialDelay);
			didInitialDelay = true;
			
			// The Objective is looked up on every cycle, so adding or removing it later turns the
			// reminders on or off.
			Objective o = gameObject.GetComponent<Objective>();
			if((o)) {
				Commands.MessageBox(message, 4.0f);
			}
		}
	}
}
