using System.Collections.Generic;
using UnityEngine;

public class StoreScreen : FrontEndScreen
{
	public BriteviaScrollList productList;
	public GameObject storeCardPrefab;
	public GameObject productPrefab;
	public GameObject tapjoyPrefab;
	public GameObject currencyPrefab;
	public GameObject revivePrefab;
	public GameObject dialogPrefab;
	public GameObject dialogAnchor;
	public GameObject screenFlashPrefab;
	public BriteviaTweener screenTweener;
	public BriteviaWidget adAnchor;
	public string lowMemoryTapjoyScene;

	public LocalizedString dialogFullInventoryTitle;
	public LocalizedString dialogFullInventoryBody;

	public LocalizedString dialogAreYouSureTitle;
	public LocalizedString dialogAreYouSureBody;

	private Menu menu;
	private GameObject dialogObject;
	private StoreData dialogPurchase;
	private List<StoreData> products = new List<StoreData>();
	private bool updateCards = false;

	void Start ()
	{
		// The second argument of each state is its next state. GotoNextState from Purchasing or
		// Tapjoy therefore always lands on Idle.
		menu = new Menu();
		menu.AddState(new Menu.State("Init", "Idle"));
		menu.AddState(new Menu.State("Idle"));
		menu.AddState(new Menu.State("Purchasing", "Idle", null, State_Update_Purchasing));
		menu.AddState(new Menu.State("Tapjoy", "Idle", State_Init_Tapjoy, State_Update_Tapjoy));

		productList.PostShowItem += PostShowItem;
	}

	void Update ()
	{
		menu.Update();

		if ( Input.GetKeyUp(KeyCode.Escape) && !OnboardingData.Active )
		{
			// Unity appends "(Clone)" to instantiated objects. Escape is ignored while the options
			// dialog exists so it does not close the store underneath.
			if( GameObject.Find( "OptionsDialog(Clone)" ) == null )
			{
				OnBack();
			}
		}
	}

	public override void OnShow()
	{
		screenTweener.Go(BriteviaTweener.Position.End);
		ResetProductList();
		updateCards = true;
		// The flag on ScreenManager_V2 limits this content to one request while that instance
		// lives, and never during onboarding.
		if ( Profile.AllowPlayHaven && !OnboardingData.Active && ! ScreenManager_V2.Instance.ShowedPlayHavenInStore ) {
			PlayHavenInterface.StartPublisherContentRequest( "store_launch", true );
			ScreenManager_V2.Instance.ShowedPlayHavenInStore = true;
		}
		// The x offset truncates to int; for example, a 1024-pixel-wide screen gives 602.
		GWalletHelper.ShowAd ("BANK", (int) (Screen.width/1.7), 0, 83);
		GWalletHelper.ShowNotification ("STORE");
	}

	public override void OnHide ()
	{
		screenTweener.Go(BriteviaTweener.Position.Start);
		updateCards = false;
		ScreenManager_V2.Instance.HideAds();
	}

	public override void OnUpdate ()
	{
	}

	public override bool IsReady
	{
		// The screen reports ready only once its slide-in tween has finished.
		get { return screenTweener.IsDone; }
	}

	private static StoreData.Category? scrollToCategory;
	public static void SetScrollToCategory ( StoreData.Category category )
	{
		scrollToCategory = category;
	}

	/// <summary>
	/// This is called by the back button on the screen
	/// </summary>
	public void OnBack()
	{
		// Back is ignored during any purchase or Tapjoy flow so that the pending callbacks still
		// find this screen.
		if (menu.CurrentState != "Idle") { return; }
		ScreenManager_V2.Instance.PopScreen();
	}

	/// <summary>
	/// Called by UI to notify that this item has been selected
	/// </summary>
	public void OnSelectItem( int index )
	{

		// The index must be valid for productList.Items; only a missing SaleCard is reported.
		GameObject cardObject = productList.Items[index].gameObject;
		SaleCard card = cardObject.GetComponent<SaleCard> ();
		if ( card == null )
		{	
			Debug.LogError("Invalid store selection index: " + index);
			return;
		}

		OnBuy( card.StoreData );

	}

	enum Transaction
	{
		Spend_HC,
		Gain_HC,
		Spend_SC,
		Gain_SC
	}

	enum PurchaseResult
	{
		Purchased,
		Waiting_On_Dialog,
		Waiting_On_Tapjoy,
		Bail_Out
	}

