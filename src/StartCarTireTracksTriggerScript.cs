/*
 * When a collider whose root carries a CarControl enters this trigger, starts that car's tire
 * skids at the SIMPLY_MOVING_FAST_ENOUGH level in tireTrackColor.
 */
using UnityEngine;

public class StartCarTireTracksTriggerScript : MonoBehaviour
{
	public Color tireTrackColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);

	//---------------------------------------------------------------------------------------------------
	void OnTriggerEnter(Collider other)
	{
		CarControl carControl = other.transform.root.gameObject.GetComponent<CarControl>();
		if (carControl)
		{
			carControl.StartTireSkids(CarControl.ESkidLevel.SIMPLY_MOVING_FAST_ENOUGH, tireTrackColor, 0.333f, true);
		}
	}
}
