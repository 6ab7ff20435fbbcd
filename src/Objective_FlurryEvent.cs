/*
 * Logs a Flurry analytics event when the objective starts, then asks the objective manager to
 * advance from its Update.
 */
using UnityEngine;

[AddComponentMenu ("Objectives/Objective_FlurryEvent")]
public class Objective_FlurryEvent : Objective 
{
  public string flurryEvent = "Tutorial_Step_Completed"; 
  public string stringEvent = "tutorial";
  public int intEvent1 = 1;
  public int intEvent2 = 0;

  public override void ObjectiveStart()
  {
    base.ObjectiveStart();
    // Any other event name is never logged, and the tutorial event is skipped once Profile reports
    // mission 1, 2 unlocked.
    if (flurryEvent != "Tutorial_Step_Completed")
      return;
    if (flurryEvent == "Tutorial_Step_Completed" && Profile.IsMissionUnlocked(1, 2))
      return;

    Flurry.LogEvent(flurryEvent, intEvent1, intEvent2, stringEvent);
  }

  public void Update() {
    // SetNext is called on every Update, so this objective waits for nothing.
    ObjectiveManager.SetNext();
  }
}