	PurchaseResult AreYouSurePrompt(StoreData item, System.Func<StoreData, StoreScreen.PurchaseResult> continueFunc)
	{
		if( item == null || continueFunc == null)
		{
			return PurchaseResult.Bail_Out;
		}

		// Cash and no-currency items skip both the affordability check and the confirmation
		// dialog. continueFunc runs at once, so its result goes straight back to OnBuy.
		if( item.currency == StoreData.Currency.Cash || item.currency == StoreData.Currency.None )
		{
			return continueFunc(item);
		}

		if( !Profile.CanAfford(item) )
		{
			// With no usable suggestion, CurrencyDialog only shows an OK dialog. Bail_Out then
			// returns the menu to Idle while that dialog is still up.
			bool hadSuggestion = CurrencyDialog(item);
			if( hadSuggestion )
			{
				return PurchaseResult.Waiting_On_Dialog;
			}
			else
			{
				return PurchaseResult.Bail_Out;
			}
		}


		string itemName = BriteviaCore.FindString(item.itemName, item.itemNameLocalized);
		// "n0" adds group separators and no decimals, so 12500 becomes "12,500" in an English
		// culture.
		string cost = string.Format("{0:n0}", item.Price);
		string currency = StoreUtil.GetCurrencyString(item.currency);

		// The title takes the item name; the body takes the name, the formatted cost and the
		// currency string, in that order.
		string text = string.Format(dialogAreYouSureTitle, itemName);
		string text2 = string.Format(dialogAreYouSureBody, itemName, cost, currency);
		Dialog.Options options = new Dialog.Options();
		options.ShowYesNo();
		options.title = text;
		options.body = text2;
		// The purchase runs from this callback, after OnBuy has already returned. Notifications
		// and the state change are therefore handled here rather than in OnBuy.
		ShowDialog(options, delegate(bool result)
		{
			dialogObject = null;
			if (result)
			{
				PurchaseResult purchaseResult = continueFunc(item);
				if (purchaseResult == PurchaseResult.Purchased && item.notificationData != null && item.notificationData.willNotify)
				{
					Notifications.InitializeNotifications();
				}
				// The waiting results are left alone because the next dialog or purchase callback
				// advances the state itself. Advancing here too would skip past Idle.
				if (purchaseResult == PurchaseResult.Bail_Out || purchaseResult == PurchaseResult.Purchased)
				{
					menu.GotoNextState();
				}
			}
			else
			{
				menu.GotoNextState();
			}
		});
		return PurchaseResult.Waiting_On_Dialog;
	}

	/// <summary>
	/// Launches the purchase sequence for a new item.
	/// </summary>
	/// <param name="item"> Data for this item. </param>
	public void OnBuy( StoreData item )
	{
		// Don't let a purchase be made when the screen is waiting on a purchase
		if( menu.CurrentState != "Idle" ) { return; }

		menu.SetState( "Purchasing" );
		
		// Flurry receives 1 for the hard-currency category and 0 for everything else.
		int isNormalCurrency = 0;
		if ( item.category == StoreData.Category.Hard_Currency ) {
			isNormalCurrency = 1;
		}
		Flurry.LogEvent( "Item_Buy_Button_Clicked", item.Price, isNormalCurrency, item.name );

		PurchaseResult result = PurchaseResult.Bail_Out;
		switch( item.category )
		{
			case StoreData.Category.TapJoy:
				result = BuyTapJoy( item );
				break;
			
			case StoreData.Category.Revive:
				result = AreYouSurePrompt( item, BuyRevive );
				break;
			
			case StoreData.Category.Items:
				result = AreYouSurePrompt( item, BuyItem );
				break;

			case StoreData.Category.Rotating_Offer:
				result = AreYouSurePrompt( item, BuyItem );

				// Result is Purchased here only when AreYouSurePrompt skipped its dialog, which
				// happens for cash or no-currency items; an offer confirmed through the dialog
				// returns Waiting_On_Dialog and does not rotate here.
				if ( result == PurchaseResult.Purchased ) {
					item.GotoNextRotatingOffer();
				}
				break;

			case StoreData.Category.Hard_Currency:
				result = AreYouSurePrompt( item, BuyCurrency );
				break;

			case StoreData.Category.Soft_Currency:
				result = AreYouSurePrompt( item, BuySoftCurrency );
				break;

			case StoreData.Category.Permanent_Upgrade:
				result = AreYouSurePrompt( item, BuyPermanentUpgrade );
				break;

			case StoreData.Category.Power_Up:
				result = AreYouSurePrompt( item, BuyPowerUp );
				break;

			case StoreData.Category.Combination:
				result = AreYouSurePrompt ( item, BuyCombination );
				break;
		}

		if (result == PurchaseResult.Purchased && item.notificationData != null && item.notificationData.willNotify)
		{
			Notifications.InitializeNotifications();
		}

		// Only Purchased and Bail_Out return the menu to Idle now. The waiting results leave it in
		// Purchasing until a dialog callback or OnIapDone calls GotoNextState, and OnBack and
		// OnBuy stay blocked until then.
		if( result == PurchaseResult.Purchased || result == PurchaseResult.Bail_Out )
		{
			if ( result == PurchaseResult.Purchased )
			{
				GUIAudio.PlayEvent( GameData.storeLayout.purchaseAudioEvent );
			}
			menu.GotoNextState();
		}
	}


	/// <summary>
	/// Scrolls the product list to show the first item with the given category.
	/// </summary>
	public void ScrollToCategory ( StoreData.Category category )
	{
		for( int i = 0; i < productList.Items.Count; ++i )
		{
			StoreData data = productList.Items[i].data as StoreData;
			if( data != null && data.category == category && data.IsAvailable( System.DateTime.Now ) && !data.IsLocked )
			{
				productList.SnapTo( i );
				break;
			}
		}
	}

