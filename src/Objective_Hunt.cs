/*
 * Hunt objective: one target zombie at a time is spawned off screen in a distance ring around the
 * car and made to roam between random nav nodes. ObjectiveStart registers OnZombieDeath for every
 * destroyed zombie, caches the car's navigator and spawns the first target. Update keeps the
 * target roaming while unseen and switches it to a faster flee-from-player behaviour while
 * visible. Each kill of the current target counts toward numToHunt: earlier kills spawn a
 * replacement and add time, and the last one starts the success timer. ObjectiveEnd unregisters
 * the callback and stops navigation.
 */
using UnityEngine;

[AddComponentMenu ("Objectives/Objective_Hunt")]
public class Objective_Hunt : Objective {
  /// <summary>
  /// Targets killed so far; reset in ObjectiveStart and used for progress.
  /// </summary>
  int numCaught = 0;
  public Character.ECharacterType typeToHunt = Character.ECharacterType.Fatty;
  public int numToHunt = 3;
  public int additionalTime = 60;
  public float minSpawnDistance = 200.0f;
  public float maxSpawnDistance = 400.0f;
  public string onPartDoneMessage;
  public string onSuccessMessage;
  /// <summary>
  /// Added to the mission gear score for each spawned target, e.g. 50 + (-5) gives 45.
  /// </summary>
  public int huntZombieRelativeGearScore;
  public string countBasedGoalText = "Num Hunted:";
  public bool collectTargets;

  private Navigator navigator;
  private Character zombie;
  private BehNavigate navBehavior;
  /// <summary>
  /// Speeds saved when the target starts fleeing and restored when it returns to navigating.
  /// </summary>
  private float originalWalkSpeed;
  private float originalTurnSpeed;

  public Objective_Hunt() {
  }

  void Awake() {
    // Awake sees the serialized numToHunt, so the default 3 gives weight 30.
    weight = (float)numToHunt * 10.0f;
  }

  /// <summary>
  /// Collects every nav node whose distance from the car lies between minSpawnDistance and
  /// maxSpawnDistance, comparing squared values (defaults 200 to 400 give 40000 to 160000), and
  /// returns one at random. When no node qualifies, Random.Range(0, 0) returns 0 and the unfilled
  /// first slot yields null, which callers check for.
  /// </summary>
  NavNode PickRandomNavNode() {
    NavNode[] nodes = new NavNode[navigator.GetNumNodes()];
    int numNodesFound = 0;
    Vector3 carPos = GameManagerScript.get().carControl.transform.position;
    for(int i = 0; i != navigator.GetNumNodes(); ++i) {
      NavNode node = navigator.GetNode(i);
      float sqrDist = (node.transform.position - carPos).sqrMagnitude;
      if(sqrDist >= minSpawnDistance * minSpawnDistance &&
        sqrDist <= maxSpawnDistance * maxSpawnDistance) {
        nodes[numNodesFound] = node;
        ++numNodesFound;
      }
    }
    // The integer Random.Range excludes its maximum, so only filled slots can be picked.
    return nodes[Random.Range(0, numNodesFound)];
  }

  /// <summary>
  /// Sends the target's navigation behaviour to a fresh ring node; does nothing if either is
  /// missing.
  /// </summary>
  void SetNewGoal() {
    NavNode node = PickRandomNavNode();
    if(navBehavior != null && node != null) {
      navBehavior.SetGoalPosition(node.transform.position);
    }
  }

  /// <summary>
  /// Resolves the prefab for typeToHunt through the character manager and lets the wave manager
  /// pick an alternate for it; the Random type yields null.
  /// </summary>
  GameObject PickZombieType() {
    if (typeToHunt != Character.ECharacterType.Random) {
      GameObject prefab = CharacterManagerScript.get().GetCharacterPrefab(typeToHunt);
      return WaveManagerScript.PickFromAlternateTypes(prefab) as GameObject;
    }
    return null;
  }

