using UnityEngine;
using System;

/// <summary>
/// Store entry data. Icon, Contents, Price and IsAvailable read the rotating-offer state, and that
/// read can advance or reset state saved in PlayerPrefs.
/// </summary>
[AddComponentMenu("Game Data/Store")]
public class StoreData : BaseData {
	public enum Category {
		Hard_Currency,
		Soft_Currency,
		Items,
		Revive,
		TapJoy,
		Rotating_Offer,
		Permanent_Upgrade,
		Combination,	// This is a store item that combines items from the store.  For example "3 random mod boxes for $x" would be a combination that contained 3 random mod boxes, which are each also store items
		Power_Up,		// The store item is actually a power-up!  E.g. "Switch Health Level 7," which contains the name of the power-up and the level in this store item
	}

	public enum Currency {
		None, Cash, Hard, Soft
	}

	[System.Flags]
	public enum Flag {
		None = 0,
		Locked = 1,
		Text_Sticker = 2,
		Once_Per_Occurence = 4,
		Repeat_Rotating_Offer = 8,
		Hide_When_Waiting = 16,
		Show_Gear_Score = 32,
		Show_Item_Slots = 64,
		All = -1
	}

	public string mainTab;
	public string subTab;
	public StoreData.Category category;
	public string onboardingName;
	public bool itemNameLocalized;
	public bool itemInfoLocalized;
	public AssetLink iconTexture;
	public int quantity;
	public string itemName = string.Empty;
	public string itemInfo = string.Empty;
	public StoreData.Currency currency;
	public string productName;
	[SerializeField]
	private int price;
	public bool hidden;
	public LootTable[] contents = new LootTable[0];
	public RotatingOfferData[] rotatingOfferData = new RotatingOfferData[0];
	public Color backgroundColor = Color.white;
	public StoreData.Flag flags;
	public AssetLink stickerPrefab;
	public string bannerText;
	public bool bannerTextLocalized;
	public string lockedBannerText;
	public bool lockedBannerTextLocalized;
	public string stickerText;
	public bool stickerTextLocalized;
	public string uniqueId;
	public ScheduleData schedule;
	public Profile.PermanentUpgrade permanentUpgrade;
	public Notifications.NotificationData notificationData;
	public StoreData[] combinationData = new StoreData[0];
	public BriteviaInterpolate.EaseType combination_easeType;
	public float combination_fadeTime = 0.5f;
	public float combination_hangTime = 2.0f;

	public Profile.PermanentUpgrade requiredPermanentUpgrade;	// If set as available, this item will only be available if the user has acquired a given profile upgrade
	public bool hasRequiredPermanentUpgrade;	// If true, requires the player to have the required upgrade

	public string powerUp_TypeName;
	public int powerUp_Level;
	
	private string iapPrice;	// Price for iap items as per iTunes/Google Play store localisations
	
	/// <summary>
	/// Locked when the Locked flag is set, or when a once-per-occurrence item's timestamp for
	/// uniqueId is not yet available.
	/// </summary>
	public bool IsLocked {
		get {
			if(CheckFlag(Flag.Locked)) {
				return true;
			}

			if(CheckFlag(Flag.Once_Per_Occurence) && !Profile.IsTimestampAvailable(uniqueId)) {
				return true;
			}

			return false;
		}
	}
	
	public Texture2D Icon {
		get {
			if(category == Category.Rotating_Offer) {
				// Reading this property can move to the next offer and save PlayerPrefs. This is a
				// side effect of a getter.
				RotatingOfferData offerData = UpdateCurrentRotatingOffer(DateTime.Now);
				if(offerData == null) {
					return (Texture2D)iconTexture;
				}
				else {
					return offerData.offerIcon;
				}
			}
			else {
				return (Texture2D)iconTexture;
			}
		 }
	}

	public LootTable[] Contents {
		get {
			if(category == Category.Rotating_Offer) {
				// Returns null, not an empty array, when a rotating offer has no current entry.
				// Callers must check for null.
				RotatingOfferData offerData = UpdateCurrentRotatingOffer(DateTime.Now);
				if(offerData == null) {
					return null;
				}
				else {
					return offerData.contents;
				}
			}
			else {
				return contents;
			}
		 }
	}
	
