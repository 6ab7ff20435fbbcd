/*
 * Shows modal dialogs from a prefab or resource path and reports the player's choice through OK
 * and Cancel callbacks. Every static Show overload ends in SetupDialog_Internal. That method
 * stores the callbacks on the Dialog component and applies the Options texts, button visibility,
 * keepAlive and instantTween. A Menu state machine, advanced in Update, handles the animation.
 * Init tweens the dialog in and enables buttons, then Idle waits. Exit disables buttons and tweens
 * out. Restore replays the entry tween, optionally at a new position. A button press only queues
 * its callback; the callback runs when the exit finishes. The dialog is then destroyed, or it
 * returns to Idle when keepAlive is set.
 */
using System;
using UnityEngine;

public class Dialog : MonoBehaviour
{
    public BriteviaWidget buttonParent;
    public BriteviaWidget textParent;
    
    public BriteviaButton okButton;
    public BriteviaButton cancelButton;
    public BriteviaWidget buttonCenterAnchor;
    
    public BriteviaText okText;
    public BriteviaText cancelText;
    public BriteviaText titleText;
    public BriteviaText bodyText;

    public BriteviaTweener tweener;

    /// <summary>
    /// okAction and cancelAction come from setup; queuedAction holds whichever one was chosen until
    /// the exit finishes.
    /// </summary>
    Action okAction, cancelAction, queuedAction;

    // Queued position of the dialog. If not-null, the dialog will be moved to this position when Restore()'d.
    Vector3? queuedPosition;

    /// <summary>
    /// Its parameterless constructor starts in the state named "Init", which Awake defines, so the
    /// entry tween starts on the first Update.
    /// </summary>
    Menu menu = new Menu();
    /// <summary>
    /// Copied from Options during setup; keepAlive keeps the object after exit, instantTween makes
    /// every tween finish in zero seconds.
    /// </summary>
    bool keepAlive = false, instantTween = false;

    /// <summary>
    /// Returns options for an Ok Dialog, for use with Dialog.Show()
    /// </summary>
    public static Options ShowOk()
    {
        Options retValue = new Options();
        retValue.ShowOk();

        return retValue;
    }

    /// <summary>
    /// Returns options for an OkCancel Dialog, for use with Dialog.Show()
    /// </summary>
    public static Options ShowOkCancel()
    {
        Options retValue = new Options();
        retValue.ShowOkCancel();

        return retValue;
    }

    #region Show Overloads
    // this will show a dialog from the resource
    public static GameObject Show(string prefabName, Options options)
    {
        return Show(prefabName, options, null, null);
    }

    public static GameObject Show(string prefabName, Action<bool> okCancelAction)
    {
        return Show(prefabName, null, okCancelAction);
    }

    public static GameObject Show(string prefabName, Options options, Action<bool> okCancelAction)
    {
        // Adapts the single bool callback into two actions: OK passes true and Cancel passes
        // false.
        return Show(prefabName, options, () => okCancelAction(true), () => okCancelAction(false));
    }

    public static GameObject Show(string prefabName, Action okAction)
    {
        return Show(prefabName, null, okAction, null);
    }

    public static GameObject Show(string prefabName, Options options, Action okAction)
    {
        return Show(prefabName, options, okAction, null);
    }

    public static GameObject Show(string prefabName, Action okAction, Action cancelAction)
    {
        return Show(prefabName, null, okAction, cancelAction);
    }

    public static GameObject Show(string prefabName, Options options,
        Action okAction, Action cancelAction)
    {
        // Loads the prefab by resource path and then instantiates it through the GameObject
        // overload.
        GameObject newDialog = (GameObject)Resources.Load(prefabName, typeof(GameObject));

        return Show(newDialog, options, okAction, cancelAction);
    }

    // this will show the passed in prefab
    public static GameObject Show(GameObject dialogPrefab, Options options)
    {
        return Show(dialogPrefab, options, null, null);
    }

    public static GameObject Show(GameObject dialogPrefab, Action<bool> okCancelAction)
    {
        return Show(dialogPrefab, null, okCancelAction);
    }

    public static GameObject Show(GameObject dialogPrefab, Options options, Action<bool> okCancelAction)
    {
        // With no callback, null is passed for both actions instead of lambdas that would call a
        // null delegate.
        if(okCancelAction != null)
            return Show(dialogPrefab, options, () => okCancelAction(true), () => okCancelAction(false), true);
        else
            return Show(dialogPrefab, options, null, null, true);
    }

