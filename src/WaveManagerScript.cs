using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Spawns up to NumZombiesStart characters inside this volume and counts kills from references that
/// become null. It fires m_onAllZombiesDeadDelegate once per Restart, after all have spawned and
/// every reference is gone.
/// </summary>
public class WaveManagerScript : MonoBehaviour, TriggerInterface_Enable
{
	private bool IsNewGizmoVersion;

	public int NumZombiesStart;
	int m_totalNumSpawned;

	public Character.OnDestroyDelegate onDestroyCB;

	public bool DestroyZombiesWhenDisabled = true;

	[System.Serializable]
	public class TypeToSpawnInfo
	{
		public Character.ECharacterType TypeToSpawnEnum;
		public float SpawnPercent;
	}
	public TypeToSpawnInfo[] TypesToSpawn;

	public int relativeGearScore;

	public float TimeBetweenEachZombieSpawn;
	public float DelayBeforeFirstSpawn;

	public bool StartEnabled;

	public bool CharactersStayInVolume;
	public bool SpawnAggressiveZombies;
	public bool SpawnBurning;
	public float SpawnLaunchDistance;

	public int totalNumKilled { get; private set; }

	float m_timer;

	private Bounds m_spawnerBounds; //zombies will be constrained to this.

	float m_lastCheckForAllDeadTime;
	
	[HideInInspector]
	public AllZombiesDeadDelegate m_onAllZombiesDeadDelegate;
	public delegate void AllZombiesDeadDelegate();
	bool m_called_onAllZombiesDeadDelegate;

	public int ThisPercentShouldAttackAlternateTarget;
	public GameObject AlternateTarget;
	float attackAlternateTarget_CheckPercent_Timer;

	bool resetSpawnerBounds;

	/// <summary>
	/// hasBeenSet false marks a slot still waiting for OnTrickleScriptSpawned. Update never counts
	/// such a slot as a kill.
	/// </summary>
	private class ZombieRef
	{
		public bool hasBeenSet;
		public ZombieBase zombie;
		public ZombieRef() { hasBeenSet=false; }
		public ZombieRef( ZombieBase zombie ) { this.zombie = zombie; hasBeenSet=true; }
	}
	List<ZombieRef> m_zombies = new List<ZombieRef>();

	public int GetNumZombies()
	{
		return m_zombies.Count;
	}
	public ZombieBase GetZombie(int i)
	{
		return m_zombies[i].zombie;
	}

	public Renderer m_renderer { get; private set; }

	// Use this for initialization
	void Awake()
	{
		m_renderer = gameObject.GetComponentInChildren<Renderer>();
		
		if (m_renderer)
		{
			Vector3 pos = m_renderer.gameObject.transform.position;
			pos.y = m_renderer.gameObject.transform.parent.localScale.y * 0.5f;
			m_renderer.gameObject.transform.position = pos;
		}
	}

	// Use this for initialization
	void Start()
	{
		Restart();

		// A bounds center of exactly zero means "no bounds" later on, so a spawner placed at the
		// world origin spawns with the fixed square and gives no StayInBounds.
		m_spawnerBounds = new Bounds(transform.position, transform.localScale);

		if (!StartEnabled)
		{
			// Disabling here runs OnDisable, which calls Restart a second time when
			// DestroyZombiesWhenDisabled is set.
			this.enabled = false;
		}
	}

	public bool IsDoneSpawning()
	{
		return m_totalNumSpawned >= NumZombiesStart;
	}

	public bool IsDoneSpawningAndGuysAllDead()
	{
		if(m_totalNumSpawned<NumZombiesStart)
			return false;
		return totalNumKilled>=NumZombiesStart;
	}

	public int GetNumZombiesAlive()
	{
		return m_totalNumSpawned - totalNumKilled;
	}

	public int GetNumZombiesKilled()
	{
		return totalNumKilled;
	}

