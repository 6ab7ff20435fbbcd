/*
 * Drives one store card: SetCardData stores the StoreData and fills the name, info, icons, banner,
 * buy button, lock overlay and sticker, and Update then refreshes the parts that change over time
 * every frame. Recurring (once-per-occurrence) offers recompute their buy button from a profile
 * timestamp, rotating offers reapply icon, banner and price, and combination offers cycle their
 * icons through a nested CrossfadeData. The StoreScreen set from outside receives purchase
 * requests from OnBuy. An optional update controller can suppress the per-frame refresh.
 */
using UnityEngine;
using System;

public class SaleCard : MonoBehaviour
{
	/// <summary>
	/// Selects which of the three buy-button displays ShowBuyText makes visible; None hides all
	/// three.
	/// </summary>
	enum BuyTextType
	{
		Normal,
		Custom,
		Time,
		None
	}
	
	public BriteviaWidget bannerParent;
	public BriteviaSprite bannerBackground;
	public BriteviaWidget bannerSingleParent;
	public BriteviaText bannerSingleText;
	public BriteviaWidget bannerCountdownParent;
	public BriteviaText bannerCountdownTopText;
	public BriteviaText bannerCountdownBottomText;

	public BriteviaText nameText;
	public BriteviaText infoText;

	public SaleCardIcon productIcon;
	public SaleCardIcon crossfadeIcon;

	public BriteviaSprite background;
	public BriteviaWidget iconParent;

	public BriteviaButton buyButton;
	public BriteviaText buyTimeText;
	public BriteviaText buyCustomText;
	public BriteviaWidget buyPriceParent;
	public BriteviaSprite currencyIcon;
	public Texture2D hardCurrencyTexture;
	public Texture2D softCurrencyTexture;
	
	public BriteviaWidget tokenParent;
	public BriteviaWidget moneyParent;
	
	public LocalizedString getFreeString;
	public LocalizedString daysLeftString;
	
	public BriteviaWidget lockedParent;
	public GameObject lockBreakPrefab;
	
	public BriteviaWidget stickerParent;

	public BriteviaWidget gearScoreParent;
	public BriteviaText gearScoreNumberText;
	
	public ItemCard_ItemSlots itemSlots;
	
	/**
	 * Where this SaleCard is currently located.
	 */
	public StoreScreen StoreScreen { get; set; }
	public StoreData StoreData { get; private set; }

	private GameObject sticker = null;
	
	private CrossfadeData crossfadeData = null;
	private bool dailyBreakLockShown = false;
	
	/// <summary>
	/// When null the card refreshes every frame; otherwise it refreshes only on frames where this
	/// returns true.
	/// </summary>
	private Func<bool> updateController = null;

	void Update()
	{
		// Nothing happens until SetCardData has supplied StoreData, so a freshly created card is
		// inert.
		if (!((updateController == null) ? true : updateController()) || StoreData == null)
			return;
		
		// Recurring offers re-run the countdown each frame so the timer text ticks down and the
		// button unlocks when it reaches zero.
		if (StoreData.CheckFlag(global::StoreData.Flag.Once_Per_Occurence))
			UpdateRecurringButton(StoreData);
		
		if (StoreData.category == global::StoreData.Category.Rotating_Offer)
			UpdateRotatingOffer(StoreData);
		else if (StoreData.category == global::StoreData.Category.Combination)
			UpdateCrossfade(StoreData);
	}

	public void SetCardData(StoreData data)
	{
		// StoreData must be assigned first because UpdateBuyButton reads this.StoreData rather
		// than its argument.
		this.StoreData = data;

		UpdateGeneral(data);
		UpdateBanner(data);
		UpdateBuyButton(data);
		UpdateLocked(data);
		UpdateSticker(data);
	}
	
	public void SetUpdateController(Func<bool> updateController)
	{
		this.updateController = updateController;
	}

	public void OnBuy()
	{
		if (StoreScreen != null)
		{
			StoreScreen.OnBuy(StoreData);
		}
	}

	int GetGearScore(StoreData data)
	{
		// Returns -1 when the offer has no first collectible loot, so callers can treat
		// non-positive scores as "none".
		CollectibleData loot = FirstLoot(data);
		if (loot == null)
			return -1;
		else
		{
			return new Inventory.Card(loot.name, Inventory.InvalidGuid).GearScore;
		}
	}
	
	CollectibleData FirstLoot(StoreData data)
	{
		// Yields the loot of the first row of the first loot table, or null when any link is
		// missing or the loot is not a CollectibleData.
		if (data == null || data.Contents.Length == 0)
			return null;
		LootTable table = data.Contents[0];
		if (table == null || table.rows.Length == 0 || table.rows[0] == null || table.rows[0].loot == null)
			return null;
		return (table.rows[0].loot as CollectibleData);
	}
	