	public int Price {
		get {
			if(category == Category.Rotating_Offer) {
				RotatingOfferData offerData = UpdateCurrentRotatingOffer(DateTime.Now);
				if(offerData == null) {
					return price;
				}
				else {
					return offerData.price;
				}
			}
			else {
				return price;
			}
		}
		// Rotating offers take their price from the current RotatingOfferData, so writes to this
		// property are dropped.
		set {
			if(category == Category.Rotating_Offer) {
				// Get out if a rotating offer, it's read-only
				return;
			}

			price = value;
		}
	}

	/// <summary>
	/// This will return the price required to purchase the item in iap form.
	/// If there's no price set from the store, we fall back on this item's own price.
	/// </summary>
	public string IAPPrice {
		get {
			// The first read caches Price as text. Later Price changes do not show here until the
			// setter is called.
			if(string.IsNullOrEmpty(iapPrice)) {
				iapPrice = this.Price.ToString();
			}
			return iapPrice;
		}
		set {	// Setter function: 'value' is now the item price as served up from the store
			iapPrice = value;
		}
	}
	
	
	public void SetFlag(StoreData.Flag flag) {
		flags |= flag;
	}

	public void ClearFlag(StoreData.Flag flag) {
		flags &= ~flag;
	}

	public bool CheckFlag(StoreData.Flag flag) {
		// True only if every bit in flag is set. CheckFlag(None) is always true.
		return ( (flags & flag) == flag);
	}
	
	/// <summary>
	/// The checks run in order and the first failure returns false. The schedule checks apply only
	/// when a schedule is set.
	/// </summary>
	public bool IsAvailable(DateTime dateTime) {
		if(schedule != null) {
			if(!string.IsNullOrEmpty(uniqueId)) {
				DateTime? prevTimestamp = Profile.GetTimestamp(uniqueId);
				if(!prevTimestamp.HasValue) {
					// The item will never be available because the previous timestamp wasn't found.
					return false;
				}
			}
			
			// If the item is outside the schedule and lacks Hide_When_Waiting, it falls through
			// and can still be available.
			if(!schedule.IsOccuring(dateTime)) {
				// The schedule says we're not there yet, so we're not available if the item hides while waiting.
				if(CheckFlag(Flag.Hide_When_Waiting)) {
					return false;
				}
			}
			
			if(CheckFlag(Flag.Once_Per_Occurence)) {
				if(!Profile.IsTimestampAvailable(uniqueId) && CheckFlag(Flag.Hide_When_Waiting)) {
					return false;
				}
			}
		}

		if(category == Category.Rotating_Offer) {
			// Uses the dateTime passed in, so this check can itself advance the saved offer.
			RotatingOfferData offerData = UpdateCurrentRotatingOffer(dateTime);
			if(offerData == null || offerData.contents.Length==0) {
				return false;
			}
		}
		else if(category == Category.Permanent_Upgrade) {
			// Check that the user has the required permanent profile upgrade
			if( this.hasRequiredPermanentUpgrade && !Profile.HasPermanentUpgrade(this.requiredPermanentUpgrade )) {
				return false;
			}

			// Check that the user doesn't already have this upgrade.
			if(Profile.HasPermanentUpgrade(permanentUpgrade)) {
				return false;
			}
		}
		else if(category == Category.Power_Up) {
			// Check that the user already has the required previous level.
			PowerUpData.Type typeVal = PowerUpData.NameToType(powerUp_TypeName);
			// Num means the name did not match any type.
			if(typeVal == PowerUpData.Type.Num) {
				return false;
			}
			int currentLevel = Profile.GetPowerUpLevel(typeVal);
			// Only the next level is offered. For example, if the current level is 3, only
			// powerUp_Level 4 passes.
			if(powerUp_Level != currentLevel + 1) {
				return false;
			}
		}
		
		// No checks if failed... all good!
		return true;
	}
	
	
	/// <summary>
	/// Saves the new index and restarts the offer timestamp so the next offer's time window starts
	/// fresh. Without Repeat_Rotating_Offer, stepping past the last entry cancels the offer.
	/// </summary>
	public void GotoNextRotatingOffer() {
		int curIdx = GetRotatingOfferIndex();
		if(CheckFlag(Flag.Repeat_Rotating_Offer)) {
			curIdx = MathUtil.IncWrap(curIdx, rotatingOfferData.Length);
		}
		else {
			curIdx++;
		}
		if(curIdx < 0 || curIdx >= rotatingOfferData.Length) {
			CancelRotatingOffer();
		}
		else {
			PlayerPrefs.SetInt(RotatingOfferData.OfferIndexKey(uniqueId), curIdx);
			Profile.ResetTimestamp(RotatingOfferData.TimestampKey(uniqueId));
			PlayerPrefs.Save();
		}
	}
	
