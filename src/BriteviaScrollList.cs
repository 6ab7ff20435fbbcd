using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A row (or, with vertical, a column) of items that the cursor drags along. Items are laid out
/// from the list's own position: the first item is centred on it and each next one follows at
/// +x (or -y), spaced by itemSpacing, or by each item's widget size when that is 0. Scrolling
/// moves the items; scroll 0 has the first item at the list's position, and SnapTo(i) brings item
/// i there. After a drag the list eases to the nearest item.
///
/// Size is the view: items outside it are hidden (their widgets' Visible cleared) and PostShowItem
/// is raised when one comes back into view. A tap on an item, not a drag, sends onSelectItem with
/// the item's index to the Handler.
/// </summary>
public class BriteviaScrollList : BriteviaWidget
{
	/// <summary>
	/// The list's record of an object added to it, with the data that came with it.
	/// </summary>
	public class Item : MonoBehaviour
	{
		public enum Type
		{
			Icon,
		}

		public Type type = Type.Icon;

		public object data;
	}

	[SerializeField]
	private bool vertical = false;

	// Distance between item centres; 0 measures each item's widgets instead.
	[SerializeField]
	private float itemSpacing = 0.0f;

	// Seconds to ease to an item after a drag or for a scroll picker.
	[SerializeField]
	private float snapTime = 0.25f;

	/// <summary>
	/// Method sent to the Handler with the index of a tapped item.
	/// </summary>
	public string onSelectItem;

	/// <summary>
	/// Raised with an item's object when scrolling brings it back into view.
	/// </summary>
	public event Action<GameObject> PostShowItem;

	private List<Item> items = new List<Item>();
	private List<float> offsets = new List<float>();
	private List<float> lengths = new List<float>();
	private List<bool> shown = new List<bool>();

	private float scroll = 0.0f;
	private bool dragging = false;
	private Vector2 dragAnchor;
	private Vector2 lastDrag;

	private bool easing = false;
	private float easeFrom;
	private float easeTo;
	private float easeTime;

	#region Properties
	public List<Item> Items
	{
		get { return items; }
	}

	public int ItemCount
	{
		get { return items.Count; }
	}

	/// <summary>
	/// Where the cursor went down, in screen pixels.
	/// </summary>
	public Vector2 DragAnchor
	{
		get { return dragAnchor; }
	}

	/// <summary>
	/// True while the list is dragged or eases to an item.
	/// </summary>
	public bool IsScrolling
	{
		get { return dragging || easing; }
	}

	public override bool IsInteractive
	{
		get { return true; }
	}

	/// <summary>
	/// The index of the item nearest the list's position, or -1 for an empty list.
	/// </summary>
	internal int CurrentIndex
	{
		get { return NearestIndex(scroll); }
	}
	#endregion

	#region Items
	public Item GetItem(int index)
	{
		if (index < 0 || index >= items.Count)
		{
			return null;
		}
		return items[index];
	}

	public void AddObject(GameObject obj)
	{
		AddObject(obj, Item.Type.Icon, null);
	}

	/// <summary>
	/// Puts the object under the list as its last item, keeping its local scale. Call Reframe once
	/// the items are added.
	/// </summary>
	public void AddObject(GameObject obj, Item.Type type, object data)
	{
		Item item = obj.GetComponent<Item>();
		if (item == null)
		{
			item = obj.AddComponent<Item>();
		}
		item.type = type;
		item.data = data;

		Vector3 scale = obj.transform.localScale;
		obj.transform.parent = transform;
		obj.transform.localScale = scale;

		items.Add(item);
		shown.Add(true);
	}

	/// <summary>
	/// Adds a sprite item per texture, each a square as high (or, vertical, as wide) as the list.
	/// </summary>
	public void AddIcons(Texture2D[] textures)
	{
		float side = vertical ? size.x : size.y;
		for (int i = 0; i < textures.Length; ++i)
		{
			GameObject icon = new GameObject("icon_" + i);
			icon.layer = gameObject.layer;
			BriteviaSprite sprite = icon.AddComponent<BriteviaSprite>();
			sprite.Texture = textures[i];
			sprite.Size = new Vector2(side, side);
			AddObject(icon);
		}
		Reframe();
	}