	#region Private Callbacks
	
	void UpdateGeneral(StoreData data)
	{
		nameText.SetLocText(data.itemName, data.itemNameLocalized);
		infoText.SetLocText(data.itemInfo, data.itemInfoLocalized);
		background.Color = data.backgroundColor;
		
		// Combination offers show their first two combos on the two stacked icons, falling back to
		// the offer itself when fewer exist; with zero or one combo the crossfade never animates.
		if (data.category == global::StoreData.Category.Combination)
		{
			if (data.combinationData.Length > 0)
				productIcon.SetStoreData(data.combinationData[0]);
			else
				productIcon.SetStoreData(data);
			
			if (data.combinationData.Length > 1)
				crossfadeIcon.SetStoreData(data.combinationData[1]);
			else
				crossfadeIcon.SetStoreData(data);
			
			crossfadeData = new CrossfadeData(productIcon, crossfadeIcon, data.combinationData);
			crossfadeData.hangTime = data.combination_hangTime;
			crossfadeData.fadeTime = data.combination_fadeTime;
			crossfadeData.easeType = data.combination_easeType;
		}
		else
		{
			// Non-combination cards have no use for the second icon, so it is destroyed and
			// nulled; the null check keeps repeated calls from destroying it twice.
			productIcon.SetStoreData(data);
			if (crossfadeIcon != null)
			{
				Destroy(crossfadeIcon.gameObject);
				crossfadeIcon = null;
			}
		}
	}

	string GetString(string orgString, bool localized)
	{
		if (localized)
		{
			// Localized fields hold a lookup key rather than display text.
			return BriteviaCore.FindString(orgString);
		}
		else
		{
			return orgString;
		}
	}

	void UpdateBanner(StoreData data)
	{
		// Recurring offers choose the locked banner text while locked and the normal banner text
		// otherwise; an empty text hides the whole banner and stops, leaving its children
		// untouched.
		if (data.CheckFlag(global::StoreData.Flag.Once_Per_Occurence))
		{
			bannerParent.SetVisible(true, true);
			bannerSingleParent.SetVisible(true, true);
			bannerCountdownParent.SetVisible(false, true);

			if (data.IsLocked)
			{
				if (String.IsNullOrEmpty(data.lockedBannerText))
				{
					bannerParent.SetVisible(false, true);
					return;
				}

				bannerBackground.SetVisible(true, true);
				bannerSingleText.Text = GetString(data.lockedBannerText, data.lockedBannerTextLocalized);
			}
			else
			{			
				if (String.IsNullOrEmpty(data.bannerText))
				{
					bannerParent.SetVisible(false, true);
					return;
				}
				
				bannerBackground.SetVisible(true, true);
				bannerSingleText.Text = GetString(data.bannerText, data.bannerTextLocalized);
			}
		}
		else
		{
			// HasBannerCountdown returns false, so in practice the single-text branch below is
			// taken.
			if (String.IsNullOrEmpty(data.bannerText))
			{
				bannerParent.SetVisible(false, true);
				return;
			}
			
			bannerBackground.SetVisible(true, true);

			if (HasBannerCountdown(data))
			{
				bannerSingleParent.SetVisible(false, true); 
				bannerCountdownParent.SetVisible(true, true);
				bannerSingleText.Text = data.bannerText;
			}
			else
			{
				bannerSingleParent.SetVisible(true, true);
				bannerCountdownParent.SetVisible(false, true);
				bannerSingleText.Text = GetString(data.bannerText, data.bannerTextLocalized);
			}
		}
	}
	
	public void UpdateBuyButton(StoreData data)
	{
		if (this.StoreData.CheckFlag(global::StoreData.Flag.Once_Per_Occurence))
			UpdateRecurringButton(this.StoreData);
		else
			UpdateBuyButtonPrice(data);
	}
	
	void UpdateBuyButtonPrice(StoreData data)
	{
		// A price of zero shows the "get free" string instead of any currency.
		if (data.Price == 0)
		{
			ShowBuyText(BuyTextType.Custom);
			buyCustomText.Text = getFreeString;
		}
		else
		{
			ShowBuyText(BuyTextType.Normal);
			
			switch (data.currency)
			{
			// Cash offers display the store-provided price string; hard and soft currency show the
			// numeric price with the matching currency texture. Any other currency value leaves
			// both parents as they were.
			case StoreData.Currency.Cash:
				moneyParent.SetVisible(true);
				tokenParent.SetVisible(false);
				moneyParent.GetComponentInChildren<BriteviaText>().Text = data.IAPPrice;
				break;
			case StoreData.Currency.Hard:
			case StoreData.Currency.Soft:
				moneyParent.SetVisible(false);
				tokenParent.SetVisible(true);
				tokenParent.GetComponentInChildren<BriteviaText>().Text = data.Price.ToString();
				if (data.currency == StoreData.Currency.Hard)
				{
					tokenParent.GetComponentInChildren<BriteviaSprite>().Texture = hardCurrencyTexture;
				}
				else
				{
					tokenParent.GetComponentInChildren<BriteviaSprite>().Texture = softCurrencyTexture;
				}
				break;
			}
		}
	}
	
