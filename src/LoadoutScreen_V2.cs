/*
 * Runs the loadout screen, where the player browses inventory cards by tab, previews and equips
 * cars and items on the garage model, upgrades a card by consuming another, buys sale cards and
 * sells cards. A string-keyed Menu state machine, registered in Start and ticked from OnUpdate,
 * decides which input handlers act and what IsReady, LockInput and AllowOnboarding report. Tab
 * changes go through UpdateTabSelection and SelectItems, which rebuild inventoryCards and the
 * scroll icons in step; OnSelectItem only queues a card, and State_Update_Idle applies it once
 * scrolling has settled. An upgrade writes the XP and level changes to the profile in
 * State_Init_DoUpgradeEnter, then the levelling states replay the gain on a copy of the card for
 * display. Buying runs through Buy Enter, currency dialogs and OnPurchaseComplete, while selling
 * confirms through a dialog opened in Sell Idle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AJavaTools;

public partial class LoadoutScreen_V2 : FrontEndScreen
{
	#region Fields

	public GameObject promptPrefab;

	public GameObject storePromptPrefab;

	public BriteviaWidget briteviaParent;

	public GameObject scrollHighlightPrefab;

	public GameObject itemCardPrefab;

	public GameObject itemCardAnchor;

	public LoadoutFolder loadoutFolder;

	public BriteviaWidget loadoutParent;

	public BriteviaSprite upgradeBackground;

	public GameObject upgraderCardPrefab;

	public BriteviaButton doUpgradeButton;

	public BriteviaButton upgradeButton;

	public BriteviaButton doneUpgradeButton;

	public BriteviaText doUpgradeCostText;

	public BriteviaText doUpgradeLabelText;

	public BriteviaText doUpgradeOverlayText;

	public LoadoutFolder upgradeFolder;

	public BriteviaWidget upgradeParent;

	public BriteviaText upgradeOverlayText;

	public GameObject itemUpgradeArrowPrefab;

	public LocalizedString upgradeNeedBoltsMessage;

	public LocalizedString upgradeMaxLevelMessage;

	public LocalizedString upgradeMaxCardsMessage;

	public LocalizedString doUpgradeNoCardMessage;

	public LocalizedString doUpgradeMaxLevelMessage;

	public LocalizedString doUpgradeNeedCardsMessage;

	public BriteviaButton buyButton;

	public Material ghostMaterial;

	public Shader ghostShader;

	public GameObject dialogPrefab;

	public BriteviaWidget dialogAnchor;

	public string switchFromSaleCarMessage;

	public string switchFromSaleItemMessage;

	public BriteviaText buyOverlayText;

	public BriteviaWidget saleTimer;

	public BriteviaText saleTimerText;

	public string lastChanceMessage;

	public BriteviaButton sellButton;

	public string cardCount_fontName;

	public float cardCount_glyphScale = 1f;

	public int cardCount_kerningOffset;

	public int cardCount_leadingOffset;

	public Vector2 cardCount_textOffset = Vector2.zero;

	public GameObject mergeAnchor;

	public GameObject mergeEffectPrefab;

	public GameObject levelUpEffectPrefab;

	public GameObject levelUpScreenEffectPrefab;

	public GameObject levelUpScreenEffectLocPrefab;

	public GameObject statUpEffectPrefab;

	public GameObject screenFlareEffectPrefab;

	public BriteviaWidget levelUpAnchor;

	public CarScoreBox carScoreBox;

	public LocalizedString dialogNotEnoughBoltsTitle;

	public LocalizedString dialogNotEnoughBoltsBody;

	public LocalizedString dialogNoMoreCardsTitle;

	public LocalizedString dialogNoMoreCardsBody;

	public LocalizedString dialogSellCardTitle;

	public LocalizedString dialogSellCardBody;

	/// <summary>
	/// State machine keyed by state name; CurrentState is compared by string in every input handler
	/// and property below, so renaming a state means updating each comparison.
	/// </summary>
	private Menu menu = new Menu();

	/// <summary>
	/// Cards listed in the loadout scroll list, in the same order as its icons, including
	/// placeholder entries (empty slot and sale cards) that carry Inventory.InvalidGuid.
	/// </summary>
	private List<Inventory.Card> inventoryCards = new List<Inventory.Card>();

	/// <summary>
	/// One count label per tab, keyed by tab Id and created in Start; UpdateTabCardCounts indexes
	/// it by every tab Id.
	/// </summary>
	private Dictionary<string, BriteviaText> tabCardCounts = new Dictionary<string, BriteviaText>();

	/// <summary>
	/// Created on first use by GenerateItemCard and reused; the upgrade animation reparents it to
	/// other anchors and puts it back afterwards.
	/// </summary>
	private ItemCard itemCard;

	private ItemCard upgraderItemCard;

	private Prompt prompt;

	/// <summary>
	/// Position in inventoryCards of the highlighted entry; -1 means nothing is selected.
	/// </summary>
	private int inventoryIndex = -1;

	/// <summary>
	/// Number of entries that SelectItems placed in the leading (Left) partition before sorting.
	/// </summary>
	private int leftCount;

	/// <summary>
	/// Entry 0 holds the car; entries 1 to 4 hold the item for the slot with that enum value. Only
	/// used to total the gear score.
	/// </summary>
	private Inventory.Card[] currentLoadout = new Inventory.Card[5];

	private UpgradeData upgradeData;

	private UpgradeEffectData upgradeEffectData;

	private BuyData buyData;

	private SellData sellData;

	/// <summary>
	/// Selection waiting to be applied by State_Update_Idle; cleared once a car, item or empty slot
	/// has been handled.
	/// </summary>
	private Inventory.Card queuedCard;

	/// <summary>
	/// Makes State_Update_Idle skip one update after scrolling stops before it applies queuedCard.
	/// </summary>
	private bool queuedWait;

	/// <summary>
	/// Last card applied to the garage preview; while it is a sale preview, leaving the screen or
	/// switching tabs shows a warning instead.
	/// </summary>
	private Inventory.Card lastQueuedCard;

	/// <summary>
	/// Slot data of the previewed car, used every frame in OnUpdate to enable the matching tabs.
	/// </summary>
	private CarData lastQueuedCarData;

	private bool lastQueuedCardWasSale;

	/// <summary>
	/// Tab to fall back to when a tab change is refused during a sale preview.
	/// </summary>
	private BriteviaTabs.Tab lastTab;

	/// <summary>
	/// WhiteFade emitter object from the second level-up flash; State_Update_DoUpgradeCleanup waits
	/// until Unity reports it destroyed.
	/// </summary>
	private GameObject levelUpFlash;

	private Dialog dialog;

	private GameObject itemUpgradeArrow;

	private GameObject scrollHighlight;

	/// <summary>
	/// Sale whose countdown is shown; null stops TickSaleTimer from doing anything.
	/// </summary>
	private LoadoutSale loadoutSale;

	/// <summary>
	/// Format string read in Start from the timer label's initial text and filled with the
	/// remaining time.
	/// </summary>
	private string saleTimerFormat;

	/// <summary>
	/// Front-end bars hidden while the upgrade animation plays and restored in
	/// State_Init_DoUpgradeExit.
	/// </summary>
	private GameObject frontEndBars;

	#endregion

	#region Private Static Fields

	private static CardComparer s_cardComparer = new CardComparer();

	/// <summary>
	/// Enum.GetValues returns values sorted by value; the loops here pair position i with slot
	/// value i and treat position 0 as the car.
	/// </summary>
	private static ItemSlot[] s_itemSlots = (ItemSlot[])Enum.GetValues(typeof(ItemSlot));

	/// <summary>
	/// Enum.GetNames uses the same value order, so a name's position equals its slot value, which
	/// TabToSlot relies on.
	/// </summary>
	private static string[] s_itemSlotNames = Enum.GetNames(typeof(ItemSlot));

	#endregion

	#region Screen Overrides

	/// <summary>
	/// Each time the screen is shown, hides the action widgets, rebuilds currentLoadout from the
	/// profile and rebuilds the card list for the selected tab.
	/// </summary>
	public override void OnShow()
	{
		upgradeButton.SetVisible(false, true);
		buyButton.gameObject.SetActiveRecursively(false);
		saleTimer.SetVisible(false, true);

		if (itemCard != null)
			itemCard.SetVisible(false);

		if (itemUpgradeArrow != null)
			itemUpgradeArrow.SetActiveRecursively(false);

		// Re-queues the card that was highlighted when the screen was left, so Idle applies it
		// again.
		if (inventoryIndex >= 0 && inventoryIndex < inventoryCards.Count)
			queuedCard = inventoryCards[inventoryIndex];

		// Bounded by 5 to match currentLoadout; position 0 is the current car, other positions
		// read the item equipped in slot i.
		for (int i = 0; i < s_itemSlots.Length && i < 5; i++)
		{
			if (i == 0)
				currentLoadout[0] = Profile.Inventory.GetCarAt(Profile.CurrentCar);
			else
				currentLoadout[i] = Profile.Inventory.GetEquippedItem(Profile.CurrentCar, s_itemSlots[i]);
		}

		UpdateCarScoreBox();
		UpdateTabCardCounts();

		// Diagnostic logging only; the block below repairs the missing selection.
		if (loadoutFolder.tabs.SelectedTab == null)
		{
			Debug.LogError("Selected Tab is null");
			Debug.LogError("Inventory Index: " + inventoryIndex);
			string cardList = string.Empty;
			foreach (Inventory.Card card in inventoryCards)
				cardList = cardList + "[" + card.Name + ":" + card.Guid + "], ";
			Debug.LogError("Inventory Cards: " + cardList);
		}

		if (loadoutFolder.tabs.SelectedTab == null)
		{
			// Falls back to the first tab; with no tabs at all it returns before LoadoutIsDirty is
			// cleared.
			if (loadoutFolder.tabs.Tabs.Count > 0)
			{
				loadoutFolder.tabs.SelectedTab = loadoutFolder.tabs.Tabs[0];
			}
			else
			{
				Debug.LogError(string.Format("Loadout Tabs ERROR: Selected Tab: {0} Tabs.Count: {1}", loadoutFolder.tabs.SelectedTab, loadoutFolder.tabs.Tabs.Count));
				return;
			}
		}

		LoadoutSale.RegisterView(TabToSlot(loadoutFolder.tabs.SelectedTab));
		UpdateTabSelection(loadoutFolder.tabs.SelectedTab);
		// Cleared only after the list has been rebuilt from the profile.
		Profile.LoadoutIsDirty = false;
	}

	/// <summary>
	/// Leaving while in Upgrade Idle goes through OnBack, which starts Upgrade Exit; other states
	/// are left as they are.
	/// </summary>
	public override void OnHide()
	{
		if (menu.CurrentState == "Upgrade Idle")
			OnBack();
	}

	/// <summary>
	/// The screen reports ready only in the browsing Idle state.
	/// </summary>
	public override bool IsReady
	{
		get { return menu.CurrentState == "Idle"; }
	}

	/// <summary>
	/// Input is unlocked only in the four idle states; every transition and animation state locks
	/// it. Null is never returned.
	/// </summary>
	public override bool? LockInput
	{
		get
		{
			switch (menu.CurrentState)
			{
				case "Idle":
				case "Upgrade Idle":
				case "Buy Idle":
				case "Sell Idle":
					return false;
				default:
					return true;
			}
		}
	}

	/// <summary>
	/// Onboarding is blocked from the start of an upgrade until its cleanup has finished.
	/// </summary>
	public override bool AllowOnboarding
	{
		get
		{
			switch (menu.CurrentState)
			{
				case "Do Upgrade Enter":
				case "Do Upgrade Idle":
				case "Do Upgrade Exit":
				case "Do Upgrade Levelling":
				case "Level Up Enter":
				case "Level Up Idle":
				case "Level Up Exit":
				case "Do Upgrade Cleanup":
					return false;
				default:
					return true;
			}
		}
	}

	#endregion

	#region Unity Messages

	/// <summary>
	/// Calls StripSheen on devices whose performance type is not FAST.
	/// </summary>
	private void Awake()
	{
		if (GenUtil.GetPerformanceType() != GenUtil.EPerformanceType.FAST)
			StripSheen();
	}

	/// <summary>
	/// Registers every state as (name, next state, init, update); GotoNextState moves to the named
	/// next state, and states with an empty next leave only by an explicit SetState.
	/// </summary>
	private void Start()
	{
		menu.AddState(new Menu.State("Init", "Idle"));
		menu.AddState(new Menu.State("Idle", string.Empty, State_Init_Idle, State_Update_Idle));
		menu.AddState(new Menu.State("Upgrade Enter", "Upgrade Idle", State_Init_UpgradeEnter, State_Update_UpgradeEnter));
		menu.AddState(new Menu.State("Upgrade Reenter", "Upgrade Idle", State_Init_UpgradeReenter, State_Update_UpgradeReenter));
		menu.AddState(new Menu.State("Upgrade Idle", string.Empty, State_Init_UpgradeIdle));
		menu.AddState(new Menu.State("Upgrade Exit", "Idle", State_Init_UpgradeExit, State_Update_UpgradeExit));
		menu.AddState(new Menu.State("Do Upgrade Enter", "Do Upgrade Idle", State_Init_DoUpgradeEnter, State_Update_DoUpgradeEnter));
		// No callbacks: this state only waits for OnMergeComplete to set Do Upgrade Exit.
		menu.AddState(new Menu.State("Do Upgrade Idle", string.Empty));
		menu.AddState(new Menu.State("Do Upgrade Exit", "Do Upgrade Levelling", State_Init_DoUpgradeExit, State_Update_DoUpgradeExit));
		menu.AddState(new Menu.State("Do Upgrade Levelling", string.Empty, null, new Action(State_Update_DoUpgradeLevelling)));
		menu.AddState(new Menu.State("Level Up Enter", "Level Up Idle", State_Init_LevelUpEnter, State_Update_LevelUpEnter));
		// Stays here until OnLevelUpFXComplete advances to Level Up Exit.
		menu.AddState(new Menu.State("Level Up Idle", "Level Up Exit", State_Init_LevelUpIdle, State_Update_LevelUpIdle));
		menu.AddState(new Menu.State("Level Up Exit", "Do Upgrade Cleanup", State_Init_LevelUpExit, State_Update_LevelUpExit));
		menu.AddState(new Menu.State("Do Upgrade Cleanup", "Upgrade Reenter", State_Init_DoUpgradeCleanup, State_Update_DoUpgradeCleanup));
		menu.AddState(new Menu.State("Buy Enter", "Buy Idle", State_Init_BuyEnter));
		menu.AddState(new Menu.State("Buy Idle", string.Empty));
		menu.AddState(new Menu.State("Buy Exit", "Idle", State_Init_BuyExit));
		menu.AddState(new Menu.State("Sell Idle", string.Empty, State_Init_SellIdle));

		// Keeps the label's initial text as the format used later by TickSaleTimer.
		saleTimerFormat = BriteviaCore.FindString(saleTimerText.Text);

		lastQueuedCard = Profile.Inventory.GetCarAt(Profile.CurrentCar);
		lastQueuedCarData = lastQueuedCard.GetData<CarData>();

		// Enables only the tabs whose slot exists on the current car.
		foreach (ItemSlot slot in s_itemSlots)
		{
			bool hasSlot = lastQueuedCard.GetData<CarData>().HasSlot(slot);
			loadoutFolder.tabs.SetTabEnabled(Enum.GetName(typeof(ItemSlot), slot), hasSlot);
		}

		// Adds a count label under each tab button, pushed to z -5 so it is drawn in front of the
		// button, with localisation off because it shows a plain number.
		foreach (BriteviaTabs.Tab tab in loadoutFolder.tabs.Tabs)
		{
			GameObject countObject = new GameObject("tab_card_count (" + tab.Label + ")");
			countObject.layer = gameObject.layer;
			countObject.transform.parent = tab.Button.transform;
			countObject.transform.localPosition = new Vector3(cardCount_textOffset.x, cardCount_textOffset.y, -5f);

			BriteviaText countText = countObject.AddComponent<BriteviaText>();
			countText.FontName = cardCount_fontName;
			countText.Size = tab.Button.Size;
			countText.GlyphScale = cardCount_glyphScale;
			countText.Justification = BriteviaText.Alignment.Center;
			countText.HorizontalAnchor = BriteviaWidget.AnchorType.Positive;
			countText.VerticalAnchor = BriteviaWidget.AnchorType.Negative;
			countText.LeadingOffset = cardCount_leadingOffset;
			countText.KerningOffset = cardCount_kerningOffset;
			countText.Localize = false;
			countText.Refresh();

			tabCardCounts.Add(tab.Id, countText);
		}

		UpdateTabCardCounts();
	}

	/// <summary>
	/// Called each frame: handles the hardware back key, updates tab availability, then runs the
	/// current state.
	/// </summary>
	public override void OnUpdate()
	{
		// Escape acts as Back unless a dialog clone is open or onboarding is active.
		if (Input.GetKeyUp(KeyCode.Escape) && GameObject.Find("GUI_Dialog(Clone)") == null && !OnboardingData.Active)
			OnBack();

		// While either list is scrolling all tabs are disabled without being greyed, so the list
		// cannot be rebuilt mid-scroll.
		if (loadoutFolder.scrollList.IsScrolling || upgradeFolder.scrollList.IsScrolling)
		{
			loadoutFolder.tabs.SetEnabledNoColor(false);
		}
		else if (lastQueuedCarData != null)
		{
			// Tab i is paired with slot value i; tab 0 is always enabled and the others follow the
			// previewed car's slots.
			for (int i = 0; i < 5; i++)
				loadoutFolder.tabs.Tabs[i].SetEnabledNoColor(i == 0 || lastQueuedCarData.HasSlot((ItemSlot)i));
		}

		menu.Update();
	}

	#endregion

	#region Input Handlers

	/// <summary>
	/// In Idle, undoes any preview by rebuilding the garage model from the profile and closes the
	/// screen; in Upgrade Idle it leaves the upgrade panel.
	/// </summary>
	public void OnBack()
	{
		if (menu.CurrentState == "Idle")
		{
			// A sale preview cannot be left directly; the player gets the warning dialog instead.
			if (lastQueuedCard != null && lastQueuedCardWasSale)
			{
				ShowSaleWarningDialog(lastQueuedCard);
				return;
			}

			// Rebuilds the garage model from the profile's car at index 0 and its equipped items,
			// discarding any unequipped preview.
			GarageEnvironment.Instance.UpdateCurrentCar(Profile.Inventory.GetCarAt(0), true, true);

			foreach (ItemSlot slot in s_itemSlots)
			{
				if (slot == ItemSlot.None || slot == ItemSlot.Count)
					continue;

				Inventory.Card equipped = Profile.Inventory.GetEquippedItem(0, slot);
				if (equipped == null)
				{
					GarageEnvironment.Instance.UnequipWeapon(slot);
				}
				else
				{
					GarageEnvironment.Instance.EquipWeapon(equipped);
					Achievements.Complete(Achievements.ID.EquipFirstWeapon);
				}
			}

			// FullyEquipVehicle is granted when the current car has exactly four items equipped.
			if (Profile.Inventory.GetNumEquippedItems(Profile.CurrentCar) == 4)
				Achievements.Complete(Achievements.ID.FullyEquipVehicle);

			Profile.CheckForDoubleRainbow();
			GarageEnvironment.Instance.UpdateSlots();
			ScreenManager_V2.Instance.PopScreen();
		}
		else if (menu.CurrentState == "Upgrade Idle")
		{
			menu.SetState("Upgrade Exit");
		}
	}

	/// <summary>
	/// Always moves the highlight and makes sure the item card exists; in browsing states it also
	/// records the index and queues the card, which State_Update_Idle applies later.
	/// </summary>
	public void OnSelectItem(int index)
	{
		UpdateScrollHighlight(loadoutFolder.scrollList, index);
		GenerateItemCard(itemCardPrefab, ref itemCard);

		switch (menu.CurrentState)
		{
			case "Upgrade Exit":
			case "Init":
			case "Idle":
			case "Sell Idle":
			// The empty name also lets the selection through before any state has been set.
			case "":
				inventoryIndex = index;
				if (index < 0 || index >= inventoryCards.Count)
				{
					// An out-of-range index, such as 0 in an empty list, hides the item card and
					// the upgrade button.
					UpdateItemCard(null);
					UpdateUpgradeButton(null);
					return;
				}

				Inventory.Card card = inventoryCards[index];
				if (card.IsItem && TabToSlot(loadoutFolder.tabs.SelectedTab) == ItemSlot.None)
					L.LogWarning("Unknown slot for card: " + card.Name);
				queuedCard = card;
				break;
		}
	}

	/// <summary>
	/// Ignores indexes outside the upgrader list; otherwise moves the highlight and, in any state
	/// starting with Upgrade, makes that card the one to consume.
	/// </summary>
	public void OnSelectUpgraderItem(int index)
	{
		if (index < 0 || upgradeData == null || upgradeData.upgraderCards == null || index >= upgradeData.upgraderCards.Count)
			return;

		UpdateScrollHighlight(upgradeFolder.scrollList, index);

		if (menu.CurrentState.StartsWith("Upgrade"))
		{
			upgradeData.upgraderIndex = index;
			upgradeData.upgraderCard = upgradeData.upgraderCards[index];
			UpdateUpgraderCard(upgradeData.upgraderCard);
			UpdateDoUpgradeButton(upgradeData.upgraderCard);
		}
	}

	/// <summary>
	/// Finds the tab Id among the slot names and returns the slot at that position; a match at
	/// position 0, a position of 5 or more, or no match with a long enough name array all give
	/// ItemSlot.None.
	/// </summary>
	private static ItemSlot TabToSlot(BriteviaTabs.Tab tab)
	{
		int slotIndex = 0;
		for (; slotIndex < s_itemSlotNames.Length; slotIndex++)
		{
			if (s_itemSlotNames[slotIndex] == tab.Id)
				break;
		}

		if (slotIndex <= 0 || slotIndex >= 5)
			return ItemSlot.None;

		return (ItemSlot)slotIndex;
	}

	/// <summary>
	/// Rebuilds the list for a tab unless a list is scrolling or a car change is still queued.
	/// </summary>
	public void OnTabSelect(BriteviaTabs.Tab tab)
	{
		if (tab == null || loadoutFolder.scrollList.IsScrolling || upgradeFolder.scrollList.IsScrolling)
			return;

		if (queuedCard != null && queuedCard.IsCar)
			return;

		// During a sale preview the change is refused: the warning is shown, the previous tab is
		// re-highlighted and the sale card is shown again with its buy button forced on.
		if (lastQueuedCard != null && lastQueuedCardWasSale)
		{
			ShowSaleWarningDialog(lastQueuedCard);
			loadoutFolder.tabs.OnTabSelect(lastTab, false);
			UpdateItemCard(lastQueuedCard);
			UpdateBuyButton(lastQueuedCard, true);
			return;
		}

		UpdateTabSelection(tab);
	}

	public void OnScrollToItem(int index)
	{
		loadoutFolder.scrollPicker.ScrollTo(index);
	}

	public void OnScrollToUpgradeItem(int index)
	{
		upgradeFolder.scrollPicker.ScrollTo(index);
	}

	/// <summary>
	/// Toggles the upgrade panel; in Idle it opens only for a card that is really in the profile
	/// inventory, which excludes empty-slot and sale placeholders.
	/// </summary>
	public void OnUpgrade()
	{
		if (loadoutFolder.scrollList.IsScrolling || upgradeFolder.scrollList.IsScrolling)
			return;

		if (inventoryIndex < 0)
			return;

		if (menu.CurrentState == "Idle")
		{
			if (inventoryIndex >= 0 && inventoryIndex < inventoryCards.Count)
			{
				Inventory.Card card = inventoryCards[inventoryIndex];
				if (card != null && Profile.Inventory.AsList().Contains(card))
					menu.SetState("Upgrade Enter");
			}
		}
		else if (menu.CurrentState == "Upgrade Idle")
		{
			menu.SetState("Upgrade Exit");
		}
	}

	/// <summary>
	/// Buying starts only from Idle with an entry selected; State_Init_BuyEnter then checks that
	/// the entry is a sale card.
	/// </summary>
	public void OnBuy()
	{
		if (loadoutFolder.scrollList.IsScrolling || upgradeFolder.scrollList.IsScrolling)
			return;

		if (inventoryIndex < 0 || inventoryIndex >= inventoryCards.Count)
			return;

		if (menu.CurrentState == "Idle")
			menu.SetState("Buy Enter");
	}

	/// <summary>
	/// Selling starts from Idle only when the selected entry passes CanBeUsedForSale.
	/// </summary>
	public void OnSell()
	{
		if (loadoutFolder.scrollList.IsScrolling || upgradeFolder.scrollList.IsScrolling)
			return;

		if (inventoryIndex < 0 || inventoryIndex >= inventoryCards.Count)
			return;

		if (!CanBeUsedForSale(inventoryCards[inventoryIndex]))
			return;

		if (menu.CurrentState == "Idle")
			menu.SetState("Sell Idle");
	}

	public void OnUpgradeDone()
	{
		if (menu.CurrentState == "Upgrade Idle")
			menu.SetState("Upgrade Exit");
	}

	/// <summary>
	/// Starts the merge only from Upgrade Idle with an upgrader chosen and the target below its
	/// maximum level.
	/// </summary>
	public void OnDoUpgrade()
	{
		if (menu.CurrentState != "Upgrade Idle")
			return;

		if (upgradeData.upgraderIndex < 0)
			return;

		Inventory.Card toUpgradeCard = upgradeData.toUpgradeCard;
		if (toUpgradeCard.Level == toUpgradeCard.MaxLevel)
			return;

		int upgradeCost = toUpgradeCard.UpgradeCost;
		// Too few soft currency: shows the store prompt instead of upgrading.
		if (Profile.SoftCurrency < upgradeCost)
		{
			prompt = Prompt.Show(storePromptPrefab, (string)dialogNotEnoughBoltsTitle, (string)dialogNotEnoughBoltsBody, Prompt.Layout.Ok, (bool result) =>
			{
				// A false result opens the Store screen; the analytics event records the cost and
				// whether the prompt was accepted.
				if (!result)
					ScreenManager_V2.Instance.PushScreen("Store");
				Flurry.LogEvent("Not_Enough_Soft_Currency", upgradeCost, result ? 1 : 0, toUpgradeCard.CardData.flurryID.ToString());
			});
			prompt.transform.parent = dialogAnchor.transform;
			prompt.transform.localPosition = Vector3.zero;
		}
		else
		{
			// Do Upgrade Enter charges the cost and applies the XP.
			menu.SetState("Do Upgrade Enter");
		}
	}

	#endregion

	#region Card List

	/// <summary>
	/// Rebuilds the list for a tab: the Car tab lists cars plus car sale cards, All lists every
	/// card with no extras, and a slot tab lists that slot's items with an empty-slot entry first
	/// and sale cards after the equipped item.
	/// </summary>
	private void UpdateTabSelection(BriteviaTabs.Tab tab)
	{
		// OnShow registers the view itself, so this only registers when the loadout screen is
		// already current.
		if (ScreenManager_V2.Instance.CurrentScreen == "Loadout")
			LoadoutSale.RegisterView(TabToSlot(tab));

		lastTab = tab;

		switch (tab.Id)
		{
			case "Car":
				InsertSpecialCardHandler carInserts = (List<Inventory.Card> cards, int count) => InsertSaleSlots(cards, count, ItemSlot.None);
				SelectItems(BehaviorSelectCar, carInserts);
				break;
			case "All":
				SelectItems(BehaviorSelectAll, null);
				break;
			default:
				ItemSlot slot = TabToSlot(tab);
				InsertSpecialCardHandler slotInserts = null;
				// Both handlers run in order, so the empty entry is at index 0 before sale cards
				// are placed; with a multicast delegate only the last handler's return value
				// reaches SelectItems.
				slotInserts += (List<Inventory.Card> cards, int count) => InsertEmptySlot(cards, count, slot);
				slotInserts += (List<Inventory.Card> cards, int count) => InsertSaleSlots(cards, count, slot);
				SelectItems((Inventory.Card card) => BehaviorSelectSlot(card, slot), slotInserts);
				break;
		}

		// An empty list forces the selection to -1 so later index checks fail cleanly.
		if (inventoryCards.Count == 0)
		{
			inventoryIndex = -1;
			OnSelectItem(-1);
		}
	}

	/// <summary>
	/// Shows an OK-only dialog, with a blank title, saying the sale preview must be dealt with,
	/// using the car or item wording and the previewed card's display name.
	/// </summary>
	private void ShowSaleWarningDialog(Inventory.Card card)
	{
		Dialog.Options options = new Dialog.Options();
		options.ShowOk();
		options.title = " ";

		CardData cardData = lastQueuedCard.CardData;
		string cardName = BriteviaCore.FindString(cardData.fancyName, cardData.fancyNameLocalized);
		if (lastQueuedCard.IsCar)
			options.body = string.Format(switchFromSaleCarMessage, cardName);
		else
			options.body = string.Format(switchFromSaleItemMessage, cardName);

		GameObject dialogObject = Dialog.Show(dialogPrefab, options, (Action)null);
		dialogObject.transform.parent = dialogAnchor.transform;
		dialogObject.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Counts the whole profile inventory per tab: cars under "Car", items under their slot name.
	/// Tabs with no matching cards show 0, and a key with no tab is only logged.
	/// </summary>
	private void UpdateTabCardCounts()
	{
		Dictionary<string, int> counts = new Dictionary<string, int>();
		foreach (BriteviaTabs.Tab tab in loadoutFolder.tabs.Tabs)
			counts.Add(tab.Id, 0);

		foreach (Inventory.Card card in Profile.Inventory.AsList())
		{
			string key = string.Empty;
			if (card.IsCar)
				key = "Car";
			else if (card.IsItem)
				key = card.ItemSlot.ToString();

			if (string.IsNullOrEmpty(key))
				continue;

			if (counts.ContainsKey(key))
				counts[key] = counts[key] + 1;
			else
				Debug.LogWarning(string.Format("Key ({0}) not found for Card ({1}, Guid {2})", key, card.Name, card.Guid));
		}

		foreach (BriteviaTabs.Tab tab in loadoutFolder.tabs.Tabs)
			tabCardCounts[tab.Id].Text = counts[tab.Id].ToString();
	}

	/// <summary>
	/// Creates the card only when the reference is still null, so later calls just reuse it.
	/// </summary>
	private void GenerateItemCard(GameObject cardPrefab, ref ItemCard card)
	{
		if (cardPrefab == null)
		{
			L.LogError("Invalid Card Prefab");
			return;
		}

		if (card == null)
		{
			GameObject cardObject = (GameObject)Instantiate(itemCardPrefab);
			cardObject.transform.parent = itemCardAnchor.transform;
			cardObject.transform.localPosition = Vector3.zero;
			card = cardObject.GetComponent<ItemCard>();
			if (card == null)
				L.LogError("Invalid Card");
		}
	}

	/// <summary>
	/// Refreshes the available state of every icon in the loadout list.
	/// </summary>
	private void UpdateFolderItems()
	{
		foreach (BriteviaScrollList.Item item in loadoutFolder.scrollList.Items)
			UpdateIconAvailable(item.gameObject.GetComponent<LoadoutIcon>());
	}

	/// <summary>
	/// Applies white or grey and also writes that colour into every tweener frame below the widget,
	/// so a running tween does not bring the old colour back.
	/// </summary>
	private void SetBriteviaEnabled(BriteviaWidget widget, bool enabled)
	{
		Color newColor = enabled ? Color.white : Color.gray;
		if (widget != null)
		{
			widget.SetColor(newColor, true);
			foreach (BriteviaTweener tweener in widget.GetComponentsInChildren<BriteviaTweener>())
				Array.ForEach(tweener.frames, (BriteviaTweener.Frame frame) => { frame.color = newColor; });
		}
		widget.Enabled = enabled;
	}

	/// <summary>
	/// In any Upgrade state, an icon whose card is equipped or selected is shown unavailable; the
	/// icon's stored index is read as a position in upgraderCards.
	/// </summary>
	private void UpdateIconAvailable(LoadoutIcon icon)
	{
		if (icon == null)
			return;

		bool available = true;
		if (menu.CurrentState.StartsWith("Upgrade"))
		{
			Inventory.Card card = upgradeData.upgraderCards[icon.LoadoutInventoryIndex];
			if (card != null && Profile.Inventory.IsEquippedOrSelected(card))
				available = false;
		}
		icon.SetAvailable(available);
	}

	/// <summary>
	/// Real cards use the normal icon; InvalidGuid placeholders use the sale icon or the empty-slot
	/// icon depending on the name. The list position is stored on the icon so it maps back to its
	/// card.
	/// </summary>
	private GameObject CreateIcon(Inventory.Card card, int inventoryIndex)
	{
		GameObject iconPrefab = loadoutFolder.iconPrefab;
		if (card.Guid == Inventory.InvalidGuid)
		{
			if (LoadoutSale.IsSaleData(card.Name))
				iconPrefab = loadoutFolder.saleIconPrefab;
			else
				iconPrefab = loadoutFolder.emptySlotPrefab;
		}

		GameObject iconObject = (GameObject)Instantiate(iconPrefab);
		LoadoutIcon icon = iconObject.GetComponent<LoadoutIcon>();
		icon.SetCardData(card);
		icon.LoadoutInventoryIndex = inventoryIndex;
		return iconObject;
	}

	/// <summary>
	/// Splits the profile inventory with entryBehavior, sorts each part, lets insertSpecialCards
	/// add placeholders, then rebuilds inventoryCards and the scroll icons together and selects the
	/// equipped or selected card.
	/// </summary>
	private void SelectItems(EntryBehaviorHandler entryBehavior, InsertSpecialCardHandler insertSpecialCards)
	{
		if (entryBehavior == null)
		{
			L.LogError("Invalid delegate");
			return;
		}

		leftCount = 0;
		List<Inventory.Card> cards = new List<Inventory.Card>();
		foreach (Inventory.Card card in Profile.Inventory.AsList())
		{
			if (card == null)
				continue;

			switch (entryBehavior(card))
			{
				// Inserting at leftCount keeps Left cards in front of all Right cards.
				case EntryBehavior.Left:
					cards.Insert(leftCount, card);
					leftCount++;
					break;
				case EntryBehavior.Right:
					cards.Add(card);
					break;
				case EntryBehavior.Ignore:
					break;
			}
		}

		// Each partition is sorted on its own so Left cards stay in front.
		cards.Sort(0, leftCount, s_cardComparer);
		cards.Sort(leftCount, cards.Count - leftCount, s_cardComparer);

		if (insertSpecialCards != null)
			leftCount = insertSpecialCards(cards, leftCount);

		inventoryCards.Clear();
		loadoutFolder.scrollList.Clear();

		int selectedIndex = 0;
		for (int i = 0; i < cards.Count; i++)
		{
			Inventory.Card card = cards[i];
			// The last equipped or selected card in the list wins; with none, the first entry is
			// selected.
			if (Profile.Inventory.IsEquippedOrSelected(card))
				selectedIndex = i;

			inventoryCards.Add(card);
			GameObject iconObject = CreateIcon(card, i);
			loadoutFolder.scrollList.AddObject(iconObject);
		}

		inventoryIndex = selectedIndex;
		// With an empty list the index stays 0, and OnSelectItem(0) then clears the card because
		// it is out of range.
		if (inventoryIndex > 0 && inventoryIndex >= inventoryCards.Count)
			inventoryIndex = inventoryCards.Count - 1;

		loadoutFolder.scrollList.Reframe();
		loadoutFolder.scrollList.SnapTo(inventoryIndex);
		OnSelectItem(inventoryIndex);
	}

	/// <summary>
	/// The placeholder name holds the slot name after the colon, which State_Update_Idle parses
	/// back into a slot when the entry is chosen.
	/// </summary>
	private int InsertEmptySlot(List<Inventory.Card> inventory, int leftCount, ItemSlot slot)
	{
		string slotName = Enum.GetName(typeof(ItemSlot), slot);
		inventory.Insert(0, new Inventory.Card("Empty:" + slotName, Inventory.InvalidGuid));
		return leftCount + 1;
	}

	/// <summary>
	/// Places each available sale card directly after the equipped card, in sale order, and leaves
	/// leftCount unchanged; slot values of 5 or more get none.
	/// </summary>
	private int InsertSaleSlots(List<Inventory.Card> inventory, int leftCount, ItemSlot slot)
	{
		if ((int)slot >= 5)
			return leftCount;

		LoadoutSale[] sales = LoadoutSale.GetSaleData(slot);
		if (sales == null || sales.Length == 0)
			return leftCount;

		Inventory.Card equippedCard = LoadoutData.GetEquippedCard(slot);
		int equippedGuid = equippedCard == null ? Inventory.InvalidGuid : equippedCard.Guid;
		// With nothing equipped the search is for InvalidGuid, which finds the empty-slot
		// placeholder at 0 on slot tabs; on the Car tab a miss gives -1, clamped to 0. Either way
		// sales start at index 1.
		int equippedIndex = inventory.FindIndex((Inventory.Card rhs) => rhs.Guid == equippedGuid);
		equippedIndex = Mathf.Max(0, equippedIndex);

		int insertIndex = equippedIndex + 1;
		for (int i = 0; i < sales.Length; i++)
		{
			LoadoutSale sale = sales[i];
			if (sale == null || !sale.Available)
				continue;

			inventory.Insert(insertIndex, sale.CreateSaleCard());
			insertIndex++;
		}

		return leftCount;
	}

	#endregion

	#region Transactions

	/// <summary>
	/// Applies a currency change to the profile and mirrors it to GWallet; only spends are logged
	/// to analytics, with the balance from before the change.
	/// </summary>
	private void MakeTransaction(string itemName, int amount, Transaction transaction)
	{
		int balance = 0;
		int change = 0;
		string eventName = string.Empty;

		switch (transaction)
		{
			case Transaction.Spend_SC:
				balance = Profile.SoftCurrency;
				Profile.SoftCurrency -= amount;
				eventName = "Soft_Currency_Transaction";
				change = -amount;
				GWalletHelper.SubtractSoftCurrency(amount, "DEBIT_SC", itemName);
				break;
			case Transaction.Gain_SC:
				balance = Profile.SoftCurrency;
				Profile.SoftCurrency += amount;
				GWalletHelper.AddSoftCurrency(amount, "CREDIT_SC", itemName);
				break;
			case Transaction.Spend_HC:
				balance = Profile.HardCurrency;
				// On supported devices hard currency is changed only through the wallet;
				// Profile.HardCurrency is changed directly otherwise.
				if (GWallet.IsDeviceSupported())
					GWalletHelper.SubtractCurrency(amount, "DEBIT_IN_APP_PURCHASE", itemName);
				else
					Profile.HardCurrency -= amount;
				eventName = "Hard_Currency_Transaction";
				change = -amount;
				break;
			case Transaction.Gain_HC:
				balance = Profile.HardCurrency;
				if (GWallet.IsDeviceSupported())
				{
					// The reported balance comes from the wallet, replacing the profile value read
					// above.
					balance = GWalletHelper.GetBalance();
					GWalletHelper.AddCurrency(amount, "CREDIT_GC_PURCHASE", "com.example.carszombies." + itemName);
				}
				else
				{
					Profile.HardCurrency += amount;
				}
				break;
		}

		if (!string.IsNullOrEmpty(eventName))
			Flurry.LogEvent(eventName, change, balance, "LOADOUT:" + itemName);
	}

	#endregion

	#region Widgets

	/// <summary>
	/// Sends every tweener under the widget to the given end of its animation, using its own
	/// duration or the given time.
	/// </summary>
	private void RunTweener(BriteviaWidget parent, BriteviaTweener.Position position)
	{
		foreach (BriteviaTweener tweener in parent.GetComponentsInChildren<BriteviaTweener>())
			tweener.Go(position);
	}

	private void RunTweener(BriteviaWidget parent, BriteviaTweener.Position position, float time)
	{
		foreach (BriteviaTweener tweener in parent.GetComponentsInChildren<BriteviaTweener>())
			tweener.Go(position, time);
	}

	/// <summary>
	/// Updates the buy, sell and timer widgets first, even for null; a sale entry shows the
	/// collectible decoded from its name rather than the placeholder card.
	/// </summary>
	private void UpdateItemCard(Inventory.Card card)
	{
		UpdateBuyButton(card);
		UpdateSellButton(card);
		UpdateSaleTimer(card);

		if (card == null)
		{
			itemCard.SetVisible(false);
			return;
		}

		itemCard.SetVisible(true);
		if (LoadoutSale.IsSaleData(card.Name))
		{
			LoadoutSale sale = LoadoutSale.CreateSaleData(card.Name);
			if (sale != null)
				itemCard.SetCardData(sale.CollectibleData);
		}
		else
		{
			itemCard.SetCardData(card);
		}
	}

	/// <summary>
	/// Enables the confirm button only for a usable upgrader when the target is below max level,
	/// shows the cost, and explains a blocked upgrade, preferring the bolts message over the
	/// max-level message.
	/// </summary>
	private void UpdateDoUpgradeButton(Inventory.Card card)
	{
		bool isMaxLevel = upgradeData.toUpgradeCard.Level == upgradeData.toUpgradeCard.MaxLevel;
		bool enabled = CanBeUsedForUpgrade(card);
		if (isMaxLevel)
			enabled = false;

		SetBriteviaEnabled(doUpgradeButton, enabled);

		string costText = string.Empty;
		if (upgradeData.toUpgradeCard != null)
			costText = upgradeData.toUpgradeCard.UpgradeCost.ToString();
		doUpgradeCostText.Text = costText;

		bool needBolts = Profile.SoftCurrency < upgradeData.toUpgradeCard.UpgradeCost;
		if (needBolts || isMaxLevel)
		{
			// Bright red when the button is still enabled, dark red when disabled.
			Color warningColor = enabled ? Color.red : new Color(0.5f, 0f, 0f);
			doUpgradeCostText.Color = warningColor;
			doUpgradeLabelText.Color = warningColor;
			doUpgradeOverlayText.Visible = true;
			doUpgradeOverlayText.Color = Color.white;
			if (needBolts)
				doUpgradeOverlayText.Text = (string)upgradeNeedBoltsMessage;
			else
				doUpgradeOverlayText.Text = (string)upgradeMaxLevelMessage;
		}
		else
		{
			doUpgradeCostText.Color = Color.white;
			doUpgradeLabelText.Color = Color.white;
			doUpgradeOverlayText.Visible = false;
		}
	}

	/// <summary>
	/// Rebuilds the list of cards that can be consumed, sorted like the main list, and keeps the
	/// previously chosen upgrader selected if it is still present.
	/// </summary>
	private void UpdateUpgradeCards()
	{
		Inventory.Card previousUpgrader = null;
		if (upgradeData.upgraderCards != null && upgradeData.upgraderIndex >= 0 && upgradeData.upgraderIndex < upgradeData.upgraderCards.Count)
			previousUpgrader = upgradeData.upgraderCards[upgradeData.upgraderIndex];

		upgradeData.upgraderCards = new List<Inventory.Card>();
		foreach (Inventory.Card card in Profile.Inventory.AsList())
		{
			if (card == null)
				continue;

			switch (BehaviorSelectUpgrade(card))
			{
				case EntryBehavior.Left:
				case EntryBehavior.Right:
					upgradeData.upgraderCards.Add(card);
					break;
				case EntryBehavior.Ignore:
					break;
			}
		}

		upgradeData.upgraderCards.Sort(s_cardComparer);
		upgradeFolder.scrollList.Clear();

		for (int i = 0; i < upgradeData.upgraderCards.Count; i++)
		{
			Inventory.Card card = upgradeData.upgraderCards[i];
			GameObject iconObject = CreateIcon(card, i);
			upgradeFolder.scrollList.AddObject(iconObject);
			// If the previous upgrader is gone, upgraderIndex keeps its old value;
			// State_Init_DoUpgradeCleanup brings it back into range.
			if (previousUpgrader != null && previousUpgrader.Equals(card))
				upgradeData.upgraderIndex = i;
		}

		upgradeFolder.scrollList.Reframe();
		upgradeFolder.scrollList.SnapTo(upgradeData.upgraderIndex);
	}

	/// <summary>
	/// Shows the upgrader card, creating it on first use together with the hidden upgrade arrow,
	/// and re-enables it since it may have been greyed.
	/// </summary>
	private void UpdateUpgraderCard(Inventory.Card card)
	{
		if (card == null)
			upgraderItemCard.SetVisible(false);

		if (upgraderItemCard == null)
		{
			GameObject cardObject = (GameObject)Instantiate(upgraderCardPrefab);
			cardObject.transform.parent = upgradeParent.transform;
			upgraderItemCard = cardObject.GetComponent<ItemCard>();
			if (upgraderItemCard == null)
			{
				L.LogError("Invalid Upgrader Item Card");
				return;
			}

			if (itemUpgradeArrow == null)
			{
				itemUpgradeArrow = (GameObject)Instantiate(itemUpgradeArrowPrefab);
				itemUpgradeArrow.transform.parent = upgraderItemCard.transform;
				itemUpgradeArrow.transform.localPosition = Vector3.zero;
				itemUpgradeArrow.SetActiveRecursively(false);
			}

			RunTweener(upgradeParent, BriteviaTweener.Position.End);
		}

		BriteviaWidget widget = upgraderItemCard.gameObject.GetComponent<BriteviaWidget>();
		upgraderItemCard.SetCardData(card);
		SetBriteviaEnabled(widget, true);
	}

	/// <summary>
	/// Hides the button for no card, placeholders and sale entries; otherwise it is greyed unless
	/// the card is below max level and some other inventory card can be consumed.
	/// </summary>
	private void UpdateUpgradeButton(Inventory.Card card)
	{
		if (card == null || card.Guid == Inventory.InvalidGuid || card.Name.StartsWith("Sale:"))
		{
			upgradeButton.SetVisible(false, true);
			upgradeButton.Enabled = false;
			upgradeOverlayText.Visible = false;
			return;
		}

		upgradeButton.SetVisible(true, true);
		upgradeButton.Enabled = true;

		bool enabled = CanBeUpgraded(card);
		bool hasUpgrader = false;
		int cardGuid = card.Guid;
		// Any card with a different Guid that CanBeUsedForUpgrade accepts counts as an upgrader.
		foreach (Inventory.Card other in Profile.Inventory.AsList())
		{
			if (cardGuid != other.Guid && CanBeUsedForUpgrade(other))
			{
				hasUpgrader = true;
				break;
			}
		}

		if (!hasUpgrader)
			enabled = false;

		SetBriteviaEnabled(upgradeButton, enabled);

		// The max-level message takes priority over the need-cards message.
		if (card.Level == card.MaxLevel)
		{
			upgradeOverlayText.Visible = true;
			upgradeOverlayText.Text = (string)doUpgradeMaxLevelMessage;
		}
		else if (!hasUpgrader)
		{
			upgradeOverlayText.Visible = true;
			upgradeOverlayText.Text = (string)doUpgradeNeedCardsMessage;
		}
		else
		{
			upgradeOverlayText.Visible = false;
		}
		upgradeOverlayText.Color = Color.white;
	}

	private void UpdateBuyButton(Inventory.Card card)
	{
		UpdateBuyButton(card, false);
	}

	/// <summary>
	/// The buy button appears only for sale entries, or when forced during a refused tab change,
	/// and is disabled with a message once the inventory has reached its maximum size.
	/// </summary>
	private void UpdateBuyButton(Inventory.Card card, bool forceAsSaleCard)
	{
		if (card == null)
		{
			buyButton.gameObject.SetActiveRecursively(false);
		}
		else if (forceAsSaleCard || LoadoutSale.IsSaleData(card.Name))
		{
			buyButton.gameObject.SetActiveRecursively(true);
			if (Profile.Inventory.Count >= Profile.UltimateMaxInventory)
			{
				buyButton.Enabled = false;
				buyOverlayText.Visible = true;
				buyOverlayText.Text = (string)upgradeMaxCardsMessage;
			}
			else
			{
				buyButton.Enabled = true;
				buyOverlayText.Visible = false;
			}
		}
		else
		{
			buyButton.gameObject.SetActiveRecursively(false);
		}
	}

	/// <summary>
	/// The passed card is only checked for null; CanBeUsedForSale judges the selected list entry.
	/// </summary>
	private void UpdateSellButton(Inventory.Card card)
	{
		bool canSell = CanBeUsedForSale(card);
		sellButton.SetVisible(canSell, true);
		sellButton.Enabled = canSell;
	}

	/// <summary>
	/// Shows the car's name and the sum of gear scores over currentLoadout; sale entries are scored
	/// as the normal card they stand for.
	/// </summary>
	private void UpdateCarScoreBox()
	{
		if (carScoreBox == null || currentLoadout == null || currentLoadout.Length == 0)
			return;

		CollectibleData carData = currentLoadout[0].CollectibleData;
		if (carData == null)
			return;

		carScoreBox.SetCarName(BriteviaCore.FindString(carData.fancyName, carData.fancyNameLocalized));

		int score = 0;
		foreach (Inventory.Card card in currentLoadout)
		{
			if (card == null)
				continue;

			if (LoadoutSale.IsSaleData(card.Name))
			{
				Inventory.Card normalCard = LoadoutSale.CreateNormalCard(card.Name);
				if (normalCard != null)
					score += normalCard.GearScore;
			}
			else
			{
				score += card.GearScore;
			}
		}
		carScoreBox.SetScore(score);
	}

	/// <summary>
	/// Starts the countdown only for a sale entry whose matching sale (by slot and tier) has an
	/// expiration; otherwise the timer is hidden or stays off.
	/// </summary>
	private void UpdateSaleTimer(Inventory.Card card)
	{
		if (card == null || !LoadoutSale.IsSaleData(card.Name))
		{
			saleTimer.SetVisible(false, true);
			loadoutSale = null;
			return;
		}

		LoadoutSale sale = LoadoutSale.CreateSaleData(card.Name);
		if (sale == null)
			return;

		loadoutSale = LoadoutSale.GetSaleData(sale.ItemSlot, sale.Tier);
		if (loadoutSale == null)
			return;

		if (loadoutSale.Expiration.HasValue)
		{
			TickSaleTimer();
			saleTimer.SetVisible(true, true);
		}
		else
		{
			loadoutSale = null;
		}
	}

	/// <summary>
	/// Redraws the countdown; called each Idle update and once when the timer appears.
	/// </summary>
	private void TickSaleTimer()
	{
		if (loadoutSale == null)
			return;

		if (!loadoutSale.Expiration.HasValue)
		{
			loadoutSale = null;
			saleTimer.SetVisible(false, true);
			return;
		}

		DateTime now = DateTime.Now;
		// After expiry the last-chance text is shown centred and loadoutSale is cleared, so
		// ticking stops.
		if (now > loadoutSale.Expiration.Value)
		{
			loadoutSale = null;
			saleTimerText.Justification = BriteviaText.Alignment.Center;
			saleTimerText.HorizontalAnchor = BriteviaWidget.AnchorType.None;
			saleTimerText.Text = lastChanceMessage;
			return;
		}

		TimeSpan remaining = loadoutSale.Expiration.Value - now;
		// Shows the minutes, seconds and hundredths fields; TimeSpan.Minutes is only the minutes
		// field, so 1:05:30.250 remaining displays as 05:30:25.
		string time = string.Format("{0:d02}:{1:d02}:{2:d02}", remaining.Minutes, remaining.Seconds, remaining.Milliseconds / 10);
		saleTimerText.Justification = BriteviaText.Alignment.Left;
		saleTimerText.HorizontalAnchor = BriteviaWidget.AnchorType.Negative;
		saleTimerText.Text = string.Format(saleTimerFormat, time);
		saleTimerText.Localize = false;
	}

	#endregion

	#region Card Rules

	/// <summary>
	/// True for a non-null card below its maximum level.
	/// </summary>
	private bool CanBeUpgraded(Inventory.Card card)
	{
		if (card == null)
			return false;

		if (card.Level == card.MaxLevel)
			return false;

		return true;
	}

	/// <summary>
	/// A card can be equipped if it is not already equipped or selected and, for an item, the
	/// current car has its slot.
	/// </summary>
	private bool CanBeEquipped(Inventory.Card card)
	{
		if (card == null)
			return false;

		if (Profile.Inventory.IsEquippedOrSelected(card))
			return false;

		if (card.IsItem)
		{
			Inventory.Card car = Profile.Inventory.GetCarAt(Profile.CurrentCar);
			if (car == null)
				return false;

			if (!car.GetData<CarData>().HasSlot(card.ItemSlot))
				return false;
		}

		return true;
	}

	/// <summary>
	/// Only a card equipped on the current car can be unequipped, and never the only car in the
	/// inventory.
	/// </summary>
	private bool CanBeUnequipped(Inventory.Card card)
	{
		if (card == null)
			return false;

		if (Profile.Inventory.IsEquippedOrSelected(Profile.CurrentCar, card))
			return !IsLastCar(card);

		return false;
	}

	/// <summary>
	/// A card in the same slot as the selected entry is rejected only when it is that very entry,
	/// so equipped cards in that slot can still be consumed; cards in other slots are rejected when
	/// equipped or selected. The only car is never allowed.
	/// </summary>
	private bool CanBeUsedForUpgrade(Inventory.Card card)
	{
		if (card == null)
			return false;

		Inventory.Card selected = null;
		if (inventoryIndex >= 0 && inventoryIndex < inventoryCards.Count)
			selected = inventoryCards[inventoryIndex];

		if (selected != null && selected.ItemSlot == card.ItemSlot)
		{
			if (selected == card)
				return false;
		}
		else if (Profile.Inventory.IsEquippedOrSelected(card))
		{
			return false;
		}

		if (IsLastCar(card))
			return false;

		return true;
	}

	/// <summary>
	/// Judges the selected list entry rather than the argument: empty-slot and sale entries and the
	/// only car cannot be sold.
	/// </summary>
	private bool CanBeUsedForSale(Inventory.Card card)
	{
		if (card == null)
			return false;

		Inventory.Card selected = null;
		if (inventoryIndex >= 0 && inventoryIndex < inventoryCards.Count)
			selected = inventoryCards[inventoryIndex];

		if (selected == null)
			return false;

		if (selected.Name.StartsWith("Empty"))
			return false;

		if (LoadoutSale.IsSaleData(selected.Name))
			return false;

		if (IsLastCar(selected))
			return false;

		return true;
	}

	/// <summary>
	/// True only for a car when no other card in the inventory is a car.
	/// </summary>
	private bool IsLastCar(Inventory.Card card)
	{
		if (card == null)
			return false;

		if (!card.IsCar)
			return false;

		foreach (Inventory.Card other in Profile.Inventory.AsList())
		{
			if (other.Equals(card))
				continue;

			if (other.IsCar)
				return false;
		}

		return true;
	}

	/// <summary>
	/// Excludes the selected card, anything equipped or selected and the only car. It reads
	/// inventoryCards[inventoryIndex] unchecked, so it must only run with a valid selection, as
	/// State_Init_UpgradeEnter ensures.
	/// </summary>
	private EntryBehavior BehaviorSelectUpgrade(Inventory.Card card)
	{
		Inventory.Card selected = inventoryCards[inventoryIndex];
		if (card.Equals(selected) || Profile.Inventory.IsEquippedOrSelected(card) || IsLastCar(card))
			return EntryBehavior.Ignore;

		return EntryBehavior.Right;
	}

	/// <summary>
	/// Every branch returns Right, so the All tab lists every card as one sorted partition.
	/// </summary>
	private EntryBehavior BehaviorSelectAll(Inventory.Card card)
	{
		Inventory.Card currentCar = Profile.Inventory.GetCarAt(Profile.CurrentCar);
		if (card.IsCar)
		{
			if (currentCar != null && currentCar.Equals(card))
				return EntryBehavior.Right;
		}
		else if (card.IsItem && Profile.Inventory.IsItemEquipped(Profile.CurrentCar, card))
		{
			return EntryBehavior.Right;
		}

		return EntryBehavior.Right;
	}

	/// <summary>
	/// Lists only cards of the given slot, all in the Right partition.
	/// </summary>
	private EntryBehavior BehaviorSelectSlot(Inventory.Card card, ItemSlot slot)
	{
		if (card.ItemSlot == slot)
		{
			if (Profile.Inventory.IsItemEquipped(Profile.CurrentCar, card))
				return EntryBehavior.Right;

			return EntryBehavior.Right;
		}

		return EntryBehavior.Ignore;
	}

	/// <summary>
	/// Lists only cars, all in the Right partition.
	/// </summary>
	private EntryBehavior BehaviorSelectCar(Inventory.Card card)
	{
		if (card.IsCar)
		{
			if (Profile.Inventory.IsCarSelected(Profile.CurrentCar, card))
				return EntryBehavior.Right;

			return EntryBehavior.Right;
		}

		return EntryBehavior.Ignore;
	}

	#endregion

	#region States

	/// <summary>
	/// Entering Idle re-selects the current entry so its card is queued and shown again.
	/// </summary>
	private void State_Init_Idle()
	{
		if (inventoryIndex >= 0)
			OnSelectItem(inventoryIndex);
	}

	/// <summary>
	/// Each frame updates the sale view and timer, then applies queuedCard to the profile and
	/// garage once scrolling has stopped and one more update has passed.
	/// </summary>
	private void State_Update_Idle()
	{
		LoadoutSale.UpdateView(TabToSlot(loadoutFolder.tabs.SelectedTab));
		TickSaleTimer();

		if (queuedCard == null)
			return;

		if (loadoutFolder.scrollList.IsScrolling)
			return;

		if (!queuedWait)
		{
			queuedWait = true;
			return;
		}

		UpdateItemCard(queuedCard);
		UpdateUpgradeButton(queuedCard);

		bool handled = false;
		bool isSale = false;
		// A sale entry is turned into the normal card it stands for, so it can be previewed
		// without being owned.
		if (LoadoutSale.IsSaleData(queuedCard.Name))
		{
			isSale = true;
			LoadoutSale sale = LoadoutSale.CreateSaleData(queuedCard.Name);
			queuedCard = sale.CreateNormalCard();
		}

		bool isEmpty = queuedCard.Name.StartsWith("Empty");

		if (queuedCard.IsCar)
		{
			// A placeholder car with InvalidGuid is previewed but not selected in the profile.
			if (queuedCard.Guid != Inventory.InvalidGuid)
				Profile.Inventory.SelectCarAt(Profile.CurrentCar, queuedCard);

			CarData carData = queuedCard.GetData<CarData>();
			// The tabs and the car model are rebuilt only when the car actually changes, or when
			// the previous card was a placeholder.
			if (lastQueuedCard == null || lastQueuedCard.Name != queuedCard.Name || lastQueuedCard.Guid == Inventory.InvalidGuid)
			{
				foreach (ItemSlot slot in s_itemSlots)
				{
					bool hasSlot = carData.HasSlot(slot);
					loadoutFolder.tabs.SetTabEnabled(Enum.GetName(typeof(ItemSlot), slot), hasSlot);
				}
				GarageEnvironment.Instance.UpdateCurrentCar(queuedCard, true, true);
				GarageEnvironment.Instance.UpdateSlots();
			}

			// A sale car is drawn with the ghost shader and without weapons; an owned car gets
			// back the equipped items that fit its slots.
			if (isSale)
			{
				GarageEnvironment.Instance.SetCarShader(Profile.CurrentCar, ghostShader);
				foreach (ItemSlot slot in s_itemSlots)
				{
					if (slot == ItemSlot.None || slot == ItemSlot.Count)
						continue;
					GarageEnvironment.Instance.UnequipWeapon(slot);
				}
			}
			else
			{
				foreach (ItemSlot slot in s_itemSlots)
				{
					if (slot == ItemSlot.None || slot == ItemSlot.Count)
						continue;
					Inventory.Card item = Profile.Inventory.GetItemAtSlot(Profile.CurrentCar, slot);
					if (item != null && carData.HasSlot(item.ItemSlot))
						GarageEnvironment.Instance.EquipWeapon(Profile.Inventory.GetItemAtSlot(Profile.CurrentCar, slot));
				}
			}

			currentLoadout[0] = queuedCard;
			lastQueuedCard = queuedCard;
			lastQueuedCarData = queuedCard.GetData<CarData>();
			lastQueuedCardWasSale = isSale;
			handled = true;
		}
		else if (isEmpty || queuedCard.IsItem)
		{
			bool weaponChanged = false;
			Inventory.Card equipped = Profile.Inventory.GetEquippedItem(Profile.CurrentCar, queuedCard.ItemSlot);
			ItemSlot slot = queuedCard.ItemSlot;

			if (isEmpty)
			{
				// Reads the slot name after the colon of the placeholder, as written by
				// InsertEmptySlot.
				int nameStart = queuedCard.Name.IndexOf(':') + 1;
				slot = (ItemSlot)Enum.Parse(typeof(ItemSlot), queuedCard.Name.Substring(nameStart));
				Profile.Inventory.UnequipItem(Profile.CurrentCar, slot);
				GarageEnvironment.Instance.UnequipWeapon(slot);
				weaponChanged = true;
			}
			else if (queuedCard.IsItem)
			{
				if (equipped == null)
				{
					Profile.Inventory.EquipItem(0, queuedCard);
					weaponChanged = true;
				}
				else
				{
					// Only a real card different from the equipped one is written to the profile,
					// which keeps a sale preview out of the saved loadout.
					if (equipped.Guid != queuedCard.Guid && queuedCard.Guid != Inventory.InvalidGuid)
						Profile.Inventory.EquipItem(0, queuedCard);

					if (equipped.Name != queuedCard.Name || queuedCard.Guid == Inventory.InvalidGuid)
						weaponChanged = true;
					else if (!isSale && equipped.Guid != Inventory.InvalidGuid)
						weaponChanged = true;
				}
				OnboardingData.IssueMessage("Item Selected");
			}

			if (weaponChanged)
			{
				if (isEmpty)
					GarageEnvironment.Instance.UnequipWeapon(slot);

				// Switching weapon models frees memory: assets are unloaded now on small-memory
				// devices already at 120 MB or more, and on the next memory warning otherwise.
				GameData.ClearCachedReferences();
				if (MemoryWarningHandler.CalcCurrentMegabytesInUse() >= 120f && GenUtil.GetMemoryType() == GenUtil.EMemoryType.SMALL)
				{
					Debug.Log("Force unload at 120 Meg");
					MemoryWarningHandler.UnloadUnusedAssets();
				}
				else
				{
					MemoryWarningHandler.UnloadUnusedAssetsOnNextWarning = true;
				}

				if (!isEmpty)
					GarageEnvironment.Instance.EquipWeapon(queuedCard);

				if (isSale)
					GarageEnvironment.Instance.SetWeaponShader(0, slot, ghostShader);
			}

			// The slot value is the position in currentLoadout, so the score box sees the
			// previewed item.
			currentLoadout[(int)slot] = queuedCard;
			lastQueuedCard = queuedCard;
			lastQueuedCardWasSale = isSale;
			handled = true;
		}

		// A card that is neither car, item nor empty slot stays queued.
		if (handled)
		{
			queuedCard = null;
			queuedWait = false;
		}

		UpdateCarScoreBox();
	}

	/// <summary>
	/// Opens the upgrade panel: builds the upgrader list for the selected card, picks the first
	/// upgrader and slides the loadout panel out and the upgrade panel in.
	/// </summary>
	private void State_Init_UpgradeEnter()
	{
		if (inventoryIndex < 0 || inventoryIndex >= inventoryCards.Count)
		{
			L.LogError("Invalid inventoryIndex");
			return;
		}

		upgradeData = new UpgradeData();
		UpdateUpgradeCards();
		upgradeData.toUpgradeCard = inventoryCards[inventoryIndex];

		if (upgradeData.upgraderCards.Count == 0)
		{
			L.LogError("Invalid upgraderIndex (upgraderCards is empty)");
			return;
		}

		// Moves the initial -1 to 0 before indexing the list.
		upgradeData.upgraderIndex = Mathf.Clamp(upgradeData.upgraderIndex, 0, upgradeData.upgraderCards.Count);
		upgradeData.upgraderCard = upgradeData.upgraderCards[upgradeData.upgraderIndex];

		UpdateDoUpgradeButton(upgradeData.upgraderCard);
		UpdateUpgraderCard(upgradeData.upgraderCard);

		RunTweener(loadoutParent, BriteviaTweener.Position.End);
		RunTweener(upgradeParent, BriteviaTweener.Position.End);

		// During onboarding the list is snapped to the tutorial's item, while upgraderIndex and
		// the highlight stay on the chosen entry.
		if (OnboardingData.Active && OnboardingData.UpgradeItem != null)
		{
			for (int i = 0; i < upgradeData.upgraderCards.Count; i++)
			{
				Inventory.Card card = upgradeData.upgraderCards[i];
				if (card != null && card.Name == OnboardingData.UpgradeItem.name)
				{
					upgradeFolder.scrollList.SnapTo(i);
					break;
				}
			}
		}
		else
		{
			upgradeFolder.scrollList.SnapTo(upgradeData.upgraderIndex);
		}

		UpdateScrollHighlight(upgradeFolder.scrollList, upgradeData.upgraderIndex);
	}

	/// <summary>
	/// Waits for the upgrade panel's tweens, then moves to Upgrade Idle.
	/// </summary>
	private void State_Update_UpgradeEnter()
	{
		State_UpdateTransition(null);
	}

	/// <summary>
	/// After an upgrade, selects the (possibly clamped) upgrader again so the card and button
	/// reflect the new state.
	/// </summary>
	private void State_Init_UpgradeReenter()
	{
		OnSelectUpgraderItem(upgradeData.upgraderIndex);
	}

	private void State_Update_UpgradeReenter()
	{
		State_UpdateTransition(null);
	}

	private void State_Init_UpgradeIdle()
	{
		OnSelectUpgraderItem(upgradeData.upgraderIndex);
		if (itemUpgradeArrow != null)
			itemUpgradeArrow.SetActiveRecursively(true);
	}

	/// <summary>
	/// Rebuilds the loadout list so consumed cards disappear, then slides the panels back.
	/// </summary>
	private void State_Init_UpgradeExit()
	{
		if (itemUpgradeArrow != null)
			itemUpgradeArrow.SetActiveRecursively(false);

		OnTabSelect(loadoutFolder.tabs.SelectedTab);
		RunTweener(upgradeParent, BriteviaTweener.Position.Start);
		RunTweener(loadoutParent, BriteviaTweener.Position.Start);
	}

	/// <summary>
	/// Once the tweens finish, clears the glow on the selected icon and returns to Idle.
	/// </summary>
	private void State_Update_UpgradeExit()
	{
		State_UpdateTransition(() =>
		{
			LoadoutIcon icon = loadoutFolder.scrollList.Items[inventoryIndex].gameObject.GetComponent<LoadoutIcon>();
			if (icon != null)
				icon.Glowing = false;
		});
	}

	/// <summary>
	/// Performs the upgrade at once: charges the cost, feeds the upgrader's burn XP into the target
	/// level by level, removes the upgrader and starts the merge effect. The animation states only
	/// replay this on a copy.
	/// </summary>
	private void State_Init_DoUpgradeEnter()
	{
		itemUpgradeArrow.SetActiveRecursively(false);

		upgradeData.levellingData = new UpgradeData.LevellingData();
		// The copy keeps the level and XP from before the change so the animation can start from
		// them.
		upgradeData.levellingData.effectCard = upgradeData.toUpgradeCard.CopyAsInvalid();
		upgradeData.levellingData.xpGained = upgradeData.upgraderCard.BurnXP;

		MakeTransaction(upgradeData.toUpgradeCard.Name, upgradeData.toUpgradeCard.UpgradeCost, Transaction.Spend_SC);

		int xpLeft = upgradeData.upgraderCard.BurnXP;
		int level = upgradeData.toUpgradeCard.Level;
		// Example: XP 30 of 100, 150 burn XP: the first pass uses 70 and levels up with XP reset
		// to 0; LevelUpXP is read again for the new level, and if it is 120 the remaining 80 are
		// stored. XP left at max level is dropped.
		while (xpLeft > 0 && level < upgradeData.toUpgradeCard.MaxLevel)
		{
			int xp = upgradeData.toUpgradeCard.XP;
			int levelUpXP = upgradeData.toUpgradeCard.LevelUpXP;
			int newXP = Math.Min(levelUpXP, xp + xpLeft);
			int xpUsed = newXP - xp;

			if (newXP == levelUpXP)
			{
				upgradeData.levellingData.levelledUp = true;
				level++;
				Profile.Inventory.SetCardXP(upgradeData.toUpgradeCard, 0);
				Profile.Inventory.SetCardLevel(upgradeData.toUpgradeCard, level);
			}
			else
			{
				Profile.Inventory.SetCardXP(upgradeData.toUpgradeCard, newXP);
			}

			xpLeft -= xpUsed;
		}

		if (upgradeData.toUpgradeCard != null && upgradeData.upgraderCard != null)
		{
			CardData toUpgradeData = upgradeData.toUpgradeCard.CardData;
			CardData upgraderData = upgradeData.upgraderCard.CardData;
			if (toUpgradeData != null && upgraderData != null)
				Flurry.LogEvent("Item_Upgraded", toUpgradeData.flurryID, upgraderData.flurryID, upgradeData.toUpgradeCard.Level.ToString());
		}

		Profile.Inventory.RemoveCard(upgradeData.upgraderCard);
		UpdateTabCardCounts();
		UpdateUpgradeCards();

		upgradeBackground.Enabled = true;
		upgradeBackground.Visible = true;

		upgradeEffectData = new UpgradeEffectData();
		upgradeEffectData.upgradedGuid = upgradeData.toUpgradeCard.Guid;
		upgradeEffectData.mergeEffect = (GameObject)Instantiate(mergeEffectPrefab);
		upgradeEffectData.mergeEffect.transform.parent = mergeAnchor.transform;
		upgradeEffectData.mergeEffect.transform.localPosition = Vector3.zero;

		// The two cards are reparented onto scene objects found by name, which the merge effect
		// animates.
		GameObject absorbee = GameObject.Find("Absorbee");
		GameObject absorber = GameObject.Find("Absorber");
		upgraderItemCard.transform.parent = absorbee.transform;
		upgraderItemCard.transform.localPosition = Vector3.zero;
		itemCard.transform.parent = absorber.transform;
		itemCard.transform.localPosition = Vector3.zero;

		doUpgradeButton.SetVisible(false, true);
		// Moves to Do Upgrade Idle, which waits for OnMergeComplete.
		menu.GotoNextState();

		GarageEnvironment.Show(false);
		frontEndBars = GameObject.Find("/GUI_FrontEndBars");
		if (frontEndBars != null)
			frontEndBars.SetActiveRecursively(false);
	}

	private void State_Update_DoUpgradeEnter()
	{
	}

	/// <summary>
	/// Restores the garage and the front-end bars hidden when the merge started.
	/// </summary>
	private void State_Init_DoUpgradeExit()
	{
		GarageEnvironment.Show(true);
		if (frontEndBars != null)
		{
			frontEndBars.SetActiveRecursively(true);
			FrontEndBars_V2 bars = frontEndBars.GetComponent<FrontEndBars_V2>();
			if (bars != null)
				bars.OnShow();
			frontEndBars = null;
		}
	}

	/// <summary>
	/// Tells onboarding the upgrade is done and moves on to the levelling animation.
	/// </summary>
	private void State_Update_DoUpgradeExit()
	{
		OnboardingData.IssueMessage("Upgrade Complete");
		menu.GotoNextState();
	}

	/// <summary>
	/// Replays the XP gain on the copy one level per pass, waiting for each bar ease to finish,
	/// then shows the real card and picks the level-up or cleanup path.
	/// </summary>
	private void State_Update_DoUpgradeLevelling()
	{
		if (itemCard.CardFront.LevelEaser.IsEasing)
			return;

		UpgradeData.LevellingData levelling = upgradeData.levellingData;
		if (levelling.effectCard != null)
		{
			if (levelling.firstGain)
			{
				GameObject statUpEffect = (GameObject)Instantiate(statUpEffectPrefab);
				statUpEffect.transform.parent = itemCard.transform;
				statUpEffect.transform.localPosition = Vector3.zero;
				levelling.firstGain = false;
			}

			itemCard.CardFront.GearScore = levelling.effectCard.GearScore;
			itemCard.CardFront.Level = levelling.effectCard.Level;

			int xp = levelling.effectCard.XP;
			int levelUpXP = levelling.effectCard.LevelUpXP;
			int newXP = Math.Min(levelUpXP, xp + levelling.xpGained);
			int xpUsed = newXP - xp;

			// With the example above the bar eases from 0.3 to 1.0, then on the next pass from 0
			// to 80/120.
			itemCard.CardFront.LevelEaser.EaseFromTo((float)xp / (float)levelUpXP, (float)newXP / (float)levelUpXP);
			if (newXP == levelUpXP)
			{
				levelling.effectCard.Internal_SetXP(0);
				levelling.effectCard.Internal_SetLevel(levelling.effectCard.Level + 1);

				Inventory.Card effectCard = levelling.effectCard;
				// Achievements are judged when the copy reaches its maximum level during the
				// replay.
				if (effectCard.Level == effectCard.MaxLevel)
				{
					CardData cardData = GameData.Find<CardData>(effectCard.Name);
					if (cardData is CarData)
						Achievements.Complete(Achievements.ID.MaxLevelVehicle);
					else if (cardData is ItemData)
						Achievements.Complete(Achievements.ID.MaxLevelWeapon);

					if (cardData.rarity == Rarity.Legendary)
						Achievements.Complete(Achievements.ID.MaxLevelLegendary);
				}
			}
			else
			{
				levelling.effectCard.Internal_SetXP(newXP);
			}

			levelling.xpGained -= xpUsed;
			// The replay ends when all XP is shown or the copy reaches max level, matching the
			// limit used when the XP was applied.
			if (levelling.xpGained == 0 || levelling.effectCard.Level == levelling.effectCard.MaxLevel)
				levelling.effectCard = null;
		}
		else
		{
			itemCard.SetCardData(upgradeData.toUpgradeCard);

			GameObject effectPrefab;
			string nextState;
			if (levelling.levelledUp)
			{
				effectPrefab = levelUpEffectPrefab;
				nextState = "Level Up Enter";
			}
			else
			{
				effectPrefab = statUpEffectPrefab;
				nextState = "Do Upgrade Cleanup";
			}

			GameObject effect = (GameObject)Instantiate(effectPrefab);
			effect.transform.parent = itemCard.transform;
			effect.transform.localPosition = Vector3.zero;

			upgradeData.levellingData = null;
			menu.SetState(nextState);
		}
	}

	/// <summary>
	/// Starts the first screen flash of the level-up sequence.
	/// </summary>
	private void State_Init_LevelUpEnter()
	{
		StartFlash();
	}

	/// <summary>
	/// When the flash time has passed, stores the card's position so Level Up Exit can restore it.
	/// </summary>
	private void State_Update_LevelUpEnter()
	{
		if (UpdateFlash())
		{
			upgradeData.itemCardPositionBackup = itemCard.transform.localPosition;
			menu.GotoNextState();
		}
	}

	/// <summary>
	/// The enUS locale uses its own screen effect; every other locale uses the localised prefab.
	/// </summary>
	private void State_Init_LevelUpIdle()
	{
		GameObject screenEffect;
		if (BriteviaSettings.CurrentLocale == "enUS")
			screenEffect = (GameObject)Instantiate(levelUpScreenEffectPrefab);
		else
			screenEffect = (GameObject)Instantiate(levelUpScreenEffectLocPrefab);

		if (screenEffect != null)
		{
			screenEffect.transform.parent = levelUpAnchor.transform;
			screenEffect.transform.localPosition = new Vector3(0f, 0f, -50f);
		}
	}

	private void State_Update_LevelUpIdle()
	{
	}

	/// <summary>
	/// Starts a second flash and keeps its WhiteFade object so cleanup can wait for it to be
	/// destroyed.
	/// </summary>
	private void State_Init_LevelUpExit()
	{
		GameObject flash = StartFlash();
		foreach (ParticleEmitter emitter in flash.GetComponentsInChildren<ParticleEmitter>())
		{
			if (emitter.gameObject.name == "WhiteFade")
				levelUpFlash = emitter.gameObject;
		}
	}

	/// <summary>
	/// After the flash, removes the upgrader card and puts the item card back where it was before
	/// the level-up.
	/// </summary>
	private void State_Update_LevelUpExit()
	{
		if (UpdateFlash())
		{
			Destroy(upgraderItemCard);
			upgraderItemCard = null;
			itemCard.transform.parent = itemCardAnchor.transform;
			itemCard.transform.localPosition = upgradeData.itemCardPositionBackup;
			menu.GotoNextState();
		}
	}

	/// <summary>
	/// Puts the item card back and hides the upgrade background; if nothing is left to consume, a
	/// prompt sends the player back out, otherwise the upgrader index is clamped to the shortened
	/// list.
	/// </summary>
	private void State_Init_DoUpgradeCleanup()
	{
		itemCard.transform.parent = itemCardAnchor.transform;
		itemCard.transform.localPosition = Vector3.zero;

		upgradeBackground.Enabled = false;
		upgradeBackground.Visible = false;
		upgradeEffectData = null;

		if (upgradeData.upgraderCards.Count == 0)
		{
			prompt = Prompt.Show(storePromptPrefab, (string)dialogNoMoreCardsTitle, (string)dialogNoMoreCardsBody, Prompt.Layout.Ok, (bool result) =>
			{
				menu.SetState("Upgrade Exit");
			});
			prompt.transform.parent = dialogAnchor.transform;
			prompt.transform.localPosition = Vector3.zero;
		}
		else if (upgradeData.upgraderIndex >= upgradeData.upgraderCards.Count)
		{
			upgradeData.upgraderIndex = upgradeData.upgraderCards.Count - 1;
		}
	}

	/// <summary>
	/// Waits until the level-up flash object is gone, then moves to Upgrade Reenter.
	/// </summary>
	private void State_Update_DoUpgradeCleanup()
	{
		if (levelUpFlash != null)
			return;

		menu.GotoNextState();
	}

	/// <summary>
	/// Starts buying the selected sale entry: pays straight away when affordable, otherwise offers
	/// a currency pack when one would cover the price, or else explains that the player cannot
	/// afford it.
	/// </summary>
	private void State_Init_BuyEnter()
	{
		buyData = new BuyData();
		buyData.toBuyCard = inventoryCards[inventoryIndex];
		if (buyData.toBuyCard == null || !buyData.toBuyCard.Name.StartsWith("Sale:"))
		{
			menu.SetState("Buy Exit");
			return;
		}

		LoadoutIcon icon = loadoutFolder.scrollList.Items[inventoryIndex].gameObject.GetComponent<LoadoutIcon>();
		LoadoutSale sale = LoadoutSale.CreateSaleData(buyData.toBuyCard.Name);
		if (sale.Price < 0 || !sale.IsValid)
		{
			menu.SetState("Buy Exit");
			return;
		}

		buyData.currency = sale.Currency;
		buyData.price = sale.Price;

		Action<bool> onDone = (bool result) =>
		{
			menu.SetState("Buy Exit");
		};

		// OnPurchaseComplete calls onDone, which sets Buy Exit; returning here keeps that state
		// from being replaced by Buy Idle.
		if (Profile.CanAfford(sale.Price, sale.Currency))
		{
			OnPurchaseComplete(true, onDone);
			return;
		}

		buyData.currencySuggestion = StoreUtil.GetCurrencySuggestion(sale.Currency, sale.Price);
		int balance = sale.Currency == StoreData.Currency.Hard ? Profile.HardCurrency : Profile.SoftCurrency;
		// A pack is offered only when its quantity plus the current balance covers the price and
		// the pack itself is affordable.
		if (buyData.currencySuggestion != null && buyData.currencySuggestion.storeData.quantity + balance >= sale.Price && Profile.CanAfford(buyData.currencySuggestion.storeData))
		{
			CollectibleData collectibleData = icon.CollectibleData;
			Dialog.Options options = StoreUtil.DialogOptions_NotEnoughTokens(BriteviaCore.FindString(collectibleData.fancyName, collectibleData.fancyNameLocalized), buyData.currencySuggestion);
			dialog = Dialog.Show(dialogPrefab, options, (bool result) =>
			{
				OnCurrencyPrompt(result, onDone);
			}).GetComponent<Dialog>();
			dialog.transform.parent = dialogAnchor.transform;
			dialog.transform.localPosition = Vector3.zero;
		}
		else
		{
			string currencyName = string.Empty;
			if (buyData.currency == StoreData.Currency.Hard)
				currencyName = BriteviaCore.FindString("StoreScreen_tokens");
			else if (buyData.currency == StoreData.Currency.Soft)
				currencyName = BriteviaCore.FindString("StoreScreen_bolts");

			string itemName = BriteviaCore.FindString(sale.CollectibleData.fancyName, sale.CollectibleData.fancyNameLocalized);

			Dialog.Options options = new Dialog.Options();
			options.title = string.Format(BriteviaCore.FindString("StoreScreen_notEnough"), currencyName);
			options.body = string.Format(BriteviaCore.FindString("StoreScreen_dontHaveEnoughCurrency"), currencyName, itemName);
			options.ShowOk();
			dialog = Dialog.Show(dialogPrefab, options, onDone).GetComponent<Dialog>();
		}

		// The dialogs answer later, and their callbacks then move to Buy Exit.
		menu.SetState("Buy Idle");
	}

	/// <summary>
	/// Drops the purchase context; later code checks buyData for null.
	/// </summary>
	private void State_Init_BuyExit()
	{
		buyData = null;
	}

	/// <summary>
	/// Asks to confirm selling the selected entry for its sell value; on yes, credits soft
	/// currency, removes the card, equips a replacement and rebuilds the list. Either answer
	/// returns to Idle.
	/// </summary>
	private void State_Init_SellIdle()
	{
		if (inventoryIndex < 0 || inventoryIndex >= inventoryCards.Count)
		{
			Debug.LogError("Attempting to sell invalid card. Card Index (" + inventoryIndex + "), Inventory Count (" + inventoryCards.Count + ")");
			menu.SetState("Idle");
			return;
		}

		sellData = new SellData();
		sellData.toSellCard = inventoryCards[inventoryIndex];

		string cardName = sellData.toSellCard.CollectibleData.fancyName;
		if (sellData.toSellCard.CollectibleData.fancyNameLocalized)
			cardName = BriteviaCore.FindString(cardName);

		Dialog.Options options = new Dialog.Options();
		options.title = (string)dialogSellCardTitle;
		options.body = string.Format((string)dialogSellCardBody, cardName, sellData.toSellCard.SellValue.ToString());
		options.ShowYesNo();

		GameObject dialogObject = Dialog.Show(dialogPrefab, options, (bool result) =>
		{
			if (sellData != null && sellData.toSellCard != null && result)
			{
				Inventory.Card soldCard = sellData.toSellCard;
				// The rule is checked again because the selection may have changed while the
				// dialog was open.
				if (CanBeUsedForSale(soldCard))
				{
					Profile.SoftCurrency += soldCard.SellValue;
					Profile.Inventory.RemoveCard(soldCard);
					UpdateTabCardCounts();

					int index = inventoryIndex;
					inventoryCards.RemoveAt(inventoryIndex);
					// Searches from the removed position down to 1 for a card to equip: removing
					// index 3 checks the entries now at 3, 2 and 1; index 0 is never tried.
					for (; index > 0; index--)
					{
						if (index >= inventoryCards.Count)
							continue;

						Inventory.Card candidate = inventoryCards[index];
						if (CanBeEquipped(candidate) && !LoadoutSale.IsSaleData(candidate.Name))
						{
							if (candidate.IsCar)
								Profile.Inventory.SelectCarAt(Profile.CurrentCar, candidate);
							else if (candidate.IsItem)
								Profile.Inventory.EquipItem(Profile.CurrentCar, candidate);
							break;
						}
					}

					OnTabSelect(loadoutFolder.tabs.SelectedTab);
				}
			}

			sellData = null;
			menu.SetState("Idle");
		});
		dialog = dialogObject.GetComponent<Dialog>();
	}

	/// <summary>
	/// Finishes a transition only when every tweener under the upgrade panel is done, then runs the
	/// optional action and moves to the next state.
	/// </summary>
	private void State_UpdateTransition(Action action)
	{
		bool done = true;
		foreach (BriteviaTweener tweener in upgradeParent.GetComponentsInChildren<BriteviaTweener>())
		{
			if (!tweener.IsDone)
			{
				done = false;
				break;
			}
		}

		if (done)
		{
			if (action != null)
				action();
			menu.GotoNextState();
		}
	}

	#endregion

	#region Effects

	/// <summary>
	/// One highlight object is shared by both lists and moved onto whichever item was selected
	/// last.
	/// </summary>
	private void UpdateScrollHighlight(BriteviaScrollList scrollList, int index)
	{
		if (index < 0 || index >= scrollList.Items.Count)
			return;

		BriteviaScrollList.Item item = scrollList.Items[index];
		if (item == null || item.gameObject == null)
			return;

		if (scrollHighlight == null)
			scrollHighlight = (GameObject)Instantiate(scrollHighlightPrefab);

		scrollHighlight.transform.parent = item.gameObject.transform;
		scrollHighlight.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Creates the flash and sets its duration to a fifth of the WhiteFade emitter's maxEnergy;
	/// with no such emitter the duration is 0, so UpdateFlash reports done on its first call. Needs
	/// upgradeEffectData from State_Init_DoUpgradeEnter.
	/// </summary>
	private GameObject StartFlash()
	{
		upgradeEffectData.upgradeFlash = (GameObject)Instantiate(screenFlareEffectPrefab);
		upgradeEffectData.upgradeFlash.transform.parent = transform;
		upgradeEffectData.upgradeFlashTimer = 0f;
		upgradeEffectData.upgradeFlashTime = 0f;

		foreach (ParticleEmitter emitter in upgradeEffectData.upgradeFlash.GetComponentsInChildren<ParticleEmitter>())
		{
			if (emitter.gameObject.name == "WhiteFade")
			{
				upgradeEffectData.upgradeFlashTime = emitter.maxEnergy * 0.2f;
				break;
			}
		}

		return upgradeEffectData.upgradeFlash;
	}

	/// <summary>
	/// Adds the frame time and reports whether the flash duration has been reached.
	/// </summary>
	private bool UpdateFlash()
	{
		upgradeEffectData.upgradeFlashTimer += Time.deltaTime;
		return upgradeEffectData.upgradeFlashTimer >= upgradeEffectData.upgradeFlashTime;
	}

	/// <summary>
	/// Ends the merge: a levelled-up card moves to the level-up anchor with the background kept,
	/// otherwise it returns to its anchor and the background is hidden. It needs levellingData,
	/// which exists only between Do Upgrade Enter and the end of levelling.
	/// </summary>
	public void OnMergeComplete()
	{
		if (!upgradeData.levellingData.levelledUp)
		{
			upgradeBackground.Enabled = false;
			upgradeBackground.Visible = false;
		}

		if (upgradeData.levellingData.levelledUp)
		{
			itemCard.transform.parent = levelUpAnchor.transform;
			itemCard.transform.localPosition = Vector3.zero;
		}
		else
		{
			itemCard.transform.parent = itemCardAnchor.transform;
			itemCard.transform.localPosition = Vector3.zero;
		}

		Inventory.Card upgrader = null;
		if (upgradeData.upgraderIndex >= 0 && upgradeData.upgraderIndex < upgradeData.upgraderCards.Count)
			upgrader = upgradeData.upgraderCards[upgradeData.upgraderIndex];

		doUpgradeButton.SetVisible(true, true);
		UpdateDoUpgradeButton(upgrader);

		// Snaps the upgrade panel's tweens to their end at once.
		foreach (BriteviaTweener tweener in upgradeParent.GetComponentsInChildren<BriteviaTweener>())
			tweener.Go(BriteviaTweener.Position.End, 0f);

		menu.SetState("Do Upgrade Exit");
	}

	/// <summary>
	/// Advances Level Up Idle to Level Up Exit.
	/// </summary>
	public void OnLevelUpFXComplete()
	{
		menu.GotoNextState();
	}

	#endregion

	#region Purchasing

	/// <summary>
	/// Handles the answer to the pack offer: a non-cash pack is paid for in its own currency and
	/// credited, a cash pack goes through the purchase dialog, and a refusal finishes with its
	/// result.
	/// </summary>
	private void OnCurrencyPrompt(bool result, Action<bool> onDone)
	{
		if (result && buyData.currencySuggestion != null)
		{
			StoreData storeData = buyData.currencySuggestion.storeData;
			if (storeData != null && storeData.currency != StoreData.Currency.Cash)
			{
				Transaction transaction = Transaction.Spend_HC;
				if (storeData.currency == StoreData.Currency.Soft)
					transaction = Transaction.Spend_SC;

				MakeTransaction(storeData.itemName, storeData.Price, transaction);
				OnIapPurchaseComplete(buyData.currencySuggestion.storeData, result, onDone);
			}
			else
			{
				PurchaseDialog.Show(buyData.currencySuggestion.storeData, (StoreData hcStoreData, bool purchaseResult) =>
				{
					OnIapPurchaseComplete(hcStoreData, purchaseResult, onDone);
				});

				// On the amazon build type the buy flow is closed at once while the purchase
				// dialog stays open.
				if (AJavaTools.Properties.GetBuildType() == "amazon")
					onDone(false);
			}
		}
		else if (buyData.currencySuggestion == null)
		{
			onDone(false);
		}
		else
		{
			onDone(result);
		}

		// buyData is checked again because onDone leads to Buy Exit, which can clear it.
		if (buyData != null && buyData.currencySuggestion != null)
		{
			StoreData suggested = buyData.currencySuggestion.storeData;
			Flurry.LogEvent("Not_Enough_Hard_Currency", suggested.Price, result ? 1 : 0, suggested.name);
		}
	}

	/// <summary>
	/// Credits a bought pack by its category, then treats the purchase as failed if the sale price
	/// is still unaffordable; an unknown category logs and returns without completing.
	/// </summary>
	private void OnIapPurchaseComplete(StoreData storeData, bool result, Action<bool> onDone)
	{
		if (result)
		{
			Transaction transaction;
			switch (storeData.category)
			{
				case StoreData.Category.Soft_Currency:
					transaction = Transaction.Gain_SC;
					break;
				case StoreData.Category.Hard_Currency:
					transaction = Transaction.Gain_HC;
					break;
				default:
					Debug.LogError("Invalid StoreData Category (" + storeData.itemName + ": " + storeData.category + ")");
					return;
			}
			MakeTransaction(storeData.name, storeData.quantity, transaction);
		}

		if (buyData != null && !Profile.CanAfford(buyData.price, buyData.currency))
			result = false;

		OnPurchaseComplete(result, onDone);
	}

	/// <summary>
	/// On success, charges the sale price, adds the card, updates achievements and equips or
	/// selects the new card; onDone is called in every case.
	/// </summary>
	private void OnPurchaseComplete(bool success, Action<bool> onDone)
	{
		if (success && buyData != null)
		{
			GUIAudio.PlayEvent(GameData.storeLayout.purchaseAudioEvent);
			LoadoutSale.RegisterPurchase(buyData.toBuyCard.Name);

			LoadoutSale sale = LoadoutSale.CreateSaleData(buyData.toBuyCard.Name);
			if (sale != null && sale.CollectibleData != null && !string.IsNullOrEmpty(sale.CollectibleData.name))
			{
				Transaction transaction = Transaction.Spend_HC;
				if (sale.Currency == StoreData.Currency.Soft)
					transaction = Transaction.Spend_SC;

				MakeTransaction(buyData.toBuyCard.Name, buyData.price, transaction);

				Inventory.Card newCard = Profile.Inventory.AddCard(sale.CollectibleData.name);
				Profile.UpdateAchievements(sale.CollectibleData.rarity);
				Profile.CheckForCollectionAchievement();

				// A new car is only selected in the profile; a new item is also swapped onto the
				// garage model and re-selected in the list.
				if (newCard.IsCar)
				{
					Profile.Inventory.SelectCarAt(Profile.CurrentCar, newCard);
				}
				else if (newCard.IsItem)
				{
					Profile.Inventory.EquipItem(Profile.CurrentCar, newCard);
					GarageEnvironment.Instance.UnequipWeapon(newCard.ItemSlot);
					GarageEnvironment.Instance.EquipWeapon(newCard);
					OnSelectItem(inventoryIndex);
				}
				else
				{
					Debug.LogError("Invalid card purchased: " + newCard.Name);
				}
			}

			// The bought card is now owned, so the sale-preview lock is lifted and the list is
			// rebuilt.
			lastQueuedCardWasSale = false;
			UpdateTabCardCounts();
			OnTabSelect(loadoutFolder.tabs.SelectedTab);
		}

		if (onDone != null)
			onDone(success);
	}

	#endregion

	#region Private Classes

	private enum UpgradeType { LevelUp, StatUp, None }
	/// <summary>
	/// Left entries form a leading partition, Right entries follow, Ignore entries are left out.
	/// </summary>
	private enum EntryBehavior { Left, Right, Ignore }
	private enum Transaction { Spend_SC, Gain_SC, Spend_HC, Gain_HC }

	private delegate EntryBehavior EntryBehaviorHandler(Inventory.Card card);
	/// <summary>
	/// Receives the sorted list and the size of the leading partition, and returns that size after
	/// any insertions.
	/// </summary>
	private delegate int InsertSpecialCardHandler(List<Inventory.Card> inventory, int leftCount);

	/// <summary>
	/// Orders cards: the same name by Guid; items before cars; cars by rarity (highest first) then
	/// name; items by slot value, then rarity (highest first), then name.
	/// </summary>
	private class CardComparer : IComparer<Inventory.Card>
	{
		int IComparer<Inventory.Card>.Compare(Inventory.Card lhs, Inventory.Card rhs)
		{
			int nameResult = string.Compare(lhs.Name, rhs.Name);
			// Subtracting lhs from rhs puts higher rarity values first.
			int rarityResult = (int)rhs.CollectibleData.rarity - (int)lhs.CollectibleData.rarity;
			int levelResult = lhs.Level - rhs.Level;

			if (nameResult == 0)
				return lhs.Guid - rhs.Guid;

			if (lhs.IsCar)
			{
				if (rhs.IsCar)
				{
					if (rarityResult == 0)
					{
						if (nameResult == 0)
						{
							if (levelResult == 0)
								return lhs.Guid - rhs.Guid;
							else
								return levelResult;
						}
						else
							return nameResult;
					}
					else
						return rarityResult;
				}
				else
					return 1;
			}
			else if (rhs.IsCar)
				return -1;
			else
			{
				int slotResult = (int)lhs.ItemSlot - (int)rhs.ItemSlot;
				if (slotResult == 0)
				{
					if (rarityResult == 0)
					{
						if (nameResult == 0)
						{
							if (levelResult == 0)
								return lhs.Guid - rhs.Guid;
							else
								return levelResult;
						}
						else
							return nameResult;
					}
					else
						return rarityResult;
				}
				else
					return slotResult;
			}
		}
	}

	/// <summary>
	/// State of one upgrade session, created when the upgrade panel opens.
	/// </summary>
	private class UpgradeData
	{
		public Inventory.Card toUpgradeCard;

		/// <summary>
		/// -1 until State_Init_UpgradeEnter clamps it to a list position.
		/// </summary>
		public int upgraderIndex = -1;

		public List<Inventory.Card> upgraderCards = new List<Inventory.Card>();

		public Inventory.Card upgraderCard;

		public LoadoutScreen_V2.UpgradeData.LevellingData levellingData;

		/// <summary>
		/// Item card position saved before the level-up so Level Up Exit can restore it.
		/// </summary>
		public Vector3 itemCardPositionBackup;

		/// <summary>
		/// Replay state for the levelling animation; levelledUp comes from the real XP application
		/// and chooses the follow-up state.
		/// </summary>
		public class LevellingData
		{
			public Inventory.Card effectCard;

			/// <summary>
			/// XP still to animate; reaching 0 ends the replay.
			/// </summary>
			public int xpGained;

			public bool levelledUp;

			/// <summary>
			/// Makes the first replay pass spawn the stat-up effect once.
			/// </summary>
			public bool firstGain = true;

		}
	}

	/// <summary>
	/// Effect objects and flash timing for the upgrade animation; StartFlash and UpdateFlash read
	/// it.
	/// </summary>
	private class UpgradeEffectData
	{
		public GameObject mainCamera;

		public GameObject guiCamera;

		public GameObject upgradeFlash;

		public GameObject mergeEffect;

		public float upgradeFlashTimer;

		public float upgradeFlashTime;

		public GameObject upgradeMerge;

		public float mergeTimer;

		public float mergeTime;

		public int upgradedGuid;

		public LoadoutScreen_V2.UpgradeType upgradeType = LoadoutScreen_V2.UpgradeType.None;

		/// <summary>
		/// Looks up the main and GUI cameras when the upgrade starts.
		/// </summary>
		public UpgradeEffectData()
		{
			this.mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
			this.guiCamera = GameObject.Find("gui_camera");
		}
	}

	/// <summary>
	/// Purchase context from Buy Enter to Buy Exit: the sale entry, its price and currency, and any
	/// suggested pack.
	/// </summary>
	private class BuyData
	{
		public Inventory.Card toBuyCard;

		public StoreData.Currency currency;

		public int price;

		public StoreUtil.CurrencySuggestion currencySuggestion;
	}

	/// <summary>
	/// Card offered in the sell dialog, checked again before it is sold.
	/// </summary>
	private class SellData
	{
		public Inventory.Card toSellCard;
	}

	#endregion
}
