/*
 * Starts or stops car navigation to a goal at Start, on collider enter and on collider exit, each
 * following its own Setting. The goal is targetOverride if set, otherwise this object.
 */
using UnityEngine;

public class TriggerNavigation : MonoBehaviour {
		public enum Setting {Start, Stop, Nowt}
	public Setting onStart;
	public Setting onEnter = Setting.Stop;
	public Setting onExit;

	public GameObject targetOverride;
	public bool		useArrows;

	void Start ()
	{
		OnSetting (onStart);
		// Layer 0 is Unity's default layer. In that case a warning is logged and the object is
		// moved to layer 14.
		if (gameObject.layer == 0)
		{
			L.LogWarning ("TriggerNavigation/NavTrigger gameobject layer should be PlayerTriggerable!");
			gameObject.layer = 14;
		}
	}
	void OnTriggerEnter(Collider other)
	{
		OnSetting (onEnter);
	}
	void OnTriggerExit(Collider other)
	{
		OnSetting (onExit);
	}
	GameObject GetTarget()
	{
		return targetOverride != null ? targetOverride : gameObject;
	}
	void OnSetting (Setting setting)
	{
		// Nowt matches no case, so nothing happens.
		switch (setting)
		{
		case Setting.Start:
			CarControl.get().navToGoalScript.NavToGoal (GetTarget(), useArrows);
			break;
		case Setting.Stop:
			CarControl.get().navToGoalScript.StopNavIfGoal (GetTarget());
			break;

		}
	}
}