  /// <summary>
  /// Called for every destroyed zombie, so all but the current target are ignored.
  /// </summary>
  void OnZombieDeath(Character character) {
    if(character != zombie) {
      // Not our objective.
      return;
    }
    Commands.CountBasedGoal_Increment();

    ++numCaught;
    // On the last catch the success timer starts and navigation stops; earlier catches spawn the
    // next target, show the optional message and add additionalTime seconds to the timer.
    if(numCaught == numToHunt) {
      StartSuccessTimer();

      // Trigger the zombie pop up for the final kill if the player didn't fail
      // since the car might still be moving, anyway
      if (!CarControl.get().HasFailed()) {
        ZombieBase zombieBase = character as ZombieBase;
        if (zombieBase && zombieBase.SpawnedJibEffect) {
          CameraHeroMgr.get().DoCameraHero(zombieBase.SpawnedJibEffect, CameraHeroMgr.EType.SPLAT, 1.0f);
        }
      }

      Commands.Navigate_Stop();
    }
    else {
      SpawnRandomTarget();
      if(onPartDoneMessage != null && onPartDoneMessage.Length > 0) {
        Commands.MessageBox(onPartDoneMessage, 4.0f);
      }
      Commands.Timer_Add(additionalTime);
    }
  }

  /// <summary>
  /// Tries up to 100 ring nodes, placing the prefab's bounds at each node's x and z with y 0 and
  /// testing them against the trickle spawner's camera frustum planes; the first box outside the
  /// view wins. Bounds is a struct, so moving its centre leaves the prefab untouched. If every try
  /// is visible or no ring node exists, any ring node is taken even if on screen, and false is
  /// returned only when that also fails.
  /// </summary>
  bool GetOffscreenPosition(Bounds bounds, out Vector3 result) {
    Plane[] frustumPlanes = EnemyTrickleScript.get().GetFrustumPlanes();
    result = Vector3.zero;
    bool bOffscreenFound = true;
    const int maxAttemptsToFindOffsceenPos = 100;
    int numAttemptsRemaining = maxAttemptsToFindOffsceenPos;
    while (numAttemptsRemaining > 0) {
      NavNode node = PickRandomNavNode();
      if (node == null) {
        bOffscreenFound = false;
        break;
      }
      Vector3 spawnPt = node.transform.position;
      // Spawn points should be at the "cell" level, which is 0 y-position.
      bounds.center = new Vector3(spawnPt.x, 0.0f, spawnPt.z);
      bool bIsVisible = GeometryUtility.TestPlanesAABB(frustumPlanes, bounds);
      if (!bIsVisible) {
        // This point is off screen, so use it.
        bOffscreenFound = true;
        break;
      }
      --numAttemptsRemaining;
      if (numAttemptsRemaining <= 0) {
        bOffscreenFound = false;
        break;
      }
    }

    if (bOffscreenFound) {
      // The chosen point keeps y at 0, while the fallback path keeps the node's own height.
      Vector3 pt = bounds.center;
      pt.y = 0.0f;
      result = pt;
    }
    else {
      Debug.Log("Unable to locate a valid spawn point using the view frusum; falling back on a random nav node.");
      NavNode node = PickRandomNavNode();
      if (node != null) {
        result = node.transform.position;
        bOffscreenFound = true;
      }
    }

    return bOffscreenFound;
  }

