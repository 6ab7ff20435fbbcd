using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Core of the GUI kit: the cursors of the frame, input locking, delivery of the cursors to the
/// widgets under them, and the string table.
///
/// Input: each frame the cursors are read once from the touches, or from the mouse's left button
/// when no finger is down (cursor 0). BriteviaScreenManager's hidden object calls UpdateInput every
/// frame. A press goes to every interactive widget under the cursor, front to back (nearest the GUI
/// camera first), down to and including the first enabled BriteviaInputBlocker; those widgets then
/// get the drags and the release of that cursor. Nothing is delivered while input is locked.
///
/// Strings: Resources/Strings/&lt;locale&gt;.txt, one "key = text" per line ('#' starts a comment
/// line). English (enUS) is used when the current locale has no table.
/// </summary>
public static class BriteviaCore
{
	/// <summary>
	/// The GUI camera that widgets are seen through. Set by ScreenManager_V2 once the screens are
	/// loaded, or by the first non-reference BriteviaCamera.
	/// </summary>
	public static UnityEngine.Camera Camera;

	private const int MaxCursors = 5;

	// A cursor must move this many pixels from where it went down before it drags.
	private const float DragThreshold = 3.0f;

	// The GUI clock never advances more than this in one frame (e.g. after a level load).
	private const float MaxDeltaTime = 0.25f;

	private const string StringsFolder = "Strings";
	private const string DefaultLocale = "enUS";

	private struct Cursor
	{
		public BriteviaCursorState state;
		public Vector2 position;
	}

	/// <summary>
	/// The widgets that a cursor went down on, until it is released.
	/// </summary>
	private class Capture
	{
		public List<BriteviaWidget> widgets;
		public Vector2 anchor;
		public bool dragging;
	}

	private struct Hit
	{
		public BriteviaWidget widget;
		public float depth;
		public int order;
	}

	private static bool locked = false;
	private static float lockedFrom = 0.0f;
	private static float lockedUntil = 0.0f;

	private static int sampledFrame = -1;
	private static Cursor[] cursors = new Cursor[MaxCursors];
	private static bool mouseWasDown = false;
	private static float lastRealtime = -1.0f;
	private static float deltaTime = 0.0f;

	private static Capture[] captures = new Capture[MaxCursors];

	private static Dictionary<string, string> strings = null;
	private static string stringsLocale = null;
	private static string stringsRoot = null;

	#region Input locking
	/// <summary>
	/// Locks input until UnlockInput.
	/// </summary>
	public static void LockInput()
	{
		locked = true;
	}

	/// <summary>
	/// Locks input for the given number of seconds. This lock runs out by itself; UnlockInput does
	/// not end it.
	/// </summary>
	public static void LockInput(float seconds)
	{
		float now = Time.realtimeSinceStartup;
		if (now < lockedFrom || now + seconds > lockedUntil)
		{
			lockedUntil = now + seconds;
		}
		lockedFrom = now;
	}

	public static void UnlockInput()
	{
		locked = false;
	}

	public static bool InputLocked
	{
		get
		{
			float now = Time.realtimeSinceStartup;
			// The clock going back (a restarted host) ends a timed lock.
			return locked || (now >= lockedFrom && now < lockedUntil);
		}
	}
	#endregion

	#region Cursors
	/// <summary>
	/// Cursor 0: true when it is down, or was lifted this frame.
	/// </summary>
	public static bool GetCursor(out Vector2 position)
	{
		BriteviaCursorState state;
		return GetCursor(0, out position, out state);
	}

	public static bool GetCursor(out Vector2 position, out BriteviaCursorState state)
	{
		return GetCursor(0, out position, out state);
	}

