/*
 * Holds a store's layout data: main tabs with their default and listed subtabs, the store entries,
 * an optional scheduled sticker, and a purchase audio event name.
 */
using System;
using UnityEngine;

[AddComponentMenu("Game Data/Store Layout")]
public class StoreLayout : BaseData
{
	[Serializable]
	public class MainTabData
	{
		public string	mainTab		= string.Empty;
		public string	defaultSubtab	= string.Empty;
		public string[]	subtabs	= new string[0];
	}
	[Serializable]
	public class StickerData
	{
		public LocalizedString	text		= null;
		public ScheduleData		schedule;
		public bool				clearOnEntry	= false;
		public bool				clearOnNextUpdate	= false;
	}

	public StoreLayout.MainTabData[]	mainTabData	= new StoreLayout.MainTabData[0];
	public StoreData[]					layout		= null;
	public StoreLayout.StickerData		sticker		= null;
	public string						purchaseAudioEvent;

	public string[] GetMainTabs()
	{
		// Returns each main tab's name in array order, or an empty array when there are no tabs.
		return Array.ConvertAll(mainTabData, (StoreLayout.MainTabData mainTab) => {
			return mainTab.mainTab;
		});
	}
}
