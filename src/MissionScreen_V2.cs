/*
 * Mission select screen. On its first show it builds a fixed grid of six levels with six mission
 * slots each: every level page holds a mission list whose icons show coming soon, unlocked, locked
 * or locked boss. OnLevelSelect enables only the chosen level's list. OnMissionSelect opens a
 * launch dialog for an unlocked mission, moves the dialog's first tween frame to the icon's
 * position and fills in one warning line. Launching calls the static GotoMission, which may push
 * the chapter screen first, then records the mission in the profile and starts it through
 * GameManagerScript. isDialogueOpen keeps Escape from leaving the screen while the dialog is up.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class MissionScreen_V2 : FrontEndScreen
{
    public GameObject missionIconPrefab;
    public GameObject missionLockedPrefab;
    public GameObject missionComingSoonPrefab;
    public GameObject missionLockedBossPrefab;
    
    public BriteviaScrollList levelScrollList;
    public GameObject missionListPrefab;
    public GameObject missionDialogPrefab;
    public BriteviaTweener screenTweener;
    public BriteviaText debugText;
    public LocalizedString chapterString;
    /// <summary>
    /// Set true when a launch dialog opens and false by the dialog's closed callback. Update checks
    /// it so Escape does not pop the screen under the dialog.
    /// </summary>
    public bool isDialogueOpen;

    private List<Level> levels = new List<Level>();
    /// <summary>
    /// Index into levels, written by OnLevelSelect and read by CurrentMissionScrollList; it starts
    /// at 0.
    /// </summary>
    private int currentLevelIndex;

    private class Level
    {
        public int levelID;
        public GameObject missionList;
    }

    private class Mission
    {
    }

    public override void OnShow()
    {
        // The grid is built once, because later calls return early when levelScrollList already
        // has items. The icons still run their show logic on every show.
        InitializeLevelData();
        InitializeIcons();
        // Pickers stay off while the screen tweens in, and OnReady turns them back on.
        SetPickersEnabled(false);
        screenTweener.Go(BriteviaTweener.Position.End);
    }

    public override void OnHide()
    {
        screenTweener.Go(BriteviaTweener.Position.Start);
    }

    public override void OnReady()
    {
        SetPickersEnabled(true);
    }

    public override bool IsReady
    {
        get { return screenTweener.IsDone; }
    }

    void Awake()
    {
        Destroy(debugText.gameObject);
    }

    public override void OnUpdate()
    {
    }

    public void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            //Only Back out if options and dialogs are not up
            if (!OnboardingData.Active && GameObject.Find("OptionsDialog(Clone)") == null && isDialogueOpen == false)
                OnGarage();
        }
    }

    public void OnGarage()
    {
        ScreenManager_V2.Instance.PopScreen();
    }

    public void OnLevelSelect(int index)
    {
        currentLevelIndex = index;

        for (int i = 0; i < levels.Count; ++i)
        {
            var level = levels[i];
            // Only the selected level's list stays enabled; for example, index 2 enables the third
            // list and disables the other five.
            level.missionList.GetComponentInChildren<BriteviaScrollList>().Enabled = (i == index);
        }
    }
    
    public static void GotoMission(MissionData missionData) {
        // Default entry point, which checks for a pending chapter intro first.
        GotoMission(missionData, checkForChapter: true);
    }

    public static void GotoMission(MissionData missionData, bool checkForChapter) {
        // MissionData is handed to ChapterScreen through its static setter before PushScreen, so
        // the new screen's Awake can take it. That screen's Continue calls back here with
        // checkForChapter false.
        if (checkForChapter && ChapterScreen.ShouldShow(missionData)) {
            ChapterScreen.MissionData = missionData;
            ScreenManager_V2.Instance.PushScreen("Chapter");
            return;
        }

        Profile.CurrentMission = missionData.name;

        GameManagerScript.LevelParams levelParams = new GameManagerScript.LevelParams();

        levelParams.missionData = missionData;

        // Devices rated NORMAL or above load baseLevel, and lower ones load baseLevelLow.
        if (GenUtil.GetPerformanceType() >= GenUtil.EPerformanceType.NORMAL)
            levelParams.baseLevelName = missionData.baseLevel;
        else
            levelParams.baseLevelName = missionData.baseLevelLow;

        levelParams.missionLevelName = missionData.mission;

        // For a mission the profile has not yet played, the time since the profile's first run is
        // logged and sent to Flurry. For example, 3 days and 5 hours gives Days 3 and TotalHours
        // 77. The check runs before Profile.PlayMission.
        if (!Profile.IsMissionPlayed(missionData.name))
        {
            DateTime installDate = Profile.GetFirstRunTime();
            TimeSpan installDuration = DateTime.UtcNow - installDate;

            L.Log("NewMission: Days since install:" + installDuration.Days + " (hours:" + installDuration.TotalHours + ")");
            Flurry.LogEvent("Mission_Progress_By_Date", installDuration.Days, 0, installDate.ToShortDateString());
        }

        Profile.PlayMission(missionData.name);
        GameManagerScript.get().StartMission(levelParams);
    }

    public void OnMissionSelect(int index)
    {
        BriteviaScrollList missionList = CurrentMissionScrollList();
        var missionItem = missionList.GetItem(index);
        // The item's data is the MissionData stored by AddObject in InitializeLevelData, and it is
        // null for slots with no mission.
        MissionData missionData = (MissionData)missionItem.data;

        // Empty, coming-soon and locked slots open no dialog.
        if (missionData == null || missionData.comingSoon || !IsMissionUnlocked(missionData))
            return;

        //Dialog Initialized
        var dialogOptions = new Dialog.Options();
        dialogOptions.title = string.Format("{0}", BriteviaCore.FindString(missionData.fancyName, missionData.fancyNameLocalized));
        dialogOptions.body = BriteviaCore.FindString(missionData.missionDetails);

        // The launch callback goes through the one-argument GotoMission, so a pending chapter
        // intro is still shown. The closed callback clears isDialogueOpen.
        var launchDialog = Dialog.Show(missionDialogPrefab, dialogOptions,
            delegate() // Launch
            {
                GotoMission(missionData);   
            },
            delegate() // Closed
            {
                isDialogueOpen = false;
            },
            true);

        isDialogueOpen = true;

        // THis is pretty hardcoded. Any issue in the future could be just here
        Dialog launchDialogRoot = launchDialog.GetComponent<Dialog>();
        if (launchDialogRoot != null) {       // Probably always going to be the case, but cheching anyways.
            // The x and y of frame 0 are replaced with the selected icon's world position, and its
            // own z is kept, so that frame's position sits over the icon.
            int endFrameNumber = 0;
            Vector3 p0 = missionItem.gameObject.transform.position;           // Position to be.
            Vector3 p1 = launchDialogRoot.Tweener.frames[endFrameNumber].position;  // Final Tweened Position, get x y data from this...
            Vector3 newEndPosition = new Vector3(p0.x, p0.y, p1.z);
            launchDialogRoot.Tweener.frames[endFrameNumber].position = newEndPosition;
        }
        // ------
        
        // Launch dialog tweaks
        MissionSelectDialog launchDialogComp = launchDialog.GetComponent<MissionSelectDialog>();

        if (launchDialogComp != null)
        {
            // The number of cards in the inventory decides which card-count warning, if any, is
            // chosen.
            int cardCount = Profile.Inventory.Count;
            string warningMessage = string.Empty;

            // The launch dialog shows one message. A gear score rated Hard or worse comes first, then
            // 64+ cards, then 60+ cards, else the plain gear-score comparison.
            GenericGameData.Difficulty difficulty =  GameData.GenericGameData.GetDifficulty(missionData.MissionGearScore);

            launchDialogComp.cardWarningCycler.Enabled = true;
            // done marks the card-count messages so they skip the difficulty colour tag added
            // below.
            bool done = false;

            // For example, a difficulty below Hard with 61 cards takes the 60+ branch: its text is
            // formatted with 64 and marked done.
            if (difficulty >= GenericGameData.Difficulty.Hard)
            {
                warningMessage = string.Format(BriteviaCore.FindString(launchDialogComp.gearScoreWarningMessage), missionData.MissionGearScore);
            }
            else if (cardCount >= 64)
            {
                warningMessage = string.Format(BriteviaCore.FindString(launchDialogComp.cardCount64Message), 64);
                done = true;
            }
            else if (cardCount >= 60)
            {
                warningMessage = string.Format(BriteviaCore.FindString(launchDialogComp.cardCount60Message), 64);
                done = true;
            }
            else
            {
                warningMessage = string.Format(BriteviaCore.FindString(launchDialogComp.gearScoreOkMessage), Profile.GearScore, missionData.MissionGearScore);
            }

            // Every branch assigns a formatted string, so this case arises only when the looked-up
            // text formats to nothing.
            if (string.IsNullOrEmpty(warningMessage))
            {
                launchDialogComp.cardWarningText.Visible = false;
            }
            else
            {
                // The cycler gets white and gray as its colours whenever a warning is shown.
                launchDialogComp.cardWarningCycler.Colors = new Color[] { Color.white, Color.gray };

                if (!done)
                {
                    // Colour tag named after the difficulty, e.g. "<C=Hard>text<C/>".
                    warningMessage = string.Format("<C={0}>{1}<C/>", difficulty.ToString(), warningMessage);
                }

                launchDialogComp.cardWarningText.Visible = true;
                launchDialogComp.cardWarningText.Text = warningMessage;
            }
        }

        // The icon's own selection handling runs after the dialog is configured.
        MissionIcon missionEntry = missionItem.gameObject.GetComponent<MissionIcon>();
        missionEntry.OnSelected();

    }

    private void SetPickersEnabled(bool enabled)
    {
        BriteviaScrollPicker[] pickers = GetComponentsInChildren<BriteviaScrollPicker>();
        foreach (var scrollPicker in pickers)
        {
            scrollPicker.enabled = enabled;
        }
    }

    private void InitializeLevelData()
    {
        if (levelScrollList.ItemCount > 0)
            return; // Already initialized

        // Add level icons
        for (int levelIndex = 1; levelIndex <= 6; ++levelIndex)
        {
            // Create level data for this level
            var levelData = new Level();
            levelData.levelID = levelIndex;
            levelData.missionList = (GameObject)Instantiate(missionListPrefab);
            levelData.missionList.name = string.Format("level_item_{0}", levelIndex);

            // chapterString is a format pattern whose {0} receives the level number, so level 3
            // puts 3 in the label.
            string levelString = string.Format((string)chapterString, levelData.levelID);
            levelData.missionList.GetComponentInChildren<BriteviaText>().Text = levelString;
            
            MissionList missionScrollList = levelData.missionList.GetComponentInChildren<MissionList>();
            missionScrollList.name = string.Format("mission_list_{0}", levelIndex);
            missionScrollList.LevelList = levelScrollList as LevelScrollList;
            missionScrollList.Handler = gameObject;
            missionScrollList.onSelectItem = "OnMissionSelect";      // This is an overloaded string

            // Add mission icons
            for (int missionIndex = 1; missionIndex <= 6; ++missionIndex)
            {
                // Find mission data
                var missionData = FindMission(levelIndex, missionIndex);

                GameObject missionIconObject = null;
                // Coming soon takes precedence over lock state. Next comes unlocked, and after
                // that locked boss or plain locked. A null slot is never unlocked and is not a
                // boss, so it gets the plain locked icon.
                if (missionData != null && missionData.comingSoon)
                {
                    missionIconObject = (GameObject)Instantiate(missionComingSoonPrefab);
                    missionIconObject.name = "coming_soon_mission_" + levelIndex + "_" + missionIndex;

                }
                else if (IsMissionUnlocked(missionData))
                {
                    missionIconObject = (GameObject)Instantiate(missionIconPrefab);
                    missionIconObject.name = "mission_" + levelIndex + "_" + missionIndex;
                }
                else
                {
                    if (missionData != null && missionData.bossBattle)
                    {
                        missionIconObject = (GameObject)Instantiate(missionLockedBossPrefab);
                    }
                    else
                    {
                        missionIconObject = (GameObject)Instantiate(missionLockedPrefab);
                    }

                    missionIconObject.name = "locked_mission_" + levelIndex + "_" + missionIndex;
                }

                MissionIcon missionIcon = missionIconObject.GetComponent<MissionIcon>();
                missionIcon.SetMissionData(missionData);

                // The mission data stored with the item is what OnMissionSelect reads back by
                // index.
                missionScrollList.AddObject(missionIcon.gameObject, BriteviaScrollList.Item.Type.Icon, missionData);
            }

            missionScrollList.Reframe();

            // Add to lists
            levels.Add(levelData);


            levelScrollList.AddObject(levelData.missionList);
        }

        levelScrollList.Reframe();
    }

    private void InitializeIcons ()
    {
        // Calls OnShow on every MissionIcon in every level's list, each time the screen is shown.
        foreach (var level in levels) {
            var scrollList = level.missionList.GetComponentInChildren<BriteviaScrollList>();
            foreach (var item in scrollList.Items) {
                var icon = item.gameObject.GetComponent<MissionIcon>();
                if (icon != null)
                    icon.OnShow();
            }
        }
    }

    private MissionData FindMission(int levelID, int missionID)
    {
        // Linear search through GameData.Missions in which the first match wins; it returns null
        // when no mission has both IDs.
        foreach (MissionData data in GameData.Missions)
        {
            
            if (data.levelID == levelID && data.missionID == missionID)
            {
                return data;
            }
        }

        return null;
    }

    private bool LevelHasUnlockedMission(int levelID)
    {
        for (int i = 1; i <= 6; ++i)
        {
            MissionData data = FindMission(levelID, i);
            if (data != null && Profile.IsMissionUnlocked(data.name))
            {
                return true;
            }
        }

        return false;
    }

    private BriteviaScrollList CurrentMissionScrollList()
    {
        if (levels == null)
        {
            return null;
        }

        // An index outside the range of levels is logged and yields null instead of throwing.
        if (currentLevelIndex < 0 || currentLevelIndex >= levels.Count) 
        {
            Debug.LogError("Invalid currentLevelIndex: " + currentLevelIndex + ", Levels Count: " + levels.Count);
            return null;
        }

        return levels[currentLevelIndex].missionList.GetComponentInChildren<BriteviaScrollList>();
    }

    private bool IsMissionUnlocked(MissionData missionData)
    {
        // A null mission is locked. Otherwise the mission is unlocked when the profile says so, or
        // when it is level 1, mission 1.
        if (missionData != null)
        {
            if (Profile.IsMissionUnlocked(missionData.name))
            {
                return true;
            }

            // Level 1 mission 1 is always unlocked.
            if (missionData.levelID == 1 && missionData.missionID == 1)
            {
                return true;
            }
        }

        return false;
    }
}