	/// <summary>
	/// Destroys every item and scrolls back to the start.
	/// </summary>
	public void Clear()
	{
		foreach (Item item in items)
		{
			if (item != null)
			{
				Destroy(item.gameObject);
			}
		}
		items.Clear();
		shown.Clear();
		offsets.Clear();
		lengths.Clear();
		scroll = 0.0f;
		dragging = false;
		easing = false;
	}

	/// <summary>
	/// Lays the items out again, e.g. after adding some.
	/// </summary>
	public void Reframe()
	{
		for (int i = items.Count - 1; i >= 0; --i)
		{
			if (items[i] == null)
			{
				items.RemoveAt(i);
				shown.RemoveAt(i);
			}
		}

		offsets.Clear();
		lengths.Clear();
		float offset = 0.0f;
		for (int i = 0; i < items.Count; ++i)
		{
			float length = ItemLength(items[i]);
			if (i > 0)
			{
				offset += (lengths[i - 1] + length) * 0.5f;
			}
			offsets.Add(offset);
			lengths.Add(length);
		}

		scroll = Mathf.Clamp(scroll, 0.0f, MaxScroll);
		ApplyLayout();
	}

	/// <summary>
	/// Scrolls at once so that item index sits at the list's position.
	/// </summary>
	public void SnapTo(int index)
	{
		if (index < 0 || index >= offsets.Count)
		{
			return;
		}
		easing = false;
		scroll = offsets[index];
		ApplyLayout();
	}

	/// <summary>
	/// Eases over snapTime so that item index sits at the list's position.
	/// </summary>
	internal void ScrollToItem(int index)
	{
		if (index < 0 || index >= offsets.Count)
		{
			return;
		}
		EaseTo(offsets[index]);
	}

	/// <summary>
	/// Whether the item holding obj (obj itself or one above it) is in view, so a tap on it counts.
	/// </summary>
	public bool IsItemSelectable(GameObject obj)
	{
		for (int i = 0; i < items.Count; ++i)
		{
			if (items[i] != null && (items[i].gameObject == obj || BriteviaCore.IsBelow(obj.transform, items[i].transform)))
			{
				return shown[i];
			}
		}
		return false;
	}
	#endregion

	#region Unity
	protected void Start()
	{
		Reframe();
	}

	protected void Update()
	{
		if (!easing)
		{
			return;
		}

		easeTime += BriteviaCore.DeltaTime;
		if (easeTime >= snapTime)
		{
			scroll = easeTo;
			easing = false;
		}
		else
		{
			scroll = BriteviaInterpolate.Ease(BriteviaInterpolate.EaseType.EaseInOutSine)(easeFrom, easeTo - easeFrom, easeTime, snapTime);
		}
		ApplyLayout();
	}
	#endregion

	#region Input
	public override void OnPress(int id, Vector2 screenPos, Vector2 localPos)
	{
		dragAnchor = screenPos;
		lastDrag = screenPos;
	}

	public override void OnDrag(int id, Vector2 screenPos, Vector2 localPos)
	{
		if (!dragging)
		{
			dragging = true;
			easing = false;
		}

		float pixels = vertical ? screenPos.y - lastDrag.y : screenPos.x - lastDrag.x;
		lastDrag = screenPos;

		// Items follow the cursor: right (or up) moves them towards +x (or +y).
		float units = pixels / PixelsPerUnit();
		scroll = Mathf.Clamp(vertical ? scroll + units : scroll - units, 0.0f, MaxScroll);
		ApplyLayout();
	}

	public override void OnDragRelease(int id, Vector2 screenPos, Vector2 localPos)
	{
		if (!dragging)
		{
			return;
		}
		dragging = false;

		int nearest = NearestIndex(scroll);
		if (nearest >= 0)
		{
			EaseTo(offsets[nearest]);
		}
	}

