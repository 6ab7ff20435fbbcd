using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AJavaTools;
using static AAds;

/// <summary>
/// Inspector data for top bar (aka 'bars')
/// </summary>
public class FrontEndBars_V2 : FrontEndScreen
{
	public BriteviaText softCurrencyText;
	public BriteviaText hardCurrencyText;
	public GameObject softCurrencyEffectAnchor;
	public GameObject hardCurrencyEffectAnchor;
	public BriteviaText revivesText;
	public BriteviaText levelText;
	public BriteviaMeter xpMeter;
	public BriteviaTweener topTweener;
	public BriteviaText deckText;
	public float numberEaseTime = 0.5f;
	public GameObject optionsDialogPrefab;
	public GameObject softCurrencyBlingPrefab;
	public GameObject hardCurrencyBlingPrefab;
	public BriteviaMeter_Easer xpMeterEaser;
	public GameObject storeSticker;
	public BriteviaTweener storeStickerTweener;
	public BriteviaWidget buyMoreParent;
	public LocalizedString storeNewString;
	
	public Texture2D goVIPTexture;
	public Texture2D goVIPTextureOn;
	public Texture2D viewBenefitsTexture;
	public Texture2D viewBenefitsTextureOn;
	public Texture2D oldStoreTexture; // to track what should be used on what screen
	public Texture2D oldStoreTextureOn; // to track what should be used on what screen
	
	bool s_storeOnboardingStarted = false;

	/// <summary>
	/// -1 is never a real count here, so the first OnUpdate sees a change and writes level and
	/// deck, which Awake leaves unset.
	/// </summary>
	private int hardCurrency = -1;
	private int softCurrency = -1;
	private int revives = -1;
	private int level = -1;
	private int xp = -1;
	private int deck = -1;

	GameObject softCurrencyEarnEffect;
	GameObject hardCurrencyEarnEffect;
	NumberUpdater hcUpdater;
	NumberUpdater scUpdater;

	bool previousGarageLook = false;
	
	Dialog optionDialog = null;

	bool hidingStoreSticker = false;

	private Menu menu = new Menu();

	public FrontEndBars_V2()
	{
	}
	
	public bool Animating
	{
		// True only while sliding out or back. Hidden Idle itself reports false.
		get { return (menu.CurrentState == "Hidden Enter" || menu.CurrentState == "Hidden Exit"); }
	}

    void Awake()
    {
        menu.AddState(new Menu.State("Init", "Idle"));
        menu.AddState(new Menu.State("Idle"));
        menu.AddState(new Menu.State("Hidden Enter", "Hidden Idle", State_Init_HiddenEnter, State_Update_HiddenEnter));
        menu.AddState(new Menu.State("Hidden Idle"));
        menu.AddState(new Menu.State("Hidden Exit", "Idle", State_Init_HiddenExit, State_Update_HiddenExit));

        // On supported devices the wallet balance, not Profile.HardCurrency, is the hard-currency
        // source. OnUpdate and JumpCurrencyValues must make the same choice, or each would see a
        // false change and ease the counter.
        if (GWallet.IsDeviceSupported())
        {
			hardCurrency = GWalletHelper.GetBalance();
			hardCurrencyText.Text = hardCurrency.ToString();
			hcUpdater = new NumberUpdater(hardCurrencyText,hardCurrency,numberEaseTime);
		}
		else
		{
			hardCurrency = Profile.HardCurrency;
			hardCurrencyText.Text = hardCurrency.ToString();
			hcUpdater = new NumberUpdater(hardCurrencyText,Profile.HardCurrency,numberEaseTime);
		}
		softCurrency = Profile.SoftCurrency;
		softCurrencyText.Text = softCurrency.ToString();
		
		scUpdater = new NumberUpdater(softCurrencyText,Profile.SoftCurrency,numberEaseTime);
       
        xp = Profile.XPThisLevel;
        xpMeter.Value = xpMeterValue();

        revives = Profile.Revives;
        revivesText.Text = revives.ToString();
		
		// Stays hidden until UpdateStoreSticker decides, which OnEnable and OnShow call.
		storeSticker.SetActiveRecursively(false);
		
		if(GenUtil.GetPerformanceType()!=GenUtil.EPerformanceType.FAST)
		{
			StripSheen();
		}
		
		// These loads replace whatever was assigned in the Inspector. The 'as' cast gives null if
		// an asset is missing.
		goVIPTexture    		= Resources.Load("VIP_Button") as Texture2D;
		goVIPTextureOn 			= Resources.Load("VIP_Button_on") as Texture2D;
		viewBenefitsTexture 	= Resources.Load("View Benefits_Buttons") as Texture2D;
		viewBenefitsTextureOn 	= Resources.Load("View Benefits_Buttons_On") as Texture2D;
    }
	