	public static Object PickFromAlternateTypes(Object typeToSpawn)
	{
		GameObject go = typeToSpawn as GameObject;
		if (go)
		{
			Character c = go.GetComponent<Character>();
			if (c && c.alternatePrefabs != null && c.alternatePrefabs.Length>0)
			{
				// Int Range excludes the upper bound, so roll is 0..Length. 0 keeps the base
				// prefab, and each option is equally likely: with 2 alternates, each of the 3 gets
				// 1/3.
				int roll = UnityEngine.Random.Range( 0, 1 + c.alternatePrefabs.Length );

				if (roll > 0)
				{
					return c.alternatePrefabs[roll-1];
				}
			}
		}
		return typeToSpawn;
	}

	/// <summary>
	/// Weighted pick: each option is rolled against its share of the weight still remaining, so the
	/// overall odds are proportional. Weights 50,30,20 give 0.5, then 0.5*30/50 = 0.3, and the last
	/// gets 0.2. Weights need not sum to 100. An empty array returns null.
	/// </summary>
	public static Object PickTypeToSpawn(TypeToSpawnInfo[] TypesToSpawn)
	{
		//total up the spawn percentages of all options in TypesToSpawn
		int which = -1;
		if (TypesToSpawn.Length > 0)
		{
			//just go with whatever the last one wants to spawn if nothing is chosen
			which = TypesToSpawn.Length-1;

			float totalPercentages = 0f;
			for (int i=0;i<TypesToSpawn.Length;i++)
			{
				totalPercentages += TypesToSpawn[i].SpawnPercent;
			}
			
			// The last option's remaining share is always 1, so it is the fallback and gets no
			// roll.
			for (int i=0;i<TypesToSpawn.Length-1;i++) //not the last one!
			{
				if (UnityEngine.Random.value < TypesToSpawn[i].SpawnPercent/totalPercentages)
				{//that's our choice!!!!
					which = i;
					break;
				}
				// Drops this weight so the next option's share is relative to what remains.
				totalPercentages -= TypesToSpawn[i].SpawnPercent;
			}
		}

		if (which == -1)
		{
			return null;
		}
		Character.ECharacterType typeToSpawn = TypesToSpawn[which].TypeToSpawnEnum;
		Object retVal = CharacterManagerScript.get().GetCharacterPrefab(typeToSpawn);
		if (retVal == null)
		{
			L.LogError ("No spawn type!!!  "+typeToSpawn);
			return null;
		}
		
		return PickFromAlternateTypes( retVal );
	}

