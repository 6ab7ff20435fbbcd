/*
 * Calls Trigger on its targets when something enters and UnTrigger when it leaves. Subclasses
 * override those two hooks. There are three modes: plain collider enter and exit; plane mode,
 * which fires only when a touching object crosses the plane through this transform facing forward;
 * and frustum mode, which fires after the renderer stays visible for a delay and unfires when it
 * becomes invisible. Targets are the listed actors plus every object with targetTag, found at
 * firing time. triggerOnce limits enter and exit to one firing each.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Framework/Do Not Use/TriggerBase")]
public class TriggerBase : MonoBehaviour
{
	/// <summary>
	/// The minimum number of seconds after a level load before a frustum trigger can fire.
	/// </summary>
	private const float					minFrustumWaitPostLevelLoad = 1f;

	// Tunable Fields -----------------------
	
	#region Tunable Fields
	public GameObject[]					targetActors;
	public string						targetTag;
	public bool							isPlaneTrigger;
	public bool							isFrustumTrigger;
	public bool							triggerOnce;
	public float						frustumTriggerTime = 0.5f;
	#endregion

	/// <summary>
	/// Plane mode only. Maps each touching object to the side it was last recorded on: 1 in front
	/// of forward, -1 behind. It is created lazily on the first enter.
	/// </summary>
	public Dictionary<GameObject, int>	touchingObjects;

	private bool						isFrustumTriggered;
	private bool						triggerEnteredOnce;
	private bool						triggerExitedOnce;

	public static DebugOptionBool		logTriggers = new DebugOptionBool("Debug/Log Triggers", false);
	
	// Helpers ------------------------------
	
	#region Helpers
	
	private static string FullName(GameObject obj)
	{
		Vector3 position = obj.transform.position;
		// Builds a log label from the object and its x and z position. The y position is left out.
		return obj + "(" + position.x + ", " + position.z + ")";
	}
	
	#endregion
	
	// Unity Callbacks ----------------------
	
	#region Unity Callbacks
	
	public void OnTriggerEnter(Collider other)
	{
		// Frustum triggers ignore collider events entirely.
		if(isFrustumTrigger || (triggerOnce && triggerEnteredOnce))
			return;
		
		if(logTriggers)
			L.Log(FullName(gameObject) + ": TriggerBase Enter: " + (other != null ? other.gameObject.name : "none"));
		
		// In plane mode, entering only records the starting side. Firing waits for a crossing,
		// detected in OnTriggerStay or OnTriggerExit.
		if(isPlaneTrigger)
		{
			GameObject gob = other.gameObject;
			// Takes the dot product of the offset with forward. A result of zero or more counts as
			// front (1); a negative result counts as behind (-1).
			int side = Vector3.Dot(gob.transform.position - transform.position, transform.forward) >= 0f ? 1 : -1;
			
			if(touchingObjects == null)
				touchingObjects = new Dictionary<GameObject, int>();
			
			touchingObjects[gob] = side;
		}
		else
		{
			TriggerTargets();
			// Set after firing, so that with triggerOnce any later enter returns early.
			triggerEnteredOnce = true;
		}
	}
	
	public void OnTriggerExit(Collider other)
	{
		if(isFrustumTrigger || (triggerOnce && triggerExitedOnce))
			return;
		
		if(logTriggers)
			L.Log(gameObject + ": TriggerBase Exit: " + (other != null ? other.gameObject.name : "none"));
		
		if(isPlaneTrigger)
		{
			// Checks for one last crossing before the object is forgotten.
			UpdatePlaneTrigger(other);
			touchingObjects.Remove(other.gameObject);
		}
		else
		{
			UnTriggerTargets();
			triggerExitedOnce = true;
		}
	}
	
	private void OnTriggerStay(Collider other)
	{
		if(isFrustumTrigger)
			return;
		
		// Each physics step of contact re-checks which side the object is on.
		if(isPlaneTrigger)
			UpdatePlaneTrigger(other);
	}
	
	private void OnBecameVisible()
	{
		// Each time the renderer becomes visible, a new delayed check starts. Becoming invisible
		// does not stop a pending check, but the check tests visibility again before firing.
		if(isFrustumTrigger)
			StartCoroutine(CheckRemainsVisible());
	}
	
	private void OnBecameInvisible()
	{
		// Unfires only if a delayed check actually fired.
		if(isFrustumTrigger && isFrustumTriggered)
		{
			UnTriggerTargets();
			isFrustumTriggered = false;
		}
	}
	
	#endregion
	
	// General ------------------------------
	
	#region General
	
	private float calcFrustumTriggerTime()
	{
		// During the first second after load, the wait lasts at least until the one-second mark.
		// For example, at 0.2 s with frustumTriggerTime 0.5, it waits max(0.8, 0.5) = 0.8 s.
		if(Time.timeSinceLevelLoad < minFrustumWaitPostLevelLoad)
			return Mathf.Max(minFrustumWaitPostLevelLoad - Time.timeSinceLevelLoad, frustumTriggerTime);
		
		return frustumTriggerTime;
	}
	
	private IEnumerator CheckRemainsVisible()
	{
		yield return new WaitForSeconds(calcFrustumTriggerTime());
		
		// Fires only if the renderer is still visible after the wait.
		if(renderer.isVisible)
		{
			TriggerTargets();
			isFrustumTriggered = true;
		}
	}
	
	private void UpdatePlaneTrigger(Collider other)
	{
		GameObject gob = other.gameObject;
		int side = Vector3.Dot(gob.transform.position - transform.position, transform.forward) >= 0f ? 1 : -1;
		int previousSide;
		
		// Objects with no recorded side are ignored.
		if(!touchingObjects.TryGetValue(gob, out previousSide))
			return;
		
		// A crossing from behind to front fires; a crossing from front to behind unfires. If
		// triggerOnce blocks the firing, the stored side is not updated.
		if(previousSide == -1 && side == 1)
		{
			if(triggerEnteredOnce && triggerOnce)
				return;
			
			TriggerTargets();
			touchingObjects[gob] = 1;
			triggerEnteredOnce = true;
		}
		else if(previousSide == 1 && side == -1)
		{
			if(triggerExitedOnce && triggerOnce)
				return;
			
			UnTriggerTargets();
			touchingObjects[gob] = -1;
			triggerExitedOnce = true;
		}
	}
	
	private void TriggerTargets()
	{
		// Listed actors that were destroyed or never assigned are skipped.
		if(targetActors.Length > 0)
		{
			foreach(GameObject actor in targetActors)
			{
				if(actor)
					Trigger(actor);
			}
		}
		
		// The tag lookup runs on every firing, so objects tagged later are included. Unity's tag
		// search returns only active objects.
		if(targetTag != string.Empty)
		{
			GameObject[] tagged = GameObject.FindGameObjectsWithTag(targetTag);
			foreach(GameObject gob in tagged)
			{
				Trigger(gob);
			}
		}
	}
	
	private void UnTriggerTargets()
	{
		if(targetActors.Length > 0)
		{
			foreach(GameObject actor in targetActors)
			{
				if(actor)
					UnTrigger(actor);
			}
		}
		
		if(targetTag != string.Empty)
		{
			GameObject[] tagged = GameObject.FindGameObjectsWithTag(targetTag);
			foreach(GameObject gob in tagged)
			{
				UnTrigger(gob);
			}
		}
	}
	
	/// <summary>
	/// Hook for subclasses. The base version does nothing.
	/// </summary>
	public virtual void Trigger(GameObject gob)
	{
	}
	
	public virtual void UnTrigger(GameObject gob)
	{
	}
	
	#endregion
	
	// Editor -------------------------------
	
	#region Editor
	
	public void OnDrawGizmos()
	{
		// Draws only for frustum triggers whose mesh name begins with Cube.
		if(isFrustumTrigger && GetComponent<MeshFilter>().sharedMesh.name.Substring(0, 4) == "Cube")
		{
			Matrix4x4 matrix = Gizmos.matrix;
			// Zeroing the y scale flattens the gizmo onto the XZ plane.
			matrix[1, 1] = 0f;
			Gizmos.matrix = matrix;
			
			// The fill is black while triggered and white otherwise. The outline uses the opposite
			// colour.
			Color color = isFrustumTriggered ? Color.black : Color.white;
			Gizmos.color = new Color(color.r, color.g, color.b, 0.6f);
			Gizmos.DrawCube(transform.position, transform.localScale);
			
			color = isFrustumTriggered ? Color.white : Color.black;
			
			Vector3[] corners = new Vector3[4];
			// These are the corners of the unit square at local y 0, moved into world space.
			corners[0] = transform.TransformPoint(new Vector3(-0.5f, 0f, -0.5f));
			corners[1] = transform.TransformPoint(new Vector3(-0.5f, 0f, 0.5f));
			corners[2] = transform.TransformPoint(new Vector3(0.5f, 0f, 0.5f));
			corners[3] = transform.TransformPoint(new Vector3(0.5f, 0f, -0.5f));
			
			Gizmos.DrawLine(corners[0], corners[1]);
			Gizmos.DrawLine(corners[1], corners[2]);
			Gizmos.DrawLine(corners[2], corners[3]);
			Gizmos.DrawLine(corners[3], corners[0]);
		}
	}
	
	#endregion
}