	void OnEnable()
	{
		UpdateStoreSticker();
	}

    public override void OnShow()
    {
		// Snaps the counters to the current balances, so changes made while the bars were hidden
		// show at once instead of easing in.
		JumpCurrencyValues();

		topTweener.Go(BriteviaTweener.Position.End);
		
		UpdateStoreSticker();
		
		Debug.Log("FrontEndBars_V2::OnShow() - Profile.NumLaunchesAndResumes = " + Profile.NumLaunchesAndResumes);

		if (!GWallet.IsSubscriber() && OnboardingData.Active == false && Profile.ShouldShowFeaturedApp && Properties.GetBuildType() != "amazon")
		{
			Tapjoy.ShowFeaturedApp();
			Profile.ShouldShowFeaturedApp = false; // only need to do it when it's become unsticky
		}
		
		GameObject store_button = GameObject.Find("store_button");
		
		if(store_button != null)
		{
			BriteviaButton briteviaButton = store_button.GetComponent<BriteviaButton>();
			
			// Skipped when the button already shows the VIP or benefits texture, or
			// oldStoreTexture would capture that texture and later restore it in place of the
			// store art.
			if( GameObject.Find("GUI_StoreScreen") != null && briteviaButton.UpTexture!=goVIPTexture && briteviaButton.UpTexture!=viewBenefitsTexture)
			{
				oldStoreTexture = briteviaButton.UpTexture;
				oldStoreTextureOn = briteviaButton.DownTexture;
				
				if (GWallet.IsSubscriber())
				{
					briteviaButton.UpTexture = viewBenefitsTexture;
					briteviaButton.DownTexture = viewBenefitsTextureOn;
				}
				else
				{
					briteviaButton.UpTexture = goVIPTexture;
					briteviaButton.DownTexture = goVIPTextureOn;
				}
				
				briteviaButton.onRelease = "OnGoVIP()";

				GameObject disableChild = GenUtil.findChild(store_button,"store_button_text");
				if ( disableChild != null )
				{
					disableChild.SetActiveRecursively(false);
				}
			}
			else
			{
				// Unity objects test false when null or destroyed, so the button keeps its current
				// textures if none were saved.
				if(oldStoreTexture)
				{
					briteviaButton.UpTexture =  oldStoreTexture;
				}

				if(oldStoreTextureOn)
				{
					briteviaButton.DownTexture =  oldStoreTextureOn;
				}

				// onRelease holds a method name as a string, so renaming OnStore or OnGoVIP needs
				// this string changed too.
				briteviaButton.onRelease = "OnStore()";
			}
		}
    }

    public override void OnHide()
    {
        // Snapping also destroys any sparkle effect, so none is left running after the bars slide
        // out.
        JumpCurrencyValues();

		topTweener.Go(BriteviaTweener.Position.Start);
    }

    public override bool IsReady { get { return topTweener.IsDone; } }

    public override bool? LockInput
    {
        get
        {
            // Input is unlocked only in Idle. Init, Hidden Idle and both transitions lock it.
            switch (menu.CurrentState)
            {
                case "Idle":   return false;
                default:       return true;
            }
        }
    }

