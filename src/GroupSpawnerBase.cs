using UnityEngine;
using System.Collections;


/// <summary>
/// Spawns `number` zombies of `type` when first seen by the main camera. When out of view it saves
/// and destroys them. Later it brings back only the ones that were alive.
/// </summary>
public abstract class GroupSpawnerBase : MonoBehaviour
{
	public static DebugOptionBool		s_disableGroupSpawner		= new DebugOptionBool("Enemy/Disable Group Spawner", false, null, false, null, "group", new Color(1,0,1,1));

	public static void DisableAll()
	{
		GameObject[] gobs = GameObject.FindGameObjectsWithTag("Spawner");
		foreach( GameObject gob in gobs )
		{
			if( gob.GetComponent<GroupSpawnerBase>() )
			{
				// Deactivating the object triggers OnDisable, which hands off any live characters.
				gob.active = false;
			}
		}
	}


	protected const float DRIFT_TIME = 10; // seconds
	public int relativeLevel = 0; 	// zero is mission gear score level of zombie

	/// <summary>
	/// This is a struct: its methods mutate a copy unless reached through a ref or an array
	/// element.
	/// </summary>
	protected struct ZombieData
	{
		public Character character;
		public bool spawned;
		public float saveHealth;
		public Vector3 savePosition;
		public float saveTime;
		public bool saveBurning;

		public void StoreHealth()
		{
			saveHealth = character.Health;
		}

		public void StoreData()
		{
			saveHealth = character.Health;
			savePosition = character.lastPosition;
			savePosition.y = 0;
			ZombieBase zmb = character as ZombieBase;
			if (zmb != null)
			{
				saveBurning = zmb.isBurning();
			}
			saveTime = Time.time;
		}

		public void SetHealth()
		{
			character.Health = saveHealth;
		}
	};

	public abstract Vector3 PickRandomSpawnPosition();
	public abstract Vector3 CalculateResurrectPosition(float saveTime, Vector3 savePosition);
    public bool persistAfterObjectiveDeactivate = false;
	public abstract void OnSpawn(Character zombie);
	public Character.ECharacterType type = Character.ECharacterType.Walker;
	public int number = 5;
	private bool isActive = false;
	private ZombieData[] zombies;

	// called once on awake
	protected void Awake()
	{
        if( persistAfterObjectiveDeactivate ) 
        {
            ObjectiveGOBInfo ogi = gameObject.GetComponent<ObjectiveGOBInfo>();
            if( ! ogi ) 
            {
                ogi = gameObject.AddComponent<ObjectiveGOBInfo>();
            }
            ogi.persisteAfterObjectiveDeactivate = true;
        }

		gameObject.tag = "Spawner";
	}

	// Called the first time zombies are created
	// And then subsequently when zombies recently battled come back
	private void SpawnZombie(ref ZombieData data, bool firstTime)
	{
		// Type None spawns nothing, and an occupied slot is never spawned twice.
		if(type == Character.ECharacterType.None) return;
		if(data.character != null) return;

		Vector3 pos = firstTime ? PickRandomSpawnPosition() : CalculateResurrectPosition(data.saveTime, data.savePosition);

		Quaternion rot = Quaternion.identity;
		// Faces the car on the horizontal plane. With no car the rotation stays identity.
		if(CarControl.get())
		{
			Vector3 dirToFace = CarControl.get().transform.position - transform.position;
			dirToFace.y = 0;
			rot = Quaternion.LookRotation(dirToFace);
		}		

		Character c = CharacterManagerScript.get().SpawnCharacter(type, pos, rot);
		c.owner = this;
		c.gearScore = ZombieGearScore;
		OnSpawn(c);
		c.OnPostInstantiate();
		data.character = c;
		data.spawned = true;

		// A first spawn records the fresh health. A restore overwrites it with the saved health
		// and burning state.
		if (firstTime)
		{
			data.StoreHealth();
		}
		else
		{
			data.SetHealth();
			ZombieBase zmb = data.character as ZombieBase;
			if (zmb != null)
			{
				zmb.SetBurning(data.saveBurning);
			}
		}
	}

	int ZombieGearScore
	{
		get 
		{
			// For example, mission gear score 20 with relativeLevel -2 gives 18. It is 0 when
			// there are no level params.
			GameManagerScript.LevelParams lvlDef = GameManagerScript.get().levelParams;
            if( lvlDef != null ) 
			    return lvlDef.missionData.MissionGearScore + relativeLevel;
            else
                return 0;
		}
	}

	// called every time we leave visibility of the camera
	private void DestroyZombie(ref ZombieData data)
	{
		// StoreData reads from the character, so it must run before the destroy.
		data.StoreData();
		Character c = data.character;
		data.character.owner = null;
		data.character = null;
		data.spawned = false;
		c.DestroyCharacter(false);
	}

    /// <summary>
    /// Clears only the character, leaving `spawned` set, so the next sweep records this slot as
    /// dead.
    /// </summary>
    public void OnCharacterGoInactive( Character ch )
    {
        for(int i=0; i != number; i++)
        {
			if( zombies[i].character == ch ) 
			{
				zombies[i].character = null;
				break;
			}
        }
    }