	/// <summary>
	/// Updates things that need to update after a given item is purchased
	/// </summary>
	private void PostPurchase( StoreData item )
	{
		UpdateList();

		if( item != null )
		{
			Profile.PermanentUpgrade upgrade = item.permanentUpgrade;

			switch( upgrade )
			{
				// A doubled weapon changes the garage car's loadout, so it is refreshed if a
				// garage is loaded.
				case Profile.PermanentUpgrade.Weapon_Doubler:
					GarageEnvironment garageEnv = FindObjectOfType( typeof( GarageEnvironment ) ) as GarageEnvironment;
					
					if( garageEnv != null )
					{
						garageEnv.UpdateCurrentCar(false, false);
					}
					
					Profile.CheckForDoubleRainbow();
					break;
			}
		}
	}

	/// <summary>
	/// Clears out the current list of products and repopulates it.
	/// </summary>
	private void ResetProductList()
	{
		products.Clear();

		foreach( StoreData data in GameData.Products )
		{
			// Hidden products, and products not placed in the store layout, are never listed.
			if( !data.hidden && System.Array.IndexOf( GameData.storeLayout.layout, data ) >= 0 )
			{
				products.Add( data );
			}
		}

		// Both indices are non-negative because items outside the layout were filtered out above,
		// so products follow the layout order.
		products.Sort( delegate( StoreData lhs, StoreData rhs ){
			int lhsIndex = System.Array.IndexOf( GameData.storeLayout.layout, lhs );
			int rhsIndex = System.Array.IndexOf( GameData.storeLayout.layout, rhs );
			return lhsIndex - rhsIndex;
		});

		UpdateList();

		// The category request is static so it can be set before the screen is shown. It applies
		// once and is cleared even if no available, unlocked item matched.
		if ( scrollToCategory.HasValue )
		{
			for( int i = 0; i < productList.Items.Count; ++i )
			{
				StoreData data = productList.Items[i].data as StoreData;
				if( data != null && data.category == scrollToCategory.Value && data.IsAvailable( System.DateTime.Now ) && !data.IsLocked )
				{
					productList.SnapTo( i );
					break;
				}
			}

			scrollToCategory = null;
		}
	}

	/// <summary>
	/// Looks for appropriate suggestion to purchase needed currency
	/// </summary>
	private bool CurrencyDialog( StoreData item )
	{
		StoreUtil.CurrencySuggestion suggestion = StoreUtil.GetCurrencySuggestion( item.currency, item.Price );
		// Cleared first so that OnCurrencyPrompt never acts on a suggestion left over from an
		// earlier item.
		this.dialogPurchase = null;
		
		string itemName = BriteviaCore.FindString(item.itemName, item.itemNameLocalized);

		int balance = (item.currency == StoreData.Currency.Hard ? Profile.HardCurrency : Profile.SoftCurrency );

		// A suggestion is rejected if it cannot close the gap or the player cannot pay for it. For
		// example, price 500, balance 100 and a suggested pack of 300 gives 400, which is below
		// 500, so the "not enough" dialog is shown instead.
		if( suggestion == null ||
		    suggestion.storeData == null ||
		    ( suggestion.storeData.quantity + balance ) < item.Price ||
		    ( !Profile.CanAfford(suggestion.storeData) ) )
		{
			string currencyString = BriteviaCore.FindString("StoreScreen_tokens");
			if ( item.currency == StoreData.Currency.Soft )
			{
				currencyString = BriteviaCore.FindString("StoreScreen_bolts");
			}

			Dialog.Options options = new Dialog.Options ();
			// "Not enough" tokens. Sorry, cannot purchase "{0}".
			options.title = string.Format(BriteviaCore.FindString("StoreScreen_notEnough"), currencyString);
			options.body = string.Format(BriteviaCore.FindString("StoreScreen_cannotPurchase"), itemName);
			options.ShowOk();
			ShowDialog(options, null);
			return false;
		}

		dialogPurchase = suggestion.storeData;
		ShowDialog(StoreUtil.DialogOptions_NotEnoughTokens(itemName, suggestion), OnCurrencyPrompt);

		return true;
	}

	private void ShowDialog( Dialog.Options options, System.Action<bool> action )
	{
		dialogObject = Dialog.Show( dialogPrefab, options, action );
		// Parenting to the anchor with zero local position places every dialog at the anchor.
		// dialogObject is tracked so that PromptIfInventoryFull can see a dialog is open.
		dialogObject.transform.parent = dialogAnchor.transform;
		dialogObject.transform.localPosition = Vector3.zero;
	}

	private void OnCurrencyPrompt( bool result )
	{
		if( result && (dialogPurchase != null) )
		{
			// Subtract the currency from the PC
			if( dialogPurchase != null )
			{
				if( dialogPurchase.currency != StoreData.Currency.Cash )
				{
					if( dialogPurchase.currency == StoreData.Currency.Soft )
					{
						Profile.SoftCurrency -= dialogPurchase.Price;
					}
					else if( dialogPurchase.currency == StoreData.Currency.Hard )
					{
						Profile.HardCurrency -= dialogPurchase.Price;
					}
					
					OnIapDone( dialogPurchase, result );
				}
			}

			// Go to the purchase dialog
			PurchaseDialog.Show( dialogPurchase, OnIapDone );

			// On amazon builds the menu advances here instead of waiting for the purchase dialog's
			// callback.
			if (AJavaTools.Properties.GetBuildType() == "amazon") {
				menu.GotoNextState();
			}
		}
		else
		{
			// Return to the store
			menu.GotoNextState();
		}

		if (dialogPurchase != null)
		{
			// Logged only when a suggestion existed; the value is 1 if the player accepted it and
			// 0 if declined.
			Flurry.LogEvent ("Not_Enough_Hard_Currency", dialogPurchase.Price, result ? 1 : 0, dialogPurchase.name);
		}
	}