    public override void OnUpdate()
    {
		//Bring up options dialog
		if (Input.GetKeyUp(KeyCode.Menu) && GameObject.Find ("OptionsDialog(Clone)") == null && OnboardingData.Active == false)
		{
			// The hardware Menu key opens options only if no OptionsDialog clone exists and
			// onboarding is off. This path checks the scene by name rather than optionDialog.
			optionDialog = Dialog.Show(optionsDialogPrefab, null, OptionsDialog.SaveToProfile, OptionsDialog.RevertChanges, true).GetComponent<Dialog>(); 
			GWalletHelper.HideGGN();
		}

        menu.Update();
		scUpdater.Update ();
        hcUpdater.Update();
		

		if (buyMoreParent != null)
		{
			if (OnboardingData.Active)
			{
				// During onboarding the buy-more buttons are deactivated. They come back as soon
				// as onboarding ends.
				if (buyMoreParent.Enabled)
				{
					buyMoreParent.gameObject.SetActiveRecursively(false);					
				}
			}
			else
			{
				if (buyMoreParent.gameObject.active == false)
				{
					buyMoreParent.gameObject.SetActiveRecursively(true);
				}
			}
		}
		
		//Check if sticker hiding is complete
		if (hidingStoreSticker && storeStickerTweener.IsDone)
		{
			// Completes HideStoreSticker: the sticker is deactivated only once its tween has run
			// back to Start.
			storeSticker.SetActiveRecursively(false);
			hidingStoreSticker = false;
		}
		
		if(GWallet.IsDeviceSupported())
		{
			if (hardCurrency!=GWalletHelper.GetBalance())
			{
				float originalHardValue = (float) hardCurrency;			
				hardCurrency = GWalletHelper.GetBalance();
				float easeTime = CurrencyEaseTime(originalHardValue, (float) hardCurrency);
				// The bling plays only on a gain. A loss still eases the number, over the minimum
				// 0.5 s.
				if (originalHardValue < (float) hardCurrency)
					StartCoroutine("PlayHardCurrencyEarn", easeTime);
				hcUpdater.EaseTo((float) hardCurrency, easeTime);
			}
		}
		else
		{
			if (hardCurrency != Profile.HardCurrency)
			{
				float originalHardValue = (float) hardCurrency;			
				hardCurrency = Profile.HardCurrency;
				float easeTime = CurrencyEaseTime(originalHardValue, (float) Profile.HardCurrency);
				if (originalHardValue < (float)Profile.HardCurrency)
					StartCoroutine("PlayHardCurrencyEarn", easeTime);
				hcUpdater.EaseTo((float)Profile.HardCurrency, easeTime);
			}
		}
		
        if (softCurrency != Profile.SoftCurrency)
        {
            float originalValue = (float) softCurrency;
            softCurrency = Profile.SoftCurrency;
               
            float easeTime = CurrencyEaseTime(originalValue, (float) Profile.SoftCurrency);
            if(originalValue < (float) Profile.SoftCurrency)
                StartCoroutine("PlaySoftCurrencyEarn", easeTime);
			scUpdater.EaseTo((float) Profile.SoftCurrency, easeTime);
        }

        if (revives != Profile.Revives)
        {
            revives = Profile.Revives;
            revivesText.Text = revives.ToString();
        }

        if (level != Profile.PlayerLevel)
        { 
            level = Profile.PlayerLevel;
            levelText.Text = level.ToString();
        }

        if (xp != Profile.XPThisLevel)
        {
            xp = Profile.XPThisLevel;
            xpMeterEaser.EaseTo(xpMeterValue());
        }

        int cardCount = Profile.Inventory.Count;
        if (deck != cardCount)
        {
            deck = Profile.Inventory.Count;
            // The deck limit is the literal 64, both in the text and in the colour-cycle test. For
            // example, 64 cards shows "64 / 64" and turns cycling on.
            deckText.Text = string.Format("{0} / {1}", cardCount, 64);

			BriteviaWidget_ColorCycler widget = deckText.GetComponent<BriteviaWidget_ColorCycler>();
			if(widget != null)
			{
				if(cardCount >= 64)
				{
					widget.Enabled = true;
				}
				else
				{
					widget.Enabled = false;
				}
			}
        }
    }

