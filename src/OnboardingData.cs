/*
 * Runs a scripted tutorial as one persistent object. A named-state Menu walks an ordered array of
 * Step records whenever gameplay is not running and the screen manager allows it. For each step it
 * finds the UI object the step targets, covers it with a hotspot, a colour cycler and a delayed
 * highlight, and blocks the rest of the screen. A step advances when the player releases the
 * hotspot or presses the dialog button, or when a message arrives through IssueMessage, which the
 * game-specific filter can reject or act on first. Progress is kept in PlayerPrefs and in an
 * Inventory snapshot named Onboarding, which LoadProgress and Rollback restore. The static
 * properties read the single instance to tell other systems whether input, death, the fail screen,
 * daily rewards and loadout sales are allowed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static AStats;
using AJavaTools;

public class OnboardingData : MonoBehaviour
{
    #region Types
    /// <summary>
    /// Chooses what a step waits for and what Step Find searches for. Next waits for the dialog's
    /// ok button, Button_Press for a named button, ScrollList_Select for a named item inside a
    /// named list, and ScrollList_Scroll for the list as a whole.
    /// </summary>
    public enum StepType
    {
        Next,
        Button_Press,
        ScrollList_Select,
        ScrollList_Scroll
    }

    public enum HighlightType
    {
        None,
        Small,
        Medium,
        Large
    }

    /// <summary>
    /// One authored tutorial step, edited in the inspector as part of the steps array. String
    /// fields left empty switch their behaviour off, because every use is guarded by
    /// string.IsNullOrEmpty.
    /// </summary>
    [System.Serializable]
    public class Step
    {
        public StepType stepType;
        public string scrollListName;
        public string itemName;
        public string buttonName;
        public HighlightType highlightType;
        public bool saveProgress;
        public bool unblockInputWhenComplete;
        public string dialogPrefabFullPath;
        public Vector2 dialogPosition;
        public LocalizedString dialogText;            // pushed into the Text component of the onboarding dialog.
        public LocalizedString dialogString;         // set the Data.TextData onto each BriteviaText component that has the given name.
        /// <summary>
        /// When set, Idle parks in Waiting For Object until a GameObject with this name exists in
        /// the scene.
        /// </summary>
        public string waitOnObjectName;
        /// <summary>
        /// When set, the step does not begin until IssueMessage delivers exactly this text.
        /// </summary>
        public string waitForMessage;
        /// <summary>
        /// While the step sits in Step Wait, a message equal to this text finishes the step in the
        /// same way the hotspot does.
        /// </summary>
        public string continueOnMessage;
        /// <summary>
        /// Passed once to HandleOnboardingMessage_GameSpecific with sendOnboardingInt while the
        /// step is in Step Wait.
        /// </summary>
        public string sendOnboardingMessage;
        public int sendOnboardingInt;
        /// <summary>
        /// Passed with sendOnboardingOnLoadInt when LoadProgress resumes saved progress at this
        /// step.
        /// </summary>
        public string sendOnboardingMessageOnLoad;
        public int sendOnboardingOnLoadInt;
        /// <summary>
        /// Turns the asset path into a Resources.Load path in the same way as GetResourcePath. For
        /// example, "Assets/Resources/UI/Dialog.prefab" gives "UI/Dialog", and a path without
        /// "Resources" gives an empty string.
        /// </summary>
        public string DialogResourcePath
        {
            get
            {
                string s = dialogPrefabFullPath;
                if (string.IsNullOrEmpty(s))
                    return string.Empty;

                int startIndex = s.IndexOf("Resources");
                if (startIndex < 0)
                    return string.Empty;
                // The +1 skips the separator that follows the folder name.
                s = s.Substring(startIndex + "Resources".Length + 1);

                int endIndex = s.IndexOf(".prefab");
                if (endIndex < 0)
                    return s;
                s = s.Substring(0, endIndex);

                return s;
            }
        }

        public Step Copy()
        {
            return new Step
            {
                stepType = stepType,
                scrollListName = scrollListName,
                itemName = itemName,
                buttonName = buttonName,
                highlightType = highlightType,
                saveProgress = saveProgress,
                unblockInputWhenComplete = unblockInputWhenComplete,
                dialogPrefabFullPath = dialogPrefabFullPath,
                dialogPosition = dialogPosition,
                dialogText = dialogText,
                waitOnObjectName = waitOnObjectName,
                waitForMessage = waitForMessage,
                continueOnMessage = continueOnMessage,
                sendOnboardingMessage = sendOnboardingMessage,
                sendOnboardingInt = sendOnboardingInt
            };
        }
    }

    /// <summary>
    /// Runtime objects for the step in progress. State_Init_StepBegin creates a new instance for
    /// each step, fills the queued names, and Step Find later resolves those names into the button,
    /// list and item fields.
    /// </summary>
    public class StepData
    {
        public BriteviaButton button;
        public BriteviaScrollList scrollList;
        public GameObject scrollItem;
        public GameObject highlight;
        public BriteviaWidget_ColorCycler cycler;
        public string queuedButton;
        public string queuedScrollList;
        public string queuedItem;
        public bool ready;
        /// <summary>
        /// Keeps State_Update_StepWait from sending the step's message again on later frames. It
        /// resets with each new StepData.
        /// </summary>
        public bool sentOnboardingMessage;

        /// <summary>
        /// Destroy is deferred to the end of the frame. The cycler is removed even if it was
        /// already on the object before the step, and every BriteviaWidget on that object is reset to
        /// white.
        /// </summary>
        public void Kill()
        {
            if (cycler != null)
            {
                GameObject go = cycler.gameObject;
                Destroy(cycler);

                foreach (BriteviaWidget widget in go.GetComponents<BriteviaWidget>())
                {
                    widget.SetColor(Color.white, true);
                }
            }

            if (highlight != null)
            {
                Destroy(highlight);
            }
        }
    }
    #endregion

    #region Debug
    /// <summary>
    /// Debug toggle handler. It turns the option straight back off, overwrites the saved step index
    /// and, if the instance exists, switches to Done, which tears the tutorial down and destroys
    /// its object.
    /// </summary>
    private static void OnStopOnboarding(bool value, DebugOptionBool optBool)
    {
        // immediately clear
        optBool.Set(false, false);

        // reset
        PlayerPrefs.SetInt(stepSaveKey, 10000);

        // stop logic
        if (_internal_instance)
        {
            _internal_instance.menu.SetState("Done");
        }
    }
    /// <summary>
    /// The final argument and the callback are forwarded to DebugOptionBool. Only OnStopOnboarding
    /// reacts to the toggle.
    /// </summary>
    public static DebugOptionBool s_StopOnboarding = new DebugOptionBool("Debug/Stop Onboarding", false, OnStopOnboarding, true);
    #endregion

    #region Save Data Keys
    private static readonly string stepSaveKey = "Onboarding_Step_Index";
    private static readonly string missionSaveKey = "Onboarding_Mission_Count";
    /// <summary>
    /// Format string taking a slot number, so slots are stored as separate keys ending in 0, 1, 2
    /// and so on, packed from 0.
    /// </summary>
    private static readonly string collectibleSaveKey = "Onboarding_Collectible_{0}";
    private static readonly string hardCurrencySaveKey = "Onboarding_Hard_Currency";
    #endregion

    #region Singleton
    /// <summary>
    /// Creates the tutorial object from the shared prefab the first time it is called and keeps it
    /// alive across scene loads. OnDestroy clears the static reference, so the instance can be
    /// created again after Done destroys it.
    /// </summary>
    public static void GuaranteeInstance()
    {
        if (_internal_instance == null)
        {
            GameObject obj = (GameObject)Instantiate(CommonPrefabsScript.get().OnboardingData);
            _internal_instance = obj.GetComponent<OnboardingData>();
            DontDestroyOnLoad(obj);
        }
    }
    private static OnboardingData _internal_instance = null;
    #endregion

    #region Shared Member Data
    public MissionData firstMission = null;
    public ItemData upgradeItem = null;
    /// <summary>
    /// Step index at which the store part of the tutorial begins. Rewards, loadout sales and
    /// inventory rollback are all decided by comparing stepIndex against it.
    /// </summary>
    public int storeStepIndex = 0;
    #endregion

    #region NON-STATIC Member Data
    public Step[] steps = new Step[0];
    public Color[] buttonColors = new Color[0];
    public float buttonColorTime = 1.0f;
    /// <summary>
    /// Prefab paths indexed by the HighlightType value, so it has one slot per enum member. Slot 0
    /// (None) is never loaded because DrawHighlight skips None.
    /// </summary>
    public string[] highlights = new string[System.Enum.GetValues(typeof(HighlightType)).Length];
    /// <summary>
    /// Seconds between scene searches in DelayedFind.
    /// </summary>
    public float findDelay = 0.5f;
    /// <summary>
    /// Screen names on which the input blocker stays off while waiting for a message. On any other
    /// screen it is switched back on.
    /// </summary>
    public string[] passthroughScreens = new string[0];
    public StoreLayout.StickerData storeStickerData = new StoreLayout.StickerData();
    #endregion

    #region STATIC Accessors
    /// <summary>
    /// True only while the tutorial is active and no step index has been saved yet. Once the first
    /// Mission Complete saves an index, FirstMission returns null and this becomes false.
    /// </summary>
    public static bool OnFirstMission
    {
        get
        {
            if (Active)
            {
                MissionData data = FirstMission;
                if (data != null)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Lets the front end jump straight into the first mission during the opening of the tutorial.
    /// It returns false so the normal flow runs in all other cases.
    /// </summary>
    public static bool OverrideFrontEndFlow()
    {
        if (OnFirstMission)
        {
            MissionScreen_V2.GotoMission(FirstMission);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Entry point for game events. It is ignored when the tutorial is inactive, the game-specific
    /// handler may reject it or change state first, and only then does the step machine see the
    /// message.
    /// </summary>
    public static void IssueMessage(string message)
    {
        if (!Active)
            return;

        if (!IssueMessage_GameSpecific(message))
            return;

        _internal_instance.OnMessage(message);
    }

    public static void RollbackToLastCheckpoint()
    {
        if (_internal_instance == null)
            return;

        _internal_instance.RollbackToLastCheckpoint_Internal();
    }

    /// <summary>
    /// An unset or destroyed instance, or a step index past the last step, counts as inactive. An
    /// index of -1 before the first mission still counts as active.
    /// </summary>
    public static bool Active
    {
        get
        {
            if (_internal_instance == null || _internal_instance.stepIndex >= _internal_instance.steps.Length)
                return false;
            return true;
        }
    }

    /// <summary>
    /// Looks at the step just finished rather than the current one. For example, with stepIndex 3
    /// the result comes from steps[2].unblockInputWhenComplete, and with stepIndex 0 or -1 input is
    /// refused.
    /// </summary>
    public static bool AllowInput
    {
        get
        {
            // always true if not in onboarding
            if (!Active)
                return true;

            // step the user just finished. 
            int index = _internal_instance.stepIndex - 1;
            if (index < 0 || index >= _internal_instance.steps.Length)
                return false;

            // loose check: will prevent most out of game stuff and prevent stat calls
            Step step = _internal_instance.steps[index];
            if (step.unblockInputWhenComplete)
                return true;

            return false;
        }
    }

    /// <summary>
    /// Also false at index -1, since storeStepIndex is at least the default 0 unless the inspector
    /// sets it lower.
    /// </summary>
    public static bool AllowDailyReward
    {
        get
        {
            // always true if not in onboarding
            if (!Active)
                return true;

            if (_internal_instance.stepIndex < _internal_instance.storeStepIndex)
                return false;

            return true;
        }
    }

    // don't allow player to buy loadouts before the store step
    public static bool AllowLoadoutSale
    {
        get
        {
            // always true if not in onboarding
            if (!Active)
                return true;

            if (_internal_instance.stepIndex < _internal_instance.storeStepIndex)
                return false;

            return true;
        }
    }

    /// <summary>
    /// True in the two states where the tutorial is idle and waiting for the player or for a
    /// message.
    /// </summary>
    public static bool Waiting
    {
        get
        {
            if (_internal_instance == null)
                return false;

            if (_internal_instance.menu.CurrentState == "Step Wait" ||
                _internal_instance.menu.CurrentState == "Waiting For Message")
                return true;

            return false;
        }
    }

    /// <summary>
    /// The mission counter stays 0 until the first Mission Complete message, so death is blocked
    /// during the first mission only.
    /// </summary>
    public static bool AllowDeath
    {
        get
        {
            // always true if not in onboarding
            if (!Active)
                return true;

            // if in first race mission, override death
            int missionCount = PlayerPrefs.GetInt(missionSaveKey, 0);
            if (missionCount <= 0)
                return false;

            return true;
        }
    }

    public static bool AllowFailScreen
    {
        get
        {
            // always true if not in onboarding
            if (!Active)
                return true;

            // if in first race mission, block fail screen
            int missionCount = PlayerPrefs.GetInt(missionSaveKey, 0);
            // Mission count is 0 during the first mission, so the fail screen can show from the
            // second mission on, as death can.
            if (missionCount <= 0)
                return false;

            return true;
        }
    }

    /// <summary>
    /// True exactly on the step index named by storeStepIndex.
    /// </summary>
    public static bool GameSpecific_AtFirstStoreStep
    {
        get
        {
            if (!Active)
                return false;

            return _internal_instance.stepIndex == _internal_instance.storeStepIndex;
        }
    }
    #endregion

    #region STATIC Properties
    /// <summary>
    /// Set from outside. While it is true, Update does nothing and DrawHighlight skips spawning.
    /// </summary>
    public static bool InGame { get; set; }
    #endregion

    #region STATIC Methods
    /// <summary>
    /// Probes the numbered slots from 0 and writes the name into the first empty one. For example,
    /// with slots 0 and 1 filled the name goes to slot 2. DeleteCollectibleKeys stops at the first
    /// empty slot, so entries after a gap would not be reached.
    /// </summary>
    public static void AddTemporaryCollectible(string name)
    {
        // look for any slot that's open
        int slotIndex = -1;
        string slotName = string.Empty;
        do
        {
            ++slotIndex;
            slotName = PlayerPrefs.GetString(string.Format(collectibleSaveKey, slotIndex), string.Empty);
        } while (!string.IsNullOrEmpty(slotName));

        // save data to open slot
        PlayerPrefs.SetString(string.Format(collectibleSaveKey, slotIndex), name);
    }

    /// <summary>
    /// The mission is only offered while no step index has been saved; GetInt returns the default
    /// -1 when the key is missing.
    /// </summary>
    public static MissionData FirstMission
    {
        get
        {
            if (_internal_instance == null)
                return null;

            int currentProgress = PlayerPrefs.GetInt(stepSaveKey, -1);
            if (currentProgress >= 0)
                return null;

            return _internal_instance.firstMission;
        }
    }

    public static ItemData UpgradeItem
    {
        get
        {
            if (_internal_instance == null)
                return null;
            return _internal_instance.upgradeItem;
        }
    }

    /// <summary>
    /// Wipes all tutorial save keys and the collectible slots, flushes PlayerPrefs and then reloads
    /// progress. With the step key gone, LoadProgress sets stepIndex to -1 and skips its restore
    /// branch. The menu state is left unchanged.
    /// </summary>
    public static void Reset()
    {
        // reset save data
        PlayerPrefs.DeleteKey(stepSaveKey);
        PlayerPrefs.DeleteKey(missionSaveKey);
        PlayerPrefs.DeleteKey(hardCurrencySaveKey);
        DeleteCollectibleKeys(false, null);
        PlayerPrefs.Save();
        Backup.DataChanged();

        // restart onboarding manager
        GuaranteeInstance();
        _internal_instance.LoadProgress();
    }

    /// <summary>
    /// Reloads the saved step, restoring the inventory snapshot if that step is before the store
    /// step, and then restarts the menu from Init.
    /// </summary>
    public static void Rollback()
    {
        if (!Active)
            return;

        _internal_instance.LoadProgress();

        // force menu reset
        _internal_instance.menu.SetState("Init");
    }

    public static string HardCurrencySaveKey
    {
        get { return hardCurrencySaveKey; }
    }
    #endregion

    #region Member Methods - Unity Messages
    /// <summary>
    /// State machine that drives the steps. Update ticks it only when tutorial input is allowed.
    /// </summary>
    private Menu menu = new Menu();
    /// <summary>
    /// Index into steps. -1 means waiting for the first mission, and a value at or above
    /// steps.Length ends the tutorial.
    /// </summary>
    private int stepIndex = -1;
    /// <summary>
    /// One dialog is reused across steps. CreateDialog shows it the first time and restores it
    /// afterwards.
    /// </summary>
    private Dialog dialog = null;
    /// <summary>
    /// Full-size hotspot placed over the current target. CleanupObjects destroys it between steps,
    /// so each step gets a fresh one.
    /// </summary>
    private BriteviaHotspot hotspot = null;
    /// <summary>
    /// Full-screen blocker created once and parented to this persistent object. It is toggled
    /// rather than destroyed.
    /// </summary>
    private BriteviaInputBlocker blocker = null;
    private StepData stepData = null;
    /// <summary>
    /// Snapshot of the player inventory saved under the name Onboarding. Progress checkpoints write
    /// it and LoadProgress copies it back.
    /// </summary>
    private Inventory inventory = null;
    /// <summary>
    /// Countdown used by DelayedFind. It is zeroed at Step Begin and on Screen Changed so that the
    /// next search runs at once.
    /// </summary>
    private float findTimer = 0.0f;

    /// <summary>
    /// The second argument of each state names the state that GotoNextState moves to. The main loop
    /// is therefore Idle, Step Begin, Step Find, Step Wait, Step End, back to Idle, with message
    /// and object waits branching off Idle.
    /// </summary>
    private void Awake()
    {
        // states
        menu.AddState(new Menu.State("Init", "Idle"));
        menu.AddState(new Menu.State("Idle", string.Empty, null, State_Update_Idle));
        menu.AddState(new Menu.State("Step Begin", "Step Find", State_Init_StepBegin, State_Update_StepBegin));
        menu.AddState(new Menu.State("Step Find", "Step Wait", null, State_Update_StepFind));
        menu.AddState(new Menu.State("Step Wait", "Step End", null, State_Update_StepWait));
        menu.AddState(new Menu.State("Step End", "Idle", State_Init_StepEnd));
        menu.AddState(new Menu.State("Waiting For Message", "Message Idle", null, State_Update_WaitingForMessage));
        menu.AddState(new Menu.State("Waiting For Object", string.Empty, null, State_Update_WaitingForObject));
        menu.AddState(new Menu.State("Message Idle", "Step Begin", null, State_Update_MessageIdle));
        menu.AddState(new Menu.State("Done", string.Empty, State_Init_Done));

        // this is done BEFORE we attempt to play outside of any states
        LoadProgress();
    }

    private void Update()
    {
        if (InGame)
            return;

        if (ScreenManager_V2.Instance == null || ScreenManager_V2.Instance.AllowOnboarding == false)
            return;

        // Input is locked in every state except those that wait on the player or on the game, and
        // Done.
        menu.Update();

        switch (menu.CurrentState)
        {
            case "Step Wait":
            case "Waiting For Message":
            case "Waiting For Object":
            case "Done":
                BriteviaCore.UnlockInput();
                break;

            default:
                BriteviaCore.LockInput();
                break;
        }
    }

    private void OnDestroy()
    {
        _internal_instance = null;
    }
    #endregion

    #region Member Methods - Callbacks

    /// <summary>
    /// A message is checked only in Waiting For Message, against waitForMessage, and in Step Wait,
    /// against continueOnMessage. In any other state, or when the expected text is empty, it is
    /// dropped.
    /// </summary>
    public void OnMessage(string message)
    {
        Step step = CurrentStep;
        if (step == null)
            return;

        string checkMessage = string.Empty;
        switch (menu.CurrentState)
        {
            case "Waiting For Message":
                checkMessage = step.waitForMessage;
                break;

            case "Step Wait":
                checkMessage = step.continueOnMessage;
                break;
        }

        if (string.IsNullOrEmpty(checkMessage) || checkMessage != message)
            return;

        if (blocker != null)
        {
            // enable because it gets disabled during content transitions
            blocker.Enabled = true;
        }

        // From Waiting For Message this goes to Message Idle, and from Step Wait it goes to Step
        // End, which finishes the step.
        menu.GotoNextState();
    }

    /// <summary>
    /// Used both by the dialog's button callback and by OnHotspotRelease. Outside Step Wait it does
    /// nothing, so repeated presses cannot skip steps.
    /// </summary>
    public void OnNext()
    {
        if (menu.CurrentState != "Step Wait")
            return;
        menu.GotoNextState();
    }

    /// <summary>
    /// The hotspot covers the real list, so drags on it are forwarded to the list with the current
    /// cursor position.
    /// </summary>
    public void OnHotspotDrag()
    {
        if (menu.CurrentState != "Step Wait")
            return;

        if (stepData != null)
        {
            Vector2 cursor;
            BriteviaCore.GetCursor(out cursor);

            if (stepData.scrollList != null)
            {
                stepData.scrollList.OnDrag(0, cursor, Vector3.zero);
            }
        }
    }

    public void OnHotspotDragRelease()
    {
        if (menu.CurrentState != "Step Wait")
            return;

        if (stepData != null)
        {
            Vector2 cursor;
            BriteviaCore.GetCursor(out cursor);

            if (stepData.scrollList != null)
            {
                stepData.scrollList.OnDragRelease(0, cursor, Vector3.zero);
            }
        }
    }

    /// <summary>
    /// Forwards the press to whichever real target the step found, preferring the button.
    /// </summary>
    public void OnHotspotPress()
    {
        if (menu.CurrentState != "Step Wait")
            return;

        if (stepData != null)
        {
            Vector2 cursor;
            BriteviaCore.GetCursor(out cursor);

            // only done for analytics, shouldn't have any side effects aside from flurry events
            if (stepData.button != null)
            {
                stepData.button.OnPress(0, cursor, Vector3.zero);
            }
            // possible scrolling
            else if (stepData.scrollList != null)
            {
                stepData.scrollList.OnPress(0, cursor, Vector3.zero);
            }
        }
    }

    /// <summary>
    /// A release on a button is forwarded and then completes the step. A release on a list is
    /// forwarded too, but it completes the step only when a specific item was targeted, so
    /// scroll-only steps need a message to move on.
    /// </summary>
    public void OnHotspotRelease()
    {
        if (menu.CurrentState != "Step Wait")
            return;

        if (stepData != null)
        {
            Vector2 cursor;
            BriteviaCore.GetCursor(out cursor);

            if (stepData.button != null)
            {
                stepData.button.OnRelease(0, cursor, Vector3.zero);
                OnNext();
            }
            else if (stepData.scrollList != null)
            {
                // temporarily disable all input blockers so that scrolling can occur
                hotspot.Enabled = false;
                // Every blocker in the scene, including the tutorial's own, is disabled around the
                // forwarded release and then re-enabled.
                foreach (BriteviaInputBlocker blocker in FindObjectsOfType(typeof(BriteviaInputBlocker)))
                    blocker.Enabled = false;
                stepData.scrollList.OnRelease(0, cursor, Vector3.zero);
                hotspot.Enabled = true;
                foreach (BriteviaInputBlocker blocker in FindObjectsOfType(typeof(BriteviaInputBlocker)))
                    blocker.Enabled = true;

                if (stepData.scrollItem != null)
                    OnNext();
            }
        }
    }
    #endregion

    #region Member Method - Game Specific

    /// <summary>
    /// Walks the collectible slots from 0 until the first empty one and deletes each key. When
    /// removeFromCollection is true and a snapshot inventory is given, a collectible that is absent
    /// from the snapshot is also removed from the profile.
    /// </summary>
    private static void DeleteCollectibleKeys(bool removeFromCollection, Inventory inventory)
    {
        int slotIndex = -1;
        string lastFound = string.Empty;
        do
        {
            ++slotIndex;
            string saveKey = string.Format(collectibleSaveKey, slotIndex);
            lastFound = PlayerPrefs.GetString(saveKey, string.Empty);
            if (!string.IsNullOrEmpty(lastFound))
            {
                // only remove if it was added to the user's profile
                if (removeFromCollection && inventory != null)
                {
                    // A name that is missing from the snapshot means the collectible was gained
                    // after the checkpoint being restored.
                    int index = inventory.AsList().FindIndex(card => card.Name == lastFound);
                    if (index == -1)
                    {
                        Profile.RemoveCollectible(lastFound);
                    }
                }
                PlayerPrefs.DeleteKey(string.Format(collectibleSaveKey, slotIndex));
            }
        } while (!string.IsNullOrEmpty(lastFound));
    }

    /// <summary>
    /// Returns false to reject a message before the step machine sees it. Any message not listed
    /// here passes through unchanged.
    /// </summary>
    private static bool IssueMessage_GameSpecific(string message)
    {
        switch (message)
        {
            // Rejected unless the item now equipped in the upgrade item's slot on the current car
            // is the upgrade item itself. When upgradeItem is null, the message passes.
            case "Item Selected":
                if (_internal_instance.upgradeItem != null)
                {
                    ItemSlot slot = _internal_instance.upgradeItem.itemSlot;
                    Inventory.Card equippedCard = Profile.Inventory.GetEquippedItem(Profile.CurrentCar, slot);
                    if (equippedCard == null || equippedCard.Name != _internal_instance.upgradeItem.name)
                        return false;
                }
                break;

            // Zeroing the timer lets DelayedFind search the new screen at once.
            case "Screen Changed":
                // reset onboarding find delay
                _internal_instance.findTimer = 0.0f;
                break;

            // The mission counter moves from 0 to 1 to 2. Each of the first two completions also
            // forces a checkpoint, and later completions only refresh the inventory snapshot.
            case "Mission Complete":
                int missionCount = PlayerPrefs.GetInt(missionSaveKey, 0);
                switch (missionCount)
                {
                    case 0:
                        PlayerPrefs.SetInt(missionSaveKey, 1);

                        // force progress to step 0
                        _internal_instance.UpdateProgress(-1, true);
                        _internal_instance.stepIndex = 0;
                        break;

                    case 1:
                        PlayerPrefs.SetInt(missionSaveKey, 2);
                        // progress past requested step
                        _internal_instance.UpdateProgress(_internal_instance.stepIndex, true);
                        break;

                    default:
                        // make sure that onboarding is still in rollback mode (Onboarding_Current_Step doesn't live past first mission)
                        _internal_instance.inventory = new Inventory("Onboarding");
                        Profile.Inventory.CopyTo(_internal_instance.inventory);
                        _internal_instance.inventory.Save();
                        break;
                }
                break;
        }
        return true;
    }
    #endregion

    #region Member Methods - Internal
    private void UpdateProgress(int index)
    {
        UpdateProgress(index, false);
    }

    /// <summary>
    /// Writes a checkpoint when the step is flagged saveProgress, or always when forceSave is set.
    /// Out-of-range indexes save only when forced.
    /// </summary>
    private void UpdateProgress(int index, bool forceSave)
    {
        Step indexStep = null;
        if (index >= 0 && index < steps.Length)
            indexStep = steps[index];

        // Parses as (indexStep != null && indexStep.saveProgress) || forceSave.
        if (indexStep != null && indexStep.saveProgress || forceSave)
        {
            // save current step
            int stepToSave = index + 1;
            // The step after the finished one is stored. For example, finishing step 4 saves 5, so
            // a reload starts at step 5.
            PlayerPrefs.SetInt(stepSaveKey, stepToSave);
            PlayerPrefs.Save();
            Backup.DataChanged();

            // save off profile to a separate inventory file
            inventory = new Inventory("Onboarding");
            Profile.Inventory.CopyTo(inventory);
            inventory.Save();

            // save off hard currency amount
            PlayerPrefs.SetInt(hardCurrencySaveKey, Profile.HardCurrency);
        }
    }

    /// <summary>
    /// Restores from the saved index. A missing key gives -1 and an index past the end does
    /// nothing, so only a resumable step in the range 0 to steps.Length-1 triggers the restore.
    /// </summary>
    private void LoadProgress()
    {
        stepIndex = PlayerPrefs.GetInt(stepSaveKey, -1);
        if (stepIndex < steps.Length && stepIndex > -1)
        {
            // Before the store step, the profile is rolled back to the last snapshot: inventory,
            // collectibles gained since then, and hard currency. At or after the store step, the
            // live profile is kept.
            if (stepIndex < storeStepIndex)
            {
                if (inventory == null)
                {
                    inventory = new Inventory("Onboarding");
                }

                // revert to saved inventory
                inventory.CopyTo(Profile.Inventory);

                // delete collectible keys that aren't part of the actual inventory
                DeleteCollectibleKeys(true, inventory);

                // reset the hard currency
                Profile.HardCurrency = PlayerPrefs.GetInt(hardCurrencySaveKey, 0);

                // attempt to resave it
                Profile.Inventory.Save();
            }

            // clear delivery times so rewards are allowed
            foreach (StoreData data in GameData.Products)
            {
                // Clearing each product's stored timestamp lets product rewards be granted again
                // after a rollback.
                if (!string.IsNullOrEmpty(data.uniqueId))
                {
                    Profile.DeleteTimestamp(data.uniqueId);
                }
            }

            // CurrentStep cannot be null here, because the range check above has already passed.
            if (!string.IsNullOrEmpty(CurrentStep.sendOnboardingMessageOnLoad))
            {
                HandleOnboardingMessage_GameSpecific(CurrentStep.sendOnboardingMessageOnLoad, CurrentStep.sendOnboardingOnLoadInt);
            }
        }
    }

    /// <summary>
    /// A null button only removes any hotspot. Step Find still moves on to Step Wait, which then
    /// has no hotspot to finish the step.
    /// </summary>
    private void SetupButton(BriteviaButton button)
    {
        if (button == null)
        {
            CleanupObjects();
            return;
        }

        stepData.button = button;

        AddCycler(button.gameObject);
        GuaranteeHotspot(button.gameObject);

        StartCoroutine("DrawHighlight", button.gameObject);
    }

    /// <summary>
    /// Drag is enabled on this hotspot, and the cycler leaves the list's text uncoloured.
    /// </summary>
    private void SetupScrollList(BriteviaScrollList scrollList)
    {
        if (scrollList == null)
        {
            CleanupObjects();
            return;
        }

        // for the scroll list, we can't just transform the 
        // hotspot to fit an item. there is no easy way to verify
        // where its going to be once we've scrolled
        // to the item (and controlling that scroll is dubious at best).
        // the next best thing is to stick it to the overall scroll list
        // until a proper scroll hotspot is introduced. 
        stepData.scrollList = scrollList;
        AddCycler(scrollList.gameObject, false);
        GuaranteeHotspot(scrollList.gameObject, true, true);
    }

    /// <summary>
    /// The cycler, hotspot and highlight go on the item, or on the item's first child button if the
    /// step names a button.
    /// </summary>
    private void SetupScrollListItem(BriteviaScrollList scrollList, GameObject item)
    {
        if (scrollList == null || item == null)
        {
            CleanupObjects();
            return;
        }

        stepData.scrollList = scrollList;
        stepData.scrollItem = item;

        Step step = CurrentStep;
        GameObject head = item;

        // Only whether buttonName is empty matters here. The child button is taken by type, not by
        // name.
        if (!string.IsNullOrEmpty(step.buttonName))
        {
            BriteviaButton button = item.GetComponentInChildren<BriteviaButton>();
            if (button != null)
            {
                head = button.gameObject;
                stepData.button = button;
            }
        }

        AddCycler(head, false);
        GuaranteeHotspot(head);
        StartCoroutine("DrawHighlight", head);
    }

    /// <summary>
    /// Waits two seconds and then spawns the step's highlight prefab under the target. If the step
    /// changed in the meantime, or gameplay started, nothing is spawned.
    /// </summary>
    private IEnumerator DrawHighlight(GameObject parent)
    {
        int currentStepIndex = stepIndex;

        yield return new WaitForSeconds(2.0f);
        if (InGame == false && currentStepIndex == stepIndex)
        {
            Step step = CurrentStep;
            if (step != null && step.highlightType != HighlightType.None)
            {
                string highlightResourcePath = GetResourcePath(highlights[(int)step.highlightType]);
                GameObject prefab = Resources.Load(highlightResourcePath, typeof(GameObject)) as GameObject;
                if (prefab != null)
                {
                    GameObject instance = (GameObject)Instantiate(prefab);
                    instance.transform.parent = parent.transform;
                    instance.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                    // Keeps the target's x and y but sets z to 25 units beyond the gui camera's z.
                    instance.transform.position = new Vector3(instance.transform.position.x, instance.transform.position.y, GameObject.Find("gui_camera").transform.position.z + 25.0f);
                    stepData.highlight = instance;
                }
            }
        }
    }

    private void GuaranteeHotspot(GameObject parent)
    {
        GuaranteeHotspot(parent, true, false);
    }

    /// <summary>
    /// The press and drag flags take effect only when the hotspot is created. An existing hotspot
    /// keeps the handlers it was made with.
    /// </summary>
    private void GuaranteeHotspot(GameObject parent, bool allowPress, bool allowDrag)
    {
        // create hotspot
        if (hotspot == null)
        {
            GameObject go = new GameObject("onboarding_hotspot");
            hotspot = go.AddComponent<BriteviaHotspot>();
            hotspot.Handler = gameObject;
            if (allowPress)
            {
                hotspot.onPress = "OnHotspotPress";
                hotspot.onRelease = "OnHotspotRelease";
            }
            if (allowDrag)
            {
                hotspot.onDrag = "OnHotspotDrag";
                hotspot.onDragRelease = "OnHotspotDragRelease";
            }
        }

        // more work to resize the hotspot to the button
        hotspot.transform.parent = null;
        // The hotspot is moved while unparented and then attached. Parenting keeps the world
        // position, and a unit local scale then follows the parent's scale.
        hotspot.transform.position = new Vector3(parent.transform.position.x, parent.transform.position.y, GameObject.Find("gui_camera").transform.position.z + 10.0f);
        hotspot.transform.parent = parent.transform;
        hotspot.transform.localScale = Vector3.one;
        BriteviaWidget widget = parent.GetComponent<BriteviaWidget>();
        if (widget != null)
        {
            hotspot.Size = widget.Size;
        }
        else
        {
            Debug.LogError("No BriteviaWidget to resize hotspot");
        }

        // create input blocker if one doesn't exist
        if (hotspot.GetComponentInChildren<BriteviaInputBlocker>() == null)
        {
            // The shared blocker is re-enabled and placed 10 units further along z than the
            // hotspot, covering the whole screen.
            if (blocker == null)
            {
                GameObject blockerGO = new GameObject("input_blocker");
                blocker = blockerGO.AddComponent<BriteviaInputBlocker>();
            }

            blocker.Enabled = true;
            blocker.transform.position = new Vector3(0, 0, hotspot.transform.position.z + 10);
            blocker.transform.parent = transform;
            blocker.FullScreen = true;
        }
    }

    private void AddCycler(GameObject obj)
    {
        AddCycler(obj, true);
    }

    /// <summary>
    /// Reuses a cycler already on the object. StepData.Kill removes it either way.
    /// </summary>
    private void AddCycler(GameObject obj, bool colorizeText)
    {
        stepData.cycler = obj.GetComponent<BriteviaWidget_ColorCycler>();
        if (stepData.cycler == null)
        {
            stepData.cycler = obj.AddComponent<BriteviaWidget_ColorCycler>();
        }
        stepData.cycler.EaseType = BriteviaInterpolate.EaseType.EaseInOutSine;
        stepData.cycler.Colors = buttonColors;
        stepData.cycler.Time = buttonColorTime;
        stepData.cycler.IgnoreText = !colorizeText;
    }

    /// <summary>
    /// Same conversion as Step.DialogResourcePath. For example,
    /// "Assets/Resources/UI/Highlight.prefab" gives "UI/Highlight": the text after "Resources/"
    /// with ".prefab" cut off.
    /// </summary>
    private static string GetResourcePath(string assetPath)
    {
        // clean user error
        string s = assetPath;
        if (string.IsNullOrEmpty(s))
            return string.Empty;

        // handle Resources path
        int startIndex = s.IndexOf("Resources");
        if (startIndex < 0)
            return string.Empty;
        s = s.Substring(startIndex + "Resources".Length + 1);

        // handle .prefab extension
        int endIndex = s.IndexOf(".prefab");
        if (endIndex < 0)
            return s;
        s = s.Substring(0, endIndex);

        return s;
    }

    /// <summary>
    /// Runs tutorial side effects named by a step's sendOnboardingMessage or
    /// sendOnboardingMessageOnLoad. intParam is used only by Give Currency.
    /// </summary>
    private void HandleOnboardingMessage_GameSpecific(string message, int intParam)
    {
        System.Action updateSticker = () =>
        {
            FrontEndBars_V2 bars = FindObjectOfType(typeof(FrontEndBars_V2)) as FrontEndBars_V2;
            if (bars != null)
                bars.UpdateStoreSticker();
        };

        switch (message)
        {
            // Showing the sticker also clears upgradeItem, which turns off the Item Selected check
            // in IssueMessage_GameSpecific.
            case "Show Store Sticker":
                Profile.OverrideStoreStickerData(storeStickerData);
                updateSticker();
                // hijack show store sticker to clear
                upgradeItem = null;
                break;

            case "Hide Store Sticker":
                Profile.ClearOverrideStoreStickerData();
                updateSticker();
                break;

            case "Give Currency":
                OnboardingMessage_GiveCurrency(intParam);
                break;

            case "Unequip All Slots":
                Profile.Inventory.UnequipAllSlots(Profile.CurrentCar);
                break;

            case "Equip Upgrade Item":
                if (upgradeItem != null)
                {
                    // find item
                    foreach(Inventory.Card card in Profile.Inventory.AsList())
                    {
                        // Every card with a matching name is equipped, in inventory order.
                        if(upgradeItem.name == card.Name)
                        {
                            // equip item
                            Profile.Inventory.EquipItem(Profile.CurrentCar, card);
                        }
                    }
                }
                break;

            case "Clear Upgrade Item":
                upgradeItem = null;
                break;

            default:
                Debug.LogWarning("Unhandled onboarding message: " + message);
                break;
        }
    }

    /// <summary>
    /// Adds the amount through the wallet helper when the device supports it, and to the profile's
    /// hard currency otherwise.
    /// </summary>
    private void OnboardingMessage_GiveCurrency(int amountToGive)
    {
        // mimic reward from backup
        if (GWallet.IsDeviceSupported())
        {
            GWalletHelper.AddCurrency(amountToGive, "CREDIT_IN_GAME_AWARD", "amountToGive");
        }
        else
        {
            Profile.HardCurrency += amountToGive;
        }
    }

    /// <summary>
    /// Searches backward from the step before the current one for the nearest saveProgress step.
    /// Step End then re-saves it and advances past it. For example, from stepIndex 7 with only
    /// steps[5] flagged, stepIndex becomes 5 and Step End resumes at 6. If no flagged step is
    /// found, nothing changes.
    /// </summary>
    private void RollbackToLastCheckpoint_Internal()
    {
        for (int index = stepIndex - 1; index >= 0; --index)
        {
            if (steps[index].saveProgress)
            {
                stepIndex = index;
                menu.SetState("Step End");
                break;
            }
        }
    }

    /// <summary>
    /// Only the hotspot is destroyed here. The cycler and highlight belong to StepData.Kill, and
    /// the blocker is kept.
    /// </summary>
    private void CleanupObjects()
    {
        // remove the hotspot
        if (hotspot != null)
        {
            Destroy(hotspot.gameObject);
            hotspot = null;
        }
    }

    /// <summary>
    /// Throttles GameObject.Find to one search per findDelay seconds and returns null between
    /// searches. For example, with findDelay 0.5 at 60 frames per second, about 30 frames pass
    /// between searches. A zero timer searches at once.
    /// </summary>
    private GameObject DelayedFind(string name)
    {
        if (findTimer > 0.0f)
        {
            findTimer -= Time.deltaTime;
            return null;
        }
        findTimer = findDelay;

        return GameObject.Find(name);
    }

    /// <summary>
    /// Next steps show the dialog's accept button. Other step types hide it, so the player must act
    /// on the highlighted target.
    /// </summary>
    private void CreateDialog(Step step)
    {
        // if next type, show dialog accept button
        bool showButton = false;
        if (step.stepType == StepType.Next)
            showButton = true;

        // Uses the step's x and y and places the dialog 100 units beyond the gui camera's z.
        Vector3 pos = new Vector3(step.dialogPosition.x, step.dialogPosition.y, GameObject.Find("gui_camera").transform.position.z + 100.0f);
        if (dialog == null)
        {
            Dialog.Options options = new Dialog.Options();
            // fill in fields
            options.body = step.dialogText;
            options.keepAlive = true;

            // hide buttons if instructional dialog
            if (!showButton)
            {
                options.HideButtons();
            }

            // OnNext is the dialog callback, so pressing its button finishes a Next step while in
            // Step Wait.
            GameObject go = Dialog.Show(step.DialogResourcePath, options, OnNext);
            go.transform.parent = this.transform;
            go.transform.position = pos;
            dialog = go.GetComponent<Dialog>();
        }
        else
        {
            // Reuses the open dialog by moving it and replacing its text and button visibility.
            dialog.Restore(pos);
            dialog.Body = step.dialogText;
            // set buttons to match what we want in this step
            dialog.SetButtonsVisible(showButton);
        }
    }

    /// <summary>
    /// Null whenever stepIndex is outside the array, both before the first step and after the last.
    /// </summary>
    private Step CurrentStep
    {
        get
        {
            if (stepIndex < 0 || stepIndex >= steps.Length)
                return null;

            return steps[stepIndex];
        }
    }
    #endregion

    #region States

    #region States

    private void State_Update_Idle()
    {
        // At -1 the machine stays idle until Mission Complete sets step 0.
        if (stepIndex < 0)
        {
            return;
        }

        Step currentStep = CurrentStep;
        // Past the last step, the dialog, hotspot and step objects are torn down before Done
        // destroys the tutorial object.
        if (currentStep == null)
        {
            if (dialog != null)
                dialog.Kill();
            CleanupObjects();
            if (stepData != null)
            {
                stepData.Kill();
                stepData = null;
            }
            menu.SetState("Done");
        }
        else if (!string.IsNullOrEmpty(currentStep.waitOnObjectName))
        {
            menu.SetState("Waiting For Object");
        }
        else if (!string.IsNullOrEmpty(currentStep.waitForMessage))
        {
            // just hang out until a message comes in.
            menu.SetState("Waiting For Message");
        }
        else
        {
            menu.SetState("Step Begin");
        }
    }

    /// <summary>
    /// Entered after the awaited message. If the step also names an object, it waits for that
    /// object before starting the step.
    /// </summary>
    private void State_Update_MessageIdle()
    {
        // once we receive the message, wait on the next set of resources to clear.
        Step currentStep = CurrentStep;
        if (string.IsNullOrEmpty(currentStep.waitOnObjectName) ||
            DelayedFind(currentStep.waitOnObjectName))
        {
            menu.GotoNextState();
        }
    }

    /// <summary>
    /// Prepares the dialog and the names to search for. State_Update_StepBegin then waits for the
    /// dialog to be ready before searching.
    /// </summary>
    private void State_Init_StepBegin()
    {
        Step currentStep = CurrentStep;

        // Zeroed so that the first search in Step Find runs on its first frame.
        findTimer = 0.0f;

        // sanity check for rollback
        if (currentStep == null)
        {
            menu.SetState("Idle");
            return;
        }

        // Steps without a dialog prefab close any dialog left over from the previous step.
        if (string.IsNullOrEmpty(currentStep.dialogPrefabFullPath))
        {
            if (dialog != null)
                dialog.Kill();
        }
        else
        {
            CreateDialog(currentStep);
        }

        // Next steps with a dialog target its ok button, and their highlight is forced to Medium
        // on the shared Step object. Step types whose needs are unmet leave the queues empty, and
        // Step Find then moves on at once.
        stepData = new StepData();

        // setup the stepdata based on the step
        if (currentStep.stepType == StepType.Next && dialog != null)
        {
            // move to medium highlight to make it easier for players to tell what's going
            // on in the beginning
            currentStep.highlightType = HighlightType.Medium;

            // link the dialog.
            stepData.queuedButton = dialog.okButton.name;
        }
        else if (currentStep.stepType == StepType.Button_Press)
        {
            stepData.queuedButton = currentStep.buttonName;
        }
        else if (currentStep.stepType == StepType.ScrollList_Select)
        {
            stepData.queuedScrollList = currentStep.scrollListName;
            stepData.queuedItem = currentStep.itemName;
        }
        else if (currentStep.stepType == StepType.ScrollList_Scroll)
        {
            stepData.queuedScrollList = currentStep.scrollListName;
        }
    }

    private void State_Update_StepBegin()
    {
        // if no dialog is showing or the current dialog is ready, then go busy waiting for things to show up
        if (dialog == null || dialog.Ready)
        {
            // A Next step whose dialog is not open gets its dialog created here before Step Find.
            if (CurrentStep.stepType == StepType.Next && dialog == null)
            {
                CreateDialog(CurrentStep);
            }

            menu.GotoNextState();
        }
    }

    /// <summary>
    /// Advances only once the queued target exists in the scene. When nothing is queued, it
    /// advances on the first frame.
    /// </summary>
    private void State_Update_StepFind()
    {
        bool nextState = false;
        if (!string.IsNullOrEmpty(stepData.queuedButton) && stepData.button == null)
        {
            GameObject found = DelayedFind(stepData.queuedButton);
            if (found != null)
            {
                SetupButton(found.GetComponentInChildren<BriteviaButton>());
                nextState = true;
            }
        }
        else if (!string.IsNullOrEmpty(stepData.queuedScrollList))
        {
            // No item queued means a scroll-only step, which targets the list itself.
            if (string.IsNullOrEmpty(stepData.queuedItem))
            {
                if (stepData.scrollList == null)
                {
                    GameObject found = DelayedFind(stepData.queuedScrollList);
                    if (found != null)
                    {
                        SetupScrollList(found.GetComponent<BriteviaScrollList>());
                        nextState = true;
                    }
                }
            }
            else if (stepData.scrollList == null && stepData.scrollItem == null)
            {
                // The list is found through the throttled search, and the item by a direct search
                // as soon as the list exists.
                GameObject factoryFound = DelayedFind(stepData.queuedScrollList);
                GameObject found = null;
                if (factoryFound != null)
                {
                    found = GameObject.Find(stepData.queuedItem);                       // NOTE: search scene for prefab added to scroll lists
                }
                if (factoryFound != null && found != null)
                {
                    SetupScrollListItem(factoryFound.GetComponent<BriteviaScrollList>(), found);
                    nextState = true;
                }
            }
        }
        else
        {
            // Reached when nothing is queued, or when a target has already been set up.
            nextState = true;
        }

        if (nextState)
        {
            menu.GotoNextState();
        }
    }

    private void State_Update_StepWait()
    {
        // this logic no longer checks to see if we are on the right screen to spit the message off.
        // we rely on the game specific handler to support the switch case to know when it is the right time.
        // possibility issue: if an intent message is sent too early, the screen will not disable pressing
        // the next button at the appropriate time.
        if (!stepData.sentOnboardingMessage && !string.IsNullOrEmpty(CurrentStep.sendOnboardingMessage))
        {
            // Sent once per step, on the first Step Wait frame.
            HandleOnboardingMessage_GameSpecific(CurrentStep.sendOnboardingMessage, CurrentStep.sendOnboardingInt);
            stepData.sentOnboardingMessage = true;
        }
    }

    /// <summary>
    /// Finishes the current step and picks the next state. The checkpoint must be written before
    /// stepIndex is incremented, because UpdateProgress saves index + 1 for the step just finished.
    /// </summary>
    private void State_Init_StepEnd()
    {
        Step step = CurrentStep;

        if (step.unblockInputWhenComplete && blocker != null)
        {
            blocker.Enabled = false;
        }

        // Writes a checkpoint only when this step has saveProgress.
        UpdateProgress(stepIndex);
        if (stepData != null)
        {
            stepData.Kill();
        }
        stepData = null;
        ++stepIndex;
        // Daily reward data is refreshed once, when the index reaches the store step.
        if (stepIndex == storeStepIndex)
        {
            GameData.DailyRewardData.UpdateData();
        }

        // iterate to the next step..
        Step nextStep = CurrentStep;
        if (nextStep != null)
        {
            if (dialog != null)
            {
                // The dialog stays open only when the next step shows one too, does not wait for a
                // message, and, if it waits on an object, that object already exists.
                if (string.IsNullOrEmpty(nextStep.dialogPrefabFullPath) ||
                    !string.IsNullOrEmpty(nextStep.waitForMessage))
                {
                    dialog.Kill();
                }
                else if(!string.IsNullOrEmpty(nextStep.waitOnObjectName))
                {
                    GameObject foundGO = GameObject.Find(nextStep.waitOnObjectName);
                    if(foundGO == null)
                        dialog.Kill();
                }
            }

            // Each following step builds its own hotspot, so this one is removed here.
            CleanupObjects();
        }

        // finally, set up the next state
        string state = "Idle";
        if (nextStep != null)
        {
            // Steps that wait on an object go through Idle, which routes them to Waiting For
            // Object.
            if (!string.IsNullOrEmpty(nextStep.waitForMessage))
            {
                state = "Waiting For Message";
            }
        }
        else
        {
            // Reported once, when the step after the last is reached. Idle then sees no step and
            // moves to Done.
            MobileAppTracking.TrackAction("tutorial_complete", new string[0]);
            Flurry.LogEvent("Tutorial_Completed");
        }
        menu.SetState(state);
    }

    /// <summary>
    /// Disables the blocker. If passthrough screens are configured, it is re-enabled unless the
    /// current screen is one of them.
    /// </summary>
    private void State_Update_WaitingForMessage()
    {
        // disable the blocker for things like the mission/briefing screen transition
        if (blocker != null)
        {
            blocker.Enabled = false;
        }

        // With an empty passthroughScreens array this block is skipped and the blocker stays off.
        if(blocker != null && passthroughScreens.Length > 0 && ScreenManager_V2.Instance != null)
        {
            if (System.Array.IndexOf(passthroughScreens, ScreenManager_V2.Instance.CurrentScreen) >= 0)
            {
                blocker.Enabled = false;
            }
            else
            {
                blocker.Enabled = true;
            }
        }
    }

    /// <summary>
    /// Goes on to the message wait, or straight to Step Begin, once the named object appears
    /// through the throttled search.
    /// </summary>
    private void State_Update_WaitingForObject()
    {
        Step currentStep = CurrentStep;
        if (DelayedFind(currentStep.waitOnObjectName))
        {
            if (!string.IsNullOrEmpty(currentStep.waitForMessage))
            {
                menu.SetState("Waiting For Message");
            }
            else
            {
                menu.SetState("Step Begin");
            }
        }
    }

    /// <summary>
    /// Final teardown: it unlocks input, clears the collectible slots and empties the saved
    /// Onboarding inventory snapshot.
    /// </summary>
    private void State_Init_Done()
    {
        CleanupObjects();

        if (BriteviaCore.InputLocked)
        {
            BriteviaCore.UnlockInput();
        }

        DeleteCollectibleKeys(false, null);
        inventory = new Inventory("Onboarding");
        inventory.Clear();
        inventory.Save();
        // Destroying the object triggers OnDestroy, which clears the static instance, so Active
        // becomes false and every Allow property returns true.
        Destroy(gameObject);
    }
    #endregion

    #endregion
}