	void UpdateSticker(StoreData data)
	{
		if (data.stickerPrefab == null)
		{
			SetVisible(stickerParent, false);
		}
		else
		{
			SetVisible(stickerParent, true);
			// The sticker is instantiated at most once per card, so later calls only toggle its
			// parent's visibility.
			if (sticker == null && sticker != data.stickerPrefab.As<GameObject>())
			{
				sticker = Instantiate(data.stickerPrefab) as GameObject;
				sticker.transform.parent = stickerParent.transform;
				sticker.transform.localPosition = Vector3.zero;
				
				if (CheckFlag(data.flags, global::StoreData.Flag.Text_Sticker))
				{
					BriteviaText[] stickerTexts = sticker.GetComponentsInChildren<BriteviaText>();
					int ind = Array.FindIndex(stickerTexts, (rhs)=>rhs.name == "sticker_text");
					if (ind >= 0)
					{
						// If stickerText is a known string key its lookup replaces the text;
						// otherwise stickerText is inserted as argument {0} into the prefab's
						// existing text.
						if (BriteviaCore.ContainsString(data.stickerText))
						{
							stickerTexts[ind].Text = String.Format(BriteviaCore.FindString(data.stickerText));
						}
						else
						{
							stickerTexts[ind].Text = String.Format(stickerTexts[ind].Text, data.stickerText);
						}
					}
					else
					{
						L.LogWarning("Sticker prefab does not have a sticker_text BriteviaText object.");
					}
				}
			}
		}
	}
	
	void UpdateLocked(StoreData data)
	{
		// For recurring offers, unlocking plays the lock-break effect once per card, tracked by
		// dailyBreakLockShown so per-frame refreshes don't spawn it again.
		if (data.CheckFlag(global::StoreData.Flag.Once_Per_Occurence))
		{
			if (data.IsLocked)
			{
				SetVisible(lockedParent, true);
			}
			else
			{
				if (!dailyBreakLockShown)
				{
					GameObject newBreak = (GameObject)Instantiate(lockBreakPrefab);
					newBreak.transform.position = lockedParent.transform.position;
					// Parented beside lockedParent rather than under it, so deactivating the lock
					// overlay on the next line does not hide the effect.
					newBreak.transform.parent = lockedParent.transform.parent;
					dailyBreakLockShown = true;
				}
				
				SetVisible(lockedParent, false);
			}
		}
		else
		{
			SetVisible(lockedParent, data.IsLocked);
		}
	}
	
	void UpdateRecurringButton(StoreData data)
	{
		buyPriceParent.SetVisible(false);
		
		// A null result means there is no timestamp for this offer; only the custom text is shown
		// and the banner, lock and button state are left unchanged.
		TimeSpan? timeUntil = Profile.TimeUntilTimestamp(data.uniqueId);
		
		if (timeUntil == null)
		{
			ShowBuyText(BuyTextType.Custom);
			return;
		}
		else
		{
			TimeSpan diff = (TimeSpan)timeUntil;
			bool buyable = false;
			
			// Milliseconds are ignored, so anything under one second counts as ready and shows the
			// real price with an enabled button.
			if (diff.Days == 0 && diff.Hours == 0 && diff.Minutes == 0 && diff.Seconds == 0)
			{
				UpdateBuyButtonPrice(data);
				buyable = true;
			}
			else if (diff.Days > 0)
			{
				// Example: 2 days 5 hours left formats daysLeftString with 2.
				ShowBuyText(BuyTextType.Custom);
				buyCustomText.Text = String.Format(daysLeftString, diff.Days);
			}
			else
			{
				ShowBuyText(BuyTextType.Time);
				// Milliseconds divided by 10 give hundredths, so 450 ms shows as 45.
				buyTimeText.Text = String.Format("{0:d02}:{1:d02}:{2:d02}.{3:d02}",
												 diff.Hours, diff.Minutes, diff.Seconds, diff.Milliseconds / 10);
			}
			
			buyButton.Enabled = buyable;
			buyButton.Color = buyable ? Color.white : Color.gray;
		}
		
		// Banner and lock depend on IsLocked, which can change as time passes, so both are
		// refreshed alongside the button.
		UpdateBanner(data);
		UpdateLocked(data);
	}
	