	/// <summary>
	/// Cursor index (a touch, or the mouse as cursor 0) in screen pixels. Returns false, with state
	/// None, when that cursor is neither down nor lifted this frame.
	/// </summary>
	public static bool GetCursor(int index, out Vector2 position, out BriteviaCursorState state)
	{
		Sample();
		if (index < 0 || index >= MaxCursors)
		{
			position = Vector2.zero;
			state = BriteviaCursorState.None;
			return false;
		}

		position = cursors[index].position;
		state = cursors[index].state;
		return state != BriteviaCursorState.None;
	}

	/// <summary>
	/// Seconds since the last frame on the GUI's own clock, which runs in real time, so tweens
	/// still play while the game is paused (timeScale 0).
	/// </summary>
	internal static float DeltaTime
	{
		get
		{
			Sample();
			return deltaTime;
		}
	}

	/// <summary>
	/// Reads the cursors and the clock once per frame.
	/// </summary>
	private static void Sample()
	{
		// The frame count going back means the host restarted: nothing from before carries over.
		if (Time.frameCount < sampledFrame)
		{
			ResetInput();
		}
		if (sampledFrame == Time.frameCount)
		{
			return;
		}
		sampledFrame = Time.frameCount;

		float now = Time.realtimeSinceStartup;
		if (lastRealtime < 0.0f || now < lastRealtime)
		{
			deltaTime = Time.deltaTime;
		}
		else
		{
			deltaTime = now - lastRealtime;
		}
		deltaTime = Mathf.Clamp(deltaTime, 0.0f, MaxDeltaTime);
		lastRealtime = now;

		for (int i = 0; i < MaxCursors; ++i)
		{
			cursors[i].state = BriteviaCursorState.None;
		}

		int touchCount = Input.touchCount;
		if (touchCount > 0)
		{
			Touch[] touches = Input.touches;
			for (int i = 0; i < touchCount && i < MaxCursors && i < touches.Length; ++i)
			{
				cursors[i].position = touches[i].position;
				switch (touches[i].phase)
				{
					case TouchPhase.Began:
						cursors[i].state = BriteviaCursorState.Pressed;
						break;
					case TouchPhase.Ended:
					case TouchPhase.Canceled:
						cursors[i].state = BriteviaCursorState.Released;
						break;
					default:
						cursors[i].state = BriteviaCursorState.Held;
						break;
				}
			}
			mouseWasDown = false;
			return;
		}

		// No finger down: the mouse's left button is cursor 0. It is lifted when it was down last
		// frame and is not now.
		bool down = Input.GetMouseButton(0);
		Vector3 mouse = Input.mousePosition;
		if (Input.GetMouseButtonDown(0))
		{
			cursors[0].state = BriteviaCursorState.Pressed;
		}
		else if (down)
		{
			cursors[0].state = BriteviaCursorState.Held;
		}
		else if (mouseWasDown)
		{
			cursors[0].state = BriteviaCursorState.Released;
		}
		if (cursors[0].state != BriteviaCursorState.None)
		{
			cursors[0].position = new Vector2(mouse.x, mouse.y);
		}
		mouseWasDown = down;
	}

	/// <summary>
	/// Forgets the locks, the cursors, their widgets and the clock, e.g. when the kit's hidden
	/// object is made anew after everything was destroyed.
	/// </summary>
	internal static void ResetInput()
	{
		locked = false;
		lockedFrom = 0.0f;
		lockedUntil = 0.0f;
		sampledFrame = -1;
		mouseWasDown = false;
		lastRealtime = -1.0f;
		for (int i = 0; i < MaxCursors; ++i)
		{
			cursors[i].state = BriteviaCursorState.None;
			captures[i] = null;
		}
	}
	#endregion

