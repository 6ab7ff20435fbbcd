using UnityEngine;

/// <summary>
/// Calls callBack once, on the first frame this object has no children left, then removes itself.
/// Commands.AddObjectsAllDestroyedCB adds one per callback, e.g. to learn when a group of enemies
/// parented here has been destroyed.
/// </summary>
public class CallScriptWhenChildObjsGone : MonoBehaviour
{
	public delegate void ChildObjsGoneCB();

	public ChildObjsGoneCB callBack;

	void Update()
	{
		// Destroy is deferred to the end of the frame, so a child destroyed this frame is still
		// counted until the next one.
		if (transform.childCount > 0)
			return;

		ChildObjsGoneCB cb = callBack;
		callBack = null;
		Destroy(this);

		if (cb != null)
		{
			cb();
		}
	}
}