	// Update is called once per frame
	void Update()
	{
		// Set by SetPosRot. It is rebuilt here from the child MeshRenderer's world bounds when one
		// exists.
		if (resetSpawnerBounds)
		{
			resetSpawnerBounds = false;
			MeshRenderer mr = (MeshRenderer)gameObject.GetComponentInChildren<MeshRenderer>();
			if (mr)
			{
				m_spawnerBounds = mr.bounds;
			}
			else
			{
				m_spawnerBounds = new Bounds(transform.position, transform.localScale);
			}
		}

		// At most one reference is removed per frame, which also avoids skipping an index after
		// RemoveAt. Several deaths in one frame are counted over the following frames.
		for (int i=0; i<m_zombies.Count; i++)
		{
			if( m_zombies[i].hasBeenSet && !m_zombies[i].zombie )
			{
				totalNumKilled++;
				m_zombies.RemoveAt(i);
				break;//to prevent two iterations overlapping from being added at once.
			}
		}

		// With NumZombiesStart at 0 this fires on the first Update.
		if(m_totalNumSpawned >= NumZombiesStart && m_zombies.Count == 0)
		{
			if( ! m_called_onAllZombiesDeadDelegate )
			{
				m_called_onAllZombiesDeadDelegate = true;
				if( m_onAllZombiesDeadDelegate != null )
				{
					m_onAllZombiesDeadDelegate();
				}
			}
		}


		if ( (m_totalNumSpawned < NumZombiesStart) )
		{
			int num = 0;
			if (TimeBetweenEachZombieSpawn > 0f)
			{//make em spawn gradually.
				m_timer += Time.deltaTime;
				if (m_timer >= TimeBetweenEachZombieSpawn)
				{
					m_timer = 0f;
					num = 1;//spawn one this frame!
				}
			}
			else
			{//make em all spawn at once!
				// A zero or negative interval spawns all remaining ones in a single frame.
				num = NumZombiesStart-m_totalNumSpawned;
			}

			for(int i=0; i<num; i++) //actually spawn
			{
				Object typeToSpawn = PickTypeToSpawn(TypesToSpawn);
				// A null pick spawns nothing and does not raise m_totalNumSpawned, so the slot is
				// tried again on a later frame.
				GameObject prefabToSpawn = (GameObject)typeToSpawn;

				Vector3 newPos = gameObject.transform.position;
				// Uniform within the bounds on x/z, with 2 units of padding clamped at 0. A scale
				// of 10 gives extents of 5 and offsets of ±3.
				if (m_spawnerBounds.center != Vector3.zero)
				{
					float SpawnPadding = 2f;
					float subX = m_spawnerBounds.extents.x - SpawnPadding;
					float subZ = m_spawnerBounds.extents.z - SpawnPadding;
					if (subX < 0f)
					{
						subX = 0f;
					}
					if (subZ < 0f)
					{
						subZ = 0f;
					}
					newPos += new Vector3( UnityEngine.Random.Range(-subX, subX), 0f, UnityEngine.Random.Range(-subZ, subZ) );
				}
				else
				{
					//relying on user accuracy here
					float dist = 3f; //max spawn distance
					dist *= 0.89445436f;
					newPos += new Vector3( UnityEngine.Random.Range(-dist, dist), 0f, UnityEngine.Random.Range(-dist, dist) );
				}

				if (prefabToSpawn)
				{
					Character c = CharacterManagerScript.get().SpawnCharacter(prefabToSpawn, newPos, Quaternion.Euler(0, UnityEngine.Random.Range(0,360), 0));
					
					ZombieBase zombie = c as ZombieBase;

					GameManagerScript.LevelParams levelParams = GameManagerScript.get().levelParams;
					if ( levelParams != null )
					{
						// Mission gear score plus this spawner's offset, e.g. 100 + (-5) = 95. It
						// is only set when level params exist.
						c.gearScore = levelParams.missionData.MissionGearScore + relativeGearScore;
					}
					//instantiate all children here so that we can manipulate them properly.
					c.OnPostInstantiate();
					m_zombies.Add( new ZombieRef(zombie) );
					if (onDestroyCB != null)
					{
						c.m_onDestroyCB += onDestroyCB;
					}
					OnPostCreateZombie( zombie );
				}
			}
		}

		UpdateAttackAlternateTarget();


	}

	public void SetPosRot(Vector3 position, Quaternion rotation)
	{
		transform.position = position;
		transform.rotation = rotation;
		// The bounds are rebuilt on the next Update, not here.
		resetSpawnerBounds = true;
	}

	/// <summary>
	/// Fills the first slot in list order whose hasBeenSet is false. An error is logged when there
	/// is none.
	/// </summary>
	void OnTrickleScriptSpawned( GameObject gameObject, System.Object userObj )
	{
		ZombieBase zombie = gameObject.GetComponent<ZombieBase>();
		if( ! zombie )
		{
			L.LogError("OnTrickleScriptSpawned's gameObject doesn't have a zombie!!");
		}

		//This spawner was delayed in order to trickle in, so it has an empty ZombieRef which needs to be filled.
		//use m_zombies[0], then off to 1, 2, 3, etc, stopping at the first one that hasn't been filled in.
		ZombieRef zRef = null;
		for( int i=0; i<m_zombies.Count; i++ )
		{
			if( ! m_zombies[i].hasBeenSet )
			{
				if( m_zombies[i].zombie )
				{
					L.LogError( "ZombieRef.zombie should be null!!!" );
				}
				zRef = m_zombies[i];
				break;
			}
		}
		if( zRef == null )
		{
			L.LogError( "OnTrickleScriptSpawned couldn't find an empty ZombieRef!!!!!!" );
		}
		zRef.zombie = zombie;
		zRef.hasBeenSet = true;

		OnPostCreateZombie( zombie );
	}
	/// <summary>
	/// Every spawn path counts toward m_totalNumSpawned here, both direct and trickled.
	/// </summary>
	void OnPostCreateZombie( ZombieBase zombie )
	{
		zombie.spawner = this;
		zombie.owner = this;
		m_totalNumSpawned++;

		if (CharactersStayInVolume && m_spawnerBounds.center != Vector3.zero)
		{
			zombie.StayInBounds = m_spawnerBounds;
		}

		if (SpawnAggressiveZombies)
		{
			zombie.BeAggressive();
		}

		if (SpawnBurning)
		{
			zombie.SetBurning(true);
		}

		if (SpawnLaunchDistance>0f)
		{
			zombie.Run=true;
			zombie.isLaunching=true;
		}
	}

