/*
 * Destroys each target when the trigger fires on enter, on exit, or both, as set by destroyOnEnter
 * and destroyOnExit.
 */
using UnityEngine;

[AddComponentMenu("Triggers/Destroy")]
public class TriggerDestroy : TriggerBase
{
	// Tunable Fields -----------------------
	
	#region Tunable Fields
	public bool						destroyOnEnter = true;
	public bool						destroyOnExit;
	#endregion
	
	// General ------------------------------

	#region General method implementation
	
	public override void Trigger(GameObject gob)
	{
		if(!destroyOnEnter)
			return;
		
		if(logTriggers)
			L.Log(" * "+this.gameObject.name+": Trigger Destroy: "+gob);
		// Unity's Destroy is deferred, so the object is removed at the end of the frame.
		Destroy(gob);
	}
	
	public override void UnTrigger(GameObject gob)
	{
		if(!destroyOnExit)
			return;
		
		if(logTriggers)
			L.Log(" * "+this.gameObject.name+": UnTrigger Destroy: "+gob);
		Destroy(gob);
	}
	
	#endregion
}