    //
    // UI Button Delegates
    //  Perform screen change appropriate for button
    //  Might even play animation, and most likely
    //  change state in processing and or animation 
    //  completed.
    //
	public void UpdateStoreSticker()
	{
		if (ScreenManager_V2.Instance.CurrentScreen == "Store")
		{
			HideStoreSticker();
			return; // we are on the store so no new items yet
		}
		
		// A Profile sticker text takes priority over the free recurring item notice.
		if (Profile.ShowStoreSticker())
		{
			ShowStoreSticker(Profile.GetStoreStickerText());
		}
		else if (ShowStoreSticker_RecurringItem())
		{
			// The key is passed rather than text because ShowStoreSticker turns Localize on for
			// the label.
			ShowStoreSticker(storeNewString.Key);
		}
		else
		{
			HideStoreSticker();
		}
	}
	
	void ShowStoreSticker(string text)
	{
		// Inactive children are included because the sticker may still be deactivated. Only the
		// first BriteviaText is set.
		BriteviaText[] briteviaTexts = storeSticker.GetComponentsInChildren<BriteviaText>(true);
		if (briteviaTexts.Length > 0)
		{
			briteviaTexts[0].Localize = true;
			briteviaTexts[0].Text = text;
			briteviaTexts[0].GlyphScale = 0.5f;
		}
		
		storeSticker.SetActiveRecursively(true);
		storeStickerTweener.Go(BriteviaTweener.Position.End);
	}
	
	bool ShowStoreSticker_RecurringItem()
	{
		foreach (StoreData item in GameData.Products)
		{
			// exclude items not being sold
			if (item.hidden) continue;
			if (Array.IndexOf(GameData.storeLayout.layout, item) < 0) continue;
			
			// Counts only a free (price 0) item that is available now, unlocked and on a regular
			// recurrence. One such item is enough.
			if (item.IsAvailable(System.DateTime.Now) && !item.IsLocked && item.schedule.recurrence != ScheduleData.Recurrence.None && item.schedule.recurrence != ScheduleData.Recurrence.Special && item.Price == 0)
				return true;
		}
		
		return false;
	}
	
	void HideStoreSticker()
	{
		// Only widgets follow the tween, so non-widget children are switched off at once. OnUpdate
		// deactivates the whole sticker when the tween ends.
		DisableNonWidgets(storeSticker);
		storeStickerTweener.Go(BriteviaTweener.Position.Start);
		hidingStoreSticker = true; // flag to call SetActiveRecursively(false) when the tween is done
	}
	
	void DisableNonWidgets(GameObject obj)
	{
	    foreach (Transform tran in obj.transform)
		{
	        GameObject go = tran.gameObject;

	        if (go.GetComponent<BriteviaWidget>() == null)
	            go.SetActiveRecursively(false);
	        else
				DisableNonWidgets(go);
	    }
	}
	
    public void OnCollection()
    {
        // From Store, this pops the store and then pushes Collection. From Collection, it acts as
        // a back button.
        if (ScreenManager_V2.Instance.CurrentScreen == "Store")
        {
            ScreenManager_V2.Instance.PopScreen();
        }
        else if (ScreenManager_V2.Instance.CurrentScreen == "Collection")
        {
			ScreenManager_V2.Instance.PopScreen();
			return;
        }
		//use == so that buttons have no use during transition state.
		if (menu.CurrentState == "Idle")
        {
			ScreenManager_V2.Instance.PushScreen("Collection");
		}
    }

    public void OnStore()
    {
        // Store acts as a toggle: from Store it only pops, and from Collection it pops and goes on
        // to push Store.
        if (ScreenManager_V2.Instance.CurrentScreen == "Store")
        {
            ScreenManager_V2.Instance.PopScreen();
            return;
        }
        else if (ScreenManager_V2.Instance.CurrentScreen == "Collection")
        {
            ScreenManager_V2.Instance.PopScreen();
        }
		
		// This clearing runs before the state check, so it happens even when the bars are not Idle
		// and no screen is pushed.
		if (Profile.ClearStoreStickerOnEntry())
		{
			storeSticker.SetActiveRecursively(false);
			Profile.ClearStoreSticker();
		}

        // Only Idle reacts. In any other state the push is skipped.
        switch (menu.CurrentState)
        {
            case "Idle":
				if (OnboardingData.GameSpecific_AtFirstStoreStep)
				{
					StoreScreen.SetScrollToCategory(StoreData.Category.Items); // scroll to the car cards to get BUY CAR active
					s_storeOnboardingStarted = true;
				}
				else if (s_storeOnboardingStarted)
				{
                    // for the rest of the game, we want to scroll back to the tapjoy section if we exit
                    // the store when s_storeOnboardingStarted is true
				    StoreScreen.SetScrollToCategory(StoreData.Category.TapJoy);

					s_storeOnboardingStarted = false;
				}

                ScreenManager_V2.Instance.PushScreen("Store");
				HideStoreSticker();

                Flurry.LogMenuChange(Flurry.Menu.Store);

                GarageEnvironment.Instance.ChangeView(GarageEnvironment.Instance.storeCamera);
				Profile.StoreHasNewItems = false;
                break;
        }
    }