    public static GameObject Show(GameObject dialogPrefab, Action okAction)
    {
        return Show(dialogPrefab, null, okAction, null);
    }

    public static GameObject Show(GameObject dialogPrefab, Options options, Action okAction)
    {
        return Show(dialogPrefab, options, okAction, null);
    }

    public static GameObject Show(GameObject dialogPrefab, Action okAction, Action cancelAction)
    {
        return Show(dialogPrefab, null, okAction, cancelAction);
    }

    public static GameObject Show(GameObject dialogPrefab, Options options,
        Action okAction, Action cancelAction, bool instantiateObject = true)
    {
        // Passing instantiateObject false sets up the given object in place, for a dialog already
        // in the scene.
        GameObject newObj = instantiateObject ? (GameObject)Instantiate(dialogPrefab) : dialogPrefab;

        SetupDialog_Internal(newObj, options, okAction, cancelAction);

        return newObj;
    }
    #endregion

    // This searches through the parent widget and enables or disables the buttons
    void SetButtonsEnabled(bool enabled)
    {
        if (buttonParent != null)
        {
            // Finds every BriteviaButton under buttonParent, not just okButton and cancelButton.
            BriteviaButton[] buttons = buttonParent.GetComponentsInChildren<BriteviaButton>();
            foreach (BriteviaButton button in buttons)
            {
                button.Enabled = enabled;
            }
        }
    }

    public void SetButtonsVisible(bool visible)
    {
        if (buttonParent != null)
        {
            buttonParent.SetVisible(visible, true);
        }
    }

    #region Boilerplate
    public void Kill()
    {
        Kill(false);
    }

    public void Kill(bool instant)
    {
        if (instant)
        {
            Destroy(gameObject);
        }
        else
        {
            // Clearing keepAlive and queuedAction makes the exit destroy the dialog without
            // running either callback.
            keepAlive = false;
            queuedAction = null;
            menu.SetState("Exit");
        }
    }

    public void Restore()
    {
        Restore(false);
    }

    public void Restore(bool instant)
    {
        Restore(instant, null);
    }

    public void Restore(Vector3 newPosition)
    {
        Restore(false, newPosition);
    }

    public void Restore(bool instant, Vector3? newPosition)
    {
        // An instant restore snaps the tween to End and goes straight to Idle. It skips Init, so
        // the buttons are re-enabled here. newPosition is applied only when a tweener exists.
        if (instant || instantTween)
        {
            if (tweener != null)
            {
                tweener.Go(BriteviaTweener.Position.End, 0.0f);

                if (newPosition.HasValue)
                {
                    transform.position = newPosition.Value;
                }
            }
            SetButtonsEnabled(true);
            menu.SetState("Idle");
        }
        else
        {
            // Saved for State_Update_Restore, which moves the dialog only after the tween reaches
            // Start.
            queuedPosition = newPosition;
            menu.SetState("Restore");
        }
    }

    public  BriteviaTweener Tweener
    {
        get
        {
            return tweener;
        }
    }

    public void SetupDialog(Options options, Action<bool> okCancelAction)
    {
        // Same true/false adaptation as the static Show overloads, for a Dialog that already
        // exists.
        SetupDialog(options,
            () => okCancelAction(true),
            () => okCancelAction(false));
    }

    public void SetupDialog(Options options, Action okAction)
    {
        SetupDialog(options, okAction, null);
    }

    public void SetupDialog(Options options, Action okAction, Action cancelAction)
    {
        SetupDialog_Internal(gameObject, options, okAction, cancelAction);

        //when the dialog is displayed, we need to restore
        Restore();
    }

    void OnOk()
    {
        // The callback waits in queuedAction so that it runs only after the exit tween finishes.
        queuedAction = okAction;
        menu.SetState("Exit");
    }

    void OnCancel()
    {
        queuedAction = cancelAction;
        menu.SetState("Exit");
    }

