/*
 * Runs one mission through its whole life, from start to exit, as a component that is created on
 * first use and reached through static accessors. StartMission picks a spawn point, spawns or
 * reuses the player car, equips its weapons and logs start analytics. OnLevelsDoneLoading_PostWait
 * then rolls any optional boss spawns. DoDelayedLevelExit must be called once to log
 * end-of-mission analytics and start a countdown. Update advances that countdown, shows the win or
 * fail splash, and then runs DoLevelExit, which unlocks missions, grants achievements and hands
 * back to GameManagerScript.EndMission.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionManagerScript : MonoBehaviour
{

	#region static stuff
	/// <summary>
	/// The host object and the component are held separately. A destroyed component can then be
	/// re-added to a surviving object.
	/// </summary>
	private static GameObject s_gob;
	private static MissionManagerScript s_this;
	/// <summary>
	/// Returns null while GameManagerScript guards against destruction during quit, so callers must
	/// handle null. Otherwise it builds the object and the component on demand.
	/// </summary>
	public static MissionManagerScript get() {
		
		// this can happen during quit
		if( GameManagerScript.AreWeGuardingOnDestroy() ) 
        { return null; }
		
		// Unity's bool conversion is false for destroyed objects as well as null, so a destroyed
		// host is replaced here rather than reused.
		if( !s_gob ) 
			s_gob = new GameObject("MissionManager");
		if( !s_this ) 
			s_this = s_gob.AddComponent<MissionManagerScript>() as MissionManagerScript;
		return s_this;
    }
    /// <summary>
    /// Clearing both statics makes the next get() build a fresh instance. The PickupManager static
    /// state is cleared along with it.
    /// </summary>
    void OnDestroy()
    {
        s_this = null;
        s_gob = null;
        PickupManager.Clear();
    }
	/// <summary>
	/// Unlike get, this never creates an instance and skips the quit guard. It returns null before
	/// the first get() and after OnDestroy.
	/// </summary>
	public static MissionManagerScript get_ifExists() { return s_this; }
	#endregion

	#region init this, from game manager in charge of levels

    public GameObject pickupObject = null;
    public GameObject dropoffObject = null;

	
	public GameObject MissionDescriptionMenuPrefab = null;

	[HideInInspector]
	public bool isMissionValid = true;

	[HideInInspector]
	public bool isCarryingDeliverable = false;

    
	[HideInInspector]
	public Vector3 tempNavDest = Vector3.zero;

	[HideInInspector]
    public MathUtil.PosRot m_spawnPoint;
	#endregion
	
    #region level exit
    /// <summary>
    /// Set from Time.time in StartMission. MissionRunTime and GetMissionTime both measure from it.
    /// </summary>
    public float m_missionStartTime { get; private set; }

    /// <summary>
    /// Length in seconds of the countdown between DoDelayedLevelExit and DoLevelExit.
    /// </summary>
    private const float DelayBeforeExitLevel = 5f;
    /// <summary>
    /// Stays NOT_SET until DoDelayedLevelExit stores the real reason. It picks the fail message and
    /// is logged as an int.
    /// </summary>
    private EFinishReason m_levelExit_finishReason = EFinishReason.NOT_SET;
    private bool m_levelExitSuccess = false;
    /// <summary>
    /// A positive value means an exit is pending. It also serves as IsMissionEnding and as the
    /// guard against a second DoDelayedLevelExit.
    /// </summary>
    private float m_delayBeforeExitLevel = 0f;
    /// <summary>
    /// Only ever increases, once per OnRevive. A new count starts only with a new instance.
    /// </summary>
    private int m_numPlayerRevivesUsed;
	/// <summary>
	/// Splash instance created by Update partway through the exit countdown and destroyed by
	/// DoLevelExit.
	/// </summary>
	private GameObject winFailEffect = null;

	/// <summary>
	/// Float seconds since the start; GetMissionTime truncates the same span to whole seconds.
	/// </summary>
	public float MissionRunTime { get { return Time.time - m_missionStartTime; } }
	public EFinishReason FinishReason { get { return m_levelExit_finishReason; } }
    #endregion

	public void StartMission(GameManagerScript.LevelParams levelParams)
	{
		// Resets the static spawn flags on ZombieBehemoth and ZombieTaratula to false for each new
		// mission.
		ZombieBehemoth.s_spawnBemmy.Set(false);
		ZombieTaratula.s_spawnT.Set( false );

        m_spawnPoint = GetRandomSpawnPoint("PlayerSpawnPoints");
        // GetRandomSpawnPoint returns a default PosRot at the origin when a group is missing or
        // empty, so a zero position counts as not found and the second group is tried. A real
        // spawn point placed exactly at the origin would also take this fallback.
        if (m_spawnPoint.pos == Vector3.zero)
        {
            m_spawnPoint = GetRandomSpawnPoint("PlayerSpawnPoints2");
        }

		#region spawn player + init car stuff
		
		GameObject playerCarObj = null;
		Inventory.Card cardData = null;
		CarData carData = null;
		
		cardData = Profile.Inventory.GetCarAt( Profile.CurrentCar );
		// With no card in the current slot, an empty name is passed to GameData.Find below.
		string carName = ( cardData != null ) ? cardData.Name : string.Empty;

		// When this BuildConfig flag is set, the car is forced to Light_01 and weapon equipping
		// further down is skipped.
		if( BuildConfig.IsFrasersMachine )
		{
			carName = "Light_01";
		}
		
		carData = GameData.Find<CarData>( carName );
		if( carData )
		{
			playerCarObj = carData.prefab.As<GameObject>();
		}
		else
		{
			L.LogWarning( "Couldn't find CarData for CurrentCar:" + Profile.CurrentCar + ".  Using medium_01" );
			// Linear search by asset name; the first match ends the loop.
			for( int i=0; i<GameData.Cars.Length; ++i )
			{
				if( GameData.Cars[i].name == "Medium_00" )
				{
					carData = GameData.Cars[i];
					break;
				}
			}
			playerCarObj = carData.prefab.As<GameObject>();
		}
		
		// All four weapon block items are reset to 0 first. EquipWeaponForMission overwrites only
		// the occupied slots, so empty slots report 0.
		Flurry.UpdateBlockItem( Flurry.EMainBlockItem.Weapon_Front, 0 );
		Flurry.UpdateBlockItem( Flurry.EMainBlockItem.Weapon_Hood, 0 );
		Flurry.UpdateBlockItem( Flurry.EMainBlockItem.Weapon_Side, 0 );
		Flurry.UpdateBlockItem( Flurry.EMainBlockItem.Weapon_Top, 0 );
		CarControl cc = null;
		if( !playerCarObj ) 
			L.Log("ERROR: Couldn't load prefab object for player, this is not good!");
		else
		{
			GameObject gob = null;
			// An existing CarControl object is reused as the player and is not moved. Only a
			// freshly instantiated car is placed at m_spawnPoint.
			if( CarControl.get() ) 
				gob = CarControl.get().gameObject;
			if( !gob ) 
				gob = Object.Instantiate( playerCarObj, m_spawnPoint.pos, m_spawnPoint.rot ) as GameObject;
			if( !gob ) L.Log("ERROR: Couldn't instantiate player object from prefab");
			else
			{
				gob.name= "Player";

				// The player is registered before the equip calls below, which reach the car
				// through GameManagerScript.get().carControl.
				GameManagerScript.get().SetPlayer( gob );

				cc = gob.GetComponent<CarControl>();
				// Without an inventory card the car is initialised at level 1.
				cc.InitFromCarData( carData, cardData != null ? cardData.Level : 1 );
				cc.RemoveGarageComponents();

				if( !BuildConfig.IsFrasersMachine )
				{
					EquipWeaponForMission( ItemSlot.Front );
					EquipWeaponForMission( ItemSlot.Hood );
					EquipWeaponForMission( ItemSlot.Top );
					EquipWeaponForMission( ItemSlot.Side );
				}
			}
		}
		Profile.ClearLoot();			//clear loot from any previous levels
		
        UpdateEnemyAndPlayerLevelDebugText(false);

		//setup power-ups
		PickupManager.Setup();
		
		// The start time is taken after the spawn and setup work, so that work is not counted in
		// mission time.
		m_missionStartTime = Time.time;

        Flurry.UpdateBlockItem(Flurry.EMainBlockItem.MissionNumber, levelParams.missionData.GetMissionAsByte());
        // Logs the play count of this mission, the player level and the mission name.
        Flurry.LogEvent("Mission_Started", Profile.GetMissionPlayCount(levelParams.missionData.name), Profile.PlayerLevel, GetMissionName());
		if( cc )
		{
			Flurry.LogEvent( "Mission_Started_2", cc.carData.flurryID, (int)cc.GetGearScore(), GetMissionName() );

			L.Assert( true, "ItemSlots changed!!!!" );
			// Casts the values 1 through 4 to ItemSlot and logs one loadout event for each
			// occupied slot with its item score.
			for( int i=1; i<=4; ++i )
			{
				WeaponBaseScript slotTop = cc.GetWeaponInSlot( (ItemSlot)i );
				if( slotTop )
				{
					Flurry.LogEvent( "Mission_Started_LoadOut", GetMissionAsInt(), slotTop.itemData.ItemScore( slotTop.equippedItem.Level ), slotTop.itemData.name );
				}
			}
		}


		
		//If this version, and below, disable full world loading
		if( GameData.isThisVersionOrLess( 0, 4 ) )
		{
			// Applies only when GameData.isThisVersionOrLess(0, 4) holds. Every base level except
			// the three listed loads the whole world, ignoring priority; the three listed keep
			// priority streaming.
			if( levelParams.baseLevelName != "downtown_scene_02_common" &&
			    levelParams.baseLevelName != "residential_scene_00_common" &&
			    levelParams.baseLevelName != "residential_scene_02_common" )
			{
				WorldStreamer.get().ignorePriorityAndLoadAll = true;
			}
			else
			{
				WorldStreamer.get().ignorePriorityAndLoadAll = false;
			}
		}
		
		
		#endregion spawn player + init car stuff
		
		
		
		// Runs after the player exists, at the end of setup.
		CharacterManagerScript.get().CreateFlipBookTweenAnimFrames();

        // Chooses the first power-up once PickupManager.Setup has run above.
        PickupManager.SetNextPowerUp();
    }

    /// <summary>
    /// Adds the equipped card for one slot to the player car and records its analytics ID in that
    /// slot's block item. With no card, nothing is added and the slot keeps the 0 set in
    /// StartMission.
    /// </summary>
    private void EquipWeaponForMission(ItemSlot slot)
    {
        Inventory.Card card = Profile.Inventory.GetEquippedItem(Profile.CurrentCar, slot);
        if (card == null)
            return;

        GameManagerScript.get().carControl.addWeapon(card);

        // A value of -1 marks a slot with no block item. The weapon has already been added before
        // the analytics update is skipped.
        Flurry.EMainBlockItem item = (Flurry.EMainBlockItem)(-1);
        switch (slot)
        {
            case ItemSlot.Front:
                item = Flurry.EMainBlockItem.Weapon_Front;
                break;
            case ItemSlot.Hood:
                item = Flurry.EMainBlockItem.Weapon_Hood;
                break;

            case ItemSlot.Side:
                item = Flurry.EMainBlockItem.Weapon_Side;
                break;

            case ItemSlot.Top:
                item = Flurry.EMainBlockItem.Weapon_Top;
                break;
            default:
                L.Log("!!!!!!!! Bad weapon type!!!");
                break;
        };

        if (item != (Flurry.EMainBlockItem)(-1))
        {
            ItemData itemData = card.CollectibleData as ItemData;
            Flurry.UpdateBlockItem(item, itemData.flurryID);
        }
    }

    /// <summary>
    /// Boss spawns are rolled only after level loading has finished. If one spawned, the 1.5 second
    /// timer delays the BossIncoming alert that Update shows.
    /// </summary>
    public void OnLevelsDoneLoading_PostWait()
    {
        HandleExtraMissionItems(GameManagerScript.get().levelParams);

        if (boss)
        {
            showBossAlert_Timer = 1.5f;
        }
    }

    /// <summary>
    /// Passing -1 means there is no default, so the mission's own gear score is displayed.
    /// </summary>
    public void UpdateEnemyAndPlayerLevelDebugText(bool needToRestartLevel)
    {
    	UpdateEnemyAndPlayerLevelDebugText(needToRestartLevel, -1);
    }

    /// <summary>
    /// Does nothing outside debug builds. Example, with no cheats, defaultGearScore 120, a car gear
    /// score of 95.6 and player level 7, the text reads "EnmGS:120 PlrGS:95 PlrLvl:7".
    /// </summary>
    public void UpdateEnemyAndPlayerLevelDebugText(bool needToRestartLevel, int defaultGearScore)
    {
		if( !Debug.isDebugBuild )
            return;

        // Every call overwrites this stored value, including calls through the one-argument
        // overload, which passes -1. It is stored before the text object lookup, so it is kept
        // even when that object is absent.
        optionalDefaultGearScore = defaultGearScore; //storing this in case I need to know later when debug text not passed through again

        GameObject go = Commands.FindGameObject("PlayerLevelText");
        if( !go ) return;
        if( !Debug.isDebugBuild )
        {
            go.SetActiveRecursively(false);
            return;
        }

        // The restart notice replaces the whole text and returns before the enabled flag is set.
        if( needToRestartLevel )
        {
            go.guiText.text = "NEED TO RESTART LEVEL!";
            return;
        }

        string enemyString = "EnmGS";
        // Cheat overrides take precedence over the real values and are tagged "(cht)" in the text.
        if( Character.s_gsOverride > 0 )
        {
            enemyString = enemyString + "(cht):" + (int)Character.s_gsOverride;
        }
        else
        {
            enemyString = enemyString + ":" + ((optionalDefaultGearScore >=0) ? optionalDefaultGearScore : GameManagerScript.get().levelParams.missionData.MissionGearScore);
        }

        string playerStr = string.Empty;
        if( Profile.s_levelOverride > 0 )
        {
            playerStr = playerStr + "PlrLvl(cht):" + (int)Profile.s_levelOverride;
        }
        else
        {
            if( CarControl.get() )
            {
                // The gear score is truncated to an int for display.
                playerStr = ((int)CarControl.get().GetGearScore()).ToString();
            }
            else
            {
                playerStr = "NoCar";
            }
            playerStr = "PlrGS:" + playerStr;
            playerStr = playerStr + " PlrLvl:" + Profile.PlayerLevel;
        }

        go.guiText.enabled = true;
        go.guiText.text = enemyString + " " + playerStr;
    }
	
    /// <summary>
    /// Runs two countdowns. Example: DoDelayedLevelExit sets 5 s; on the first frame under 2.5 s,
    /// about 2.5 s later, the splash spawns once. When the timer drops to 0 or below, DoLevelExit
    /// runs once, since the outer check then fails on every later frame.
    /// </summary>
    void Update()
    {
    	if( m_delayBeforeExitLevel > 0 )
    	{
			// winFailEffect is non-null once spawned, which keeps the splash from being created
			// again on later frames.
			if( !winFailEffect && m_delayBeforeExitLevel < 2.5f )
    		{
				GameObject obj = Resources.Load( m_levelExitSuccess ? "GUI/LevelWin_splash" : "GUI/LevelFail_splash" ) as GameObject;
				// The splash is placed 200 units along z from the HUD's position.
				Vector3 pos = HUD.Instance.transform.position;
				pos.z += 200;
				winFailEffect = Instantiate( obj, pos, Quaternion.identity ) as GameObject;
				
				if( ! m_levelExitSuccess )
				{
					#region fail message
					//Game_FailMessage_Died, Game_FailMessage_TimeOut, Game_FailMessage_Defense, Game_FailMessage_Generic
					Transform t = winFailEffect.transform.FindChild( "Text_String" );
					if( t )
					{
						// The generic message covers every reason without its own case, including
						// NOT_SET and NONE.
						string message = GameData.GenericGameData.Game_FailMessage_Generic;
						switch( m_levelExit_finishReason )
						{
						case EFinishReason.KILLED:				message = GameData.GenericGameData.Game_FailMessage_Died;		break;
						case EFinishReason.TIME_OUT:			message = GameData.GenericGameData.Game_FailMessage_TimeOut;	break;
						case EFinishReason.DEFEND_TARGET_KILLED:message = GameData.GenericGameData.Game_FailMessage_Defense;	break;
						}
						
						t.gameObject.GetComponent<BriteviaText>().Text = BriteviaCore.FindString( message );
					}
					#endregion
				}
    		}
			
    		// The decrement and the test share one expression, so the frame that crosses zero also
    		// triggers the exit.
    		if( (m_delayBeforeExitLevel -= Time.deltaTime) <= 0 )
    		{
				DoLevelExit( m_levelExitSuccess );
			}
    	}
    
        if (showBossAlert_Timer > 0)
        {
            // Fires once, on the frame the timer crosses zero. After that the outer check keeps it
            // idle.
            if ((showBossAlert_Timer -= Time.deltaTime) <= 0)
            {
                GameObject go = Resources.Load("GUI/BossIncoming") as GameObject;
                Vector3 pos = HUD.Instance.transform.position;
                pos.z += 200;
                Instantiate(go, pos, Quaternion.identity);
            }
        }
    }



    /// <summary>
    /// A second call while an exit is pending is ignored with a warning. Once the countdown has
    /// finished, the timer is at or below zero, so a new call would start another exit. Analytics
    /// are logged at once, not when the level actually exits.
    /// </summary>
    public void DoDelayedLevelExit(bool success, EFinishReason finishReason)
    {
        if (m_delayBeforeExitLevel > 0)
        {
            L.LogWarning("DoDelayedLevelExit already called once!!!");
            return;
        }

        m_levelExitSuccess = success;
        m_levelExit_finishReason = finishReason;

        m_delayBeforeExitLevel = DelayBeforeExitLevel;
        DoEOMFlurryStuff(success, finishReason);
        DoEOMFrontEndStuff();
    }



    /// <summary>
    /// Reads CarControl.get() directly for health, damage and power-slide stats, so the player car
    /// must still exist when an exit begins.
    /// </summary>
    private void DoEOMFlurryStuff(bool success, EFinishReason finishReason)
    {
        if (success)
        {
        	// A MissionEarnings is built only to read its TrinketValue for the completion event.
        	MissionEarnings me = new MissionEarnings();
            Flurry.LogEvent("Mission_Completed", me.TrinketValue, Profile.PlayerLevel, GetMissionName());
        }
        else
        {
            Flurry.LogEvent("Mission_Failed", (int)finishReason, GetMissionPctComplete(), GetMissionName());
        }

		Flurry.LogEvent("Mission_Time", GetMissionTime(), GetNumRevivesUsed(), GetMissionName());

        Flurry.LogEvent("Player_Health", (int)CarControl.get().GetHealth(), success ? 1 : 0, GetMissionName());
        Flurry.LogEvent("Health_Collected_In_Mission", (int)CarControl.get().healthCollected, success ? 1 : 0, GetMissionName());

        float damageFromSourceTotal = 0f;
		#region health breakdown flurry		
        // The first 13 entries of damageFromSource are summed to form the denominator for the
        // percentages below.
        int numDamageFromSource = 13;
        for (int i = 0; i < numDamageFromSource; i++)
        {
            damageFromSourceTotal += CarControl.get().damageFromSource[i];
        }

        // Each source takes two chars, filled by FlurryBlock.SetCharsFromChar at offset i*2.
        // Example: damage 30 and 10 out of a total of 40 gives 75 and 25, with percentages
        // truncated. A zero total writes all zeros and so avoids a division by zero.
        char[] buf = new char[numDamageFromSource * 2];
        for (int i = 0; i < numDamageFromSource; ++i)
        {
            ushort pct = damageFromSourceTotal > 0f ? (ushort)(CarControl.get().damageFromSource[i] / damageFromSourceTotal * 100f) : (ushort)0;
            FlurryBlock.SetCharsFromChar(pct, buf, i * 2);
        }
        Flurry.LogEvent("Damage_Taken_In_Mission", 0, 0, new string(buf));


		CarControl cc = CarControl.get();
		Flurry.LogEvent( "Power_Slide_Success_Rate", cc.powerSlideSuccesses, cc.powerSlideAttempts );
		
		#endregion

		//flurry - loot gained
		int currency = 0;
		// Loot names that don't resolve are skipped. Each card is logged as its own event, while
		// trinket currency values are summed into one total.
		for( int i=0;i<Profile.LootCount; ++i )
		{
			CollectibleData trinket = GameData.Find<CollectibleData>( Profile.GetLoot( i ) );
			if( !trinket ) continue;
			
			CardData card = trinket as CardData;
			if( card ) 
			{
				Flurry.LogEvent( "Loot_Gained", GetNumRevivesUsed(), GetMissionAsInt(), trinket.name );
			}
			else
			{
				TrinketData td = trinket as TrinketData;
				if( td )
				{
					currency += td.CurrencyValue;
				}
			}
		}
		Flurry.LogEvent( "Currency_Collected_In_Mission", currency, 0, GetMissionName() );
    }
    void DoEOMFrontEndStuff()
    {
        

        
    }
    /// <summary>
    /// This is called after stats tally/displayed and some delay.
    /// Time to leave this scene and bring up frontend.
    /// </summary>
    void DoLevelExit(bool success)
    {
		// The splash is removed before the scene hand-off.
		if( winFailEffect ) 
		{
			GameObject.Destroy( winFailEffect );
			winFailEffect = null;
		}
        // The player is disabled before any unlock or achievement work and before EndMission.
        CarControl.get().DisablePlayer();

        if (success)
        {
            GameManagerScript.LevelParams levelParams = GameManagerScript.get().levelParams;
            foreach (MissionData mission in levelParams.missionData.unlockedMissions)
            {
                // Null entries are skipped, as the existing note explains.
                if (mission != null) //unfortunately can set array sizes in inspector without values
                    Profile.UnlockMission(mission.name);
            }



			// Beating the tutorial grants only the tutorial achievement. Any other successful
			// mission re-checks every chapter.
			if( levelParams.missionData.name == "Mission_0_0_TUT_data" )
			{
				Achievements.Complete( Achievements.ID.CompleteTutorial );
			} 
			else
			{
				// Covers chapters 1 to 6 with missions 1 to 6 each. A chapter achievement fires
				// only when all six missions have a beaten count above zero. This runs on every
				// successful exit, so Complete can be called again for a chapter already done.
				for( int i=1; i<=6; ++i )
				{
					int missionsCompleteInChapter = 0;
					for( int j=1; j<=6; ++j )
					{
						if( Profile.GetMissionBeatenCount(i, j) > 0 ) missionsCompleteInChapter++;
					}
					if( missionsCompleteInChapter == 6 )
					{
						switch( i )
						{
						case 1:	Achievements.Complete( Achievements.ID.CompleteChapter1 );	break;
						case 2:	Achievements.Complete( Achievements.ID.CompleteChapter2 );	break;
						case 3:	Achievements.Complete( Achievements.ID.CompleteChapter3 );	break;
						case 4:	Achievements.Complete( Achievements.ID.CompleteChapter4 );	break;
						case 5:	Achievements.Complete( Achievements.ID.CompleteChapter5 );	break;
						case 6:	Achievements.Complete( Achievements.ID.CompleteChapter6 );	break;
						}
					}
				}
			}
			// Needs the mission level Mission_6_1_K and zero equipped items on the current car.
			if( levelParams.missionLevelName == "Mission_6_1_K" && Profile.Inventory.GetNumEquippedItems( Profile.CurrentCar )==0 )
				Achievements.Complete( Achievements.ID.Complete6_1_Unequipped );
				
			
        }
		GameManagerScript.get().EndMission( success );
    }
	/// <summary>
	/// Logs kill counts from the player car, one event per non-zero entry, and totals them for a
	/// log line. killsByWeapon is indexed [j, i], where i is the slot index mapped to ItemSlot i+1.
	/// Slots with no weapon are skipped, and their counts are left out of the total.
	/// </summary>
	private void FlurryZombieKills()
	{
		CarControl cc = CarControl.get();
		int totalKills = 0;
		for( int i=0; i<cc.killsByCollision.Length; ++i )
		{
			if( cc.killsByCollision[i] > 0 )
			{
                Flurry.LogEvent("Zombie_Kills_By_Collision", cc.killsByCollision[i], i, GetMissionName());
                totalKills += cc.killsByCollision[i];
			}
		}
		for( int i=0; i<cc.killsByCollision_powerSlide.Length; ++i )
		{
			if( cc.killsByCollision_powerSlide[i] > 0 )
			{
				Flurry.LogEvent( "Zombie_Kills_By_Collision_PowerSlide", cc.killsByCollision_powerSlide[i], i, GetMissionName() );
                totalKills += cc.killsByCollision_powerSlide[i];
            }
        }
		L.Log( "UpperBounds:" + cc.killsByWeapon.GetUpperBound( 0 ) + "  " + cc.killsByWeapon.GetUpperBound( 1 ) );
		for( int i=0; i<=cc.killsByWeapon.GetUpperBound(1); ++i )
		{
			WeaponBaseScript wbs = cc.GetWeaponInSlot( (ItemSlot)(i+1) );
			if( !wbs ) continue;
			for( int j=0; j<=cc.killsByWeapon.GetUpperBound(0); ++j )
			{
				if( cc.killsByWeapon[j,i] > 0 )
				{
					Flurry.LogEvent( "Zombie_Kills_By_Weapon", cc.killsByWeapon[j,i], wbs.itemData.flurryID, GetMissionName() );
                    totalKills += cc.killsByWeapon[j, i];
                }
            }
        }
        L.Log("INFO: NumKills this mission: " + totalKills);
	}
    public string GetMissionName()
    {
        // Returns the mission field of the current missionData, which is used as the label on most
        // analytics events.
        return GameManagerScript.get().levelParams.missionData.mission;
    }
    public int GetMissionAsInt()
    {
        return GameManagerScript.get().levelParams.missionData.GetMissionAsInt();
    }
    public int GetMissionTime()
    {
    	// Truncates to whole seconds; for example, 83.9 s gives 83.
    	return (int)(Time.time - m_missionStartTime); 
    }
    public int GetMissionPctComplete()
    {
        // Returns 0 when there is no ObjectiveManager; otherwise the percent done is truncated to
        // an int.
        return (ObjectiveManager.get())?(int)ObjectiveManager.get().GetPercentDone():0;
    }

    #region player leveled up
    /// <summary>
    /// Refreshes the debug text first, then notifies every live character. Null or destroyed
    /// entries are skipped.
    /// </summary>
    public void OnPlayerLeveledUp(int numLevels)
    {
        UpdateEnemyAndPlayerLevelDebugText(false);
        
        foreach (Character c in CharacterManagerScript.get().getCharacters())
        {
            if (c)
            {
                c.OnPlayerLeveledUp(numLevels);
            }
        }
    }
    #endregion

    #region effects of revive

    /// <summary>
    /// When the easy-mode revive setting is on, this turns on EasyMode and resets every ZombieBase
    /// present now to the mission gear score. Zombies spawned later are not touched here. The
    /// revive count increases whether or not that setting is on.
    /// </summary>
    public void OnRevive()
    {
        if (GameData.GenericGameData.Game_easyModeRevive)
        {
            EasyMode = true;

            //lock enemy levels
            //store desired gear scores
            GameManagerScript.LevelParams levelParams = GameManagerScript.get().levelParams;
            if( levelParams != null )
            {
                int levelGS = levelParams.missionData.MissionGearScore;

				// FindObjectsOfType scans the scene for active objects of the type, so it runs
				// once per revive rather than per frame.
				ZombieBase[] zombies0 = Object.FindObjectsOfType(typeof(ZombieBase)) as ZombieBase[];
				foreach (ZombieBase zombie in zombies0)
				{
                    zombie.ChangeGearScore(levelGS);
                }
            }
        }

        m_numPlayerRevivesUsed++;
    }

    public int GetNumRevivesUsed()
    {
        return m_numPlayerRevivesUsed;
    }
    #endregion


    /// <summary>
    /// Set to true only by OnRevive in this class.
    /// </summary>
    public bool EasyMode { get; set; }


	/// <summary>
	/// Picks one child of the named group uniformly at random. The int Random.Range excludes its
	/// upper bound, so 4 children give indices 0 to 3. A missing group or a group with no children
	/// yields a default PosRot at the origin, which StartMission treats as not found.
	/// </summary>
	public static MathUtil.PosRot GetRandomSpawnPoint( string groupName )
	{
		GameObject group = GameObject.Find( groupName );
		if( !group ) 
		{
			L.Log("Warning: No GameObject called " + groupName);
			return new MathUtil.PosRot();
		}
		System.Collections.Generic.List<GameObject> children = GenUtil.getChildren( group );
		if( children == null || children.Count == 0 ) 
		{
			L.Log("Warning: No GameObjects under " + groupName);
			return new MathUtil.PosRot();
		}
		GameObject child = children[ Random.Range( 0, children.Count ) ];
		return new MathUtil.PosRot( child.transform.position, child.transform.rotation );
	}
	
	/// <summary>
	/// Reads only the stored success flag, so it stays true after the countdown ends.
	/// HaveLostTheGame, by contrast, is true only while an exit is pending.
	/// </summary>
	public bool HaveWonTheGame()
	{
		bool t = true;
		return m_levelExitSuccess == t;
	}
	public bool HaveLostTheGame()
    {
        return IsMissionEnding() && !m_levelExitSuccess;
    }
    /// <summary>
    /// True from DoDelayedLevelExit until the exit countdown reaches zero.
    /// </summary>
    public bool IsMissionEnding()
    {
        return m_delayBeforeExitLevel > 0;
    }


    #region boss
    /// <summary>
    /// Set by HandleExtraCharacter. Each spawn overwrites it, so only the last boss spawned is
    /// kept. It also gates the alert timer in OnLevelsDoneLoading_PostWait.
    /// </summary>
    public Character boss = null; //to find boss when the boss alert displays
    private float showBossAlert_Timer = 0f;
    #endregion


    #region progressive goals
    /// <summary>
    /// this is a generic object that can be passed around and updated with the progress of a mission goal.
    /// lots of strings made using this scheme
    /// </summary>
    public class ProgressiveGoal
    {
        /// <summary>
        /// count is the progress so far and total is the target, which defaults to 1.
        /// </summary>
        public int count = 0;
        public string caption;
        public int total = 1;

        public ProgressiveGoal(string caption, int total)
        {
            this.caption = caption;
            this.total = total;
        }
    }

    /// <summary>
    /// There are two slots, so any index other than 0 or 1 throws IndexOutOfRangeException in the
    /// three accessors below.
    /// </summary>
    private ProgressiveGoal[] progressiveGoals = new ProgressiveGoal[2];
    public void ResetProgressiveGoal(int which)
    {
        // An empty slot is null, and GetProgressiveGoal returns null for it.
        progressiveGoals[which] = null;
    }
    public void SetProgressiveGoal(int which, ProgressiveGoal pg)
    {
        progressiveGoals[which] = pg;
    }
    public ProgressiveGoal GetProgressiveGoal(int which)
    {
        return progressiveGoals[which];
    }
    #endregion





    

    #region extra info to know/display

    public float GetDistanceToNextObjective()
    {
        // Returns -1 when there is no ObjectiveManager or no current objective.
        Objective nextObjective = (ObjectiveManager.get()) ? ObjectiveManager.get().GetCurrent() : null;
        if (nextObjective != null)
        {
            return nextObjective.GetDistanceToGoal();
        }
        else
        {
            return -1;
        }
    }
    #endregion

    #region hidden crates

    private int numHiddenCratesFound = 0;
    public void IncrementHiddenCratesFound()
    {
        numHiddenCratesFound++;
        // The equality test fires the achievement only once, on the second crate; later crates
        // don't trigger it again.
        if (numHiddenCratesFound == 2) { Achievements.Complete(Achievements.ID.Discover2HiddenCratesInMission); }
    }
    #endregion

    #region extra mission items (bosses)

    /// <summary>
    /// -1 means no default gear score. It is written and read only by
    /// UpdateEnemyAndPlayerLevelDebugText.
    /// </summary>
    private int optionalDefaultGearScore = -1;
    private void HandleExtraMissionItems( GameManagerScript.LevelParams levelParams )
    {
        // A null list means no extra items, so no boss roll happens.
        if (levelParams.missionData.extraMissionItems == null)
        {
            return;
        }

        foreach (MissionData.ExtraMissionItem emmi in levelParams.missionData.extraMissionItems)
        {
            // Entries of type None name no boss and are skipped.
            if (emmi.bossToSpawn != Character.ECharacterType.None)
            {
                bool missionRequirementMet = true;
                int bossPctToSpawn = emmi.bossPctToSpawn;
                bool forceIfFailedAllMissions = false;
                // With a required mission, that mission must have been beaten at least once, and
                // the item's own percentage applies.
                if (emmi.bossRequiredMission != null)
                {
                    missionRequirementMet = false;
                    string bossRequiredMissionName = emmi.bossRequiredMission.name;
                    if (Profile.GetMissionBeatenCount(bossRequiredMissionName) > 0)
                    {
                        missionRequirementMet = true;
                    }
                }
                else
                {
                    //a boss spawns for certain the first time a mission with no required mission is played, at the prime location
                    if (Profile.GetMissionBeatenCount(levelParams.missionData.name) == 0)
                    {
                        // On a first play of a mission with no required mission, the spawn chance
                        // is forced to 100 and the boss is sent to the prime location.
                        bossPctToSpawn = 100;
                        forceIfFailedAllMissions = true;
                    }
                }

                // Random.value is in [0, 1], so a percentage of 25 spawns when the roll is at most
                // 0.25, and 100 always spawns.
                if (missionRequirementMet && (Random.value * 100f <= bossPctToSpawn))
                {
                    HandleExtraCharacter(emmi.bossToSpawn, emmi.bossGearScore, forceIfFailedAllMissions);
                }
            }
        }
    }

    /// <summary>
    /// Only children more than 80 units from the player are candidates; the distance is compared
    /// squared as 6400 against sqrMagnitude, which avoids a square root. The prime child's position
    /// is recorded even when it is closer than that, and it wins over the random pick. When no
    /// child is far enough, nothing spawns, even if a prime location was found.
    /// </summary>
    private void HandleExtraCharacter(Character.ECharacterType type, int gearScore, bool spawnAtPrimeLocation)
    {
        GameObject spawnLocs = GameObject.Find("BossSpawnLocations");
        if (!spawnLocs)
        {
            L.LogError("Want to spawn boss, but no object named BossSpawnLocations!!");
            return;
        }

        Vector3 primeLoc = Vector3.zero;
        float formerMinDist = 80 * 80;
        List<Vector3> farEnough = new List<Vector3>();
        for (int i = 0; i < spawnLocs.transform.GetChildCount(); i++)
        {
            Vector3 loc = spawnLocs.transform.GetChild(i).position;
            if (spawnAtPrimeLocation && spawnLocs.transform.GetChild(i).gameObject.name == "BossSpawnLoc_Prime")
            {
                primeLoc = loc;
            }

            if ((loc - CarControl.get().transform.position).sqrMagnitude > formerMinDist)
            {
                farEnough.Add(loc);
            }
        }

        if (farEnough.Count == 0)
        {
            L.LogError("Want to spawn boss, but no children under BossSpawnLocations object!!");
            return;
        }

        Vector3 spawnLoc;
        // A prime location at the origin is treated as absent, so the random pick is used instead.
        if (primeLoc != Vector3.zero)
        {
            spawnLoc = primeLoc;
        }
        else
        {
            spawnLoc = farEnough[Random.Range(0, farEnough.Count)];
        }

        CharacterManagerScript.SpawnParams sp = new CharacterManagerScript.SpawnParams();
        sp.type = type;
        sp.gearScore = gearScore;
        sp.position = spawnLoc;
        sp.rotation = Quaternion.identity;
        // Each spawn sets boss; the sequence ends here with Spawn returning the character.
        boss = CharacterManagerScript.get().Spawn(sp);
    }

    #endregion

	
	public bool IsSurvivalMission()
	{
		// Returns true as soon as any objective is an Objective_Survive.
		foreach( Objective o in ObjectiveManager.get().Objectives )
		{
			if( o is Objective_Survive )
				return true;
		}
		return false;
	}

    /// <summary>
    /// NOT_SET holds until an exit begins. The numeric values are logged as ints in the
    /// Mission_Failed event.
    /// </summary>
    public enum EFinishReason
    {
        NOT_SET = 0,
        NONE = 1,
        TIME_OUT = 2,
        KILLED = 3,
        DEFEND_TARGET_KILLED = 4,
    }
}
