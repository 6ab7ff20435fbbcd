/*
 * Shows a chapter intro screen before a mission whose intro the player has not yet continued past.
 * A caller stores the mission through the static MissionData setter, and Awake moves it into the
 * instance field before the screen is shown. A Menu state machine goes from Init to Idle, and both
 * buttons move it to Exit. Exit runs the exitAction chosen by OnBack or OnContinue. Continue
 * writes a PlayerPrefs flag so that ShouldShow returns false next time, then starts the mission
 * through MissionScreen_V2.GotoMission without checking for a chapter again.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChapterScreen : FrontEndScreen
{
    public BriteviaTweener backButtonTweener;
    /// <summary>
    /// Format pattern for the PlayerPrefs key. CompletedKey fills {0} with the mission data's name,
    /// so each mission keeps its own shown flag.
    /// </summary>
    private static readonly string saveKey_chapterShown = "Chapter [{0}]";
    public static MissionData MissionData {            // Allows for caller to set before ChapterScreen probably spawns, awake, etc.
        set
        {
            if (value == null)
            {
                Debug.LogError("Attempting to set ChapterScreen.MissionData with NULL.");
            }
            static_missionData = value;
        }
    }

    /// <summary>
    /// Hand-off slot written by the MissionData setter and read only once, in Awake.
    /// </summary>
    private static MissionData static_missionData;
    private MissionData missionData;                  // Copy of static_missionData initialized in Awake and never set back to null...
    private List<BriteviaTweener> tweeners;
    private Menu menu = new Menu();
    private System.Action exitAction;

    private void Awake()
    {
        missionData = static_missionData;          // Copy and clear static mission data so nobody else uses of this static data.
        static_missionData = null;

        // Init names Idle as its next state and State_Init_Init as its handler. Exit has no next
        // state, and its handler runs whatever exitAction was set.
        menu.AddState(new Menu.State("Init", "Idle", State_Init_Init));
        menu.AddState(new Menu.State("Idle"));
        menu.AddState(new Menu.State("Exit", string.Empty, State_Init_Exit));

        // Gatther up tweeners
        tweeners = new List<BriteviaTweener>(GetComponentsInChildren<BriteviaTweener>());

        // Might as well remove the back button if not.
        if (missionData != null && !missionData.chapterScreenAllowBack)
        {
            // Once the back button's tweener is out of the list, OnShow and OnHide never move it
            // and IsReady never waits for it.
            tweeners.Remove(backButtonTweener);
        }
    }

    public override bool IsReady
    {
        get
        {
            // Ready only when every gathered tweener reports done; an empty list counts as ready.
            foreach (BriteviaTweener tweener in tweeners) {
                if (!tweener.IsDone) {
                    return false;
                }
            }
            return true;
        }
    }

    public override bool? LockInput
    {
        get {
            if (menu.CurrentState == "Idle") {   // When idle we want the screen to receive user input, otherwise not
                return false;
            }
            else {
                return true;
            }
        }
    }

    public override void OnUpdate()
    {
        // Treat esc as back
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // Escape goes through the same path as the back button, so it chooses a plain pop and
            // enters Exit.
            this.OnBack();
        }
        menu.Update();
    }

    //
    // UIScreen overrides
    //

    public override void OnShow()
    {
        // Instantiate Chapter Screen prefab!
        if (missionData != null && missionData.chapterScreenPrefab.Asset != null)
        {
            GameObject chapterPrefabInstance = (GameObject)Instantiate(missionData.chapterScreenPrefab.As<GameObject>());
            // Parenting the instance under this screen ties its lifetime to the screen's object.
            chapterPrefabInstance.transform.parent = this.transform;
            missionData.chapterScreenPrefab.ClearCachedReference();
        }

        // Showing tweens every tracked tweener to its End position, and OnHide sends them back to
        // Start.
        tweeners.ForEach((BriteviaTweener tweener) => { tweener.Go(BriteviaTweener.Position.End); });
    }

    public override void OnHide()
    {
        tweeners.ForEach((BriteviaTweener tweener) => { tweener.Go(BriteviaTweener.Position.Start); });
    }

    //
    // Public Interface
    //

    public static bool ShouldShow(MissionData missionData) {
       
        // There is no chapter screen without mission data and a non-empty prefab path.
        if (missionData == null || missionData.chapterScreenPrefab == null || string.IsNullOrEmpty(missionData.chapterScreenPrefab.Path))
            return false;

        // The key holds 1 once OnContinue has run for this mission, and -1 is the default when the
        // key is absent. On a first visit GetInt returns -1, so the method returns true; after
        // Continue it returns 1, so it returns false.
        int chapterShownCount = PlayerPrefs.GetInt(CompletedKey(missionData), -1);
        if (chapterShownCount == -1)
            return true;
        return false;
    }

    //
    // UI Event Handlers
    //

    public void OnBack() {
        // Going back pops the screen without writing the shown flag, so the intro appears again
        // next time.
        exitAction = ScreenManager_V2.Instance.PopScreen;
        menu.SetState("Exit");
    }

    public void OnContinue() {
        exitAction = () =>
        {
            // The flag is saved before GotoMission runs, and checkForChapter false stops
            // GotoMission from pushing this screen again.
            PlayerPrefs.SetInt(CompletedKey(missionData), 1);
            PlayerPrefs.Save();
            AJavaTools.Backup.DataChanged();
            MissionScreen_V2.GotoMission(missionData, checkForChapter: false);
        };
        menu.SetState("Exit");
    }

    // Initialize
    private void State_Init_Init()
    {
        // Pops at once when no mission data was handed over before Awake.
        if (missionData == null || missionData.chapterScreenPrefab == null)    
        {
            ScreenManager_V2.Instance.PopScreen();
            return;
        }
    }

    private void State_Init_Exit()
    {
        // Only OnBack and OnContinue set exitAction. Entering Exit without one logs an error, and
        // the screen stays up.
        if (exitAction != null)
        {
            exitAction();
        }
        else
        {
            Debug.LogError("Soft Lock situation, no exitAction!");
        }
    }

    // Returns the Completed Key for chapter screen.
    private static string CompletedKey(MissionData missionData) {
        // For example, a mission named M1 gives the key "Chapter [M1]".
        return string.Format(saveKey_chapterShown, missionData.name);
    }
}