	public void UpdateList()
	{	
		List<StoreData> itemsToAdd = new List<StoreData>();
		foreach( StoreData data in products )
		{
			if( !data.IsAvailable( System.DateTime.Now ) )
			{
				continue;
			}
			// One subscription card is inserted before this product for each recommendation, each
			// an Instantiate copy so the shared StoreData is not altered. Plan names are matched
			// by substring, and anything not bronze, gold or platinum is shown as silver.
			if (data.name.Equals( "HC_499" ) && GWalletHelper.IsSubscriptionRecommendationAvailable() )
			{				
				for (int i = 0; i < GWalletHelper.subscription_recommendations.Length; i++)
				{
					StoreData sd = Instantiate (data) as StoreData;
					if( GWalletHelper.subscription_recommendations[i].m_planName.Contains("bronze") )
					{
						sd.iconTexture.Path = "VIP_BronzeBankCard";
						sd.itemName = "10 Free";
						sd.itemNameLocalized = false;
						sd.itemInfo = "Store Credits";
						sd.name = "VIP_BRONZE";
					}
					else if( GWalletHelper.subscription_recommendations[i].m_planName.Contains("gold") )
					{
						sd.iconTexture.Path = "VIP_GoldBankCard";
						sd.itemName = "260 Free";
						sd.itemNameLocalized = false;
						sd.itemInfo = "Store Credits";
						sd.name = "VIP_GOLD";
					}
					else if( GWalletHelper.subscription_recommendations[i].m_planName.Contains("platinum") )
					{
						sd.iconTexture.Path = "VIP_PlatinumBankCard";
						sd.itemName = "640 Free";
						sd.itemNameLocalized = false;
						sd.itemInfo = "Store Credits";
						sd.name = "VIP_PLATINUM";
					}
					else
					{
						sd.iconTexture.Path = "VIP_SilverBankCard";
						sd.itemName = "50 Free";
						sd.itemNameLocalized = false;
						sd.itemInfo = "Store Credits";
						sd.name = "VIP_SILVER";
					}
					sd.productName = GWalletHelper.subscription_recommendations[i].m_storeSkuCode;
					sd.quantity = 0;
					sd.itemInfo = "Store Credits";
					sd.bannerText = GWalletHelper.subscription_recommendations[i].m_sale.m_popupText;
					itemsToAdd.Add(sd);
				}
			}
			itemsToAdd.Add( data );
		}		
		bool mismatch = false;
		if( itemsToAdd.Count != productList.Items.Count )
		{
			mismatch = true;
		}
		else
		{
			for( int i = 0; i < itemsToAdd.Count; ++i )
			{
				BriteviaScrollList.Item item = productList.Items[i];
				StoreData itemData = ( item.data == null ? null : item.data as StoreData );
				StoreData listData = itemsToAdd[i];

				// Cards are matched by position and itemName only. A product whose other fields
				// change under the same name keeps its existing card, and any difference in count
				// or order rebuilds the whole list.
				if( itemData == null ||
				    itemsToAdd[i] == null ||
				    itemData.itemName != listData.itemName )
				{
					mismatch = true;
					break;
				}
			}
		}

		if( mismatch )
		{
			productList.Clear();
			foreach( StoreData data in itemsToAdd )
			{
				productList.AddObject( CreateSaleCard(data), BriteviaScrollList.Item.Type.Icon, data );
			}
			productList.Reframe();
		}

		Vector3 productPosition = productList.transform.position;
		// The list's x position is reset on every call, including when the cards are not rebuilt.
		productPosition.x = 0;
		productList.transform.position = productPosition;
	}
	

	/// <summary>
	/// Creates the game object that represents the sale card for this item.
	/// </summary>
	private GameObject CreateSaleCard( StoreData data )
	{
		GameObject card = (GameObject) Instantiate( storeCardPrefab );
		
		if( string.IsNullOrEmpty( data.onboardingName ) )
		{
			card.name = string.Format( "SaleCard [{0}]", data.itemName );
		}
		else
		{
			card.name = data.onboardingName;
		}
		SaleCard saleCard = card.GetComponent<SaleCard>();		
		saleCard.StoreScreen = this;
		saleCard.SetCardData(  data );
		// Cards only refresh while the store is shown; OnShow and OnHide toggle updateCards.
		saleCard.SetUpdateController(ShouldUpdateSaleCard);
		
		return card;
	}
	/// <summary>
	/// Starts the Tapjoy purchase.
	/// </summary>
	private PurchaseResult BuyTapJoy( StoreData item )
	{
		// Entering the Tapjoy state runs State_Init_Tapjoy. Returning Waiting_On_Tapjoy keeps
		// OnBuy from calling GotoNextState, and State_Update_Tapjoy returns to Idle once the wall
		// closes.
		menu.SetState( "Tapjoy" );
		return PurchaseResult.Waiting_On_Tapjoy;
	}
	
