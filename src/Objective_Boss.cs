using UnityEngine;

[AddComponentMenu ("Objectives/Objective_Boss")]
public class Objective_Boss : Objective 
{
  private ZombieBase boss;
  float healthStart;
  private bool foundBoss;
  public bool useHeatIndicator = true;

  WaveManagerScript wms;

  float bossDeadTimer = 0.0f;

  public override void ObjectiveStart()
  {
    base.ObjectiveStart();
    wms = gameObject.GetComponentInChildren<WaveManagerScript>();
  }

	// Update is called once per frame
	public void Update () 
  {
    base.Update();
	
    // The boss is the first zombie of the child wave manager, taken once that wave has spawned.
    if (!foundBoss && wms && wms.GetNumZombies() > 0)
    {
      boss = wms.GetZombie(0);
      if (boss)
      {
        foundBoss = true;
        healthStart = boss.Health ;
        if (useHeatIndicator) {
          Commands.Navigate_NavToGameObjectUsingHeatIndicator(boss.gameObject);
          Commands.Navigate_StopNavDestEffect();
        }
        // Removed before adding so the boss ends up with exactly one health bar.
        HUD.Instance.RemoveHealthBar(boss.gameObject);
        HUD.Instance.AddHealthBar(boss.gameObject, false);
      }
    }

    if (foundBoss)
    {
      // A boss splattered (by the special attack) goes back to the pool alive, so a destroyed one
      // counts as beaten too.
      if (!boss || boss.IsDead () || boss.IsDestroyed ())
      {
        // Add a brief pause before going to the next objective
        if ((bossDeadTimer += Time.deltaTime) > 2.0f)
        {
          ObjectiveManager.SetNext();
        }
      }
    }
	}
  
  public override void OnRevive() {
    //does nothing
  }

  public override void ObjectiveEnd()
  {
    base.ObjectiveEnd();
  }

  public override float GetPercentDone()
  {
    // With healthStart 200 and 50 health left this gives 0.75.
    return boss ? 1.0f - boss.Health / healthStart : 0.0f;
  }

}
