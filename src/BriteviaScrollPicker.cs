using UnityEngine;

/// <summary>
/// Picks an item of a scroll list (its own, unless list is set): ScrollTo eases the list to an
/// item, and while the picker is enabled, each time the list comes to rest on another item it
/// sends onPick with that item's index to handler.
/// </summary>
public class BriteviaScrollPicker : MonoBehaviour
{
	public BriteviaScrollList list;

	public GameObject handler;

	public string onPick;

	private int picked = -1;

	public void ScrollTo(int index)
	{
		if (List != null)
		{
			List.ScrollToItem(index);
		}
	}

	private BriteviaScrollList List
	{
		get
		{
			if (list == null)
			{
				list = GetComponent<BriteviaScrollList>();
			}
			return list;
		}
	}

	private void Update()
	{
		if (List == null || List.IsScrolling)
		{
			return;
		}

		int index = List.CurrentIndex;
		if (index != picked)
		{
			picked = index;
			if (index >= 0 && handler != null && !string.IsNullOrEmpty(onPick))
			{
				handler.SendMessage(onPick, index);
			}
		}
	}
}
