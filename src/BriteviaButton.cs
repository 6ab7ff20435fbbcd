using UnityEngine;

/// <summary>
/// A sprite that can be pressed. It shows DownTexture while pressed and UpTexture otherwise. On
/// press it sends onPress to its Handler; on a release over the button it sends onRelease, with
/// onReleaseArg as the argument when that is set.
/// </summary>
public class BriteviaButton : BriteviaSprite
{
	[SerializeField]
	private Texture2D upTexture;

	[SerializeField]
	private Texture2D downTexture;

	/// <summary>
	/// Method sent to the Handler when the button goes down (no argument).
	/// </summary>
	public string onPress;

	/// <summary>
	/// Method sent to the Handler when the button is released over itself.
	/// </summary>
	public string onRelease;

	/// <summary>
	/// Argument of onRelease; without one the method is sent with no argument.
	/// </summary>
	public BriteviaWidget onReleaseArg;

	private bool pressed = false;

	public Texture2D UpTexture
	{
		get { return upTexture; }
		set
		{
			upTexture = value;
			Refresh();
		}
	}

	public Texture2D DownTexture
	{
		get { return downTexture; }
		set
		{
			downTexture = value;
			Refresh();
		}
	}

	public override bool IsInteractive
	{
		get { return true; }
	}

	/// <summary>
	/// Shows the texture for the button's state: DownTexture while it shows down, else UpTexture.
	/// A state without a texture keeps the current one.
	/// </summary>
	public void Refresh()
	{
		Texture2D stateTexture = ShowsDown ? downTexture : upTexture;
		if (stateTexture != null)
		{
			Texture = stateTexture;
		}
	}

	protected override void OnCreate()
	{
		Refresh();
	}

	public override void OnPress(int id, Vector2 screenPos, Vector2 localPos)
	{
		pressed = true;
		Refresh();
		CallHandler(onPress, null);
	}

	public override void OnRelease(int id, Vector2 screenPos, Vector2 localPos)
	{
		pressed = false;
		// A release that slid off the button does nothing.
		if (Contains(screenPos))
		{
			OnClicked();
			CallHandler(onRelease, onReleaseArg);
		}
		Refresh();
	}

	public override void OnDragRelease(int id, Vector2 screenPos, Vector2 localPos)
	{
		if (pressed)
		{
			pressed = false;
			Refresh();
		}
	}

	/// <summary>
	/// Whether the button shows its down texture.
	/// </summary>
	protected virtual bool ShowsDown
	{
		get { return pressed; }
	}

	/// <summary>
	/// Runs on a release over the button, before onRelease is sent.
	/// </summary>
	protected virtual void OnClicked()
	{
	}
}
