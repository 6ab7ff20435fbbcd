/*
 * Loot objective: ObjectiveStart, when loot tables exist, starts a coroutine that waits until the
 * game manager allows a drop, then spawns a red lightning effect whose PinataDrop calls
 * TriggerPinata after its delay. TriggerPinata creates an auto-smashing pinata carrying the tables
 * from GetLootTables. Update subscribes to that pinata's spawned-items callback; once every
 * spawned item is destroyed and neither pinata nor drop remains, it advances unless the player has
 * failed. The HUD timer is paused for the objective's duration if it was running.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

[AddComponentMenu("Objectives/Objective_Loot")]
public class Objective_Loot : Objective {
  /// <summary>
  /// The drop point's height is forced to this value, both on the drop effect and on the pinata.
  /// </summary>
  const float PINATA_DROP_HEIGHT = 5.0f;
  /// <summary>
  /// Minimum distance from the car passed to the nav map position search.
  /// </summary>
  const float MIN_PINATA_DROP_DISTANCE = 10.0f;

  public LootTable[] objectiveLootTables;
  public LootTable[] objectiveLootTablesAfterRevive;
  
  /// <summary>
  /// Replacement tables that apply once the mission has been beaten at least playCount times.
  /// </summary>
  [System.Serializable]
  public class FallbackLootTables
  {
    public LootTable[] loot;
    public LootTable[] lootAfterRevive;
    public int playCount;
  }

  public FallbackLootTables[] fallbackLootTables;

  public bool pauseTimer = true;
  /// <summary>
  /// Whether the timer was already paused at start, so ObjectiveEnd only unpauses what this
  /// objective paused.
  /// </summary>
  bool wasPaused;

  /// <summary>
  /// Null until the pinata reports its items; Update switches between hooking and waiting on this.
  /// </summary>
  List<GameObject> itemsSpawned;
  /// <summary>
  /// Keeps the pinata subscription to a single one.
  /// </summary>
  bool callBackSet;
  [HideInInspector]
  public GameObject lastSpawnedPinata;

  /// <summary>
  /// Update waits for this drop to be destroyed before advancing.
  /// </summary>
  PinataDrop pinataDrop;

  public Objective_Loot() {
  }

  void Awake() {
    weight = 0.0f;
  }
  
  /// <summary>
  /// With a beaten count above zero, each non-null entry whose playCount is at most that count is
  /// considered, and per kind the non-empty tables with the highest playCount win, ties going to
  /// the earlier entry. Example: beaten 3 times with entries at 1 and 5 uses the entry at 1; with
  /// entries at 2 and 3 it uses 3. Revive tables replace the standard ones only after a revive and
  /// when non-empty.
  /// </summary>
  LootTable[] GetLootTables() {
    LootTable[] standardLootTables = objectiveLootTables;
    LootTable[] afterReviveLootTables = objectiveLootTablesAfterRevive;
    
    if (fallbackLootTables != null) {
      string missionId = GameManagerScript.get().levelParams.missionData.name;
      int numRuns = Profile.GetMissionBeatenCount(missionId);
      
      if (numRuns > 0) {
        int foundStandardLootIndex = -1;
        int foundReviveLootIndex = -1;
      
        foreach (FallbackLootTables altLoot in fallbackLootTables) {
          if (altLoot == null) {
            continue;
          }
          
          if (numRuns >= altLoot.playCount) {
            if (altLoot.loot != null
                && altLoot.loot.Length > 0
                && foundStandardLootIndex < altLoot.playCount) {
              standardLootTables = altLoot.loot;
              foundStandardLootIndex = altLoot.playCount;
            }
            
            if (altLoot.lootAfterRevive != null
                && altLoot.lootAfterRevive.Length > 0
                && foundReviveLootIndex < altLoot.playCount) {
              afterReviveLootTables = altLoot.lootAfterRevive;
              foundReviveLootIndex = altLoot.playCount;
            }
          }
        }
      }
    }
    
    if (MissionManagerScript.get().GetNumRevivesUsed() > 0 &&
        afterReviveLootTables != null &&
        afterReviveLootTables.Length > 0) {
      return afterReviveLootTables;
    }
    
    return standardLootTables;
  }

  public override void ObjectiveStart() {
    if (startMessage != null && startMessage.Length == 0) {
    }

    lastSpawnedPinata = null;

    // Without tables no pinata is dropped; each call recomputes the selection.
    if (GetLootTables () != null && GetLootTables ().Length > 0) {
      StartCoroutine(TriggerPinataWhenReady(PinataPickedUpCB));
    }

    base.ObjectiveStart ();

    wasPaused = HUD.isTimerPaused ();
    if (pauseTimer && !wasPaused) {
      HUD.PauseTimer(true);
    }
    if (ObjectiveManager.get ().IsOnLastObjective ()) {
      // problems getting recognized as last objective
      ObjectiveManager.KillAndDisableEverything ();
    }
  }

  public override void ObjectiveEnd() {
    if (pauseTimer && !wasPaused) {
      HUD.PauseTimer(false);
    }
    base.ObjectiveEnd ();
  }

  /// <summary>
  /// Hooking is attempted every frame until the pinata reports items, covering pinatas that never
  /// fire the pickup callback.
  /// </summary>
  void Update() {
    if(itemsSpawned == null) {
      // Only set callback if we don't have items callback
      if (lastSpawnedPinata) {
        SetCallbackOnLastSpawnedPinata();
      }
    }
    else {
      bool allGone = true;
      foreach(GameObject obj in itemsSpawned) {
        if(obj != null) {
          allGone = false;
          break;
        }
      }
      if(allGone) {
        // Don't set the next objective if the player has failed which can happen, i think,
        // because the items are collected synchronously versus asynchoronously
        if(!CarControl.get().HasFailed() && !lastSpawnedPinata && !pinataDrop) {
          ObjectiveManager.SetNext();
        }
      }
    }

    base.Update();
  }

  /// <summary>
  /// Subscribing with += adds OnSpawnedLastLootCB to the pinata's items delegate.
  /// </summary>
  private void SetCallbackOnLastSpawnedPinata() {
    if(!callBackSet && lastSpawnedPinata) {
      // Piggy back on the last pinata spawned
      lastSpawnedPinata.GetComponent<PinataScript>().onSpawnedItemsFn += OnSpawnedLastLootCB;

      callBackSet = true;
    }
  }

  /// <summary>
  /// PinataScript fires its pickup callback before spawning items, so subscribing here is in time;
  /// only the primitive-cube path in TriggerPinata assigns this callback.
  /// </summary>
  private void PinataPickedUpCB() {
    SetCallbackOnLastSpawnedPinata();
  }

  void OnSpawnedLastLootCB(List<GameObject> items) {
    itemsSpawned = items;
  }

  /// <summary>
  /// Polls every 5/60 s while the player and car exist; if either disappears the loop ends without
  /// a drop.
  /// </summary>
  IEnumerator TriggerPinataWhenReady(PinataScript.OnPickedUpDelegate onPickupUp) {
    GameManagerScript gameManager = GameManagerScript.get();

    while (gameManager.player != null && CarControl.get() != null) {
      yield return new WaitForSeconds(5.0f / 60.0f);
      if (gameManager.CanDoLootDrop()) {
        TriggerPinataOnNavNodeMap(onPickupUp);
        break;
      }
    }
  }

  void TriggerPinataOnNavNodeMap(PinataScript.OnPickedUpDelegate onPickupUp) {
    CarControl carControl = GameManagerScript.get().carControl;
    Navigator navigator = carControl.gameObject.GetComponent<NavTracker>().navigator;
    Vector3 dropPosition = navigator.NearestPosOnNodeMap(carControl.transform.position, MIN_PINATA_DROP_DISTANCE, true);
    TriggerRedLightningPinata(dropPosition, onPickupUp);
  }

  /// <summary>
  /// The drop object pauses play, lets TriggerPinata run after its drop delay and destroys itself
  /// later, restoring control.
  /// </summary>
  void TriggerRedLightningPinata(Vector3 dropPosition, PinataScript.OnPickedUpDelegate onPickupUp) {
    GameObject redLightning = Resources.Load("RedLightning") as GameObject;
    GameObject redLightningInstance = MonoBehaviour.Instantiate(redLightning) as GameObject;
    pinataDrop = redLightningInstance.AddComponent<PinataDrop>();
    pinataDrop.triggerDelegate = TriggerPinata;
    pinataDrop.dropPosition = dropPosition;
    pinataDrop.dropPosition.y = PINATA_DROP_HEIGHT;
    pinataDrop.pickupDelegate = onPickupUp;
  }

  /// <summary>
  /// A downward velocity equal to the car's speed is applied, e.g. a car at 12 units per second
  /// gives (0, -12, 0), plus a random spin scaled by 3, 4 or 5, since the integer Random.Range
  /// excludes 6.
  /// </summary>
  public PinataScript TriggerPinata(Vector3 dropPosition, PinataScript.OnPickedUpDelegate onPickupUp) {
    dropPosition.y = PINATA_DROP_HEIGHT;
    GameObject newObj;
    PinataScript pinataScript;
    if (CommonPrefabsScript.get().PinataPrefab != null) {
      newObj = Instantiate (CommonPrefabsScript.get().PinataPrefab, dropPosition, Quaternion.identity) as GameObject;
      pinataScript = newObj.GetComponent<PinataScript>();
    }
    else {
      newObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
      newObj.transform.position = dropPosition;
      newObj.transform.localScale = new Vector3(3, 3, 3);

      pinataScript = newObj.AddComponent<PinataScript>();
      pinataScript.onPickedUpFn = onPickupUp;
    }

    // Auto smash makes PinataScript pick itself up and destroy itself after half a second of
    // existence.
    pinataScript.autoSmash = true;
    newObj.AddComponent<Rigidbody>();
    PickupTunables tunables = TunableManager_ListBased<PickupTunables>.getDataList();
    pinataScript.tunables = tunables;
    pinataScript.lootTableArray = GetLootTables();
    pinataScript.SetNoScaling();
    float launchSpeed = -CarControl.get().rigidbody.velocity.magnitude;
    newObj.rigidbody.velocity = new Vector3(0, launchSpeed, 0);
    newObj.rigidbody.angularVelocity = Random.insideUnitSphere * Random.Range(3, 6);

    // Update hooks this pinata's items callback.
    lastSpawnedPinata = newObj;
    return pinataScript;
  }

  public override float GetPercentDone()
  {
    // Progress is reported as complete throughout.
    return 1.0f;
  }
}
