/*
 * Shows one of two textures on this sprite depending on a pressed flag, and copies the chosen
 * texture to an optional second sprite. SetPressed, OnCreate and both texture setters all route
 * into one private UpdateTexture overload, which stores the flag and assigns Texture.
 */
using UnityEngine;

[AddComponentMenu("CvZ/HudControlButton")]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class HudControlButton : BriteviaSprite
{
    [SerializeField]
    Texture2D upTexture;
    [SerializeField]
    Texture2D downTexture;

    public BriteviaSprite externalSprite;

    /// <summary>
    /// Last applied press state; OnCreate forces it to false, so the up texture shows first.
    /// </summary>
    bool pressed = false;

    public Texture2D UpTexture
    {
        get { return upTexture; }
        set {
            upTexture = value;
            UpdateTexture();
        }
    }
    public Texture2D DownTexture
    {
        get { return downTexture; }
        set {
            downTexture = value;
            UpdateTexture();
        }
    }

    public override bool IsInteractive
    {
        get { return true; }
    }

    public bool Pressed
    {
        get { return pressed; }
    }

    /// <summary>
    /// Unforced, so asking for the current state again does nothing.
    /// </summary>
    public void SetPressed(bool value)
    {
        UpdateTexture(value);
    }

    protected override void OnCreate()
    {
        UpdateTexture(false, true);
    }

    private void UpdateTexture()
    {
        UpdateTexture(pressed, true);
    }

    private void UpdateTexture(bool pressed)
    {
        UpdateTexture(pressed, false);
    }

    private void UpdateTexture(bool pressed, bool force)
    {
        // Only OnCreate and the texture setters force a refresh. Press changes otherwise apply once per state
        // change.
        if (force == false && pressed == this.pressed)
        {
            // Don't update extra times if the same updated is requested.
            return;
        }
        this.pressed = pressed;
        if (pressed)
        {
            Texture = downTexture;
        }
        else
        {
            Texture = upTexture;
        }
        // Runs after every refresh that passes the early return, so the mirrored sprite keeps in
        // step.
        if (externalSprite != null)
        {
            externalSprite.Texture = Texture;
        }
    }
}
