/*
 * Makes a car spin when its hierarchy enters this trigger, choosing +200 or -200 with even odds
 * and leaving skid marks in tireSkidColor.
 */
using UnityEngine;

public class StartCarSlideTriggerScript : MonoBehaviour
{
	public Color tireSkidColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);

	//---------------------------------------------------------------------------------------------------
	void OnTriggerEnter(Collider other)
	{
		CarControl carControl = other.transform.root.gameObject.GetComponent<CarControl>();
		if (carControl)
		{
			carControl.TryStartSpin((Random.value < 0.5f) ? 200 : -200, 0.4f, true, tireSkidColor, 12);
		}
	}
}