	/// <summary>
	/// Processes the in-app purchase for the Revive pack.
	/// </summary>
	private PurchaseResult BuyRevive( StoreData item )
	{
		if( !Profile.CanAfford(item) )
		{
			bool hadSuggestion = CurrencyDialog(item);
			if( hadSuggestion )
			{
				return PurchaseResult.Waiting_On_Dialog;
			}
			else
			{
				return PurchaseResult.Bail_Out;
			}
		}

		// Increase the revives by the pack quantity.
		Profile.Revives += item.quantity;
		
		MakeHCTransaction ( item.name, item.Price, Transaction.Spend_HC );
		
		PostPurchase( item );
		
		return PurchaseResult.Purchased;
	}
	
	/// <summary>
	/// Handles the purchase an item
	/// </summary>
	private PurchaseResult BuyItem( StoreData item )
	{
		// Order matters: inventory space, then cooldown, then currency. Currency is only taken
		// after every check has passed.
		if( PromptIfInventoryFull( item ) ) { return PurchaseResult.Bail_Out; }

		// Check if the item is on a cooldown
		System.TimeSpan? timeRemaining = Profile.TimeUntilTimestamp( item.uniqueId );
		// A null or non-positive remaining time means the item is off cooldown.
		if( timeRemaining.HasValue && timeRemaining.Value > System.TimeSpan.Zero )
		{
			return PurchaseResult.Bail_Out;
		}
		
		// Check the currency
		if( !Profile.CanAfford(item) )
		{
			bool hadSuggestion = CurrencyDialog(item);
			if( hadSuggestion )
			{
				return PurchaseResult.Waiting_On_Dialog;
			}
			else
			{
				return PurchaseResult.Bail_Out;
			}
		}
		
		// Deduct the currency
		if( item.currency == StoreData.Currency.Hard )
		{
			MakeHCTransaction ( item.name, item.Price, Transaction.Spend_HC );
		}
		else if( item.currency == StoreData.Currency.Soft )
		{
			MakeSCTransaction ( item.name, item.Price, Transaction.Spend_SC );
		}
		else
		{
			Debug.LogError("ERROR: Sorry, Gears & Guts does not feature a barter economy.");
		}
		
		// Roll for the loot
		List<Inventory.Card> newCards = RollLoot( item, true );
		
		// Give the items to the player
		if( newCards.Count == 0 )
		{
			Debug.LogError("No cards StoreData (" + item.name + ")");
		}
		else
		{
			GotoCardScreen( item, newCards.ToArray () );
		}
		
		// If this StoreData is only available once per set interval, set that off
		if( item.CheckFlag( StoreData.Flag.Once_Per_Occurence ) )
		{
			// If this is a one time only cooldown, disable it. Otherwise, set it.
			if( item.schedule.recurrence == ScheduleData.Recurrence.Special )
			{
				Profile.CancelTimestamp( item.uniqueId );
			}
			else
			{
				Profile.ResetTimestamp( item.uniqueId );
			}

			PlayerPrefs.Save();
		}
		
		return PurchaseResult.Purchased;
	}

	/// <summary>
	/// This handles all the behavior of the Combination item type which can include multiple items,
	/// a mix of currency types, permanent upgrades, treasures, and consumables.
	/// </summary>
	private PurchaseResult BuyCombination( StoreData storeData )
	{
		// This is for real money purchase and not supported yet.
		if( storeData.currency == StoreData.Currency.Cash )
		{
			Debug.LogError("Purchasing a Combination with Cash is not yet supported");
			return PurchaseResult.Bail_Out;
		}

		// These variables hold the amounts to collect from the current combination offer.
		int numRevivesToGive = 0;
		int amountHardCurrencyToGive = 0;
		int amountSoftCurrencyToGive = 0;
		List<Inventory.Card> cardsToGive = new List<Inventory.Card>();
		List<Profile.PermanentUpgrade> perUpToGive = new List<Profile.PermanentUpgrade>();

		// Loop through each item in this combination and add it to one of the categories to be purchased.
		foreach( StoreData itemData in storeData.combinationData )
		{
			switch( itemData.category )
			{
				case StoreData.Category.Revive:
					numRevivesToGive += itemData.quantity;
					break;

				case StoreData.Category.Hard_Currency:
					amountHardCurrencyToGive += itemData.quantity;
					break;

				case StoreData.Category.Soft_Currency:
					amountSoftCurrencyToGive += itemData.quantity;
					break;

				case StoreData.Category.Items:
					cardsToGive.AddRange ( RollLoot( itemData, true ) );
					break;

				case StoreData.Category.Permanent_Upgrade:
					cardsToGive.AddRange ( RollLoot( itemData, false ) );
					perUpToGive.Add ( itemData.permanentUpgrade );
					break;

				default:
					Debug.LogError("Unsupported Combination entry: " + itemData.name );
					break;
			}
		}

		// Check to make sure there is enough inventory space before purchasing.
		cardsToGive.RemoveAll ( item => item == null );
		if( (Profile.Inventory.Count + cardsToGive.Count) > Profile.UltimateMaxInventory )
		{
			ShowInventoryFullPrompt();
			return PurchaseResult.Bail_Out;
		}

		// This checks to make sure the player can pay for the combination.
		if( !Profile.CanAfford ( storeData ) )
		{
			bool hadSuggestion = CurrencyDialog( storeData );
			if( hadSuggestion )
			{
				return PurchaseResult.Waiting_On_Dialog;
			}
			else
			{
				return PurchaseResult.Bail_Out;
			}
		}

		// Add all the revives to the players total.
		if( numRevivesToGive > 0 )
		{
			Profile.Revives += numRevivesToGive;
		}

		// Add all the Hard currency to the players total.
		if( amountHardCurrencyToGive > 0 )
		{
			MakeHCTransaction ( storeData.name, amountHardCurrencyToGive, Transaction.Gain_HC );
		}

		// Add all the Soft currency to the players total.
		if( amountSoftCurrencyToGive > 0 )
		{
			MakeSCTransaction ( storeData.name, amountSoftCurrencyToGive, Transaction.Gain_SC );
		}

		// Give the items to the player and show the card screen
		if( cardsToGive.Count > 0 )
		{
			GotoCardScreen( storeData, cardsToGive.ToArray () );
		}

		// Set any permanent upgrade passes.
		if( perUpToGive.Count > 0 )
		{
			foreach( Profile.PermanentUpgrade perUp in perUpToGive )
			{
				Profile.SetPermanentUpgrade( perUp );
			}
			CheckPermanentUpgradeAchievements();
		}


		// Process the payment.
		switch( storeData.currency )
		{
			case StoreData.Currency.Hard:
			{
				MakeHCTransaction ( storeData.name, storeData.Price, Transaction.Spend_HC );
				break;
			}

			case StoreData.Currency.Soft:
			{
				MakeSCTransaction ( storeData.name, storeData.Price, Transaction.Spend_SC );
				break;
			}

			default:
			{
				Debug.LogError("Purchasing Combination for real money not yet supported.");
				break;
			}
		}

		// Do any required post purchase processing.
		PostPurchase( storeData );

		return PurchaseResult.Purchased;
	}

