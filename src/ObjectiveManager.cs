/*
 * Runs a level's objectives one after another. Awake registers the static instance, and Init
 * collects child objects, replacing each ObjectiveRandom child with a random subset of its
 * Objective children and deactivating them. Run starts a coroutine that sorts the objectives by
 * name, picks the starting index and activates the first one. SetNextObjective and SetObjective
 * end the current objective, which starts the level exit when it is the last one, and then
 * activate the next. Subclasses can override the virtual hooks; a debug option spawns pinatas.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Objectives/ObjectiveManager")]
public class ObjectiveManager : MonoBehaviour
{
	private static ObjectiveManager s_this;

	/// <summary>
	/// Read only on the desktop system type, with negative values raised to 0.
	/// </summary>
	public int startObjectiveIndex;
	/// <summary>
	/// Can reach Count after the last objective; SetupCurrentObjective then leaves currentObjective
	/// unchanged.
	/// </summary>
	private int currentObjectiveIndex;

	private List<Objective> orderedObjectives = new List<Objective>();
	private Objective currentObjective;

	private bool calledObjectiveManagerStart;

	/// <summary>
	/// Debug toggle whose change callback spawns pinatas near the car.
	/// </summary>
	private static DebugOptionBool s_dropPinatas = new DebugOptionBool("Pickups/Drop all", false, OnChangeDebugDropPinatas, false, null, "drop");

	public bool loseMissionOnTimeOut = true;

	public List<Objective> Objectives
	{
		get
		{
			return orderedObjectives;
		}
	}

	/// <summary>
	/// Returns the instance set in Awake, or null after it is destroyed.
	/// </summary>
	public static ObjectiveManager get()
	{
		return s_this;
	}

	public static void SetNext()
	{
		get().SetNextObjective();
	}

	public Objective GetCurrent()
	{
		return currentObjective;
	}

	public bool IsOnLastObjective()
	{
		// With an empty list this is false, since index 0 never equals -1.
		return currentObjectiveIndex == orderedObjectives.Count - 1;
	}

	public bool IsOnLastObjective_NotCountingLoot()
	{
		if (IsOnLastObjective())
		{
			return true;
		}
		// Also true when the final objective is an Objective_Loot and the current one is just
		// before it: with five objectives and a loot objective last, index 3 counts.
		if (orderedObjectives.Count >= 2)
		{
			if (orderedObjectives[orderedObjectives.Count - 1] is Objective_Loot && currentObjectiveIndex == orderedObjectives.Count - 2)
			{
				return true;
			}
		}
		return false;
	}

	public int GetCurrentObjectiveIndex()
	{
		return currentObjectiveIndex;
	}

	public virtual GameObject GetCurrentGoal()
	{
		Objective objective = GetCurrent();
		return (!(objective != null)) ? null : objective.goal;
	}

	/// <summary>
	/// On desktop only, skips objectives flagged skipThisObjective; it can return Count if all
	/// remaining objectives are flagged. On other platforms the index is returned unchanged.
	/// </summary>
	private int SkipDisabledObjectiveIndices(int nextObjectiveIndex)
	{
		if (GenUtil.GetGenericSystemType() == GenUtil.EGenericType.DESKTOP_COMPUTER)
		{
			while (nextObjectiveIndex < orderedObjectives.Count && orderedObjectives[nextObjectiveIndex].skipThisObjective)
			{
				nextObjectiveIndex++;
			}
		}
		return nextObjectiveIndex;
	}

	public void SetNextObjective()
	{
		// Does nothing until an objective has been set up.
		if (currentObjective != null)
		{
			SetObjective(SkipDisabledObjectiveIndices(currentObjectiveIndex + 1));
		}
	}

	public void SetObjective(int index)
	{
		// The manager's end hook, which may start the level exit, runs before the objective's own
		// ObjectiveEnd, and deactivation comes before the new index is set up.
		ObjectiveEnd(currentObjectiveIndex, currentObjective);
		currentObjective.ObjectiveEnd();
		SetObjectiveActive(currentObjective, false);
		currentObjectiveIndex = index;
		SetupCurrentObjective();
	}

	public virtual void ObjectiveManagerPreStart()
	{
	}

	public virtual void ObjectiveManagerStart()
	{
	}

	public virtual void ObjectiveStart(int index, Objective objective)
	{
	}

	public static void KillAndDisableEverything()
	{
		// Turns off the trickle spawner and the group spawners, then kills every live non-soldier
		// character with float.MaxValue damage. Destroy callbacks, death drops and combos are
		// switched off first. Null or destroyed entries are skipped.
		EnemyTrickleScript.get().enabled = false;
		GroupSpawnerBase.DisableAll();
		List<Character> characters = CharacterManagerScript.get().getCharacters();
		for (int i = 0; i < characters.Count; i++)
		{
			Character character = characters[i];
			if (!character)
			{
				continue;
			}
			if (character is CharacterSoldier)
			{
				continue;
			}
			character.DoOnDestroyCallBacks = false;
			character.DropStuffOnDeath = false;
			character.AllowCombos = false;
			character.TakeDamage(float.MaxValue);
		}
	}

	public virtual void ObjectiveEnd(int index, Objective objective)
	{
		// The default ends the level successfully when the ending objective is the last one;
		// overrides replace this behavior.
		if (IsOnLastObjective())
		{
			StartLevelExit(true);
		}
	}

	public float GetPercentDone()
	{
		// Past objectives count their full weight, the current one counts its weight times its
		// clamped percent, and later ones count nothing. Weights 1, 2, 1 with index 1 at 50% give
		// (1 + 1) / 4 × 100 = 50.
		float doneWeight = 0f;
		float totalWeight = 0f;
		for (int i = 0; i < orderedObjectives.Count; i++)
		{
			float percentDone_Weight = orderedObjectives[i].GetPercentDone_Weight();
			if (i < currentObjectiveIndex)
			{
				doneWeight += percentDone_Weight;
			}
			else if (i == currentObjectiveIndex)
			{
				doneWeight += percentDone_Weight * Mathf.Clamp01(orderedObjectives[i].GetPercentDone());
			}
			totalWeight += percentDone_Weight;
		}
		return doneWeight / totalWeight * 100f;
	}

	private void SetupCurrentObjective()
	{
		// An index past the end leaves the previous objective as current.
		if (currentObjectiveIndex >= orderedObjectives.Count)
		{
			return;
		}
		currentObjective = orderedObjectives[currentObjectiveIndex];
		if (currentObjective)
		{
			SetObjectiveActive(currentObjective, true);
			L.Log("Current Objective is " + currentObjective.name);
			// ObjectiveManagerStart fires once, before the first objective's hooks; the subclass
			// ObjectiveStart hook runs before the objective's own ObjectiveStart.
			if (!calledObjectiveManagerStart)
			{
				calledObjectiveManagerStart = true;
				ObjectiveManagerStart();
			}
			ObjectiveStart(currentObjectiveIndex, currentObjective);
			currentObjective.ObjectiveStart();
		}
	}

	private static int CompareObjectivesAlphabetically(Objective a, Objective b)
	{
		// Names from random picks end in "_000", "_001" and so on, so picked objectives sort
		// together and in pick order after their group prefix.
		return a.name.CompareTo(b.name);
	}

	public void Awake()
	{
		s_this = this;
		Init();
	}

	private void OnDestroy()
	{
		s_this = null;
	}

	protected void Init()
	{
		// Takes a snapshot of the children first, because the loop below reparents objects and
		// changes the list.
		List<GameObject> list = new List<GameObject>();
		for (int i = 0; i < base.transform.GetChildCount(); i++)
		{
			list.Add(base.transform.GetChild(i).gameObject);
		}
		for (int j = 0; j < list.Count; j++)
		{
			ObjectiveRandom component = list[j].GetComponent<ObjectiveRandom>();
			if (!component)
			{
				continue;
			}
			List<GameObject> candidates = new List<GameObject>();
			for (int k = 0; k < component.gameObject.transform.GetChildCount(); k++)
			{
				GameObject gameObject = component.gameObject.transform.GetChild(k).gameObject;
				if (gameObject.GetComponent<Objective>())
				{
					candidates.Add(gameObject);
				}
			}
			List<GameObject> picked = new List<GameObject>();
			// Picks numToPick distinct candidates without replacement, or fewer if there are not
			// enough.
			for (int l = 0; l < component.numToPick && candidates.Count > 0; l++)
			{
				int index = UnityEngine.Random.Range(0, candidates.Count);
				picked.Add(candidates[index]);
				candidates.RemoveAt(index);
			}
			for (int m = 0; m < picked.Count; m++)
			{
				// Picked objectives move up to the ObjectiveRandom's parent and are renamed with
				// three-digit suffixes.
				picked[m].transform.parent = component.gameObject.transform.parent;
				picked[m].name = component.gameObject.name + "_" + string.Format("{0:D3}", m);
				list.Add(picked[m]);
			}
			// Removing the entry shifts the next one into index j, so j-- makes the loop visit it.
			// Destroy takes effect at the end of the frame.
			list.Remove(component.gameObject);
			j--;
			UnityEngine.Object.Destroy(component.gameObject);
		}
		// Every remaining entry gets an Objective, added if missing, is appended in list order and
		// starts inactive.
		for (int n = 0; n != list.Count; n++)
		{
			GameObject objectiveObject = list[n];
			Objective objective = objectiveObject.GetComponent<Objective>();
			if (objective == null)
			{
				objective = objectiveObject.AddComponent<Objective>();
			}
			orderedObjectives.Add(objective);
			objectiveObject.SetActiveRecursively(false);
		}
	}

	private void Start()
	{
	}

	public void Run(float delayedStart)
	{
		StartCoroutine(RunDelayed(delayedStart));
	}

	private System.Collections.IEnumerator RunDelayed(float delayedStart)
	{
		// A delay of zero or less starts in the same frame.
		if (delayedStart > 0f)
		{
			yield return new WaitForSeconds(delayedStart);
		}
		ObjectiveManagerPreStart();
		for (int i = 0; i != base.transform.GetChildCount(); i++)
		{
			GameObject objectiveObj = base.transform.GetChild(i).gameObject;
			Objective objective = objectiveObj.GetComponent<Objective>();
			if (objective == null)
			{
				objective = objectiveObj.AddComponent<Objective>();
			}
			objectiveObj.SetActiveRecursively(false);
		}
		// Sorting by name makes the run order independent of hierarchy order.
		orderedObjectives.Sort(CompareObjectivesAlphabetically);
		if (GenUtil.GetGenericSystemType() == GenUtil.EGenericType.DESKTOP_COMPUTER)
		{
			// On other platforms the index keeps its current value, which is 0 unless it was
			// already changed.
			currentObjectiveIndex = Mathf.Max(startObjectiveIndex, 0);
		}
		currentObjectiveIndex = SkipDisabledObjectiveIndices(currentObjectiveIndex);
		SetupCurrentObjective();
		// Adds a WaypointManager to this object if none exists.
		if (WaypointManager.get() == null)
		{
			base.gameObject.AddComponent<WaypointManager>();
		}
	}

	public void OnRevive()
	{
		// Forwards a revive to the current objective, if there is one.
		if (GetCurrent())
		{
			GetCurrent().OnRevive();
		}
	}

	public static void StartLevelExit(bool success)
	{
		KillAndDisableEverything();
		// The mission is recorded as beaten before the exit sequence, and player control is turned
		// off.
		Profile.BeatMission(GameManagerScript.get().levelParams.missionData.name);
		Commands.Player_EnableControl(false);
		CameraBehavior.Init init = new CameraBehavior.Init();
		GameObject player = GameManagerScript.get().player;
		init.target = player;
		init.rotation = player.transform.rotation;
		// The camera orbits the player after a 2-second transition. The minimum distance is the
		// car length plus 0.25 m, so a 4 m car gives 4.25.
		init.transitionTime = 2f;
		CameraOrbit cameraOrbit = CameraBase.SwitchToCamera<CameraOrbit>(init);
		float widthMeters;
		float lengthMeters;
		GameManagerScript.get().carControl.GetCollisionDims(out widthMeters, out lengthMeters);
		cameraOrbit.MinDist = lengthMeters + 0.25f;
		GameManagerScript.get().carControl.DoDelayedLevelExit(success, MissionManagerScript.EFinishReason.NONE);
	}

	private void SetObjectiveActive(Objective objective, bool active)
	{
		objective.gameObject.active = active;
		List<GameObject> children = GenUtil.getChildren(objective.gameObject);
		foreach (GameObject item in children)
		{
			bool applyToChild = true;
			// When deactivating, children flagged persisteAfterObjectiveDeactivate or listed in
			// persistentObjects keep their current state; when activating, every child is switched
			// on.
			if (!active)
			{
				ObjectiveGOBInfo component = item.GetComponent<ObjectiveGOBInfo>();
				if (component && component.persisteAfterObjectiveDeactivate)
				{
					applyToChild = false;
				}
				if (applyToChild && objective.persistentObjects != null)
				{
					GameObject[] persistentObjects = objective.persistentObjects;
					foreach (GameObject x in persistentObjects)
					{
						if (x == item)
						{
							applyToChild = false;
							break;
						}
					}
				}
			}
			if (applyToChild)
			{
				item.active = active;
			}
		}
	}

	private static void OnChangeDebugDropPinatas(bool value, DebugOptionBool debugOption)
	{
		s_dropPinatas.Get();
		CarControl carControl = CarControl.get();
		if (carControl == null)
		{
			return;
		}
		// Spawn points are 1.5 m above the car.
		Vector3 position = carControl.transform.position;
		position.y += 1.5f;
		if (s_this == null)
		{
			return;
		}
		int rowIndex = 0;
		// FindObjectsOfTypeAll also finds inactive objects and assets. Each pinata that has a loot
		// table and was not debug-dropped is copied in a row to the car's right every 5 m: the
		// third copy lands 15 m out.
		UnityEngine.Object[] array = Resources.FindObjectsOfTypeAll(typeof(PinataScript));
		foreach (UnityEngine.Object @object in array)
		{
			PinataScript pinataScript = @object as PinataScript;
			if (!pinataScript.debugDropped && pinataScript.lootTableArray.Length > 0)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(pinataScript.gameObject, position + carControl.transform.right * (5f + rowIndex * 5f), Quaternion.identity) as GameObject;
				gameObject.GetComponent<PinataScript>().debugDropped = true;
				rowIndex++;
			}
		}
		rowIndex = 0;
		// Each loot objective then triggers a pinata in a row ahead of the car, also 5 m apart,
		// with autoSmash off.
		foreach (Objective orderedObjective in s_this.orderedObjectives)
		{
			Objective_Loot objective_Loot = orderedObjective as Objective_Loot;
			if (objective_Loot != null)
			{
				PinataScript pinataScript2 = objective_Loot.TriggerPinata(position + carControl.transform.forward * (5f + rowIndex * 5f), null);
				pinataScript2.autoSmash = false;
				pinataScript2.debugDropped = true;
				rowIndex++;
			}
		}
	}
}