	#region Delivery to widgets
	/// <summary>
	/// Delivers this frame's cursors to the widgets. Run once per frame by BriteviaScreenManager.
	/// </summary>
	internal static void UpdateInput()
	{
		Sample();
		bool inputLocked = InputLocked;

		for (int i = 0; i < MaxCursors; ++i)
		{
			Vector2 pos = cursors[i].position;
			Capture capture = captures[i];

			switch (cursors[i].state)
			{
				case BriteviaCursorState.Pressed:
					if (capture != null)
					{
						Cancel(i, pos);
					}
					if (inputLocked)
					{
						break;
					}
					List<BriteviaWidget> chain = HitChain(pos);
					if (chain.Count == 0)
					{
						break;
					}
					capture = new Capture();
					capture.widgets = chain;
					capture.anchor = pos;
					captures[i] = capture;
					foreach (BriteviaWidget widget in chain)
					{
						if (IsLive(widget) && widget.Enabled)
						{
							widget.OnPress(i, pos, widget.LocalPoint(pos));
						}
					}
					break;

				case BriteviaCursorState.Held:
					if (capture == null)
					{
						break;
					}
					if (inputLocked)
					{
						Cancel(i, pos);
						break;
					}
					if (!capture.dragging && (pos - capture.anchor).magnitude > DragThreshold)
					{
						capture.dragging = true;
					}
					if (capture.dragging)
					{
						foreach (BriteviaWidget widget in capture.widgets)
						{
							if (IsLive(widget) && widget.Enabled)
							{
								widget.OnDrag(i, pos, widget.LocalPoint(pos));
							}
						}
					}
					break;

				case BriteviaCursorState.Released:
					if (capture == null)
					{
						break;
					}
					if (inputLocked)
					{
						Cancel(i, pos);
						break;
					}
					captures[i] = null;
					// Every release comes before any drag release, so a widget in front can still
					// see that a scroll list behind it was scrolling.
					foreach (BriteviaWidget widget in capture.widgets)
					{
						if (IsLive(widget) && widget.Enabled)
						{
							widget.OnRelease(i, pos, widget.LocalPoint(pos));
						}
					}
					if (capture.dragging)
					{
						EndDrags(capture, i, pos);
					}
					break;

				default:
					if (capture != null)
					{
						Cancel(i, pos);
					}
					break;
			}
		}
	}

	/// <summary>
	/// Drops a cursor's widgets without a release. Widgets that were dragging still get their drag
	/// release, so scroll lists settle.
	/// </summary>
	private static void Cancel(int index, Vector2 pos)
	{
		Capture capture = captures[index];
		captures[index] = null;
		if (capture != null && capture.dragging)
		{
			EndDrags(capture, index, pos);
		}
	}

	private static void EndDrags(Capture capture, int index, Vector2 pos)
	{
		foreach (BriteviaWidget widget in capture.widgets)
		{
			if (IsLive(widget))
			{
				widget.OnDragRelease(index, pos, widget.LocalPoint(pos));
			}
		}
	}

	private static bool IsLive(BriteviaWidget widget)
	{
		return widget != null && widget.gameObject.active;
	}

	/// <summary>
	/// The interactive widgets under a screen point, nearest the GUI camera first, ending with the
	/// first input blocker. Among widgets at the same depth a child comes before its parent.
	/// </summary>
	internal static List<BriteviaWidget> HitChain(Vector2 screenPos)
	{
		List<Hit> hits = new List<Hit>();
		UnityEngine.Object[] found = UnityEngine.Object.FindObjectsOfType(typeof(BriteviaWidget));
		for (int i = 0; i < found.Length; ++i)
		{
			BriteviaWidget widget = found[i] as BriteviaWidget;
			if (widget == null || !widget.enabled || !widget.AcceptsInput)
			{
				continue;
			}

			float depth;
			if (widget.HitTest(screenPos, out depth))
			{
				Hit hit = new Hit();
				hit.widget = widget;
				hit.depth = depth;
				hit.order = i;
				hits.Add(hit);
			}
		}

		hits.Sort(CompareHits);

		List<BriteviaWidget> chain = new List<BriteviaWidget>();
		foreach (Hit hit in hits)
		{
			chain.Add(hit.widget);
			if (hit.widget is BriteviaInputBlocker)
			{
				break;
			}
		}
		return chain;
	}