	public TimeSpan? TimeLeftUntilNotify() {
		if(!notificationData.willNotify) {
			return null;
		}
		else {
			return Profile.TimeUntilTimestamp(uniqueId);
		}
	}
	
	/// <summary>
	/// Moves ahead at most one offer per call. For example, if each offer lasts one day and three
	/// days pass, one call moves only one step and restarts the timestamp.
	/// </summary>
	private RotatingOfferData UpdateCurrentRotatingOffer(DateTime dateTime) {
		if(category != Category.Rotating_Offer) {
			return null;
		}

		RotatingOfferData curOffer = GetLastRotatingOffer();
		string offerTimestampKey = RotatingOfferData.TimestampKey(uniqueId);
		DateTime? timestamp = Profile.GetTimestamp(offerTimestampKey);
		
		if(curOffer != null) {
			TimeSpan timeDiff =  dateTime-timestamp.Value;
			if(timeDiff < curOffer.TimeSpan) {
				// Current offer is still good
				return curOffer;
			}
			else {
				// Current offer has expired, go to next one
				GotoNextRotatingOffer();
                return GetLastRotatingOffer();
			}
		}
		else {
			// No valid index and no timestamp means the offer never started. It starts only when
			// Repeat_Rotating_Offer is set.
			if(!timestamp.HasValue) {
				// We've never started, so start the offer.
				if(CheckFlag(Flag.Repeat_Rotating_Offer)) {
					// Start over since that's the setting
					ResetRotatingOffer();
					return GetLastRotatingOffer();
				}
				else {
					// The current offer isn't supposed to refresh, so no offer is available.
					return	null;
				}
			}
			else {
				// Unknown, set to beginning
				ResetRotatingOffer();
				return GetLastRotatingOffer();
			}
		}
	}
	
	/// <summary>
	/// -1 means no current offer. It is also returned for other categories and for an empty offer
	/// array.
	/// </summary>
	private int GetRotatingOfferIndex() {
		if(category != Category.Rotating_Offer || rotatingOfferData.Length <= 0) {
			return -1;
		}

		return PlayerPrefs.GetInt(RotatingOfferData.OfferIndexKey(uniqueId), -1);
	}
	private void ResetRotatingOffer() {
		if(category != Category.Rotating_Offer) {
			return;
		}

		int newIdx = 0;
		// With no entries there is nothing to start, so -1 is stored as the index.
		if(rotatingOfferData.Length <= 0) {
			newIdx = -1;
		}
		
		PlayerPrefs.SetInt(RotatingOfferData.OfferIndexKey(uniqueId), newIdx);
		Profile.ResetTimestamp(RotatingOfferData.TimestampKey(uniqueId));
		PlayerPrefs.Save();
	}
	
	private void CancelRotatingOffer() {
		if(category != Category.Rotating_Offer) {
			return;
		}

		PlayerPrefs.SetInt(RotatingOfferData.OfferIndexKey(uniqueId), -1);
		Profile.CancelTimestamp(RotatingOfferData.TimestampKey(uniqueId));
		PlayerPrefs.Save();
	}
	
	private RotatingOfferData GetLastRotatingOffer() {
		if(category != Category.Rotating_Offer) {
			return null;
		}

		int curIdx = GetRotatingOfferIndex();
		if(curIdx < 0 || curIdx >= rotatingOfferData.Length) {
			return null;
		}
		return rotatingOfferData[curIdx];
	}
}