	void UpdateItemSlots(StoreData data)
	{
		if (itemSlots == null)
			return;
		
		if (!data.CheckFlag(global::StoreData.Flag.Show_Item_Slots))
		{
			itemSlots.Hide();
			return;
		}
		
		CollectibleData loot = FirstLoot(data);
		if (loot == null)
		{
			itemSlots.Hide();
			return;
		}
		
		itemSlots.SetCardData(new Inventory.Card(loot.name, Inventory.InvalidGuid));
	}
	
	void UpdateRotatingOffer(StoreData data)
	{
		productIcon.SetStoreData(data);
		UpdateBanner(data);
		UpdateBuyButtonPrice(data);
	}
	
	void UpdateCrossfade(StoreData data)
	{
		if (crossfadeData != null)
			crossfadeData.Update();
	}
	
	bool HasBannerCountdown(StoreData data)
	{
		return false;
	}
	
	#endregion
	
	/// <summary>
	/// True only when every bit of flag is set in flags.
	/// </summary>
	static bool CheckFlag(StoreData.Flag flags, StoreData.Flag flag)
	{
		return (flags & flag) == flag;
	}
	
	static void SetVisible(BriteviaWidget w, bool visible)
	{
		w.SetVisible(visible, true);
		w.gameObject.SetActiveRecursively(visible);
	}
	
	void ShowBuyText(BuyTextType type)
	{
		// Exactly one of the three displays is shown for Normal, Custom or Time; None hides all.
		buyPriceParent.SetVisible(type == BuyTextType.Normal);
		buyCustomText.SetVisible(type == BuyTextType.Custom);
		buyTimeText.SetVisible(type == BuyTextType.Time);
	}
	
	/// <summary>
	/// Alternates two stacked icons: icon 0 starts opaque and icon 1 transparent, and the icons are
	/// faded against each other and then reassigned so the cycle continues through all combos.
	/// </summary>
	private class CrossfadeData
	{
		public float fadeTime = 2.0f;
		public float hangTime = 2.0f;
		public BriteviaInterpolate.EaseType easeType = BriteviaInterpolate.EaseType.EaseInOutSine;
		
		StoreData[] combos;
		
		float fadeCurrent = 0.0f;
		float hangCurrent = 0.0f;
		
		SaleCardIcon[] icons = new SaleCardIcon[2];
		/// <summary>
		/// Index into combos of the data currently loaded on icon 1; starts at 1 because the
		/// constructor's caller loaded combos[1] there.
		/// </summary>
		int secondIconIndex = 1;
		bool firstCycle = true;
		
		public CrossfadeData(SaleCardIcon mainIcon, SaleCardIcon secondIcon, StoreData[] combos)
		{
			this.combos = combos;
			
			icons[0] = mainIcon;
			icons[1] = secondIcon;
			
			icons[0].Alpha = 1.0f;
			icons[1].Alpha = 0.0f;
		}
		
		public void Update()
		{
			if (combos.Length <= 1)
				return;
			
			// The first cycle only waits hangTime with icon 0 fully shown before fading begins.
			if (firstCycle)
			{
				hangCurrent += Time.deltaTime;
				if (hangCurrent >= hangTime)
				{
					firstCycle = false;
					hangCurrent = 0.0f;
				}
			}
			else
			{
				BriteviaInterpolate.Function ease = BriteviaInterpolate.Ease(easeType);
				// The eased value goes from 0 to 1 over fadeTime; it is evaluated before
				// fadeCurrent advances, so the first fade frame starts at alpha 1 and 0.
				float fadeNorm = ease(0.0f, 1.0f, fadeCurrent, fadeTime);
				icons[0].Alpha = 1.0f - fadeNorm;
				icons[1].Alpha = fadeNorm;
				fadeCurrent += Time.deltaTime;
				
				if(fadeCurrent >= fadeTime)
				{
					// The hang timer only runs once the fade is complete, so icon 1 stays fully
					// shown for hangTime.
					hangCurrent += Time.deltaTime;
					
					if (hangCurrent >= hangTime)
					{
						secondIconIndex++;
						if (secondIconIndex >= combos.Length)
							secondIconIndex = 0;
						
						// Icon 1's content moves to icon 0 and the alphas reset, which looks
						// unchanged on screen while icon 1 loads the next combo. With 3 combos the
						// sequence shown is 0, 1, 2, 0, 1, …, wrapping the index at combos.Length.
						icons[0].SetStoreData(icons[1].StoreData);
						icons[1].SetStoreData(combos[secondIconIndex]);
						
						icons[0].Alpha = 1.0f;
						icons[1].Alpha = 0.0f;
						
						fadeCurrent = 0.0f;
						hangCurrent = 0.0f;
					}
				}
			}
		}
	}
}
