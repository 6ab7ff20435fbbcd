using UnityEngine;

/// <summary>
/// Base of every GUI element: a rectangle of Size (local units) centred on the object, seen
/// through the GUI camera, with a colour, an optional texture and visible/enabled flags.
/// Interactive widgets (buttons, hotspots, scroll lists, input blockers) get the cursors through
/// BriteviaCore while they are visible and enabled; their messages go to the Handler object.
/// </summary>
public class BriteviaWidget : MonoBehaviour
{
	/// <summary>
	/// Which side of its position a widget's content is anchored to along an axis: None centres
	/// it, Positive puts it on the +x / +y side, Negative on the -x / -y side.
	/// </summary>
	public enum AnchorType
	{
		None,
		Positive,
		Negative,
	}

	[SerializeField]
	protected Vector2 size;

	[SerializeField]
	protected Color color = Color.white;

	[SerializeField]
	protected Texture2D texture;

	[SerializeField]
	protected bool visible = true;

	// Whether the widget takes input; Behaviour.enabled is a different thing.
	[SerializeField]
	protected bool inputEnabled = true;

	[SerializeField]
	protected GameObject handler;

	// Whether the widget may free its texture and mesh when destroyed; copies sharing them with
	// another widget clear it.
	[SerializeField]
	protected bool allowResourceDestruction = true;

	#region Properties
	public Vector2 Size
	{
		get { return size; }
		set { size = value; }
	}

	public Color Color
	{
		get { return color; }
		set { color = value; }
	}

	public Texture2D Texture
	{
		get { return texture; }
		set { texture = value; }
	}

	public bool Visible
	{
		get { return visible; }
		set { visible = value; }
	}

	public bool Enabled
	{
		get { return inputEnabled; }
		set { inputEnabled = value; }
	}

	/// <summary>
	/// The object that the widget's messages (onRelease, onSelectItem, ...) are sent to.
	/// </summary>
	public GameObject Handler
	{
		get { return handler; }
		set { handler = value; }
	}

	public bool AllowResourceDestruction
	{
		get { return allowResourceDestruction; }
		set { allowResourceDestruction = value; }
	}

	/// <summary>
	/// Whether the widget takes cursors at all. Plain widgets, sprites and texts do not.
	/// </summary>
	public virtual bool IsInteractive
	{
		get { return false; }
	}

	/// <summary>
	/// Whether BriteviaCore hit-tests the widget now.
	/// </summary>
	internal virtual bool AcceptsInput
	{
		get { return IsInteractive && visible && inputEnabled; }
	}
	#endregion

	#region Creation
	protected void Awake()
	{
		// Any widget makes sure the kit's input is driven.
		BriteviaScreenManager.GuaranteeInstance();
		OnCreate();
	}

	/// <summary>
	/// Called once when the widget is created (Awake). Subclasses set themselves up here.
	/// </summary>
	protected virtual void OnCreate()
	{
	}
	#endregion

	#region Appearance
	public void SetVisible(bool visible)
	{
		SetVisible(visible, false);
	}

	/// <summary>
	/// Recursive also shows or hides every widget below this one, inactive ones included.
	/// </summary>
	public void SetVisible(bool visible, bool recursive)
	{
		if (!recursive)
		{
			Visible = visible;
			return;
		}

		foreach (BriteviaWidget widget in GetComponentsInChildren<BriteviaWidget>(true))
		{
			widget.Visible = visible;
		}
	}

	public void SetColor(Color color, bool recursive)
	{
		if (!recursive)
		{
			Color = color;
			return;
		}

		foreach (BriteviaWidget widget in GetComponentsInChildren<BriteviaWidget>(true))
		{
			widget.Color = color;
		}
	}

	/// <summary>
	/// Sets the alpha of this widget and every widget below it, so they fade together.
	/// </summary>
	public void SetAlpha(float alpha)
	{
		foreach (BriteviaWidget widget in GetComponentsInChildren<BriteviaWidget>(true))
		{
			Color c = widget.Color;
			c.a = alpha;
			widget.Color = c;
		}
	}
	#endregion

	#region Messages
	/// <summary>
	/// Sends the named method to the Handler, with arg when there is one. A name may be written
	/// as a call, e.g. "OnStore()".
	/// </summary>
	protected void CallHandler(string method, object arg)
	{
		if (handler == null || string.IsNullOrEmpty(method))
		{
			return;
		}

		string name = method.Trim();
		int paren = name.IndexOf('(');
		if (paren >= 0)
		{
			name = name.Substring(0, paren).Trim();
		}

		if (arg != null)
		{
			handler.SendMessage(name, arg);
		}
		else
		{
			handler.SendMessage(name);
		}
	}
	#endregion

	#region Input
	// The cursor callbacks that BriteviaCore sends to interactive widgets. id is the cursor,
	// screenPos is in pixels and localPos is relative to the widget's centre on screen.

	public virtual void OnPress(int id, Vector2 screenPos, Vector2 localPos)
	{
	}

	public virtual void OnRelease(int id, Vector2 screenPos, Vector2 localPos)
	{
	}

	public virtual void OnDrag(int id, Vector2 screenPos, Vector2 localPos)
	{
	}

	public virtual void OnDragRelease(int id, Vector2 screenPos, Vector2 localPos)
	{
	}

	/// <summary>
	/// Whether a screen point is on the widget; depth is its distance in front of the GUI camera.
	/// </summary>
	internal virtual bool HitTest(Vector2 screenPos, out float depth)
	{
		Vector3 centre = BriteviaCore.WorldToScreen(transform.position);
		depth = centre.z;
		return Contains(screenPos);
	}

	/// <summary>
	/// Whether a screen point is inside the widget's rectangle as the GUI camera shows it.
	/// </summary>
	internal bool Contains(Vector2 screenPos)
	{
		Vector3 a = BriteviaCore.WorldToScreen(transform.TransformPoint(new Vector3(-size.x * 0.5f, -size.y * 0.5f, 0.0f)));
		Vector3 b = BriteviaCore.WorldToScreen(transform.TransformPoint(new Vector3(size.x * 0.5f, size.y * 0.5f, 0.0f)));
		return screenPos.x >= Mathf.Min(a.x, b.x) && screenPos.x <= Mathf.Max(a.x, b.x) &&
			screenPos.y >= Mathf.Min(a.y, b.y) && screenPos.y <= Mathf.Max(a.y, b.y);
	}

	/// <summary>
	/// A screen point relative to the widget's centre on screen.
	/// </summary>
	internal Vector2 LocalPoint(Vector2 screenPos)
	{
		Vector3 centre = BriteviaCore.WorldToScreen(transform.position);
		return new Vector2(screenPos.x - centre.x, screenPos.y - centre.y);
	}
	#endregion
}