	/// <summary>
	/// Rechecked at a random interval of 1–2 s. At 30 percent with 10 alive and 1 already on the
	/// target, desired is 3 and needed is 2, capped by the idle count.
	/// </summary>
	void UpdateAttackAlternateTarget()
	{//attack an alternate target some percent, rechecking that percent constantly

		if (ThisPercentShouldAttackAlternateTarget <= 0) return;
		if (!AlternateTarget) return;

		attackAlternateTarget_CheckPercent_Timer -= Time.deltaTime;

		if (attackAlternateTarget_CheckPercent_Timer > 0f) return;
		attackAlternateTarget_CheckPercent_Timer = UnityEngine.Random.Range(1f,2f);


		float percent = Mathf.Clamp01(ThisPercentShouldAttackAlternateTarget/100f);

		int totalNumAlive = 0;
		int countOwningRightVolume = 0;
		List<ZombieBase> idleZombies = new List<ZombieBase>();

		//iterate through our list
		for (int i=0;i<m_zombies.Count;i++)
		{
			ZombieBase z = m_zombies[i].zombie;
			if (!z) continue;
			totalNumAlive++;

			if (z.Target == AlternateTarget)
			{
				countOwningRightVolume ++;
			}
			else if (!z.Target || z.Target == GameManagerScript.get().player) //don't take from someone if the player has aggro'd on them
			{
				if (z.CanAttackTarget(AlternateTarget)) //only attack if you're allowed to (defenders with alt target)
				{
					idleZombies.Add(z);
				}
			}
		}
		
		if (totalNumAlive == 0) return;


		//see how many of us need to be over there
		int numDesired = (int)(percent * totalNumAlive);
		int numNeeded = numDesired - countOwningRightVolume;


		//can't take more than we actually have
		numNeeded = Mathf.Clamp( numNeeded, 0, idleZombies.Count );


		//set 'em up the bomb!

		for (int i=0;i<numNeeded;i++)
		{
			ZombieBase zb = idleZombies[i];
			GameObject target = AlternateTarget; //default - no zones

			// Picks the nearest child that has an AttackableObject. Distances are squared, so the
			// cap of 1000000 ignores children 1000 or more units away. Without such a child the
			// root is used.
			int numChildren = AlternateTarget.transform.GetChildCount();
			if (numChildren > 0)
			{
				float potentialDistance = 1000000f; //max distance - should be big enough for any level
				GameObject closestChild = null;
				for (int ii=0; ii<numChildren; ii++)
				{
					GameObject child = AlternateTarget.transform.GetChild(ii).gameObject;
					AttackableObject obj = child.GetComponent<AttackableObject>();
					if (obj) //if this object is one that can be ownable
					{
						float dist = (child.transform.position - zb.transform.position).sqrMagnitude;
						if (dist < potentialDistance)
						{
							potentialDistance = dist;
							closestChild = child;
						}
					}
				}

				if (closestChild)
				{	//we successfully found a zone...
					target = closestChild;
				}
			}

			//set the target!
			idleZombies[i].Target = target;
		}

		//done!  that was fun
	}

