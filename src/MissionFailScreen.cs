using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Screen logic runs through menu states. Button handlers act only from "Idle". Prompts and dialogs
/// park the menu in "Wait" so other input is ignored until they close.
/// </summary>
public class MissionFailScreen : MonoBehaviour
{
	/// <summary>
	/// Debug properties
	/// </summary>
	static DebugOptionBool s_unlimitedRevives = new DebugOptionBool("Player/Unlimited Revives", false);

	/// <summary>
	/// The prompt prefab
	/// </summary>
	public GameObject promptPrefab;
	
    /// <summary>
    /// Prefab instance to show when player attempts to revive and can't afford it
    /// </summary>
    public GameObject reviveDialogPrefab;
	
	/// <summary>
	/// Loot card meta-data object
	/// </summary>
	public LootCards lootCards;
	
	/// <summary>
	/// Burn card prefabs
	/// </summary>
	public GameObject cardBurnPrefab;
	
	/// <summary>
	/// Time (in seconds) before burning next card (minimum)
	/// </summary>
	public float cardBurnWaitMin;
	
	/// <summary>
	/// Time (in seconds) before burning next card (maximum)
	/// </summary>
	public float cardBurnWaitMax = 0.1f;
	
	/// <summary>
	/// Time (in seconds) up until you can grab another card (based off burn length)
	/// </summary>
	public float cardBurnTimer = 5;
	
	/// <summary>
	/// Text for loot currency
	/// </summary>
	public BriteviaText lootCurrencyText;
	
	/// <summary>
	/// Text for original currency
	/// </summary>
	public BriteviaText originalCurrencyText;
	
	/// <summary>
	/// Text for percent complete
	/// </summary>
	public BriteviaText percentCompleteText;
	
	/// <summary>
	/// Text for revives
	/// </summary>
	public BriteviaText revivesText;
	
	/// <summary>
	/// Message to display while warning player for retrying
	/// </summary>
	public string retryWarningMessage;
	
	/// <summary>
	/// Title to display while warning player for retrying
	/// </summary>
	public string retryWarningTitle;
	
	/// <summary>
	/// Message to display while warning player for quitting
	/// </summary>
	public string quitWarningMessage;
	
	/// <summary>
	/// Title to display while warning player for quitting
	/// </summary>
	public string quitWarningTitle;
	
	/// <summary>
	/// String to display when prompting user to save loot in a revive
	/// </summary>
	public string reviveSaveLoot;
	
	/// <summary>
	/// Item card prefab to show when you click on an item
	/// </summary>
	public GameObject itemCardPrefab;
	
	/// <summary>
	/// Anchor to place item card onto when showing
	/// </summary>
	public BriteviaWidget itemCardAnchor;
	
	/// <summary>
	/// Prefab to show when player has died with Reload Revive item
	/// </summary>
	public GameObject reloadRevivePrefab;
	
	/// <summary>
	/// Anchor to place reload revive prefab
	/// </summary>
	public BriteviaWidget reloadReviveAnchor;
	
	/// <summary>
	/// Button to show Reload Revive dialog
	/// </summary>
	public BriteviaWidget reloadReviveButton;
	
	/// <summary>
	/// Title to display when trying to Reload Revive nothing
	/// </summary>
	public LocalizedString reloadReviveNothingAvailableTitle;
	
	/// <summary>
	/// Body message to display when trying to Reload Revive nothing
	/// </summary>
	public LocalizedString reloadReviveNothingAvailableBody;
	
	/// <summary>
	/// Dialog prefab
	/// </summary>
	public GameObject dialogPrefab;
	
	/// <summary>
	/// Dialog anchor
	/// </summary>
	public BriteviaWidget dialogAnchor;
	
	/// <summary>
	/// Prefab to display when a discount has been earned for buying a revive
	/// </summary>
	public GameObject discountStickerPrefab;
	
	/// <summary>
	/// Where to display the sticker prefab
	/// </summary>
	public BriteviaWidget discountStickerAnchor;
	
	/// <summary>
	/// String to display on sticker
	/// </summary>
	public LocalizedString discountStickerString;
	
	/// <summary>
	/// The menu object that handles everything
	/// </summary>
	Menu menu = new Menu();
	
