/*
 * Turns trigger events into calls by method name. On Trigger or UnTrigger, the matching function
 * name is sent with SendMessage to the GameObject passed in, along with a Params naming the
 * trigger and that object. An empty or null name skips the call. CreateTrigger builds a one-shot
 * kinematic sphere trigger on the PlayerTriggerable layer at a parent's pose and wires a single
 * callback target.
 */
using UnityEngine;

[AddComponentMenu("Triggers/Call Script")]
public class TriggerCallScript : TriggerBase {

	public string onEnterFunctionName;
	public string onExitFunctionName;

	public void SetCallback(GameObject functionCallObj, string functionToCall) {
		// Replaces any configured target actors with this single object; onExitFunctionName is
		// left unchanged.
		targetActors = new GameObject[1];
		targetActors[0] = functionCallObj;

		onEnterFunctionName = functionToCall;
	}

	public static TriggerCallScript CreateTrigger(GameObject parent, GameObject functionCallObj, string functionToCall, float radius) {
		GameObject obj = new GameObject("TriggerObj");
		obj.transform.position = parent.transform.position;
		obj.transform.rotation = parent.transform.rotation;
		obj.layer = (int)LayerEnum.ELayer.PlayerTriggerable;

		SphereCollider sphere = obj.AddComponent(typeof(SphereCollider)) as SphereCollider;
		sphere.radius = radius;

		Rigidbody body = obj.AddComponent(typeof(Rigidbody)) as Rigidbody;
		// A kinematic Rigidbody lets the sphere raise trigger events without being moved by
		// physics.
		body.isKinematic = true;

		TriggerCallScript trigger = obj.AddComponent(typeof(TriggerCallScript)) as TriggerCallScript;
		// When no call target is given, the parent becomes the target.
		trigger.SetCallback(functionCallObj ? functionCallObj : parent, functionToCall);
		trigger.triggerOnce = true;

		// Parenting after copying the pose keeps the trigger on the parent; it then follows the
		// parent and is destroyed with it.
		obj.transform.parent = parent.transform;
		return trigger;
	}

	public override void Trigger(GameObject gob) {
		if (onEnterFunctionName != null  &&  onEnterFunctionName.Length > 0) {
			DoCall(gob, onEnterFunctionName);
		}
	}

	public override void UnTrigger(GameObject gob) {
		if (onExitFunctionName != null  &&  onExitFunctionName.Length > 0) {
			DoCall(gob, onExitFunctionName);
		}
	}

	private void DoCall(GameObject gob, string functionName) {
		Params prms = new Params();
		prms.triggerObject = gameObject;
		prms.touchingObject = gob;
		gob.SendMessage(functionName, prms);
	}

	public class Params {
		public GameObject triggerObject;
		public GameObject touchingObject;
	}
}
