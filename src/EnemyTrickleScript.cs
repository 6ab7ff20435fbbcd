/*
 * Keeps a capped population of enemies trickling in around the player's car. Each Update checks
 * timers and the cap, then spawns either anywhere around a slow car or at the top or bottom screen
 * edge for a moving one, always just outside the view. Spawned enemies go into an owned list that
 * a round-robin scan walks one entry per frame to find the one farthest outside the view, which
 * the next spawn reuses or replaces once the cap is reached. Batches queued by SpawnExtra spawn
 * ahead of the normal type choice. Spawning stays off after Start until Set turns it on.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyTrickleScript : MonoBehaviour {
  /// <summary>
  /// Single instance set by Awake and cleared by OnDestroy; get returns it, so it is null before
  /// Awake or after destruction.
  /// </summary>
  static EnemyTrickleScript s_this = null;
	public static DebugOptionBool s_disableTrickle = new DebugOptionBool("Enemy/Disable Trickle Spawner", false, null, false, null, "trick", Color.magenta);
  /// <summary>
  /// OnDisableAllSpawning copies this option's value to the trickle and group spawner options.
  /// </summary>
  public static DebugOptionBool s_disableSpawners = new DebugOptionBool("Enemy/Disable All Spawning", false, OnDisableAllSpawning, false, null, "spawn", Color.magenta);

  public const float MAX_CONSTANT_DAMAGE_TIME = 2.0f;
  private bool m_enabled = true;
  /// <summary>
  /// Reads and writes only m_enabled; Update checks it and returns early, so the component keeps
  /// updating while spawning is off.
  /// </summary>
  public bool enabled {
    get { return m_enabled; }
    set { m_enabled = value; }
  }

  /// <summary>
  /// Counts down in Update; spawning is blocked while it is above zero.
  /// </summary>
  private float m_disableTimeLeft = 0;
  public void SetDisabledForTime(float time) {
    m_disableTimeLeft = time;
  }

  /// <summary>
  /// Stays Infinity unless set; once set, it counts down in Update and spawning stops when it
  /// reaches zero.
  /// </summary>
  private float m_enableTimeLeft = Mathf.Infinity;
  public void SetDisabledAfterTime(float time) {
    m_enableTimeLeft = time;
  }

  /// <summary>
  /// When set, the population cap counts only enemies in ownedZombies instead of every character
  /// the manager holds.
  /// </summary>
  private bool ignoreOtherSpawners = false;

  public int maxExisting = 2;
  public float repeatTime = 3.0f;
  public float repeatTimeMax = -1;
  public float enemyRadius = 1.0f;
  public float enemyCollisionRadius = 0.5f;
  public float extraOffScreenDistance = 0.0f;
  public float carSpeedThreshold = 10000.0f;
  /// <summary>
  /// An enemy within this distance beyond the view edge is not picked for recycling, and a picked
  /// one is dropped when it comes back within it.
  /// </summary>
  public float destroyDistance = 5.0f;
  public float minStationarySpawnDistance = 10.0f;
  public float carSpeedSpawnDirectionThreshold = 1.0f;
  public float stationarySpawnDirectionBias = 0.5f;  // 0 = 50% toward cam
                                                     // 1.0 = 100% toward cam
  public int clumpMaxNum = 10;
  public float clumpRadius = 2.0f;

  [System.NonSerialized]
  public int gearScore = -1;

  public Settings lastSettings { get; private set; }

  [SerializeField]
  WaveManagerScript.TypeToSpawnInfo[] typesToSpawn;

  public static EnemyTrickleScript get() {
    return s_this;
  }
  
  /// <summary>
  /// Takes ownership of an enemy spawned elsewhere.
  /// </summary>
  public void AdoptZombie(GameObject zombie) {
    AddZombieToOwnedList(zombie);
    zombie.GetComponent<ZombieBase>().owner = this;
  }
  
  /// <summary>
  /// Also clears it as the recycle pick so a later spawn cannot move it.
  /// </summary>
  public void OrphanZombie(GameObject zombie) {
    ownedZombies.Remove(zombie);
    if (mostOffScreenZombie == zombie) mostOffScreenZombie = null;
    zombie.GetComponent<ZombieBase>().owner = null;
  }

  public delegate void OnExtraSpawned(GameObject zombie, object reference);

  /// <summary>
  /// Queues a batch of num enemies; batches spawn in order, the front one supplying the types (when
  /// not null), whether spawned enemies join the owned list, and a callback per spawned enemy.
  /// </summary>
  public void SpawnExtra(int num,
                         bool registerInList,
                         OnExtraSpawned onSpawned,
                         WaveManagerScript.TypeToSpawnInfo[] types,
                         object reference) {
    ExtraSet e = null;
    e = new ExtraSet();
    e.num = num;
    e.register = registerInList;
    e.onSpawned = onSpawned;
    e.types = types;
    e.reference = reference;
    extrasToSpawn.Add(e);
  }

  /// <summary>
  /// Drops every queued batch with this reference, walking backward so removals do not skip
  /// entries.
  /// </summary>
  public void CancelSpawnExtra(object reference) {
    for (int i = extrasToSpawn.Count - 1; i >= 0; i--) {
      if (extrasToSpawn[i].reference == reference)
        extrasToSpawn.RemoveAt(i);
    }
  }

  static void OnDisableAllSpawning(bool b, DebugOptionBool o) {
    s_disableTrickle.Set(b);
    GroupSpawnerBase.s_disableGroupSpawner.Set(b);
  }

  private class ExtraSet {
    public int num;
    public bool register;
    public OnExtraSpawned onSpawned;
    public WaveManagerScript.TypeToSpawnInfo[] types;
    public object reference;
  }

  private List<ExtraSet> extrasToSpawn = new List<ExtraSet>();
  
  private List<GameObject> ownedZombies = new List<GameObject>();
  
  /// <summary>
  /// Cached per frame: Update clears it and GetFrustumPlanes rebuilds it on first use.
  /// </summary>
  private Plane[] frustumPlanes;
  
  /// <summary>
  /// Enemy that the next spawn reuses or destroys; only chosen while the population is at or above
  /// maxExisting.
  /// </summary>
  private GameObject mostOffScreenZombie;
  private float mostOffScreenZombieDistance;
  /// <summary>
  /// Index of the owned entry the round-robin scan examines next.
  /// </summary>
  private int nextZombieToCheck = 0;

  /// <summary>
  /// Enemies placed in the current clump; zero means no clump is open.
  /// </summary>
  private int clumpNum = 0;
  private Vector3 clumpCenter;
  private bool clumpForward;  // clump forward or backward when moving?

  /// <summary>
  /// Returns null when there is no main camera.
  /// </summary>
  public Plane[] GetFrustumPlanes() {
    if (frustumPlanes == null && Camera.main)
      frustumPlanes = GeometryUtility.CalculateFrustumPlanes(Camera.main.GetComponent<Camera>());

    return frustumPlanes;
  }

  // Monkeys get destroyed when the level ends after our OnDestroy, so prevent unnecessary destruction
  [HideInInspector]
  public bool areWeQuitting = false;
  void OnApplicationQuit() {
    if (s_this)
      s_this.areWeQuitting = true;
  }

  /// <summary>
  /// Destroys every live owned enemy, walking backward because DestroyZombie removes entries from
  /// the same list; skipped on quit.
  /// </summary>
  void OnDisable() {
    if (areWeQuitting)
      return;
    for (int i=ownedZombies.Count-1; i>=0; i--) {
      GameObject zombie = ownedZombies[i];
      if (!zombie)
        continue;

      DestroyZombie(zombie);
    }
    ownedZombies.Clear();
  }

  private float nextRepeatTime;
  /// <summary>
  /// Picks the delay before the next spawn: random in [repeatTime, repeatTimeMax) when the maximum
  /// is larger, e.g. between 1 and 3, otherwise fixed at repeatTime, as with the default maximum of
  /// -1.
  /// </summary>
  void SetNextRepeatTime() {
    if (repeatTime < repeatTimeMax) {
      nextRepeatTime = UnityEngine.Random.Range(repeatTime, repeatTimeMax);
    }
    else {
      nextRepeatTime = repeatTime;
    }
  }

  void Awake() {
    s_this = this;
	}

  void OnDestroy() {
    s_this = null;
  }

  void Start () {
    lastSpawnTime = Time.time;

    // Spawning stays off until Set enables it.
    enabled = false;

    SetNextRepeatTime();
  }
  
  /// <summary>
  /// Ignores duplicates and reuses the first slot whose enemy was destroyed before appending.
  /// </summary>
  void AddZombieToOwnedList(GameObject zombie) {
    if (ownedZombies.Contains(zombie))
      return;

    for (int i=0; i!=ownedZombies.Count; ++i) {
      if (ownedZombies[i] == null) {
        ownedZombies[i] = zombie;
        return;
      }
    }
    ownedZombies.Add(zombie);
  }
  
  bool SpawnZombie(Vector3 position, Vector3 fwdDirection) {
    // The front queued batch, if any, overrides the types to pick from.
    ExtraSet extras = (extrasToSpawn.Count > 0) ? extrasToSpawn[0] : null;
    WaveManagerScript.TypeToSpawnInfo[] effectiveTypes = typesToSpawn;
    if (extras != null && extras.types != null)
      effectiveTypes = extras.types;
    GameObject prefab = (GameObject)WaveManagerScript.PickTypeToSpawn(effectiveTypes);
    
    bool insureType = false;
    // When the picked type is the insured type, nothing spawns while the player is within the set
    // distance of the car's spawn location; returning false leaves the spawn timer unchanged so
    // Update retries.
    if (insureSpawnPctOfThisType == prefab.GetComponent<Character>().GetCharacterType()) {
      insureType = true;
      if (dontSpawnInsureTypeWithinThisDistOfStartPos > 0 &&
          (GameManagerScript.get().player.transform.position - GameManagerScript.get().carControl.spawnLocation).magnitude < dontSpawnInsureTypeWithinThisDistOfStartPos) {
        return false;
      }
    }

    GameObject newZombie = mostOffScreenZombie;
    ZombieBase newZombieBase = null;
    
    bool isNewlyInstantiated = false;
    // Recycling needs a candidate, a type that is not insured and the default type list, compared
    // by reference; a recycled enemy keeps its own type, not the picked prefab.
    if (!insureType && newZombie != null && effectiveTypes == typesToSpawn) {
      newZombie.transform.position = position;
      newZombie.transform.rotation = Quaternion.LookRotation(fwdDirection);
      mostOffScreenZombie = null;
      newZombieBase = newZombie.GetComponent<ZombieBase>();
      newZombieBase.OnTrickleRecycled();
    } else {
      Character newZombieCharacter = CharacterManagerScript.get().SpawnCharacter(prefab, position, Quaternion.LookRotation(fwdDirection));
      newZombie = newZombieCharacter.gameObject;
      isNewlyInstantiated = true;

      // A new enemy replaces the candidate, which is destroyed so the count stays the same.
      if (mostOffScreenZombie) {
        DestroyZombie(mostOffScreenZombie);
        mostOffScreenZombie = null;
      }
      newZombieBase = newZombieCharacter as ZombieBase;
    }
    
    if (gearScore >= 0) {
      newZombieBase.gearScore = gearScore;
    } else {
      newZombieBase.gearScore = GameManagerScript.get().levelParams.missionData.MissionGearScore;
    }

    if (isNewlyInstantiated)
      newZombieBase.OnPostInstantiate();

    // Checked before the batch count drops, so the enemy that finishes a batch still follows that
    // batch's register flag.
    if (extrasToSpawn.Count == 0 || extrasToSpawn[0].register)
      AddZombieToOwnedList(newZombie);

    if (extras != null) {
      extras.num--;
      if (extras.onSpawned != null)
        extras.onSpawned.Invoke(newZombie, extras.reference);
      // The batch leaves the queue when its count reaches zero.
      if (extras.num == 0)
        extrasToSpawn.RemoveAt(0);
    }

    newZombieBase.owner = this;
    return true;
  }
  
  /// <summary>
  /// Measures how far an enemy is outside the view: a ray from the car toward the enemy meets the
  /// nearest of the first four frustum planes, the sides of the view. For an enemy 30 away whose
  /// ray crosses a side at 20, with enemyRadius 1 and no extra distance, the result is 11. With no
  /// car or planes it is 0, and when no side plane is hit the result is negative infinity.
  /// </summary>
  float GetDistanceFromFrustum(GameObject zombie) {
    if (CarControl.get() == null)
      return 0;

    Vector3 origin = CarControl.get().transform.position;
    Vector3 delta = zombie.transform.position - origin;
    float deltaDist = delta.magnitude;

    Ray r = new Ray(origin, delta / deltaDist);

    Plane[] planes = GetFrustumPlanes();
    if (planes == null)
      return 0;

    float intersect = Mathf.Infinity;

    for (int i=0; i<4; i++) {
      float hit;
      if (planes[i].Raycast(r, out hit) && intersect > hit) {
        intersect = hit;
      }
    }
    return deltaDist - intersect + (enemyRadius + extraOffScreenDistance);
  }
  
  /// <summary>
  /// Removes the enemy from the owned list before destroying its character.
  /// </summary>
  void DestroyZombie(GameObject zombie) {
    ownedZombies.Remove(zombie);
    zombie.GetComponent<Character>().DestroyCharacter(false);
  }
  
  /// <summary>
  /// Forgets a character that went inactive without destroying it.
  /// </summary>
  public void OnCharacterGoInactive(Character ch) {
    ownedZombies.Remove(ch.gameObject);
    if (mostOffScreenZombie == ch.gameObject)
      mostOffScreenZombie = null;
  }
  
  /// <summary>
  /// Removes destroyed entries at idx until a live one or the end of the list is found, so the
  /// result is live or null.
  /// </summary>
  GameObject GetOwnedZombie(int idx) {
    if (idx >= ownedZombies.Count)
      return null;
    
    while (ownedZombies[idx] == null) {
      ownedZombies.RemoveAt(idx);
      if (idx == ownedZombies.Count)
        return null;
    }
    return ownedZombies[idx];
  }
  
  /// <summary>
  /// Counts only live entries; destroyed ones compare equal to null.
  /// </summary>
  int GetNumOwnedZombies() {
    int count = 0;
    foreach (GameObject x in ownedZombies)
      if (x != null)
        ++count;
    return count;
  }

  /// <summary>
  /// Clears the candidate while the population is below the cap, since new enemies are spawned
  /// then.
  /// </summary>
  void UpdateMostOffScreenZombie(int worldTotal) {
    if (worldTotal < maxExisting) {
      mostOffScreenZombie = null;
      return;
    }
    
    if (mostOffScreenZombie != null) {
      mostOffScreenZombieDistance = GetDistanceFromFrustum(mostOffScreenZombie);

      if (mostOffScreenZombieDistance <= destroyDistance)
        // If the most-offscreen zombie comes back onscreen, destroy
        // reference, so that we don't recycle zombies that are on screen
        mostOffScreenZombie = null;
    }
    
    // Each call checks one owned enemy, wrapping to the start when past the end.
    GameObject next = GetOwnedZombie(nextZombieToCheck);
    if (next == null) {
      // reset if we've iterated through all the zombies
      nextZombieToCheck = 0;
      // then iterate from the beginning
      next = GetOwnedZombie(nextZombieToCheck);
      if (next == null)
        // We have no zombies
        return;
    }

    ++nextZombieToCheck;

    float dist = GetDistanceFromFrustum(next);
    // Too close to the view to recycle.
    if (dist <= destroyDistance || dist <= minStationarySpawnDistance)
      return;
    if (mostOffScreenZombie == null ||
        mostOffScreenZombieDistance < dist) {
      // Also requires its constant damage time left to exceed MAX_CONSTANT_DAMAGE_TIME; enemies
      // marked noRecycle are destroyed rather than picked.
      if (next.GetComponent<Character>().ConstantDamageTimeLeft() > MAX_CONSTANT_DAMAGE_TIME) {
        // The new next zombie is further off-screen, so use it
        if (next.GetComponent<Character>().noRecycle) {
          DestroyZombie(next);
        } else {
          mostOffScreenZombie = next;
          mostOffScreenZombieDistance = dist;
        }
      }
    }
  }
  
  /// <summary>
  /// A car slower than carSpeedSpawnDirectionThreshold (compared squared) spawns around the player;
  /// faster ones spawn ahead, or behind when the raw forward input is negative.
  /// </summary>
  bool tryToSpawnZombie() {
    if (typesToSpawn.Length == 0) return false;

    CarControl carControl = CarControl.get();
    if (carControl != null) {  // sometimes objectives will request that we spawn enemies before the level is fully set up
      if (carControl.rigidbody.velocity.sqrMagnitude < carSpeedSpawnDirectionThreshold*carSpeedSpawnDirectionThreshold) {
        return tryToSpawnZombieAroundUs();
      } else {
        return tryToSpawnZombieAhead(carControl.currentForwardInputRaw >= 0);
      }
    }
    return false;
  }

  /// <summary>
  /// Casts a sphere of enemyCollisionRadius from just above the ground, on the default layer, along
  /// direction for the spawn distance; any hit cancels. Otherwise spawns at ground height facing
  /// back toward the player.
  /// </summary>
  bool SpawnIfDryAndReachable(Vector3 playerPosition, Vector3 direction,
                              float spawnDistance) {
    const int kDefaultLayer = 0;
    int CanSeeLayerMask = 1 << kDefaultLayer;
    Vector3 rayStart = playerPosition;
    rayStart.y = enemyCollisionRadius + 0.1f;
    Ray ray = new Ray(rayStart, direction);
    if (Physics.SphereCast(ray, enemyCollisionRadius, spawnDistance,
                           CanSeeLayerMask)) {
      return false;
    }
    Vector3 spawnPosition = playerPosition + direction*spawnDistance;
    spawnPosition.y = 0;
    return SpawnZombie(spawnPosition, -direction);
  }

  bool tryToSpawnZombieAroundUs() {
    clumpNum = 0;
    GameManagerScript gm = GameManagerScript.get();
    if (!gm) {
      return false;
    }

    if (gm.player == null) {
      return false;
    }

    Vector3 playerPosition = gm.player.transform.position;
    playerPosition.y = 0;

    // A random point in the unit circle plus the player's forward scaled by
    // stationarySpawnDirectionBias gives the direction.
    Vector2 r = UnityEngine.Random.insideUnitCircle;
    Vector3 spawnDir = new Vector3(r.x, 0, r.y) +
        gm.player.transform.forward*stationarySpawnDirectionBias;
    spawnDir = spawnDir.normalized;

    Ray ray = new Ray(playerPosition, spawnDir);
    Plane[] planes = GetFrustumPlanes();
    if (planes == null)
      return false;

    // Find the distance from the player to the edges of the view
    float intersect = Mathf.Infinity;
    for (int i=0; i<4; i++) {
      float hit;
      if (planes[i].Raycast(ray, out hit) && intersect > hit) {
        intersect = hit;
      }
    }
    if (intersect == Mathf.Infinity)
      return false;

    // Just past the view edge, but never nearer than minStationarySpawnDistance: an edge at 8 with
    // enemyRadius 1 gives 9, raised to the default 10.
    float spawnDistance =
        Mathf.Max(intersect + enemyRadius + extraOffScreenDistance,
                  minStationarySpawnDistance);

    return SpawnIfDryAndReachable(playerPosition, ray.direction, spawnDistance);
  }

  /// <summary>
  /// The current clump is reused only for the same direction of travel and while it holds from 1 to
  /// clumpMaxNum - 1 enemies.
  /// </summary>
  bool MaybeUseCurrentClump(bool forward) {
    if (clumpForward != forward)
      return false;

    return clumpNum > 0 && clumpNum < clumpMaxNum;
  }

  bool tryToSpawnZombieAhead(bool forward) {
    if (Camera.main == null)
      return false;
    
    // A random pixel along the top edge when moving forward or the bottom edge otherwise.
    float xPixelsToTest = Camera.main.pixelWidth*UnityEngine.Random.value;
    float yPixelsToTest = forward ? Camera.main.pixelHeight : 0;

    var useClump = false;
    if (MaybeUseCurrentClump(forward)) {
      // Within a clump, a random point within clumpRadius of its center supplies the pixel column
      // if it lies on screen.
      var circ_offset = clumpRadius*UnityEngine.Random.insideUnitCircle;
      var offset = new Vector3(circ_offset[0], 0, circ_offset[1]);
      var testPosition = clumpCenter + offset;
      var screenPos = Camera.main.WorldToScreenPoint(testPosition);
      if (screenPos[0] >= 0 && screenPos[0] < Camera.main.pixelWidth) {
        xPixelsToTest = screenPos[0];
        useClump = true;
      }
    }

    // Raycast onto horizontal plane
    Ray worldRay = Camera.main.ScreenPointToRay(
        new Vector3(xPixelsToTest, yPixelsToTest, 0));
    Plane ground = new Plane(Vector3.up, 0);
    
    float hit;
    if (!ground.Raycast(worldRay, out hit))
      return false;

    Vector3 spawnPosition = worldRay.GetPoint(hit);

    if (useClump) {
      Vector3 clumpDelta = spawnPosition - clumpCenter;
      // The clumped point must land within twice clumpRadius of the center: squared distances are
      // compared, so with radius 2 the limit is 16, i.e. 4 units.
      if (clumpDelta.sqrMagnitude > clumpRadius*clumpRadius*4) {
        clumpNum = 0;
        return false;
      }
    }

    GameManagerScript gm = GameManagerScript.get();
    if (!gm) {
      clumpNum = 0;
      return false;
    }
    Vector3 playerPosition = gm.player.transform.position;

    Vector3 delta = (spawnPosition - playerPosition);
    delta.y = 0;
    float spawnDistance = delta.magnitude;
    delta /= spawnDistance;
    // Spawns enemyRadius beyond the projected point.
    spawnDistance += enemyRadius;
    // Don't run zombies into walls

    if (SpawnIfDryAndReachable(playerPosition, delta, spawnDistance)) {
      // Success grows the clump or opens a new one centered on this point; any failure closes the
      // clump.
      if (useClump) {
        ++clumpNum;
      } else {
        clumpNum = 1;
        clumpCenter = spawnPosition;
        clumpForward = forward;
      }
      return true;
    } else {
      clumpNum = 0;
      return false;
    }
  }
  
  void Update () {
    // Clears the cached planes so this frame's camera is used.
    frustumPlanes = null;
    if (CharacterManagerScript.get() == null || CharacterManagerScript.get().getCharacters() == null) {
      return;
    }
    int worldTotal = ignoreOtherSpawners ? GetNumOwnedZombies() : CharacterManagerScript.get().getCharacters().Count;

    UpdateMostOffScreenZombie(worldTotal);

    // The no-spawn zone expires once its time runs out.
    if (noSpawnZone != null) {
      if ((noSpawnZone.time -= Time.deltaTime) <= 0)
        noSpawnZone = null;
    }    

    m_disableTimeLeft = Mathf.Max(m_disableTimeLeft - Time.deltaTime, 0);
    if (m_enableTimeLeft != Mathf.Infinity) {
      m_enableTimeLeft = Mathf.Max(m_enableTimeLeft - Time.deltaTime, 0);
    }

    if (!m_enabled || s_disableTrickle || m_disableTimeLeft > 0 || m_enableTimeLeft == 0) return;

    // Spawns after the delay only while below the cap, with a batch queued, or with a recycle
    // candidate; a failed try keeps lastSpawnTime so the next frame tries again.
    if (lastSpawnTime < Time.time - nextRepeatTime &&
        (worldTotal < maxExisting || extrasToSpawn.Count > 0 || mostOffScreenZombie != null)) {
      CarControl carControl = CarControl.get();
      if (carControl != null) {
        // Compared squared, so nothing spawns while the car is at or above carSpeedThreshold or
        // inside the no-spawn zone.
        if (carControl.rigidbody.velocity.sqrMagnitude >= carSpeedThreshold*carSpeedThreshold)
          return;  // don't enqueue new zombies if we're flying along
        if (noSpawnZone != null && (carControl.transform.position-noSpawnZone.position).magnitude < noSpawnZone.radius)
          return;
      }
      if (tryToSpawnZombie()) {
        lastSpawnTime = Time.time;
        
        SetNextRepeatTime();
      }
      
    }
	}

  public static void SetFromSettings(Settings settings) {
    get().Set(settings);
  }
  /// <summary>
  /// Applies settings and turns spawning on, restarting both timers from the settings.
  /// </summary>
  public void Set(Settings settings) {
    maxExisting = settings.maxExisting;
    repeatTime = settings.repeatTime;
    repeatTimeMax = settings.repeatTimeMax;
    SetNextRepeatTime();
    gearScore = settings.gearScore;

    // Percentages are written into the matching entries of typesToSpawn; types absent from that
    // array are ignored, and only the first entry of a type changes.
    WaveManagerScript.TypeToSpawnInfo[] types = EnemyTrickleScript.get().typesToSpawn;
    TricklePct[] typesPercent = {
      new TricklePct {
        zombieType = Character.ECharacterType.Walker,
        percent = settings.ZombieWalkerPercent
      },
      new TricklePct {
        zombieType = Character.ECharacterType.Crawler,
        percent = settings.ZombieCrawlerPercent
      },
      new TricklePct {
        zombieType = Character.ECharacterType.Chucker,
        percent = settings.ZombieChuckerPercent
      },
      new TricklePct {
        zombieType = Character.ECharacterType.Runner,
        percent = settings.ZombieRunnerPercent
      },
      new TricklePct {
        zombieType = Character.ECharacterType.Goober,
        percent = settings.ZombieGooberPercent
      },
      new TricklePct {
        zombieType = Character.ECharacterType.Fatty,
        percent = settings.ZombieFattyPercent
      },
    };
    for (int i = 0; i < typesPercent.Length; i++) {
      TricklePct tp = typesPercent[i];
      for (int j = 0; j < types.Length; j++) {
        if (types[j].TypeToSpawnEnum == tp.zombieType) {
          types[j].SpawnPercent = tp.percent;
          break;
        }
      }
    }
    clumpMaxNum = settings.clumpMaxNum;
    clumpRadius = settings.clumpRadius;
    minStationarySpawnDistance = settings.minSpawnDistance;
    enabled = true;
    SetDisabledForTime(settings.disableTime);
    SetDisabledAfterTime(settings.disableAfter);
    ignoreOtherSpawners = settings.ignoreOtherSpawners;
    lastSettings = settings;

  }

  /// <summary>
  /// Builds settings by evaluating each tunable at f; fields not set here, such as gearScore and
  /// the clump values, keep their Settings defaults, and maxExisting is truncated to an int.
  /// </summary>
  public static void SetFromSettings(SettingsTunable tunableSettings, float f) {
    Settings settings = new EnemyTrickleScript.Settings();
    settings.maxExisting = (int)tunableSettings.maxExisting.Evaluate(f);
    settings.repeatTime = tunableSettings.repeatTime.Evaluate(f);
    settings.repeatTimeMax = tunableSettings.repeatTimeMax.Evaluate(f);
    settings.ZombieWalkerPercent =
        tunableSettings.ZombieWalkerPercent.Evaluate(f);
    settings.ZombieCrawlerPercent = 
        tunableSettings.ZombieCrawlerPercent.Evaluate(f);
    settings.ZombieChuckerPercent =
        tunableSettings.ZombieChuckerPercent.Evaluate(f);
    settings.ZombieRunnerPercent =
        tunableSettings.ZombieRunnerPercent.Evaluate(f);
    settings.ZombieGooberPercent =
        tunableSettings.ZombieGooberPercent.Evaluate(f);
    settings.ZombieFattyPercent =
        tunableSettings.ZombieFattyPercent.Evaluate(f);
    SetFromSettings(settings);
  }
  
  /// <summary>
  /// Maps the mission's enemy level into 0 to 1 between the game's minimum and maximum, or uses 0
  /// without level params, and applies the default tunables at that point.
  /// </summary>
  public void BackToDefaultSettings() {
    L.Log("Trickle:BackToDefaultSettings");
    float f = 0;
    if (GameManagerScript.get().levelParams != null) {
      float enemyLevel = GameManagerScript.get().levelParams.missionData.GetMissionGearScoreAsLevel();
      f = MathUtil.ClampScale(enemyLevel,
                              GameData.GenericGameData.enemyLevelMin,
                              GameData.GenericGameData.enemyLevelMax,
                              0, 1);
    }
    L.Assert(f >= 0 && f <= 1,
             "enemyLevel in MissionData is not within valid range!");
    SetFromSettings(GameData.GenericGameData.trickleSpawnDefaultSettings, f);
  }

  public void SetTypeSpawnPercent(Character.ECharacterType type, float pct)
  {
    if (typesToSpawn == null)
      return;

    foreach (WaveManagerScript.TypeToSpawnInfo info in typesToSpawn)
    {
      if (info.TypeToSpawnEnum == type)
      {
        info.SpawnPercent = pct;
        break;
      }
    }
  }

  /// <summary>
  /// Area around a position where spawning is blocked while the car is inside, for time seconds.
  /// </summary>
  public class NoSpawnZone {
    public Vector3 position;
    public float radius;
    public float time;
  }

  NoSpawnZone noSpawnZone = null;
  /// <summary>
  /// Replaces any earlier zone.
  /// </summary>
  public void SetNoSpawnZone(Vector3 position, float radius, float time) {
    noSpawnZone = new NoSpawnZone();
    noSpawnZone.position = position;
    noSpawnZone.radius = radius;
    noSpawnZone.time = time;
  }

  float lastSpawnTime;

  /// <summary>
  /// Enemy type that SpawnZombie checks against the start-distance rule below.
  /// </summary>
  public Character.ECharacterType insureSpawnPctOfThisType;
  public float dontSpawnInsureTypeWithinThisDistOfStartPos;
  
  [System.Serializable]
	public class Settings {
    public float disableTime;
    public bool ignoreOtherSpawners = false;

    // These are optional. If given these override the default settings
    // for this level. 
    public int gearScore = -1;
    public const int NumZombieTypes = 6;

    public int maxExisting = 8;
    public float repeatTime = 1.0f;
    public float repeatTimeMax = -1;
    public float ZombieWalkerPercent = 80f; 
    public float ZombieCrawlerPercent = 5f; 
    public float ZombieChuckerPercent = 5f; 
    public float ZombieRunnerPercent = 5f; 
    public float ZombieGooberPercent = 5f; 
    public float ZombieFattyPercent = 5f; 

    public float disableAfter = Mathf.Infinity;

    public int clumpMaxNum = 10;
    public float clumpRadius = 2.0f;

    public float minSpawnDistance = 10.0f;
  }
  
  // These settings are tunable from the tunable config file.
  [System.Serializable]
  public class SettingsTunable {
    public Tunable maxExisting = new Tunable(8, 40);
    public Tunable repeatTime = new Tunable(1.0f, 0.1f);
    public Tunable repeatTimeMax = new Tunable(-1, -1);
    public Tunable ZombieWalkerPercent = new Tunable(80f, 20f);
    public Tunable ZombieCrawlerPercent = new Tunable(20f, 20f);
    public Tunable ZombieChuckerPercent = new Tunable(20f, 20f);
    public Tunable ZombieRunnerPercent = new Tunable(20f, 20f);
    public Tunable ZombieGooberPercent = new Tunable(20f, 20f);
    public Tunable ZombieFattyPercent = new Tunable(20f, 20f);    
  }

  private struct TricklePct {
    public Character.ECharacterType zombieType;
    public float percent;
  };
}