    public void OnOptions()
    {
        switch (menu.CurrentState)
        {
            case "Idle":
				if (optionDialog == null)
				{
					optionDialog = Dialog.Show(optionsDialogPrefab, null, OptionsDialog.SaveToProfile, OptionsDialog.RevertChanges, true).GetComponent<Dialog>();
					GWalletHelper.HideGGN();
				}
				break;
			// Outside Idle, the options button closes an open dialog instead.
			default:
				//Close the options dialog
				if (optionDialog != null)
				{
					optionDialog.Kill();
				}
				break;
        }
    }

    public void HideAll()
    {
        // Hide and show are ignored unless the bars are at rest in the matching state, so calls
        // during a transition are dropped.
        if (menu.CurrentState == "Idle")
        {
            menu.SetState("Hidden Enter");
        }
    }

    public void ShowAll()
    {
        if (menu.CurrentState == "Hidden Idle")
        {
            menu.SetState("Hidden Exit");
        }
    }

    public void OnResupplyHardCurrency()
    {
        OnResupply(StoreData.Category.Hard_Currency);
    }

    public void OnResupplyRevives()
    {
        OnResupply(StoreData.Category.Revive);
    }

    public void OnResupplyCards()
    {
        OnResupply(StoreData.Category.Items);
    }

    public void OnResupplySoftCurrency()
    {
        OnResupply(StoreData.Category.Soft_Currency);
    }
	
	public void OnGoVIP()
	{
		if (GWallet.IsSubscriber())
		{
			GWalletHelper.LaunchGGNBenefits();
		}
		else
		{
			GWalletHelper.GoVIP();
		}
    }

	
	public void UpdateGoVIPButton() // called when we refresh our subscriber state
	{
		GameObject store_button = GameObject.Find("store_button");
		
		if(store_button != null)
		{
			BriteviaButton briteviaButton = store_button.GetComponent<BriteviaButton>();
			
			if( GameObject.Find("GUI_StoreScreen") != null )
			{
				briteviaButton.UpTexture = viewBenefitsTexture;
				briteviaButton.DownTexture = viewBenefitsTextureOn;

				// Same string-named handler as in OnShow. It must match OnGoVIP.
				briteviaButton.onRelease = "OnGoVIP()";

				GameObject disableChild = GenUtil.findChild(store_button,"store_button_text");
				if ( disableChild != null )
				{
					disableChild.SetActiveRecursively(false);
				}
			}
		}
	}

    void OnResupply(StoreData.Category category)
    {
        switch (menu.CurrentState)
        {
            case "Idle":
                // If no store is open, the scroll target is stored for it and OnStore opens it. An
                // open store scrolls directly.
                StoreScreen store = FindObjectOfType(typeof(StoreScreen)) as StoreScreen;
                if (store == null)
                {
                    StoreScreen.SetScrollToCategory(category);
                    OnStore();
                }
                else
                {
                    store.ScrollToCategory(category);
                }
                break;
        }
    }

    GameObject GuaranteeEarnEffect(ref GameObject obj, GameObject parent, GameObject prefab)
    {
        // The effect is created once and reused until destroyed. It sits at -10 on local z from
        // its anchor.
        if (obj == null)
        {
            obj = (GameObject) Instantiate(prefab);
            obj.transform.parent = parent.transform;
			obj.transform.localPosition = new Vector3(0, 0, -10f);
        }
        return obj;
    }