	public void Restart()
	{
		Restart(true, false);
	}
	public void Restart(bool killOwnedZombies, bool alsoEnable)
	{
		Restart (killOwnedZombies, alsoEnable, -1, -1f, null);
	}
	/// <summary>
	/// numToSpawn of 0 or less, a negative timeBetweenSpawns, or null typesToSpawn keeps the
	/// current setting.
	/// </summary>
	public void Restart(bool killOwnedZombies, bool alsoEnable, int numToSpawn, float timeBetweenSpawns, TypeToSpawnInfo[] typesToSpawn)
	{
		m_totalNumSpawned = 0;
		totalNumKilled = 0;
		m_timer = DelayBeforeFirstSpawn;

		if (numToSpawn > 0)
		{
			NumZombiesStart = numToSpawn;
		}
		if (timeBetweenSpawns >= 0f)
		{
			TimeBetweenEachZombieSpawn = timeBetweenSpawns;
		}
		if (typesToSpawn != null)
		{
			TypesToSpawn = typesToSpawn;
		}
		
		m_called_onAllZombiesDeadDelegate = false;


		//kill/kick the previous zombies since we're starting fresh
		if (killOwnedZombies && m_zombies != null)
		{
			foreach (ZombieRef zRef in m_zombies)
			{
				ZombieBase zombie = zRef.zombie;
				if (zombie && zombie.spawnerCanDeleteUs)
				{
					if (zombie.IsVisible())
					{
						if (EnemyTrickleScript.get())
						{
							EnemyTrickleScript.get().AdoptZombie(zombie.gameObject);
						}
					}
					else
					{
						zombie.DestroyCharacter();
					}
				}
			}
		}

		//this is where we can NEW our list of sentries.
		m_zombies = new List<ZombieRef>();

		//cancel in case we're trickling
		if (EnemyTrickleScript.get())
		{
			EnemyTrickleScript.get().CancelSpawnExtra(this);
		}

		if( alsoEnable )
		{
			this.enabled = true;
		}
	}

	/// <summary>
	/// if we're enabled, spawn some guys immediately
	/// if we're disabled, flip us on and just spawn that many.
	/// </summary>
	/// <param name="num">Number of guys to add.</param>
	public void AddGuysToSpawn( int num )
	{
		// When disabled, num becomes the new total and old zombies stay alive. When enabled, num
		// is added to the target.
		if( ! enabled )
		{
			Restart( false, true, num, -1f, null );
		}
		else
		{
			NumZombiesStart += num;
		}
	}

	/// <summary>
	/// The list is not cleared, so destroyed ones are counted as kills by later Updates, one per
	/// frame.
	/// </summary>
	public void DestroyExistingZombies(bool killNaturally)
	{
		if (m_zombies != null)
		{
			foreach (ZombieRef zRef in m_zombies)
			{
				ZombieBase zombie = zRef.zombie;
				if (zombie)
				{
					if (killNaturally)
					{
						zombie.Splatter_DropNothing();
					}
					else
					{
						zombie.DestroyCharacter();
					}
				}
			}
		}
		
		//cancel in case we're trickling
		if (EnemyTrickleScript.get())
		{
			EnemyTrickleScript.get().CancelSpawnExtra(this);
		}
	}

	void OnDisable()
	{
		if(DestroyZombiesWhenDisabled)
			Restart();
	}

	public void OnTriggerEnable(bool enable)
	{
		if (enable)
		{
			Restart(false, true);
		}
		else
		{
			this.enabled = false;
		}
	}

	void OnDrawGizmos()
	{
		GenUtil.Gizmo_DrawVolume( false, this.transform, new Color(1,0.4f,0.4f, 0.25f) );
	}
	void OnDrawGizmosSelected()
	{
		GenUtil.Gizmo_DrawVolume( true, this.transform, new Color(1,0.5f,0.5f, 0.3f) );
	}

	/// <summary>
	/// Keeps hasBeenSet, so the next Update counts an inactive character as killed and removes it.
	/// </summary>
	public void OnCharacterGoInactive( Character ch )
	{
		for( int i=0; i<m_zombies.Count; i++ )
		{
			if( m_zombies[i].zombie == ch )
			{
				m_zombies[i].zombie = null;
				break;
			}
		}
	}
}