	/// <summary>
	/// Reasons for leaving the screen
	/// </summary>
	enum ExitReason
	{
		/// <summary>
		/// These values are cast to int in the Time_Spent_On_Revive_Screen event (Quit 0, Revive 1,
		/// Retry 2), so reordering them changes the logged codes.
		/// </summary>
		Quit,
		Revive,
		Retry
	}
	
	/// <summary>
	/// State to qutting screen after some ticks
	/// </summary>
	int? quitTicks;
	
	/// <summary>
	/// The list of revive earnings
	/// </summary>
	List<CollectibleData> itemsAndTreasure = new List<CollectibleData>();
		
	/// <summary>
	/// Mission complete string
	/// </summary>
	public LocalizedString missionCompleteString;
	
	/// <summary>
	/// Internal state variables
	/// </summary>
	float stateTimer;
	Prompt prompt;
	MissionEarnings earnings;
	ItemCard itemCard;
	bool firstUpdate;
	System.DateTime startedLooking;
	
	Dialog reloadReviveDialog;
	ReloadRevive reloadRevive;

	void Awake()
	{
		Resources.UnloadUnusedAssets();
	}
	
	// Use this for initialization
	void Start()
	{
		CommonPrefabsScript.get().KillHud();
		
		menu.AddState(new Menu.State("Init", "Idle"));
		menu.AddState(new Menu.State("Idle", string.Empty, null, null));
		menu.AddState(new Menu.State("Retry", string.Empty, State_Init_Retry, State_Update_Retry));
		menu.AddState(new Menu.State("Revive", string.Empty, State_Init_Revive));
		menu.AddState(new Menu.State("Reload Revive", string.Empty, State_Init_ReloadRevive));
		// "Wait" has no callbacks. It only keeps the menu out of "Idle" while a prompt or dialog
		// is open.
		menu.AddState(new Menu.State("Wait"));
		menu.AddState(new Menu.State("Quit", string.Empty, State_Init_Quit, State_Update_Quit));
		
		earnings = new MissionEarnings();
		
		InitializeObjects();
		
		StartedLooking();
		
		// The soft pause is lifted on the revive path in State_Init_ReloadRevive.
		GameManagerScript.get().PauseGame_Soft(true);
	}
	
	// Update is called once per frame
	void Update()
	{
		menu.Update();
	}
	