	/// <summary>
	/// Processes all the loot for a store item.
	/// </summary>
	private List<Inventory.Card> RollLoot( StoreData item, bool checkTreasure )
	{
		List<Inventory.Card> newCards = new List<Inventory.Card>();
		// Each table is rolled once and null tables are skipped, so the result has at most
		// Contents.Length cards. Only car and item cards go into the inventory; the others are
		// returned for display only.
		for( int i=0; i<item.Contents.Length; ++i )
		{
			LootTable table = item.Contents[i];
			CollectibleData loot = ( table ? table.Roll(false, 1f, checkTreasure) : null );
			if( loot != null )
			{
				// Create the new card
				Inventory.Card card = new Inventory.Card( loot.name, Inventory.InvalidGuid );
				if( card.IsCar || card.IsItem )
				{
					Profile.Inventory.AddCard( loot.name );
					Profile.UpdateAchievements(loot.rarity);
				}
				OnboardingData.AddTemporaryCollectible( loot.name );
				
				newCards.Add( card );
			}
		}
		
		return newCards;
	}
	
	/// <summary>
	/// Moves the game over to the Card Screen and displays the new cards.
	/// </summary>
	private void GotoCardScreen( StoreData storeData, Inventory.Card[] cards )
	{
		// Spawn a screen-wide flash.
		GameObject.Instantiate( screenFlashPrefab );

		// Set the data for the card screen and go to it
		CardScreen_V2.SetPendingCardData( storeData, cards );
		ScreenManager_V2.Instance.PushScreen( "Card" );
	}
	
	/// <summary>
	/// Called when an IAP is completed or canceled
	/// </summary>
	private void OnIapDone( StoreData item, bool success )
	{
		// Currency categories are credited by quantity here. The state advances whether the
		// purchase succeeded or was cancelled.
		if( success )
		{			
			if( item != null )
			{
				if( item.category == StoreData.Category.Hard_Currency )
				{
					MakeHCTransaction (item.name, item.quantity, Transaction.Gain_HC);
				}
				else if( item.category == StoreData.Category.Soft_Currency )
				{
					MakeSCTransaction (item.name, item.quantity, Transaction.Gain_SC);
				}

			}
			PostPurchase( item );
		}
		
		menu.GotoNextState();
	}
	
	/// <summary>
	/// Handles the purchase for an IAP
	/// </summary>
	private PurchaseResult BuyCurrency( StoreData item )
	{
		// Show the confirm dialog
		PurchaseDialog.Show( item, OnIapDone );

		if (AJavaTools.Properties.GetBuildType() == "amazon") {
			menu.GotoNextState ();
		}
		
		return PurchaseResult.Waiting_On_Dialog;
	}
	