	/// <summary>
	/// A tap (not the end of a scroll) on an item in view selects it, unless something blocks the
	/// list at that point.
	/// </summary>
	public override void OnRelease(int id, Vector2 screenpos, Vector2 localPos)
	{
		if (IsScrolling || !BriteviaCore.HitChain(screenpos).Contains(this))
		{
			return;
		}

		for (int i = 0; i < items.Count && i < offsets.Count; ++i)
		{
			if (items[i] != null && shown[i] && ItemContains(i, screenpos))
			{
				CallHandler(onSelectItem, i);
				return;
			}
		}
	}
	#endregion

	#region Layout
	private float MaxScroll
	{
		get { return offsets.Count > 0 ? offsets[offsets.Count - 1] : 0.0f; }
	}

	private float ViewLength
	{
		get { return vertical ? size.y : size.x; }
	}

	private float ItemLength(Item item)
	{
		if (itemSpacing > 0.0f)
		{
			return itemSpacing;
		}

		float length = 0.0f;
		foreach (BriteviaWidget widget in item.GetComponentsInChildren<BriteviaWidget>(true))
		{
			length = Mathf.Max(length, vertical ? widget.Size.y : widget.Size.x);
		}
		return length;
	}

	private int NearestIndex(float position)
	{
		int nearest = -1;
		float best = 0.0f;
		for (int i = 0; i < offsets.Count; ++i)
		{
			float distance = Mathf.Abs(offsets[i] - position);
			if (nearest < 0 || distance < best)
			{
				nearest = i;
				best = distance;
			}
		}
		return nearest;
	}

	private void EaseTo(float target)
	{
		easeFrom = scroll;
		easeTo = Mathf.Clamp(target, 0.0f, MaxScroll);
		easeTime = 0.0f;
		easing = easeFrom != easeTo;
		if (!easing)
		{
			scroll = easeTo;
			ApplyLayout();
		}
	}

	/// <summary>
	/// Screen pixels per local unit along the list's axis.
	/// </summary>
	private float PixelsPerUnit()
	{
		Vector3 origin = BriteviaCore.WorldToScreen(transform.position);
		Vector3 step = BriteviaCore.WorldToScreen(transform.TransformPoint(vertical ? Vector3.up : Vector3.right));
		float pixels = vertical ? step.y - origin.y : step.x - origin.x;
		return Mathf.Abs(pixels) > 0.0001f ? pixels : 1.0f;
	}

	/// <summary>
	/// Places the items for the current scroll and hides those out of view.
	/// </summary>
	private void ApplyLayout()
	{
		float halfView = ViewLength * 0.5f;
		for (int i = 0; i < items.Count && i < offsets.Count; ++i)
		{
			Item item = items[i];
			if (item == null)
			{
				continue;
			}

			float along = offsets[i] - scroll;
			Vector3 position = item.transform.localPosition;
			item.transform.localPosition = vertical ? new Vector3(0.0f, -along, position.z) : new Vector3(along, 0.0f, position.z);

			// A list without a view length shows every item.
			bool inView = halfView <= 0.0f || Mathf.Abs(along) <= halfView + lengths[i] * 0.5f;
			if (inView != shown[i])
			{
				shown[i] = inView;
				foreach (BriteviaWidget widget in item.GetComponentsInChildren<BriteviaWidget>(true))
				{
					widget.Visible = inView;
				}
				if (inView && PostShowItem != null)
				{
					PostShowItem(item.gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Whether a screen point falls in item i's cell: its length along the axis, the list's size
	/// across it.
	/// </summary>
	private bool ItemContains(int i, Vector2 screenPos)
	{
		Vector3 centre = items[i].transform.localPosition;
		float halfAlong = lengths[i] * 0.5f;
		float halfAcross = (vertical ? size.x : size.y) * 0.5f;
		Vector3 extent = vertical ? new Vector3(halfAcross, halfAlong, 0.0f) : new Vector3(halfAlong, halfAcross, 0.0f);

		Vector3 a = BriteviaCore.WorldToScreen(transform.TransformPoint(centre - extent));
		Vector3 b = BriteviaCore.WorldToScreen(transform.TransformPoint(centre + extent));
		return screenPos.x >= Mathf.Min(a.x, b.x) && screenPos.x <= Mathf.Max(a.x, b.x) &&
			screenPos.y >= Mathf.Min(a.y, b.y) && screenPos.y <= Mathf.Max(a.y, b.y);
	}
	#endregion
}
