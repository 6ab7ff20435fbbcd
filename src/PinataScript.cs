using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pickup that spawns loot from each of its tables once, when picked up or auto-smashed.
/// </summary>
public class PinataScript : PickupBaseScript 
{
  const float MAX_EXISTENCE_TIME = 0.5f;
  
  public delegate void OnPickedUpDelegate();
  public OnPickedUpDelegate onPickedUpFn;
  
  public delegate void OnSpawnedItemsDelegate(List<GameObject> items);
  public OnSpawnedItemsDelegate onSpawnedItemsFn;
  
  // By default the pinata is auto-smased an 'damaged'
  // via ExcelExpApplyDirtyAreaDamage. To have this
  // remove on pick-up only, set this to false.
  [System.NonSerialized] public bool autoSmash = false; 
  [System.NonSerialized] public bool debugDropped = false;

  public LootTable[] lootTableArray;
  
  [HideInInspector]
  private List<GameObject> spawnedItems;
  
  private bool pickedUp = false;

  public override void OnPickedUp()
  {
    // Only crates the player finds count as hidden crates. Auto-smashed drops are never counted.
    if(!autoSmash)
    {
      Profile.Increment(Profile.Counter.FoundHiddenCrates);
      MissionManagerScript.get().IncrementHiddenCratesFound();
    }

    if(pickedUp == false)
    {    
      pickedUp = true;  // Do this test to make sure the callback below is only executed once

      if(onPickedUpFn != null)
      {
        onPickedUpFn();
      }
      
      L.Assert(lootTableArray != null && lootTableArray.Length > 0, "lootTableArray not set in Pinata!");
      
      spawnedItems = new List<GameObject>();
        
      foreach(LootTable t in lootTableArray)
      {
      if (t == null) continue; // This can happen when TrickerDudes are killed (we tag them to immediately drop their pinatas, which do have null loot tables).
        // One spawn attempt per table, which may yield null or no items.
        List<GameObject> results = PickupManager.MaybeSpawn(this.gameObject, t, 1);
        if(results != null)
        {
          foreach(GameObject g in results)
          {
            spawnedItems.Add(g);
            
            Pickup p = g.GetComponent<Pickup>();
            if(p != null)
            {
              p.autoVacuum = true;
            }
          }
        }
      }
      
      // Initial call back
      if(onSpawnedItemsFn != null)
      {
        // Listeners get this same list instance. Objective_Loot checks it for destroyed entries to
        // know when loot is gone.
        onSpawnedItemsFn(spawnedItems);
      }
    }
  }
  
  public void Update()  // All the functionality of the FixedUpdate with the ability to debug with pause
  {
    base.Update();
    
    float existTime = Time.time - StartTime;
    // An auto-smash pinata spawns its loot and removes itself once it has existed longer than 0.5
    // s.
    if(autoSmash && existTime > MAX_EXISTENCE_TIME)
    {
      OnPickedUp();
      Destroy(this.gameObject);
    }
  }
}