	/// <summary>
	/// Handles the purchase using soft currency
	/// </summary>
	private PurchaseResult BuySoftCurrency( StoreData item )
	{
		if (AJavaTools.Properties.GetBuildType() == "amazon") {
			menu.GotoNextState ();
		}
		
		// Check for IAP
		if( item.currency == StoreData.Currency.Cash )
		{
			PurchaseDialog.Show( item, OnIapDone );
			return PurchaseResult.Waiting_On_Dialog;
		}
		
		// Check for player conversion
		if( !Profile.CanAfford(item) )
		{
			bool hadSuggestion = CurrencyDialog(item);
			if( hadSuggestion )
			{
				return PurchaseResult.Waiting_On_Dialog;
			}
			else
			{
				return PurchaseResult.Bail_Out;
			}
		}
		
		// Account subtract/add
		if( item.currency == StoreData.Currency.Hard )
		{
			MakeHCTransaction ( (item.name), item.Price, Transaction.Spend_HC );
			MakeSCTransaction ( (item.name), item.quantity, Transaction.Gain_SC );
		}
		else if( item.currency == StoreData.Currency.Soft )
		{
			Debug.LogError("Attempting to purchase Soft Currency with Soft Currency (" + item.productName + ")");
			return PurchaseResult.Bail_Out;
		}
		
		return PurchaseResult.Purchased;
	}
	
	void CheckPermanentUpgradeAchievements()
	{
		//Check for both permanent upgrades for second weapon and double currency
		if (Profile.HasPermanentUpgrade(Profile.PermanentUpgrade.Currency_Doubler) && Profile.HasPermanentUpgrade (Profile.PermanentUpgrade.Weapon_Doubler))
		{
			Achievements.Complete(Achievements.ID.EnableCurrency2xAndWeapon2x);
		}	
	}
	
	/// <summary>
	/// Handles the purchase of a permanent upgrade
	/// </summary>
	private PurchaseResult BuyPermanentUpgrade( StoreData item )
	{
		if( !Profile.CanAfford(item) )
		{
			bool hadSuggestion = CurrencyDialog(item);
			if( hadSuggestion )
			{
				return PurchaseResult.Waiting_On_Dialog;
			}
			else
			{
				return PurchaseResult.Bail_Out;
			}
		}
		
		// Set the permanent upgrade
		Profile.SetPermanentUpgrade( item.permanentUpgrade );
		CheckPermanentUpgradeAchievements();
		
		// Deduct the currency
		if( item.currency == StoreData.Currency.Hard )
		{
			MakeHCTransaction ( item.name, item.Price, Transaction.Spend_HC );
		}
		else if( item.currency == StoreData.Currency.Soft )
		{
			MakeSCTransaction ( item.name, item.Price, Transaction.Spend_SC );
		}

		// Roll for loot
		List<Inventory.Card> newCards = RollLoot( item, false );
		
		// Present loot if it exists
		if( newCards.Count > 0 )
		{
			GotoCardScreen( item, newCards.ToArray() );
		}
		
		// Success
		PostPurchase( item );
		return PurchaseResult.Purchased;
	}
	
	/// <summary>
	/// Processes the purchase of the power-up
	/// </summary>
	private PurchaseResult BuyPowerUp( StoreData item )
	{
		// Check currency
		if( !Profile.CanAfford(item) )
		{
			bool hadSuggestion = CurrencyDialog(item);
			if( hadSuggestion )
			{
				return PurchaseResult.Waiting_On_Dialog;
			}
			else
			{
				return PurchaseResult.Bail_Out;
			}
		}
		
		// Check the powerup type
		PowerUpData.Type poweUpType = PowerUpData.NameToType( item.powerUp_TypeName );
		// Num is the value for an unrecognised type name. Bailing out here happens before any
		// currency is taken.
		if( poweUpType == PowerUpData.Type.Num )
		{
			L.LogError("Failed to make Power Up purchase: " + item.powerUp_TypeName );
			return PurchaseResult.Bail_Out;
		}
		
		// Set the power-up level
		Profile.SetPowerUpLevel( poweUpType, item.powerUp_Level );

		// Saves the level before currency is deducted.
		PlayerPrefs.Save();

		// Deduct the currency
		if( item.currency == StoreData.Currency.Hard )
		{
			MakeHCTransaction ( item.name, item.Price, Transaction.Spend_HC );
		}
		else if( item.currency == StoreData.Currency.Soft )
		{
			MakeSCTransaction ( item.name, item.Price, Transaction.Spend_SC );
		}
		
		// Roll for loot
		List<Inventory.Card> newCards = RollLoot( item, false );
		
		// Present loot if it exists
		if( newCards.Count > 0 )
		{
			GotoCardScreen( item, newCards.ToArray() );
		}
		
		// Success
		PostPurchase( item );
		return PurchaseResult.Purchased;
	}

	private void PostShowItem( GameObject obj )
	{
		SaleCard card = obj.GetComponent<SaleCard>();
		if( card == null ) { return; }
		// Re-applies the card's data whenever the scroll list shows it again.
		card.SetCardData( card.StoreData );
	}
	
	/// <summary>
	/// Checks to see if we have enough inventory space, and if not it displays a prompt for the player.
	/// </summary>
	/// <returns> Whether or not we are out of space. </returns>
	private bool PromptIfInventoryFull( StoreData item )
	{
		// Check if we are already waiting on a system dialog
		if( dialogObject != null )
		{
			return true;
		}
		
		// Assumes each loot table yields at most one card. With 48 cards, 3 tables and a maximum
		// of 50, the purchase is refused even if some tables would roll nothing.
		if( Profile.Inventory.Count + item.Contents.Length > Profile.UltimateMaxInventory )
		{
			ShowInventoryFullPrompt();
			return true;
		}
		return false;
	}
	