  /// <summary>
  /// Spawns the target at an off-screen point and configures it before OnPostInstantiate runs;
  /// afterwards it is put into navigation toward a ring node, aimed at the player and marked for
  /// the heat indicator.
  /// </summary>
  void SpawnRandomTarget()
  {
    Vector3 spawnPt = Vector3.zero;
    GameObject zombiePrefab = PickZombieType();
    // Find a valid spawn point...
    if (!GetOffscreenPosition(zombiePrefab.collider.bounds, out spawnPt)) {
      Debug.LogWarning("Unable to locate a valid random spawn target!");
      return; // No valid position found.
    }

    zombie = CharacterManagerScript.get().SpawnCharacter(zombiePrefab, spawnPt, Quaternion.identity);
    // goal is the inherited target object that the heat indicator navigates to.
    goal = zombie.gameObject;
    zombie.playerExplodeCanJibMe = false; 
    zombie.gearScore = GameManagerScript.get().levelParams.missionData.MissionGearScore + huntZombieRelativeGearScore;
    if (collectTargets)
      zombie.SetIsCollected(true);
    zombie.OnPostInstantiate();

    // Kept so Update can tell the navigating state from the fleeing one.
    navBehavior = zombie.m_behManager.SwitchToBehavior<BehNavigate>();
    SetNewGoal();
    zombie.Target = GameManagerScript.get().player;
    Commands.Navigate_NavToGameObjectUsingHeatIndicator(goal);
  }

  /// <summary>
  /// The navigator must be cached before SpawnRandomTarget, because node picking reads it.
  /// </summary>
  public override void ObjectiveStart()
  {
    Commands.SetOnAnyZombieDestroyedCallBack(OnZombieDeath);
    if (startCountBasedGoalOnEnter)
      Commands.CountBasedGoal_Start(countBasedGoalText, numToHunt);
    // Reset so a restarted objective counts from zero.
    numCaught = 0;
    CarControl car = GameManagerScript.get().carControl;
    navigator = car.gameObject.GetComponent<NavTracker>().navigator;
    SpawnRandomTarget();
    base.ObjectiveStart();

    EnemyTrickleScript.get().SetTypeSpawnPercent(typeToHunt, 0);
  }

  /// <summary>
  /// A non-null navBehavior means the target is roaming unseen: a new node is picked when it
  /// arrives, and once visible it switches to walking away from its target with short wander
  /// intervals, WalkSpeed 8 and four times its turn speed. While fleeing, it returns to navigation
  /// with its saved speeds as soon as it is no longer visible.
  /// </summary>
  public void Update() {
    if(zombie && !zombie.IsDestroyed()) {
      if(navBehavior != null) {
        if(navBehavior.isDone()) {
          SetNewGoal();
        }

        if(zombie.IsVisible()) {
          BehWalkToTargetWithWander fleeBehavior = zombie.m_behManager.SwitchToBehavior<BehWalkToTargetWithWander>();
          fleeBehavior.walkAwayFromTarget = true;
          fleeBehavior.wander_timeBeforeDirChange = 0.7f;
          fleeBehavior.wanderTimeMin = 0.5f;
          fleeBehavior.wanderTimeMax = 1.0f;
          // Null marks the fleeing state for later frames.
          navBehavior = null;
          originalWalkSpeed = zombie.WalkSpeed;
          originalTurnSpeed = zombie.TurnSpeed;
          zombie.WalkSpeed = 8;
          zombie.TurnSpeed *= 4.0f;
        }
      }
      else {
        if(!zombie.IsVisible()) {
          // If no behaviour manager or switch result exists, navBehavior stays null and the switch
          // is retried next frame.
          navBehavior = zombie.m_behManager ? zombie.m_behManager.SwitchToBehavior<BehNavigate>() : null;
          if(navBehavior) {
            SetNewGoal();
            zombie.WalkSpeed = originalWalkSpeed;
            zombie.TurnSpeed = originalTurnSpeed;
          }
        }
      }
    }
    base.Update();
  }

  public override void ObjectiveEnd()
  {
    Commands.SetOnAnyZombieDestroyedCallBack(null); // Stop listening for zombie deaths
    Commands.Navigate_Stop();
    if(onSuccessMessage != null && onSuccessMessage.Length > 0) {
      Commands.MessageBox(onSuccessMessage, 4.0f);
    }
    base.ObjectiveEnd();
  }

  public override float GetPercentDone()
  {
    // Example: 2 of 3 hunted gives about 0.67.
    return (float)numCaught / (float)numToHunt;
  }
}
