/*
 * Kill-count objective: from ObjectiveStart every destroyed zombie goes to a callback that filters
 * by type and, optionally, by how it was killed, and counts matches while any time limit has not
 * run out. Reaching numToKill in time starts the success timer, pauses the timer and unregisters
 * the callback. ObjectiveEnd unregisters again and shows the optional success message.
 */
using UnityEngine;

[AddComponentMenu ("Objectives/Objective_KillZombies")]
public class Objective_KillZombies : Objective 
{
  int killCount = 0;
  public Character.ECharacterType typeToKill;
  public int numToKill = 20;
  public string counterText = "Kill Fatties:";
  public string onSuccessMessage;
  public bool killByDrivingInto;
  public bool killByPowerSliding;

  public Objective_KillZombies() {
  }

  void Awake() {
    // Integer division then clamp: 20 gives 5, raised to 10; 600 gives 150, capped at 100.
    weight = Mathf.Clamp(numToKill / 4, 10, 100);
  }

  public override void ObjectiveStart()
  {
    // Any and Random put no specific type into the trickle spawner.
    if (typeToKill != Character.ECharacterType.Any && typeToKill != Character.ECharacterType.Random)
      EnemyTrickleScript.get().insureSpawnPctOfThisType = typeToKill;
    EnemyTrickleScript.get().dontSpawnInsureTypeWithinThisDistOfStartPos = 0.0f;

    Commands.SetOnAnyZombieDestroyedCallBack(onAnyCharacterDestroyedCB);
    if (startCountBasedGoalOnEnter)
    {
      Commands.CountBasedGoal_Start(counterText, numToKill);
    }
    
    base.ObjectiveStart();
  }

  /// <summary>
  /// Any and Random accept every type; the power-slide and drive-into flags each require the
  /// matching car-kill flag. Kills count only with no time limit or time still left.
  /// </summary>
  void onAnyCharacterDestroyedCB(Character character) {
    ZombieBase zb = character as ZombieBase;
    if (typeToKill != Character.ECharacterType.Any && typeToKill != Character.ECharacterType.Random && zb.GetCharacterType() != typeToKill)
      return;
    if (killByPowerSliding && !character.killedByCarHit_EBrakeSlide)
      return;
    if (killByDrivingInto && !character.killedByCarHit)
      return;

    if (timeLimitSeconds <= 0 || Timer_Get() > 0)
    {
      ++killCount;
      Commands.CountBasedGoal_Increment();
    }
    
    // Unregistering here stops further counting, so the count stays at numToKill.
    if (killCount == numToKill)
    {
      if (timeLimitSeconds <= 0 || Timer_Get() > 0.0f)
      {
        StartSuccessTimer();
        Timer_Pause(true);
        Commands.SetOnAnyZombieDestroyedCallBack(null);
        
        // Trigger the kill pop up unless the player died
        if (!CarControl.get().HasFailed())
        {
          ZombieBase zb_ = character as ZombieBase;
          if  (zb_  && zb_.SpawnedJibEffect)
          {
            CameraHeroMgr.get().DoCameraHero(zb_.SpawnedJibEffect, CameraHeroMgr.EType.SPLAT, 1.0f);
          }
        }
      }
    }
  }

  public override void ObjectiveEnd()
  {
    Commands.SetOnAnyZombieDestroyedCallBack(null);  // Stop listening for zombie deaths
    if(onSuccessMessage != null && onSuccessMessage.Length > 0) {
      Commands.MessageBox(onSuccessMessage, 4.0f);
    }
    base.ObjectiveEnd();
  }

  public override float GetPercentDone()
  {
    // Example: 15 of 20 gives 0.75.
    return (float)killCount / (float)numToKill;
  }
  
}
