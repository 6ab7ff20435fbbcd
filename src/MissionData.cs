/*
 * Stores one mission's level, scene names, unlock links and reward settings, and works out its
 * gear score, packed identifiers and enemy level from them. In easy mode MissionGearScore scales
 * the stored score up by the number of revives used. GetMissionGearScoreAsLevel maps that value
 * onto the enemy level range, so both follow the current MissionManagerScript state.
 */
using UnityEngine;
using System;

[AddComponentMenu("Game Data/Mission")]
public class MissionData : CollectibleData  {
	
	public int levelID;
	public int missionID;
		
	public string baseLevel;
	public string baseLevelLow;
	public string mission;
	public bool comingSoon;
	public string missionDetails;
	public bool lastMission;
	public LoadingScreenData loadingScreen;
	[HideInInspector]
	public AssetLink chapterScreenPrefab;
	public bool bossBattle;
	public MissionData[] unlockedMissions;
	[HideInInspector]
	public AssetLink environmentFX;

	public float zomboCurrencyCoefficient = 10.0f;
	public bool chapterScreenAllowBack = true;
	public int failureDiscountThreshold = 2;
	public float failureDiscountPercentage = 0.50f;
	[SerializeField] private int missionGearScore;


	public int MissionGearScore
	{
		get
		{
			MissionManagerScript missionManager = MissionManagerScript.get();
			if( missionManager != null && missionManager.EasyMode == true )
			{
				// Gear Score scaled up!
				float diffScaler = Mathf.Pow( GameData.GenericGameData.Game_reviveDifficultyScaler, ( missionManager.GetNumRevivesUsed()+ 1 ) );
				// The scaler is raised to the revives used plus one: with a scaler of 1.5 and no
				// revives, a score of 100 becomes 150, and after one revive it becomes 225.
				return  (int)( missionGearScore * diffScaler );
			}

			return missionGearScore;
		}
		set { missionGearScore = value; }
	}

	public ExtraMissionItem[] extraMissionItems;

	[Serializable]
	public class ExtraMissionItem
	{
		public Character.ECharacterType bossToSpawn;
		public MissionData bossRequiredMission;
		public int bossGearScore = 123;
		public int bossPctToSpawn = 10;
	}

	public bool IsOfficialMission()
	{
		return ( ( levelID > 0 ) && ( missionID > 0 ) );
	}

	public int GetMissionAsByte()
	{
		// Packs the low four bits of levelID above the low four bits of missionID: level 2,
		// mission 3 gives 32 + 3 = 35, while a levelID of 17 wraps to the same high bits as 1.
		int missionAsByte = ((levelID << 4) & 0xF0) + (missionID & 0x0F);
		L.Log("Mission/LevelID:" + missionAsByte);
		return missionAsByte;

	}

	public int GetMissionAsInt()
	{
		// Level 2, mission 3 gives 203; results stay distinct only while missionID is below 100.
		return ( ( levelID * 100 ) + missionID );
		
	}

	/*
	* GetMissionGearScoreAsLevel
	* Converts MissionGearScore into an "enemy" level
	*/
	public float GetMissionGearScoreAsLevel()
	{
		return MathUtil.ClampScale( MissionGearScore, GameData.minCarGearScore, GameData.maxCarGearScore, GameData.GenericGameData.enemyLevelMin, GameData.GenericGameData.enemyLevelMax );
	}
	
	public bool IsNightMission
	{
		get
		{
			// baseLevel must not be null here, since calling Contains on a null string throws.
			if( baseLevel.Contains( "01" ) ) return true;
			if( baseLevel.Contains( "03" ) ) return true;	
		
			return false;
		}
	}
}