    void StartBling(GameObject obj)
    {
		// isPlaying stays true only if every system is playing. With no systems, nothing is
		// started.
		bool isPlaying = true;
		
		ParticleSystem[] pss = obj.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in pss)
        {
            if(!ps.isPlaying)
			{
				isPlaying = false;
				break;
			}
        }
		
		// Stopping and starting particle systems is buggy, so don't
		//  do this if they are already playing
		if(!isPlaying)
		{
	        foreach (ParticleSystem ps in pss)
	        {
				ps.Play();
	        }
		}
    }

    void StopBling(GameObject obj)
    {
		if (obj == null)
		{
			Debug.LogWarning("Can't stop bling as obj already gone");
			return;
		}
		
        foreach (ParticleSystem ps in obj.GetComponentsInChildren<ParticleSystem>())
        {
			ps.Stop();
        }
    }

    IEnumerator PlaySoftCurrencyEarn(float time)
    {
        softCurrencyEarnEffect = GuaranteeEarnEffect(ref softCurrencyEarnEffect,softCurrencyEffectAnchor, softCurrencyBlingPrefab);
        StartBling(softCurrencyEarnEffect);
        yield return new WaitForSeconds(time);
        StopBling(softCurrencyEarnEffect);

        // Polls every 0.1 s until no particle is alive, then destroys the object. If
        // JumpCurrencyValues destroys it first, go compares equal to null and the loop ends.
        GameObject go = softCurrencyEarnEffect;
        bool done = false;
        while(!done && go != null)
        {
            done=true;
			foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>())
			{
                if(ps.IsAlive(true))
				{
					done=false;
					break;
				}
            }
            yield return new WaitForSeconds(0.1f);
        }
        Destroy(go);
    }

    IEnumerator PlayHardCurrencyEarn(float time)
    {
        hardCurrencyEarnEffect = GuaranteeEarnEffect(ref hardCurrencyEarnEffect, hardCurrencyEffectAnchor, hardCurrencyBlingPrefab);
        StartBling(hardCurrencyEarnEffect);
        yield return new WaitForSeconds(time);
        StopBling(hardCurrencyEarnEffect);

        // Same cleanup as the soft-currency effect: poll every 0.1 s until no particle is alive,
        // then destroy.
        GameObject go = hardCurrencyEarnEffect;
        bool done = false;
        while(!done && go != null)
        {
            done=true;
            foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>())
			{
                if(ps.IsAlive(true))
				{
					done=false;
					break;
				}
            }
            yield return new WaitForSeconds(0.1f);
        }
        Destroy(go);
    }

    private float xpMeterValue()
    {
        float result = 0;

        // An XPForNextLevel of 0 or less gives an empty meter instead of dividing by zero. For
        // example, 150 of 600 gives 0.25.
        if (Profile.XPForNextLevel > 0)
        {
            result = Mathf.Clamp((float)Profile.XPThisLevel / (float)Profile.XPForNextLevel, 0f, 1f);
        }

        return result;
    }

    // Return a value 0.5..2 that is the time to go from originalValue to newValue
    // This grows with the size of a gain; losses use the minimum time

    private float CurrencyEaseTime(float originalValue, float newValue)
    {
        const float minimum = 0.5f;
        const float maximum = 2.0f;

        const float lower_limit = 40.0f; // This is the minimum value to consider for an ease time
        const float upper_limit = 5200.0f; // This is the maximum value to consider for an ease time 

        const float scaling_range = 3440f; // value range that adds one second to the ease time

        // A gain of 40 or less, and any loss, clamps to 40 and gives 0.5 s. A gain of 1760 gives
        // (1760 - 40) / 3440 + 0.5 = 1.0 s, and 5200 or more gives exactly 2.0 s.
        float value = Mathf.Clamp(newValue - originalValue, lower_limit, upper_limit);   // value between distance limits
        float time = (value - lower_limit) / scaling_range + minimum;
        return Mathf.Clamp(time, minimum, maximum); // Between min and max
    }

    private void JumpCurrencyValues()
    {
        Destroy(softCurrencyEarnEffect);
        Destroy(hardCurrencyEarnEffect);
        softCurrency = Profile.SoftCurrency;
		
		if(GWallet.IsDeviceSupported())
		{
			hardCurrency = GWalletHelper.GetBalance();
		}
		else
		{
			hardCurrency = Profile.HardCurrency;
		}
		
		scUpdater.JumpTo((float) softCurrency);
		hcUpdater.JumpTo((float)hardCurrency);
    }

    //
    // States Listed
    //

    void State_Init_HiddenEnter()
    {
        topTweener.Go(BriteviaTweener.Position.Start);
    }

    void State_Update_HiddenEnter()
    {
        if (topTweener.IsDone)
        {
            menu.GotoNextState();
        }
    }

    void State_Init_HiddenExit()
    {
        topTweener.Go(BriteviaTweener.Position.End);
    }

    void State_Update_HiddenExit()
    {
        if (topTweener.IsDone)
        {
            menu.GotoNextState();
        }
    }
	#region Number Updater
	
	/// <summary>
	/// Shows a value easing from startValue to goalValue, and the two being equal means idle.
	/// startValue stays fixed for the whole ease because easeFunc takes start, change, elapsed and
	/// duration.
	/// </summary>
	class NumberUpdater{
		
		/// <summary>Sets up a number to ease to its goal value within a time.</summary>
		/// <param name='text'>The BriteviaText that displays the number.</param>
		/// <param name='initValue'>Initial value.</param>
		/// <param name='time'>Time for full easing from start to goal.</param>
		public NumberUpdater(BriteviaText text, float initValue, float time){
			this.text = text;
			this.startValue = initValue;
			this.goalValue = initValue;
			this.time = time;
		}
		
		/// <summary>Ease to a value within a set time.</summary>
		/// <param name='goalValue'>New goal value.</param>
		public void EaseTo(float goalValue)
		{
			this.EaseTo(goalValue, this.time);
		}
		
		/// <param name='goalValue'>New goal value.</param>
		/// <param name='time'>Time for this easing to be finished.</param>
		public void EaseTo(float goalValue, float time){
			// If we are not finished, jump to the goal
			if(this.startValue != this.goalValue)
				JumpTo (this.goalValue);
			
			// Set new goal
			this.goalValue = goalValue;
			// Reset elapsedTime
			this.elapsedTime = 0f;
			
			// The time given here replaces the stored one, so a later EaseTo(goal) without a time
			// reuses the last ease time rather than the constructor's.
			this.time = time;
		}

		public void JumpTo(float goalValue)
		{
			this.startValue = goalValue;
			this.goalValue = goalValue;
			 
			// The cast truncates, so 12.9 shows as 12.
			text.Text = ((int) goalValue).ToString();
		}

		public void Update()
		{
			// we are already updated!
			if(this.startValue == this.goalValue)
                return;

			this.elapsedTime += Time.deltaTime;
			// A time of 0 or less finishes on the first Update after EaseTo.
			if (this.elapsedTime >= this.time)
			{
				// we are done, finish the easing process
				this.startValue = this.goalValue;
				text.Text = ((int) this.goalValue).ToString();
				return;
			}
			
			float val = this.easeFunc(this.startValue, this.goalValue - this.startValue, this.elapsedTime, this.time);
			text.Text = ((int) val).ToString();
		}
		
		/// <summary> The text that will display the easing number. </summary>
		private BriteviaText text;
		/// <summary> The current value of the number we are easing. </summary>
		private float startValue;
		/// <summary> The desired value for the number when we are done. </summary>
		private float goalValue;
		/// <summary> Ease time from start to goal. </summary>
		public float time = 0.25f;
		
		/// <summary> The ease function used to ease from start to goal. </summary>
		private BriteviaInterpolate.Function easeFunc = BriteviaInterpolate.Ease(BriteviaInterpolate.EaseType.EaseInOutSine);

		// Since a lot of floats are used, keep track of elapsed as oppose to a start time
		/// <summary> The elapsed time since the start of the full easing. </summary>
		private float elapsedTime;
	}
	
	#endregion
}
