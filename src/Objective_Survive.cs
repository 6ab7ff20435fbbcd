/*
 * Raises the enemy gear score in steps while the objective runs, either every timeToNextIncrease
 * seconds or every numKillsToNextIncrease kills. ObjectiveStart takes the starting score from the
 * chosen source, adds gearScoreStartOffset and pushes the result to the trickle spawner.
 * AdvanceGearScore then adds gearScoreIncrease for each step. Kill mode runs a count-based HUD
 * goal fed by a zombie-destroyed callback, and time mode starts the timer with -1.
 */
using UnityEngine;

// Survive-wave type objective.
// Enemies will get harder over time (or based on kills)

[AddComponentMenu("Objectives/Objective_Survive")]
public class Objective_Survive : Objective {

	public enum EGameType {
		BASED_ON_TIME,
		BASED_ON_KILLS
	};
	public EGameType gameType;

	public enum EInitialGearScore {
		USE_OVERRIDE_SETTINGS_IN_OBJECTIVE,
		START_AT_PLAYER_MIN_GEARSCORE,
		START_SAME_AS_PLAYER,
		START_WITH_MISSIONDATA_GEARSCORE		// "-1" in EnemyTrickleScript
	};
	public EInitialGearScore initialGearScoreType = EInitialGearScore.START_AT_PLAYER_MIN_GEARSCORE;

	/// <summary>
	/// Added at each step; for example, a start of 100 rises to 120, then 140, with the default.
	/// </summary>
	public int gearScoreIncrease = 20;
	
	public int gearScoreStartOffset;	// Useful for objectives 2+ so they can start at an higher zombie level
	
	/// <summary>
	/// Seconds between increases in BASED_ON_TIME mode.
	/// </summary>
	public int timeToNextIncrease = 30;
	
	/// <summary>
	/// Kills between increases in BASED_ON_KILLS mode.
	/// </summary>
	public int numKillsToNextIncrease = 25;
	
	public string countBasedGoalText = "Mission_1_5_CH_Objective_03_count_based_goal_text";
	
	// Private vars /////////////////////////////////////////////////////////

	int gearScore = 0;
	int numKills = 0;
	float timer = 0;

	// Functions //////////////////////////////////////////////////////////////

	public override void ObjectiveStart() {
		base.ObjectiveStart();

		switch (initialGearScoreType) {
		case EInitialGearScore.USE_OVERRIDE_SETTINGS_IN_OBJECTIVE:
			gearScore = trickleOverrideSettings.gearScore;
			break;
		case EInitialGearScore.START_AT_PLAYER_MIN_GEARSCORE:
			gearScore = GameData.GenericGameData.minCarGearScore;
			break;
		case EInitialGearScore.START_SAME_AS_PLAYER:
			gearScore = (int)CarControl.get().GetGearScore();
			break;
		case EInitialGearScore.START_WITH_MISSIONDATA_GEARSCORE:
			gearScore = -1;
			break;
		}
		// The offset is added after the switch, whichever source was chosen.
		gearScore += gearScoreStartOffset;
		EnemyTrickleScript.get().gearScore = gearScore;
		MissionManagerScript.get().UpdateEnemyAndPlayerLevelDebugText(false, gearScore);

		if ( gameType == EGameType.BASED_ON_KILLS ) {
			Commands.SetOnAnyZombieDestroyedCallBack(OnAnyZombieKilled);
			Commands.CountBasedGoal_Start(countBasedGoalText, -1);
		}
		else {
			Timer_Start(-1);
		}
	}

	public void Update() {

		base.Update();

		if ( gameType == EGameType.BASED_ON_TIME ) {
			// Counts up per frame and resets to 0, dropping any overshoot. With the default of 30,
			// a frame that lands at 30.02 restarts from 0.
			if ( (timer += Time.deltaTime) >= timeToNextIncrease ) {
				timer = 0;
				AdvanceGearScore();
			}
		}
	}
	
	public override void ObjectiveEnd() {
		base.ObjectiveEnd();
	}
	
	public override float GetPercentDone() {
		return 0;
	}
	
	void OnAnyZombieKilled(Character character) {
		// Runs once per kill. With the default threshold, the 25th kill wraps the count to 0 and
		// applies one increase.
		++numKills;
		if ( numKills >= numKillsToNextIncrease ) {
			numKills %= numKillsToNextIncrease;	//Don't drop over # (if you kill 60 in one frame, will get two level-ups)
			AdvanceGearScore();
		}
		
		// Every kill bumps the HUD count, whether or not it caused an increase.
		Commands.CountBasedGoal_Increment();
	}

	void AdvanceGearScore() {
		gearScore += gearScoreIncrease;
		EnemyTrickleScript.get().gearScore = gearScore;
		// Also passed to CharacterManagerScript for zombies already spawned.
		CharacterManagerScript.get().ChangeExistingZombiesGearScore(gearScore);
	}
}