	void OnDestroy()
	{
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Responds to the Retry button.
	/// </summary>
	public void OnRetry()
	{
		if (menu.CurrentState != "Idle")
		{
			return;
		}
		
		SetStatePrompt(retryWarningTitle, retryWarningMessage, "Retry", "Idle");
	}
    
    /// <summary>
    /// Called when the revive purchase has finished
    /// </summary>
    void OnIapDone(StoreData item, bool success)
    {
        if (success)
        {
    		// The bought revives are credited before the currency is debited, and the revive
    		// itself is spent later when the "Revive" state is entered.
    		Profile.Revives += item.quantity;

    		if (GWallet.IsDeviceSupported())
    		{
    			// The balance is read before the debit below, so the event records the
    			// pre-purchase amount.
    			Flurry.LogEvent("Hard_Currency_Transaction", item.Price, GWalletHelper.GetBalance(), item.name);
    			GWalletHelper.SubtractCurrency(item.Price, "DEBIT_IN_APP_PURCHASE", item.name);
    		}
    		else
    		{
    			Flurry.LogEvent("Hard_Currency_Transaction", item.Price, Profile.HardCurrency, item.name);
    			Profile.HardCurrency -= item.Price;
    		}
    		
    		// Shows one less than the stored count because entering "Revive" decrements
    		// Profile.Revives.
    		MenuUtil.PopulateText(revivesText, (Profile.Revives - 1).ToString());
    		
    		Debug.Log("Successfully purchased " + item.itemName);
    		
    		MissionManagerScript missionManager = MissionManagerScript.get();
    		
    		if (missionManager != null)
    		{
    			Flurry.LogEvent("Revive_Screen_Transaction", 0, (int) missionManager.FinishReason, missionManager.GetMissionName());
    		}
    		
            Profile.TransferLoot();
            
    		prompt = Prompt.Show(promptPrefab, BriteviaCore.FindString(reviveSaveLoot), Prompt.Layout.Ok, (ok) =>
    		{
    			menu.SetState("Revive");
    		});
        }
        else
        {
            menu.SetState("Idle");
        }
    }
    
	/// <summary>
	/// Responds to the Revive button.
	/// </summary>
	public void OnRevive()
	{
		if (menu.CurrentState != "Idle")
		{
			return;
		}

		// The debug option tops up an empty count to one so the normal revive branch, and its
		// later decrement, still run.
		if ((bool) s_unlimitedRevives && Profile.Revives <= 0)
		{
			Profile.Revives = 1;
		}

		if (Profile.Revives <= 0)
		{
            if (prompt != null)
            {
                // already showing prompt
                return;
            }
                
            // A successful purchase continues in OnIapDone. Closing the dialog returns the menu to
            // "Idle".
            ReviveDialog.Show(reviveDialogPrefab, OnIapDone, () =>
            {
                menu.SetState("Idle");
            });
            
		    menu.SetState("Wait");
		}
		else
		{
            Profile.TransferLoot();
            
			prompt = Prompt.Show(promptPrefab, BriteviaCore.FindString(reviveSaveLoot), Prompt.Layout.Ok, (ok) =>
			{
				menu.SetState("Revive");
			});
			
			menu.SetState("Wait");
		}
	}
	
	/// <summary>
	/// Responds to the Reload Revive button.
	/// </summary>
	public void OnReloadRevive()
	{
		// If any popups are currently up, ignore this
		if (menu.CurrentState != "Idle")
		{
			return;
		}
		
		// if none available, show nothing available dialog prefab
		if (!ReloadRevive.IsRecommendedDataValid(ReloadRevive.GetRecommendedCard()))
		{
			Dialog.Options dialogOptions = new Dialog.Options();
			dialogOptions.ShowOk();
			dialogOptions.title = (string) reloadReviveNothingAvailableTitle;
			dialogOptions.body = (string) reloadReviveNothingAvailableBody;
			
			GameObject dialog = Dialog.Show(dialogPrefab, dialogOptions, (result) =>
			{
				menu.SetState("Idle");
			});
			
			dialog.transform.parent = dialogAnchor.transform;
			dialog.transform.localPosition = Vector3.zero;
			
			menu.SetState("Wait");
			
			return;
		}
		
		// instantiate prefab
		GameObject reloadReviveObj = (GameObject) Instantiate(reloadRevivePrefab);
		
		reloadReviveObj.transform.parent = reloadReviveAnchor.transform;
		reloadReviveObj.transform.localPosition = Vector3.zero;
		
		// cache reload revive component and set position of first frame of tweener
		reloadReviveDialog = reloadReviveObj.GetComponent<Dialog>();
		
		Dialog dialogComp = reloadReviveDialog.GetComponent<Dialog>();
		
		if (dialogComp == null)
		{
			Debug.Log("Missing Dialog component!");
			return;	
		}
		
		// initial position is relative the reload revive button
		int frameIndex = 0;
        Vector3 translation = reloadReviveButton.transform.position;
        
        Vector3 initialPosition = new Vector3(translation.x, translation.y, translation.z);
		// Frame 0 of the tween is set to the button's world position so the dialog opens from the
		// button.
		dialogComp.Tweener.frames[frameIndex].position = initialPosition;
		
		// cache reload revive script and provide dialog information
		reloadRevive = reloadReviveObj.GetComponent<ReloadRevive>();
		
		if (reloadRevive == null)
		{
			Debug.Log("Missing ReloadRevive component!");
			return;
		}
		
		reloadRevive.SetDialogData(dialogPrefab, dialogAnchor);
		
		// temporarily turn off buttons
		revivesText.Visible = false;
		
		// revivesText is made visible again at the end of this callback on every outcome.
		dialogComp.SetupDialog(new Dialog.Options(), (success) =>
		{
			if (success)
			{
				// if player has enough revives available, use them up to buy card.
				reloadRevive.OnBuy((revived) =>
				{
					if (revived)
					{
						MissionManagerScript missionManager = MissionManagerScript.get();

						if (missionManager != null)
						{
							Flurry.LogEvent("Revive_Reload_Screen_Transaction", 0, (int) missionManager.FinishReason, missionManager.GetMissionName());
						}
						
						Profile.TransferLoot();
            
                		prompt = Prompt.Show(promptPrefab, BriteviaCore.FindString(reviveSaveLoot), Prompt.Layout.Ok, (ok) =>
                		{
                			// "Reload Revive" skips the Profile.Revives decrement that the
                			// "Revive" state makes.
                			menu.SetState("Reload Revive");
                		});
					}
					else
					{
            			menu.SetState("Idle");
					}
				});
			}
			else
			{
        		menu.SetState("Idle");
			}
			
			revivesText.Visible = true;
		});
		
		menu.SetState("Wait");
	}
	
	/// <summary>
	/// Responds to the Quit button.
	/// </summary>
	public void OnQuit()
	{
		if (menu.CurrentState != "Idle")
		{
			return;
		}
		
		SetStatePrompt(quitWarningTitle, quitWarningMessage, "Quit", "Idle");
	}
	
	/// <summary>
	/// Shows item card
	/// </summary>
	/// <param name='buttonObj'>
	/// Button which was clicked
	/// </param>
	public void ShowItemCard(BriteviaButton buttonObj)
	{
		if (menu.CurrentState != "Idle")
		{
			return;
		}
		
		if (buttonObj == null)
		{
			L.LogError("Invalid button object");
			return;
		}
		
		// THIS IS SENSITIVE
		int itemCardIndex = Convert.ToInt32(buttonObj.name.Substring(buttonObj.name.Length - 2)) - 1;
		
		ShowItemCard(itemCardIndex);
	}

	/// <summary>
	/// Initializes all the objects on screen
	/// </summary>
	void InitializeObjects()
	{
		PopulateLootItems();
		PopulateNumbers();
		
		if (lootCards.ActiveCards.Count == 0)
		{
			// With no visible cards there is nothing to burn, so retry and quit go ahead without
			// waiting.
			cardBurnTimer = 0;
		}
		
		if (Profile.Inventory.Count >= Profile.UltimateMaxInventory
		    && reloadReviveButton != null)
		{
			reloadReviveButton.gameObject.SetActiveRecursively(false);
		}
		
		MissionData missionData = GameManagerScript.get().levelParams.missionData;
		
		// With a threshold of 3, for example, the sticker appears once 2 revives have been used.
		if (MissionManagerScript.get().GetNumRevivesUsed() >= missionData.failureDiscountThreshold - 1)
		{
			GameObject prefabInst = Instantiate(discountStickerPrefab) as GameObject;
			
			if (prefabInst != null && !string.IsNullOrEmpty((string) discountStickerString))
			{
				prefabInst.transform.parent = discountStickerAnchor.transform;
				prefabInst.transform.localPosition = Vector3.zero;
				
				BriteviaText prefabText = prefabInst.GetComponentInChildren<BriteviaText>();
				
				if (prefabText != null)
				{
					prefabText.Localize = false;
					prefabText.Text = (string) discountStickerString;
				}
			}
		}
	}
	
	/// <summary>
	/// Shows item card at specified index
	/// </summary>
	/// <param name='index'>
	/// Index.
	/// </param>
	void ShowItemCard(int index)
	{
		if (itemCardPrefab == null)
		{
			L.LogError("Invalid Item Card Prefab (index " + index + ")");
			return;
		}
		
		// Only the first request creates and fills the card. Later calls leave the existing card
		// unchanged.
		if (itemCard == null)
		{
			GameObject itemCardObj = (GameObject) Instantiate(itemCardPrefab);
			
			itemCardObj.transform.parent = itemCardAnchor.transform;
			itemCardObj.transform.localPosition = Vector3.zero;
			
			itemCard = itemCardObj.GetComponent<ItemCard>();
			
			if (itemCard == null)
			{
				L.LogError("Invalid Item Card (index " + index + ")");
				return;
			}
			
			itemCard.SetCardData(itemsAndTreasure[index], false);
		}
	}
	
	void SetStatePrompt(string title, string message, string yesState, string noState)
	{
		if (prompt != null)
		{
			// Prompt already showing, ignore
			return;
		}
		
		prompt = Prompt.Show(promptPrefab, BriteviaCore.FindString(title), BriteviaCore.FindString(message), Prompt.Layout.YesNo, (result) =>
		{
			if (result)
			{
				menu.SetState(yesState);
			}
			else
			{
				menu.SetState(noState);
			}
		});
		
		// Input stays ignored until the prompt is answered and sets yesState or noState.
		menu.SetState("Wait");
	}

		/// <summary>
	/// States
	/// </summary>
	
	void State_Init_Retry()
	{
		StoppedLooking(ExitReason.Retry);
		
		// Retry waits cardBurnTimer seconds for the burn before restarting the mission.
		stateTimer = cardBurnTimer;
		
		BurnCards();
	}
	
	void State_Update_Retry()
	{
		stateTimer -= Time.deltaTime;
		
		if (stateTimer <= 0)
		{
			CommonPrefabsScript.get().ShowHud(false);
			
			GameManagerScript.get().RestartMission();
			
			menu.SetState("Idle");
		}
	}
	
	void State_Init_Revive()
	{
		Profile.Revives--;
		
		State_Init_ReloadRevive();
	}
	
	void State_Init_ReloadRevive()
	{
		StoppedLooking(ExitReason.Revive);
		
		GameManagerScript.get().DoRevive();
		
		// Destroy takes effect at the end of the frame, so the lines below still run.
		Destroy(gameObject);
		
		GameManagerScript.get().lootScreenInst = null;
		GameManagerScript.get().PauseGame_Soft(false);
	}
	
	void State_Init_Quit()
	{
        OnboardingData.RollbackToLastCheckpoint();
		StoppedLooking(ExitReason.Quit);
		
		stateTimer = cardBurnTimer;
		
		BurnCards();
	}
	
	void State_Update_Quit()
	{
		stateTimer -= Time.deltaTime;
		
		if (stateTimer <= 0)
		{
			// First update after the timer: black out the camera, start the spinner and set
			// quitTicks to 0. The next two updates count to 2, and the fourth clears the loot and
			// loads the start menu.
			if (quitTicks == null)
			{
				// The screen is matched by its instantiated name, so a renamed prefab skips the
				// blackout.
				if (GameObject.Find("GUI_MissionFailScreen(Clone)") != null)
				{
					BriteviaCamera britevia = (BriteviaCamera) FindObjectOfType(typeof(BriteviaCamera));
					
					if (britevia != null)
					{
						Camera cam = britevia.camera;
						
						if (cam != null)
						{
							cam.backgroundColor = Color.black;
							cam.clearFlags = CameraClearFlags.Color;
							// A culling mask of 0 draws nothing, so only the black clear color
							// shows.
							cam.cullingMask = 0;
						}
					}
				}
				
				Debug.Log ("MissionFailScreen::State_Update_Quit() - AJavaTools.StartIndeterminateProgress(); --- SPINNER START");
				AJavaTools.UI.StartIndeterminateProgress(AJavaTools.UI.GRAVITY_CENTER_HORIZONTAL | AJavaTools.UI.GRAVITY_CENTER_VERTICAL);
				quitTicks = 0;
			}
			else if (quitTicks < 2)
			{
				quitTicks++;
			}
			else
			{
				Profile.ClearLoot();
				
				GameManagerScript.get().LoadToStartMenu();
				
				// Switching to "Wait" stops this update from loading a second time.
				menu.SetState("Wait");
			}
				
		}
	}
	
	/// <summary>
	/// Populates the loot items depending on what you've earned in revive
	/// </summary>
	void PopulateLootItems()
	{
		if (lootCards == null)
		{
			Debug.LogError("Loot Cards invalid");
		}
		else
		{
			lootCards.HideCards();
		}
		
		// populate the itemsAndTreasure list
		itemsAndTreasure = new List<CollectibleData>();
		
		// Cards go before treasure. Slot i and ShowItemCard both index this same order.
		earnings.Cards.ForEach(card =>
		{
			itemsAndTreasure.Add(card);
		});
		
		earnings.Treasure.ForEach(treasure =>
		{
			itemsAndTreasure.Add(treasure);
		});
		
		// Earnings beyond the slot count are not shown: 6 slots and 8 items show 6.
		int numItems = Math.Min(lootCards.Cards.Count, itemsAndTreasure.Count);
		
		for (int cardIndex = 0; cardIndex < numItems; ++cardIndex)
		{
			lootCards.UpdateCard(cardIndex, itemsAndTreasure[cardIndex]);
			
			// ShowCard runs this action before returning, so the captured cardIndex still holds
			// this iteration's value.
			lootCards.ShowCard(cardIndex, (card) =>
			{
				int actualCardIndex = cardIndex;
				
				Animation[] anims = card.GetComponentsInChildren<Animation>(true);
				
				foreach (Animation anim in anims)
				{
					// Picks a clip by slot. With 3 clips, slot 4 plays the second clip in
					// iteration order.
					int animIndex = actualCardIndex % anim.GetClipCount();
					
					foreach (AnimationState animState in anim)
					{
						if (animIndex == 0)
						{
							anim.Play(animState.name);
							break;
						}
						
						animIndex--;
					}
				}
			});
		}
	}
	
	/// <summary>
	/// Populates numbers on screen
	/// </summary>
	void PopulateNumbers()
	{
		MenuUtil.PopulateText(lootCurrencyText, earnings.TrinketValue.ToString());
		MenuUtil.PopulateText(originalCurrencyText, Profile.SoftCurrency.ToString());
		MenuUtil.PopulateText(revivesText, Profile.Revives.ToString());
		
		MenuUtil.PopulateText(percentCompleteText, () => 
		{
			ObjectiveManager om = ObjectiveManager.get();
			
			if (om == null)
			{
				return string.Empty;
			}
			
			// Capped at 99 so a failed mission never reads as 100%.
			int percentDone = (int) Mathf.Min(om.GetPercentDone(), 99);
						
			return string.Format((string) missionCompleteString, percentDone.ToString());
		});
	}
	
	/// <summary>
	/// Burns the cards.
	/// </summary>
	void BurnCards()
	{
		// burns the cards in random order, waiting a random
		// card burn time before burning the next card
		
		StartCoroutine("BurnCards_Coroutine");
	}
	
	/// <summary>
	/// Coroutine to burn cards in random order
	/// </summary>
	/// <returns></returns>
	System.Collections.IEnumerator BurnCards_Coroutine()
	{
		if (lootCards == null)
		{
			Debug.LogError("Loot Cards invalid");
			yield return null;
		}
		
		if (cardBurnPrefab == null)
		{
			Debug.LogError("Burn Prefab invalid");
			yield return null;
		}
		
		// Iterates a shuffled copy. Destroyed cards remain as entries in lootCards.Cards.
		foreach (GameObject card in Shuffle.ShuffleList(lootCards.Cards))
		{
			// do not burn inactive cards
			if (!card.active)
			{
				continue;
			}
			
			// instantiate new burn prefab and position
			GameObject burn = (GameObject) Instantiate(cardBurnPrefab);
			
			burn.transform.position = card.transform.position;
			
			// destroy actual card
			Destroy(card);
			
			// wait a bit
			yield return new WaitForSeconds(BurnWait());
		}
	}
	
	/// <summary>
	/// Returns a value between (include) cardBurnWaitMin, cardBurnWaitMax
	/// </summary>
	/// <returns>
	/// The wait.
	/// </returns>
	float BurnWait()
	{
		// Both bounds are inclusive for the float overload.
		return UnityEngine.Random.Range(cardBurnWaitMin, cardBurnWaitMax);
	}
	
	/// <summary>
	/// Starts the looking timer
	/// </summary>
	void StartedLooking()
	{
		startedLooking = System.DateTime.Now;
	}
	
	/// <summary>
	/// Checks the diff between looking and not looking (current time)
	/// </summary>
	/// <param name='exitReason'>
	/// Exit reason
	/// </param>
	void StoppedLooking(ExitReason exitReason)
	{
		System.TimeSpan timeDiff = System.DateTime.Now - startedLooking;
		
		Debug.Log("Exit Reason: " + exitReason);
		
		// Seconds are truncated before logging: 12.9 seconds logs as 12.
		Flurry.LogEvent("Time_Spent_On_Revive_Screen", (int) timeDiff.TotalSeconds, (int) exitReason, MissionManagerScript.get().GetMissionName());
	}
}