	private static int CompareHits(Hit a, Hit b)
	{
		if (Mathf.Abs(a.depth - b.depth) > 0.001f)
		{
			return a.depth < b.depth ? -1 : 1;
		}
		if (IsBelow(a.widget.transform, b.widget.transform))
		{
			return -1;
		}
		if (IsBelow(b.widget.transform, a.widget.transform))
		{
			return 1;
		}
		return a.order.CompareTo(b.order);
	}

	/// <summary>
	/// True when child sits somewhere under parent in the hierarchy.
	/// </summary>
	internal static bool IsBelow(Transform child, Transform parent)
	{
		for (Transform t = child.parent; t != null; t = t.parent)
		{
			if (t == parent)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A world point in the GUI camera's screen pixels; z is the distance in front of the camera.
	/// Without a GUI camera, world x and y are taken as pixels and z as the depth.
	/// </summary>
	internal static Vector3 WorldToScreen(Vector3 world)
	{
		UnityEngine.Camera cam = GuiCamera;
		if (cam == null)
		{
			return world;
		}
		return cam.WorldToScreenPoint(world);
	}

	private static UnityEngine.Camera GuiCamera
	{
		get
		{
			if (Camera == null)
			{
				foreach (UnityEngine.Object found in UnityEngine.Object.FindObjectsOfType(typeof(BriteviaCamera)))
				{
					BriteviaCamera briteviaCamera = (BriteviaCamera)found;
					if (!briteviaCamera.reference)
					{
						Camera = briteviaCamera.GetComponent<UnityEngine.Camera>();
						break;
					}
				}
			}
			return Camera;
		}
	}
	#endregion

	#region Strings
	/// <summary>
	/// The text of a string table key in the current locale; an unknown key comes back as itself,
	/// and no key as an empty string.
	/// </summary>
	public static string FindString(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return string.Empty;
		}

		string text;
		if (Strings.TryGetValue(key, out text))
		{
			return text;
		}
		return key;
	}

	/// <summary>
	/// Looks text up only when localized is set; otherwise it is already the text to show.
	/// </summary>
	public static string FindString(string text, bool localized)
	{
		return localized ? FindString(text) : text;
	}

	public static bool ContainsString(string key)
	{
		return !string.IsNullOrEmpty(key) && Strings.ContainsKey(key);
	}

	private static Dictionary<string, string> Strings
	{
		get
		{
			string locale = BriteviaSettings.CurrentLocale;
			if (strings == null || stringsLocale != locale || stringsRoot != Host.ResourcesRoot)
			{
				stringsLocale = locale;
				stringsRoot = Host.ResourcesRoot;
				strings = LoadStrings(locale);
				if (strings == null && locale != DefaultLocale)
				{
					strings = LoadStrings(DefaultLocale);
				}
				if (strings == null)
				{
					L.LogWarning("No string table for locale " + locale);
					strings = new Dictionary<string, string>();
				}
			}
			return strings;
		}
	}

	private static Dictionary<string, string> LoadStrings(string locale)
	{
		string root = Host.ResourcesRoot;
		if (string.IsNullOrEmpty(root))
		{
			return null;
		}

		string path = Path.Combine(Path.Combine(root, StringsFolder), locale + ".txt");
		if (!File.Exists(path))
		{
			return null;
		}

		Dictionary<string, string> table = new Dictionary<string, string>();
		foreach (string line in File.ReadAllLines(path))
		{
			string entry = line.Trim();
			if (entry.Length == 0 || entry[0] == '#')
			{
				continue;
			}

			int split = entry.IndexOf('=');
			if (split <= 0)
			{
				continue;
			}
			table[entry.Substring(0, split).Trim()] = entry.Substring(split + 1).Trim();
		}
		return table;
	}
	#endregion
}
