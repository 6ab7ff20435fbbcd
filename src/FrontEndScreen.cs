using System;
using UnityEngine;

/// <summary>
/// Base class for front-end screens owned by a MainMenu. The owner sets Managed and Updating and
/// waits on IsReady during transitions.
/// </summary>
public abstract class FrontEndScreen : MonoBehaviour
{
    private bool managed = false;
    private bool updating = false;


    // Properties for MainMenu.cs
    // ----------

    /// <summary>
    /// Gets/sets whether or not this FrontEndScreen is managed. This should be used by
    /// the MainMenu instance that owns this FrontEndScreen.
    /// </summary>
    public bool Managed
    {
        get
        {
            return managed;
        }

        set
        {
            managed = value;
        }
    }

    /// <summary>
    /// Get/sets whether or not this FrontEndScreen updating. When it is updating,
    /// the OnUpdate method is called. This should be used by the MainMenu instance
    /// that owns this FrontEndScreen.
    /// </summary>
    public bool Updating
    {
        get
        {
            return updating;
        }

        set
        {
            updating = value;
        }
    }

    /// <summary>
    /// Gets whether or not this FrontEndScreen is ready. The MainMenu instance
    /// will not complete a transition until all FrontEndScreens have called in
    /// and said they are IsReady.
    /// </summary>
    public virtual bool IsReady
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Gets whether to lock input while this screen is shown.
    /// </summary>
    public virtual bool? LockInput
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// Gets whether the onboarding is allowed or disallowed to run on this screen.
    /// When true, the manager will manage active onboarding.
    /// </summary>
    public virtual bool AllowOnboarding
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Called at the start of a transition to show this FrontEndScreen.
    /// </summary>
    public virtual void OnShow()
    {
    }

    /// <summary>
    /// Called at the start of a transition to hide this FrontEndScreen.
    /// </summary>
    public virtual void OnHide()
    {
    }

    /// <summary>
    /// Called when the this FrontEndScreen shows itself, or is told to a transition
    /// is complete.
    /// </summary>
    public virtual void OnReady()
    {
    }

    /// <summary>
    /// Called when the this FrontEndScreen hides itself, or is told to when a transition
    /// is complete.
    /// </summary>
    public virtual void OnHidden()
    {
    }

    #region MonoBehaviour Overrides
    void Update()
    {
        // OnUpdate runs only while the owner has set Updating. A subclass that declares its own
        // Update replaces this one, and OnUpdate then stops being called.
        if (updating)
        {
            OnUpdate();
        }
    }
    #endregion


    public abstract void OnUpdate();

    protected void StripSheen()
    {
        // Includes inactive children, so hidden sheen animations are removed too.
        Animation[] animations = GetComponentsInChildren<Animation>(true);
        foreach (var anim in animations)
        {
            // The whole game object is destroyed, not only the Animation, and Unity does this only
            // at the end of the frame.
            if (anim.name.StartsWith("ButtonSheen"))
                Destroy(anim.gameObject);
        }
    }
}
