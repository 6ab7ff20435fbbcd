/*
 * Spawns each listed prefab at its location's position once its delay has passed since startTime,
 * then disables the component when every entry is done. startTime is set in Start and reset when a
 * trigger enables the component. A disabling trigger destroys each spawned instance.
 */
using UnityEngine;
using System;

[Serializable]
public class ScriptedPrefab
{
	public UnityEngine.Object			prefab;
	public GameObject					location;
	public float						timeDelay;

	/// <summary>
	/// These fields are runtime state only and are never saved. They record whether the entry has
	/// spawned and what it created.
	/// </summary>
	[NonSerialized] 
	public bool							done;
	[NonSerialized]
	public UnityEngine.Object			created;
}

public class ScriptedPrefabList : ListInterface, TriggerInterface_Enable
{
	public ScriptedPrefab[]				list;

	private float						startTime;
	
	// Properties ---------------------------
	
	#region Properties
	
	override public object[] ListAccess { get { return list; } set {list = (ScriptedPrefab[])value;}}
	
	#endregion
	
	// InterfaceImplementations -------------
	#region TriggerInterface_Enable implementation
	public void OnTriggerEnable( bool enable )
	{
		if (enable)
		{
			enabled = true;
			// Restarts the delay clock. The done flags are not cleared, so entries that already
			// spawned stay done.
			startTime = Time.time;
		}
		else
		{
			// Only destroys the created instances. The component stays enabled and the done flags
			// stay set.
			foreach (ScriptedPrefab scriptedPrefab in list)
			{	
				if (scriptedPrefab.created != null)
				{
					Destroy (scriptedPrefab.created);
				}
			}
		}
	}
	#endregion

	// General ------------------------------
	
	#region General
	
	private void Start()
	{
		startTime = Time.time;
	}
	
	private void Update()
	{
		bool	done = true;

		foreach (ScriptedPrefab scriptedPrefab in list)
		{	
			if (!scriptedPrefab.done)
			{
				// For example, timeDelay 2 spawns on the first frame at least 2 seconds after
				// startTime.
				if (scriptedPrefab.timeDelay <= (Time.time - startTime))
				{
					scriptedPrefab.done = true;
					scriptedPrefab.created = (UnityEngine.Object) Instantiate (scriptedPrefab.prefab, scriptedPrefab.location.transform.position, Quaternion.identity);
				}
				else
				{
					done = false;
				}
			}
		}

		// Disabling stops Update until OnTriggerEnable(true) sets enabled again.
		if (done)
		{
			enabled = false;
		}
	}
	
	#endregion
	
}