    void OnExit()
    {
        if(queuedAction != null)
            queuedAction();

        if (keepAlive)
        {
            menu.SetState("Idle");
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Returns an empty string when no body text widget is assigned; setting it is then ignored.
    /// </summary>
    public string Body
    {
        get
        {
            if (bodyText != null)
            {
                return bodyText.Text;
            }

            return String.Empty;
        }

        set
        {
            if (bodyText != null)
            {
                bodyText.Text = value;
            }
        }
    }

    public class Options
    {
        public string title;
        public string body;
        public string okText;
        public string cancelText;

        public bool showOk;         // whether or not to show the ok button
        public bool showCancel;     // whether or not to show the cancel button
        public bool centeredOk;     // whether or not the ok button is in center of dialog
        public bool keepAlive;
        public bool instantTween;

        public Options()
        {
            // By default both buttons show and keep the prefab's own texts, because setup skips
            // null or empty strings.
            showOk = true;
            showCancel = true;
            centeredOk = false;
        }

        public void HideButtons()
        {
            showOk = false;
            showCancel = false;
        }

        public void ShowOk()
        {
            showOk = true;
            showCancel = false;
            okText = BriteviaCore.FindString("String_OK");
            centeredOk = true;
        }

        public void ShowOkCancel()
        {
            showOk = true;
            showCancel = true;
            okText = BriteviaCore.FindString("String_OK");
            cancelText = BriteviaCore.FindString("String_Cancel");
            centeredOk = false;
        }

        public void ShowYes()
        {
            ShowOk();
            // Builds on ShowOk, keeping its centered single button and replacing only the label.
            okText = BriteviaCore.FindString("String_Yes");
        }

        public void ShowYesNo()
        {
            ShowOkCancel();
            okText = BriteviaCore.FindString("String_Yes");
            cancelText = BriteviaCore.FindString("String_No");
        }
    }

    protected void Awake()
    {
        // "Init" goes to "Idle" once its update sees the tween done. "Idle" has no update and no
        // next state, so it stays until SetState is called. "Exit" and "Restore" have no next
        // state, so they leave only through their own update methods.
        menu.AddState(new Menu.State("Init", "Idle", State_Init_Init, State_Init_Update));
        menu.AddState(new Menu.State("Idle"));
        menu.AddState(new Menu.State("Exit", String.Empty, State_Init_Exit, State_Update_Exit));
        menu.AddState(new Menu.State("Restore", String.Empty, null, State_Update_Restore));

        if (okButton != null)
        {
            // Buttons call OnOk and OnCancel by method name on this object, which is why those
            // methods can stay private.
            okButton.Handler = gameObject;
            okButton.onRelease = "OnOk";
        }

        if (cancelButton != null)
        {
            cancelButton.Handler = gameObject;
            cancelButton.onRelease = "OnCancel";
        }
    }

    protected virtual void Update()
    {
        // The state machine advances before the Escape check, so a state change made in this frame
        // is already visible.
        menu.Update();

        if (Input.GetKeyUp(KeyCode.Escape) && menu.CurrentState != "Exit")
        {

            // Escape confirms the in-game options dialog, unless its quit prompt is open. Any other
            // dialog cancels only when a cancel button exists, no credits or about dialog is open,
            // and onboarding is inactive or the title screen is present. Every open Dialog runs
            // this check.
            if (gameObject.name == "OptionsInGameDialog(Clone)")
            {
                if (GameObject.Find("GUI_Dialog(Clone)") == null)
                {
                    OnOk();
                }
            }
            else if (cancelButton != null && GameObject.Find("CreditsDialog(Clone)") == null && GameObject.Find("AboutDialog(Clone)") == null)
            {
                if (!OnboardingData.Active || GameObject.Find("GUI_TitleScreen") != null)
                {
                    OnCancel();
                }
            }
        }
    }

    void FinishExit(bool destroy)
    {
        // The callback runs before Destroy, so it still runs while this dialog object exists.
        if(queuedAction != null)
            queuedAction();

        if (destroy)
        {
            Destroy(gameObject);
        }
        else
        {
            menu.SetState("Idle");
        }
    }

    public bool Ready
    {
        get
        {
            // Ready means Idle and, with a tweener, its tween finished at the End position; during
            // a Restore or Exit it is false.
            if (menu.CurrentState != "Idle")
            {
                return false;
            }

            if (tweener == null)
            {
                return true;
            }

            if (tweener.IsDone && tweener.CurrentPosition == BriteviaTweener.Position.End)
            {
                return true;
            }

            return false;
        }
    }

    #region States

    // Init
    void State_Init_Init()
    {
        if (tweener != null)
        {
            if (instantTween)
            {
                tweener.Go(BriteviaTweener.Position.End, 0.0f);
            }
            else
            {
                tweener.Go(BriteviaTweener.Position.End);
            }
        }
    }

    void State_Init_Update()
    {
        // Buttons are enabled only after the entry tween finishes, so the dialog cannot be used
        // while it animates in.
        if (tweener == null || tweener.IsDone)
        {
            SetButtonsEnabled(true);
            menu.GotoNextState();
        }
    }

    // Exit
    void State_Init_Exit()
    {
        // Disabling buttons first stops a second press from replacing queuedAction during the exit
        // tween.
        SetButtonsEnabled(false);

        if (!keepAlive && tweener != null)
        {
            if (instantTween)
            {
                tweener.Go(BriteviaTweener.Position.Start, 0.0f);
            }
            else
            {
                tweener.Go(BriteviaTweener.Position.Start);
            }
        }
    }

    void State_Update_Exit()
    {
        // With keepAlive no exit tween was started, so the exit finishes on the first update.
        if (keepAlive)
        {
            FinishExit(false);
        }
        else if (tweener != null)
        {
            if (tweener.IsDone)
            {
                FinishExit(true);
            }
        }
        else
        {
            FinishExit(true);
        }
    }

    // Restore
    void State_Update_Restore()
    {
        if (tweener == null)
        {
            menu.SetState("Init");
        }
        else if (tweener.IsDone)
        {
            // At Start the dialog is hidden, so it can be moved and tweened back in. At End it is
            // already shown, and Init plays its tween to End again.
            if (tweener.CurrentPosition == BriteviaTweener.Position.Start)
            {
                if (queuedPosition.HasValue)
                {
                    transform.position = queuedPosition.Value;
                    queuedPosition = null;
                }

                if (instantTween)
                {
                    tweener.Go(BriteviaTweener.Position.End, 0.0f);
                }
                else
                {
                    tweener.Go(BriteviaTweener.Position.End);
                }
            }
            else
            {
                menu.SetState("Init");
            }
        }
    }

    #endregion
    #endregion

    static void SetupDialog_Internal(GameObject obj, Options options,
        Action okAction, Action cancelAction)
    {
        if (obj == null)
        {
            Debug.LogError("Invalid GameObject (null)");
            return;
        }

        // The prefab must carry a Dialog component on its root; otherwise nothing is wired and the
        // object is returned unconfigured.
        Dialog dialog = obj.GetComponent<Dialog>();
        if (dialog == null)
        {
            Debug.LogError("Prefab missing Dialog component.");
            return;
        }

        dialog.okAction = okAction;
        dialog.cancelAction = cancelAction;

        if (options != null)
        {
            // Null or empty strings leave the prefab's existing text in place.
            if (!string.IsNullOrEmpty(options.title))
            {
                if (dialog.titleText != null)
                {
                    dialog.titleText.Text = options.title;
                }
            }

            if (!string.IsNullOrEmpty(options.body))
            {
                if (dialog.bodyText != null)
                {
                    dialog.bodyText.Text = options.body;
                }
            }

            if (!string.IsNullOrEmpty(options.okText))
            {
                if (dialog.okText != null)
                {
                    dialog.okText.Text = options.okText;
                }
            }

            if (!string.IsNullOrEmpty(options.cancelText))
            {
                if (dialog.cancelText != null)
                {
                    dialog.cancelText.Text = options.cancelText;
                }
            }

            if (dialog.okButton != null)
            {
                dialog.okButton.SetVisible(options.showOk, true);

                if (options.centeredOk)
                {
                    // Assigning transform.parent keeps the world scale, which changes localScale,
                    // so the old localScale is put back. This branch needs buttonCenterAnchor to
                    // be assigned.
                    Vector3 oldScale = dialog.okButton.transform.localScale;
                    dialog.okButton.transform.parent = dialog.buttonCenterAnchor.transform;
                    dialog.okButton.transform.localPosition = Vector3.zero;
                    dialog.okButton.transform.localScale = oldScale;
                }
            }

            if (dialog.cancelButton != null)
            {
                dialog.cancelButton.SetVisible(options.showCancel, true);
            }

            dialog.keepAlive = options.keepAlive;
            dialog.instantTween = options.instantTween;

            if (options.instantTween)
            {
                // Instant dialogs snap to their shown state and Idle right away instead of waiting
                // for the Init tween.
                dialog.Restore(true, null);
            }
        }
    }
}