	private void ShowInventoryFullPrompt()
	{
		// Create the dialog
		Dialog.Options options = new Dialog.Options();
		options.title = dialogFullInventoryTitle;
		options.body = dialogFullInventoryBody;
		options.ShowOk();
		dialogObject = Dialog.Show(dialogPrefab, options);
	}

	private void MakeHCTransaction (string itemName, int amount, Transaction transaction)
	{
		// On wallet-supported devices both the starting balance and the change go through
		// GWalletHelper; otherwise Profile.HardCurrency is used. Only spending is logged, and it
		// logs the balance from before the change.
		int previousValue = Profile.HardCurrency;

		if (GWallet.IsDeviceSupported ()) {
			previousValue = GWalletHelper.GetBalance();
		}

		switch (transaction)
		{
			case Transaction.Spend_HC:
			{
				if (GWallet.IsDeviceSupported ()) {
					GWalletHelper.SubtractCurrency(amount, "DEBIT_IN_APP_PURCHASE", itemName);
				}
				else {
					Profile.HardCurrency -= amount;
				}
				Flurry.LogEvent ("Hard_Currency_Transaction", amount, previousValue, itemName);
				break;
			}
			case Transaction.Gain_HC:
			{
				if (GWallet.IsDeviceSupported ()) {
					GWalletHelper.AddCurrency(amount, "CREDIT_GC_PURCHASE", "com.example.carszombies." + itemName);
				}
				else {
					Profile.HardCurrency += amount;
				}
				break;
			}
			case Transaction.Gain_SC:
			{
				GWalletHelper.SubtractSoftCurrency(amount, "CREDIT_SC", "com.example.carszombies." + itemName);
				Profile.SoftCurrency += amount;
				break;
			}
			default:
				break;
			}
	}

	private void MakeSCTransaction ( string itemName, int amount, Transaction transaction )
	{
		int previousValue = Profile.SoftCurrency;

		switch (transaction)
		{
		case Transaction.Spend_SC:
		{
			// Soft currency is changed in both Profile and the wallet, so the two stay in step.
			Profile.SoftCurrency -= amount;
			GWalletHelper.SubtractSoftCurrency(amount, "DEBIT_SC", itemName);
			Flurry.LogEvent ("Soft_Currency_Transaction", amount, previousValue, itemName);
			break;
		}
		case Transaction.Gain_SC:
		{
			Profile.SoftCurrency += amount;
			GWalletHelper.AddSoftCurrency(amount, "CREDIT_SC", itemName);
			break;
		}
		default:
			break;
		}
	}

	private bool ShouldUpdateSaleCard()
	{
		return updateCards;
	}

	#region States

	void State_Update_Idle()
	{
	}

	void State_Update_Purchasing()
	{
	}

	void State_Init_Tapjoy()
	{
		// Small-memory devices load a separate scene for the wall instead of launching it over
		// this screen.
		if( GenUtil.GetMemoryType() == GenUtil.EMemoryType.SMALL )
		{
			if( string.IsNullOrEmpty( lowMemoryTapjoyScene ) )
			{
				Debug.LogError ("Low Memory Tapjoy Scene not set in StoreScreen.prefab!");
				menu.SetState( "Idle" );
				return;
			}

			Application.LoadLevel( lowMemoryTapjoyScene );
			TapjoyLoader.PreLoad();
			menu.SetState( "Purchasing" );
		}
		else
		{
			// Both lists are cleared on every launch, so a restore only touches what this launch
			// muted. The saved volumes are put back in State_Update_Tapjoy.
			audioSources.Clear();
			// Kill all audio
			AudioSource[] audioSourcesArray = (AudioSource[])FindObjectsOfType( typeof( AudioSource ) );
			for( int i = 0; i < audioSourcesArray.Length; ++i )
			{
				audioSources.Add( new KeyValuePair<AudioSource, float>(audioSourcesArray[i],audioSourcesArray[i].volume ) );
				audioSourcesArray[i].volume = 0f;
			}
			
			// Mute any remaining audio listener (one is on the global object)
			mutedListeners.Clear();
			AudioListener[] audioListeners = (AudioListener[])FindObjectsOfType( typeof( AudioListener ) );
			for( int i = 0; i < audioListeners.Length; ++i )
			{
				mutedListeners.Add (audioListeners[i]);
				audioListeners[i].enabled = false;
			}

			AAds.Tapjoy.Launch( );
			Flurry.LogEvent("TapJoy_WallOpened");
		}
	}
	
	List<KeyValuePair<AudioSource, float>> audioSources = new List<KeyValuePair<AudioSource, float>>();
	List<AudioListener> mutedListeners = new List<AudioListener>() ;
	void State_Update_Tapjoy()
	{
		// Stays in Tapjoy, with audio muted, until the wrapper reports that the wall is closed.
		if( !Singleton<TapJoyWrapper>.Instance.InterfaceIsOpen() )
		{
			// Restore muted audio
			foreach( KeyValuePair<AudioSource, float> set in audioSources )
			{
				set.Key.volume = set.Value;
			}
			MusicControl.Mute( false );

			// Restore muted listeners
			foreach( AudioListener audioListeners in mutedListeners )
			{
				audioListeners.enabled = true;
			}
			
			menu.SetState( "Idle" );
		}
	}
	
	#endregion
	
}