	// called the first time we hit visibility of the camera
	private void SpawnAllZombies()
	{
		// A null array marks the first spawn. Later calls restore only slots with saveHealth > 0,
		// so dead zombies stay dead.
		bool firstTime = false;
		if (zombies == null)
		{
			firstTime = true;
			zombies = new ZombieData[number];
		}

		for(int i=0; i != number; i++)
		{
			if(firstTime || zombies[i].saveHealth > 0)
			{
				SpawnZombie(ref zombies[i], firstTime);
			}
		}
	}

	// called every time we leave camera visibility
	private void DestroyAllZombies()
	{
		if (zombies == null)
		{
			return;
		}

		for (int i = 0; i != number; i++)
		{
			if (zombies[i].character != null)
			{
				DestroyZombie(ref zombies[i]);
			}
			else if (zombies[i].spawned)	// we must have died while fighting
			{
				zombies[i].saveHealth = 0;
				zombies[i].spawned = false;
			}
		}
	}

    // called when camera sees us and we MIGHT destroy all zombies
    // but not if they are fighting the player
    bool TryToDestroyAllZombies()
    {
		if (zombies == null)
		{
			return true;
		}
		int numStillInBattle = 0;

		for (int i = 0; i != number; i++)
		{
			if (zombies[i].character != null)
			{
				// don't destroy if the zombie is visible
				if(!zombies[i].character.IsVisible() && zombies[i].character.ConstantDamageTimeLeft() > 2.0f)
				{
					DestroyZombie(ref zombies[i]);
				}
				else
				{
					numStillInBattle ++;
				}
			}
			else if (zombies[i].spawned)	// we must have died while fighting, but since we really need to keep him alive, we'll leave it at zero health when he dies			
			{
				zombies[i].saveHealth = 0;
				zombies[i].spawned = false;
			}
		}

		return numStillInBattle == 0;
    }

	private Objective GetParentObjective()
	{
		for (Transform t = gameObject.transform.parent; t != null; t = t.transform.parent)
		{
			Objective o = t.GetComponent<Objective>();
			if (o != null) return o;
		}
		return null;
	}

	void OnBecameVisible()
	{
		if(s_disableGroupSpawner) 
			return;

		if (isActive) return;
		isActive = true;

        // Am I in an active objective
		Objective o = GetParentObjective();
		if (o != null)
		{
			float t = o.TimeFromStart;
			// Nothing spawns on the objective's first frame, but isActive is already set. Spawning
			// waits until the spawner becomes invisible and visible again.
			if (t <= Time.deltaTime )	// if we are the first run, we haven't been spawned by the trickle yet
				return;
		}

		// NEVER respawn on cameras that aren't the main one,
		// we'll leave them in their dead state, allowing
		// us to respawn on the RIGHT camera
		if(Camera.current == Camera.main)
		{
			SpawnAllZombies();
		}
	}

	void OnBecameInvisible()
	{
		if(!isActive)
			return;

        // In these cases isActive stays true and the zombies are left in place.
        if( GameManagerScript.AreWeGuardingOnDestroy() || !GameManagerScript.get().gameCamera || !GameManagerScript.get().gameCamera.gameObject.active )
            return;

		isActive = false;
		// Coroutines cannot be started on an inactive object.
		if (gameObject.active)
			StartCoroutine(EventuallyDestroyAllZombies());
	}

	private IEnumerator EventuallyDestroyAllZombies()
	{
		// Retries every 0.1 s until every zombie is gone, or stops if the spawner becomes visible
		// again.
		do
		{
			yield return new WaitForSeconds(0.1f);
			if(isActive) break;
		}	while( ! TryToDestroyAllZombies() );
	}

	void OnDisable()
	{
		if (zombies == null)
		{
			return;
		}

		// Zombies still in battle go to EnemyTrickleScript when it exists and are flagged
		// noRecycle. Their slot is zeroed so they are never restored here. The copy is written
		// back at the end.
		TryToDestroyAllZombies();
		for (int i = 0; i != zombies.Length; i++)
		{
			ZombieData data = zombies[i];
			if (data.character != null)
			{
				if (EnemyTrickleScript.get())
				{
					EnemyTrickleScript.get().AdoptZombie(data.character.gameObject);
				}
				data.character.noRecycle = true;
				data.character = null;
				data.saveHealth = 0;
				zombies[i] = data;
			}
		}
	}

	public Color GetTypeDebugColour()
	{
		switch (type)
		{
			default:
				return Color.clear;
			case Character.ECharacterType.Walker:
				return Color.blue;
			case Character.ECharacterType.Crawler:
				return Color.yellow;
			case Character.ECharacterType.Chucker:
				return new Color(1, 0.5f, 0, 1);
			case Character.ECharacterType.Runner:
				return Color.magenta;
			case Character.ECharacterType.Goober:
				return Color.cyan;
			case Character.ECharacterType.Fatty:
				return Color.white;
			case Character.ECharacterType.Behemoth:
				return Color.red;
		}
	}
	private const float debugLevelVisualRange = 4.0f;
	public Color GetLevelDebugColour()
	{
		if (relativeLevel > 0)
		{
			// For example, level 2 gives (1, 0.5, 0.5). At 4 or more it is pure red. Negative
			// levels fade toward green the same way.
			float cr = Mathf.Max(0,1-((float)relativeLevel / debugLevelVisualRange));
			return new Color(1, cr, cr, 1);
		}
		else if (relativeLevel < 0)
		{
			float cb = Mathf.Max(0,1+((float)relativeLevel / debugLevelVisualRange));
			return new Color(cb, 1, cb, 1);
		}
		else
		{
			return Color.white;
		}
	}
}
