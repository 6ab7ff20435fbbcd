/*
 * Runs the mission victory screen. Awake hides the children while unused assets unload, then
 * LateStart builds a Menu state machine, records the soft-currency balance, transfers loot and
 * soft-pauses the game. The Init state starts a coroutine that reveals loot cards, the treasure
 * icon, then the loot and bonus currency counts through NumberTickers, and sets done when it
 * finishes. Idle waits for done before bringing in the continue button. OnContinue leads through
 * Exit to Blackout, which loads the next scene and unpauses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MissionWinScreen : MonoBehaviour
{
	public GameObject showCardPrefab;

	public GameObject showTreasurePrefab;

	public GameObject tickerBlingPrefab;

	/// <summary>
	/// Delays in seconds, used by WaitForSeconds in the reveal coroutine; OnSkip lowers all but
	/// bonusCurrencyShowWait to 0.1.
	/// </summary>
	public float initialWait = 0.3f;

	public float cardShowWait = 0.2f;

	public float treasureShowWait = 0.5f;

	public float currencyShowWait = 0.1f;

	public float bonusCurrencyShowWait = 1.5f;

	public BriteviaText originalCurrencyText;

	public BriteviaText lootCurrencyText;

	public BriteviaText bonusLootCurrencyText;

	public GameObject lootCurrencyBlingParent;

	public GameObject bonusCurrencyBlingParent;

	public NumberTicker originalCurrencyTicker;

	public NumberTicker lootCurrencyTicker;

	public NumberTicker bonusLootCurrencyTicker;

	/// <summary>
	/// Ticker duration is amount / tickerCurrencyPerSecond clamped to these bounds: 12000 gives 2.4
	/// s, 2000 gives 0.4 s raised to 1 s, 40000 gives 8 s cut to 5 s.
	/// </summary>
	public float tickerTimeMinimum = 1f;

	public float tickerTimeMaximum = 5f;

	public float tickerCurrencyPerSecond = 5000f;

	public LootCards lootCards;

	public GameObject itemCardPrefab;

	public BriteviaWidget itemCardAnchor;

	public GameObject treasureIcon;

	public BriteviaWidget victoryText;

	public BriteviaWidget victoryAltText;

	public BriteviaInterpolate.EaseType tickerEaseType;

	public BriteviaTweener continueTweener;

	public BriteviaButton continueButton;

	public BriteviaHotspot skipHotspot;

	private Menu menu = new Menu();

	private MissionEarnings earnings;

	private List<GameObject> earningsCards;

	/// <summary>
	/// Balance read before Profile.TransferLoot, so the total ticker counts up from the pre-mission
	/// amount.
	/// </summary>
	private float originalCurrency;

	private float lootCurrency;

	private float bonusCurrency;

	private GameObject tickerBling;

	private GameObject bonusTickerBling;

	private ItemCard itemCard;

	/// <summary>
	/// Set at the end of the reveal coroutine or by OnSkip; State_Update_Idle polls it.
	/// </summary>
	private bool done;

	/// <summary>
	/// Set by OnSkip; from then on ShowCurrency writes final values with no animation.
	/// </summary>
	private bool continuePressed;

	/// <summary>
	/// Counts Update frames spent in the Blackout state.
	/// </summary>
	private float blackoutTicks;

	/// <summary>
	/// Update does not drive the menu until LateStart has registered its states.
	/// </summary>
	private bool lateStartDone;

	private void Awake()
	{
		// Missing references are only logged; LateStart and the reveal coroutine still use these
		// fields.
		if (lootCards == null)
		{
			L.LogError("Loot Cards invalid");
		}
		if (treasureIcon == null)
		{
			L.LogError("Treasure Icon invalid");
		}
		StartCoroutine(StartEverythingAfterUnload());
	}

	private void EnableChildren(bool setting)
	{
		// Toggles each direct child and its descendants with SetActiveRecursively.
		int childCount = base.transform.GetChildCount();
		for (int i = 0; i != childCount; i++)
		{
			base.transform.GetChild(i).gameObject.SetActiveRecursively(setting);
		}
	}

	/// <summary>
	/// Keeps the screen hidden until Resources.UnloadUnusedAssets finishes, and only then runs
	/// LateStart, so menu updates begin after the unload.
	/// </summary>
	public IEnumerator StartEverythingAfterUnload()
	{
		EnableChildren(false);
		yield return Resources.UnloadUnusedAssets();
		EnableChildren(true);
		LateStart();
	}

	/// <summary>
	/// Start runs before the unload coroutine completes. For the "enUS" locale the victoryAltText
	/// component is destroyed; for any other locale victoryText is destroyed instead.
	/// </summary>
	private void Start()
	{
		CommonPrefabsScript.get().KillHud();
		if (BriteviaSettings.CurrentLocale == "enUS")
		{
			UnityEngine.Object.Destroy(victoryAltText);
		}
		else
		{
			UnityEngine.Object.Destroy(victoryText);
		}
	}

	private void LateStart()
	{
		// The Init state calls Init, which starts the loot reveal; the other states rely on done,
		// the continue tween and OnContinue to move between them.
		menu.AddState(new Menu.State("Init", "Idle", Init));
		menu.AddState(new Menu.State("Idle", string.Empty, null, State_Update_Idle));
		menu.AddState(new Menu.State("Showing Continue", string.Empty, null, State_Update_ShowingContinue));
		menu.AddState(new Menu.State("Done"));
		menu.AddState(new Menu.State("Exit", string.Empty, State_Init_Exit, State_Update_Exit));
		menu.AddState(new Menu.State("Blackout", string.Empty, State_Init_Blackout, State_Update_Blackout));
		earnings = new MissionEarnings();
		// Every card slot starts hidden; the coroutine shows only the slots that receive earned
		// cards.
		foreach (GameObject card in lootCards.Cards)
		{
			card.SetActiveRecursively(false);
		}
		treasureIcon.SetActiveRecursively(false);
		// The original balance must be read before TransferLoot changes the profile; all three
		// labels then start at values such as "x0".
		originalCurrency = Profile.SoftCurrency;
		lootCurrency = 0f;
		bonusCurrency = 0f;
		MenuUtil.PopulateText(originalCurrencyText, CurrencyToString(originalCurrency));
		MenuUtil.PopulateText(lootCurrencyText, CurrencyToString(lootCurrency));
		MenuUtil.PopulateText(bonusLootCurrencyText, CurrencyToString(bonusCurrency));
		Profile.TransferLoot();
		OnboardingData.IssueMessage("Mission Complete");
		GameManagerScript.get().PauseGame_Soft(true);
		// The revive achievement is granted when at least one revive was used during the mission.
		if (MissionManagerScript.get().GetNumRevivesUsed() > 0)
		{
			Achievements.Complete(Achievements.ID.CompleteMissionWithRevive);
		}
		lateStartDone = true;
	}

	private void Update()
	{
		if (lateStartDone)
		{
			menu.Update();
		}
	}

	public void OnContinue()
	{
		menu.SetState("Exit");
	}

	/// <summary>
	/// Shortens later waits; a ticker that is mid-ease jumps to 1, which makes its numberChanged
	/// handler write the final text. In that case the screen also marks done and goes straight to
	/// Exit.
	/// </summary>
	public void OnSkip()
	{
		initialWait = 0.1f;
		cardShowWait = 0.1f;
		treasureShowWait = 0.1f;
		currencyShowWait = 0.1f;
		bool skippedTicker = false;
		if (originalCurrencyTicker.Easing)
		{
			originalCurrencyTicker.JumpTo(1f);
			skippedTicker = true;
		}
		if (lootCurrencyTicker.Easing)
		{
			lootCurrencyTicker.JumpTo(1f);
			skippedTicker = true;
		}
		if (skippedTicker)
		{
			done = true;
			OnContinue();
		}
		// Later ShowCurrency calls see this and write the final amounts at once.
		continuePressed = true;
	}

	public void ShowItemCard(BriteviaButton buttonObj)
	{
		if (buttonObj == null)
		{
			L.LogError("Invalid button object");
			return;
		}
		// The index comes from the last character of the button name minus one: "Card3" gives 2.
		// Only a one-digit suffix is read, and Convert.ToInt32 throws FormatException if that
		// character is not a digit.
		int index = Convert.ToInt32(buttonObj.name.Substring(buttonObj.name.Length - 1)) - 1;
		ShowItemCard(index);
	}

	public void ShowTreasureCard()
	{
		// Shows the first treasure entry, cast to CollectibleData.
		ShowItemCard((CollectibleData)earnings.Treasure[0]);
	}

	private void ShowItemCard(int index)
	{
		if (itemCardPrefab == null)
		{
			L.LogError("Invalid Item Card Prefab (index " + index + ")");
		}
		else
		{
			ShowItemCard(earnings.Cards[index]);
		}
	}

	private void ShowItemCard(CollectibleData collectibleData)
	{
		// A card is created only when none exists, so later calls do nothing while that card is
		// still alive. The new card is parented to the anchor at its local origin.
		if (itemCard == null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(itemCardPrefab) as GameObject;
			itemCard = gameObject.GetComponent<ItemCard>();
			itemCard.transform.parent = itemCardAnchor.transform;
			itemCard.transform.localPosition = Vector3.zero;
			if (itemCard == null)
			{
				L.LogError("Invalid Item Card");
			}
			else
			{
				itemCard.SetCardData(collectibleData, false);
			}
		}
	}

	private void Init()
	{
		ShowLoot();
	}

	private void State_Update_Idle()
	{
		// Waits for done, then tweens the continue button in.
		if (done)
		{
			continueTweener.Go(BriteviaTweener.Position.End);
			menu.SetState("Showing Continue");
		}
	}

	private void State_Update_ShowingContinue()
	{
		// Once the tween ends, the button is enabled and the skip hotspot is destroyed, so OnSkip
		// can no longer be triggered from it.
		if (continueTweener.IsDone)
		{
			continueButton.Enabled = true;
			UnityEngine.Object.Destroy(skipHotspot.gameObject);
			menu.SetState("Done");
		}
	}

	private void State_Init_Exit()
	{
		// Tweens the continue button back out; State_Update_Exit moves on when this finishes.
		continueTweener.Go(BriteviaTweener.Position.Start);
	}

	private void State_Update_Exit()
	{
		if (continueTweener.IsDone)
		{
			menu.SetState("Blackout");
		}
	}

	private void State_Init_Blackout()
	{
		Debug.Log("MissionWinScreen::State_Init_Blackout() - AJavaTools.StartIndeterminateProgress(); --- SPINNER START");
		// Shows the native spinner, then makes the camera clear to solid black with an empty
		// culling mask, so nothing is rendered until the scene loads.
		AJavaTools.UI.StartIndeterminateProgress(AJavaTools.UI.GRAVITY_CENTER_HORIZONTAL | AJavaTools.UI.GRAVITY_CENTER_VERTICAL);
		BriteviaCamera briteviaCamera = (BriteviaCamera)UnityEngine.Object.FindObjectOfType(typeof(BriteviaCamera));
		if (briteviaCamera != null)
		{
			Camera camera = briteviaCamera.camera;
			if (camera != null)
			{
				camera.backgroundColor = Color.black;
				camera.clearFlags = CameraClearFlags.SolidColor;
				camera.cullingMask = 0;
			}
		}
		blackoutTicks = 0f;
	}

	private void State_Update_Blackout()
	{
		// The counter goes 0→5 over five updates, so the load happens on the sixth Update after
		// entering Blackout.
		if (blackoutTicks < 5f)
		{
			blackoutTicks += 1f;
		}
		else
		{
			GameManagerScript.LevelParams levelParams = GameManagerScript.get().levelParams;
			// The first time the last mission is finished, the "Finished_Game" preference is set
			// and saved, and the game-win scene loads; every other case returns to the start menu.
			if (levelParams.missionData.lastMission && PlayerPrefs.GetInt("Finished_Game", 0) == 0)
			{
				PlayerPrefs.SetInt("Finished_Game", 1);
				PlayerPrefs.Save();
				GameManagerScript.get().LoadToGameWin();
			}
			else
			{
				GameManagerScript.get().LoadToStartMenu();
			}
			// Lifts the soft pause that LateStart applied.
			GameManagerScript.get().PauseGame_Soft(false);
		}
	}

	private void ShowLoot()
	{
		earningsCards = new List<GameObject>();
		// Uses only as many slot objects as there are both slots and earned cards: 6 slots and 4
		// earned cards give 4.
		int num = Math.Min(lootCards.Cards.Count, earnings.Cards.Count);
		for (int i = 0; i < num; i++)
		{
			earningsCards.Add(lootCards.Cards[i]);
		}
		// The coroutine is started by name.
		StartCoroutine("ShowLoot_Coroutine");
	}

	private IEnumerator ShowLoot_Coroutine()
	{
		yield return new WaitForSeconds(initialWait);
		// Shuffles the slot objects; the loop below still pairs slot index cardIndex with earned
		// card cardIndex.
		earningsCards = Shuffle.ShuffleList(earningsCards);
		int cardIndex = 0;
		while (cardIndex < earningsCards.Count)
		{
			yield return new WaitForSeconds(cardShowWait);
			// Declared inside the loop, so each show callback captures its own card's data and
			// rarity.
			CollectibleData collectibleData = earnings.Cards[cardIndex];
			lootCards.UpdateCard(cardIndex, collectibleData);
			lootCards.ShowCard(cardIndex, delegate(GameObject card)
			{
				// Once a card is shown, the callback adds the show effect and, if its rarity has
				// one, a glow, both at the card's origin.
				GameObject gameObject = UnityEngine.Object.Instantiate(showCardPrefab) as GameObject;
				gameObject.transform.parent = card.transform;
				gameObject.transform.localPosition = Vector3.zero;
				GameObject glowPrefab = GameData.ItemCardData.RarityGlow(collectibleData.rarity);
				if (glowPrefab != null)
				{
					GameObject glow = UnityEngine.Object.Instantiate(glowPrefab) as GameObject;
					glow.transform.parent = card.transform;
					glow.transform.localPosition = Vector3.zero;
				}
			});
			cardIndex++;
		}
		yield return new WaitForSeconds(treasureShowWait);
		// A missing treasure icon ends the sequence here, before any currency is shown and before
		// done is set.
		if (treasureIcon == null)
		{
			L.LogError("Treasure Icon invalid");
			yield break;
		}
		ShowTreasure();
		yield return new WaitForSeconds(currencyShowWait);
		ShowCurrency(false);
		// The bonus amount starts only after the loot ticker has had bonusCurrencyShowWait
		// seconds.
		yield return new WaitForSeconds(bonusCurrencyShowWait);
		ShowCurrency(true);
		done = true;
	}

	/// <summary>
	/// Fisher–Yates shuffle in place: position i swaps with a random index in [i, Count).
	/// </summary>
	private void ShuffleEarningsCards()
	{
		for (int i = 0; i < earningsCards.Count; i++)
		{
			int index = UnityEngine.Random.Range(i, earningsCards.Count);
			GameObject value = earningsCards[i];
			earningsCards[i] = earningsCards[index];
			earningsCards[index] = value;
		}
	}

	private void ShowTreasure()
	{
		// Nothing is shown when no treasure was earned.
		if (earnings.Treasure.Count > 0)
		{
			// Uses the first BriteviaSprite under the icon, including inactive ones.
			BriteviaSprite briteviaSprite = treasureIcon.GetComponentsInChildren<BriteviaSprite>(true)[0];
			briteviaSprite.Texture = (Texture2D)earnings.Treasure[0].iconUnlocked;
			briteviaSprite.Visible = true;
			treasureIcon.SetActiveRecursively(true);
			// The effect is placed at the sprite's world position and is not parented to it.
			GameObject gameObject = UnityEngine.Object.Instantiate(showTreasurePrefab) as GameObject;
			gameObject.transform.position = briteviaSprite.gameObject.transform.position;
		}
	}

	private Vector3 CardRotation()
	{
		// A random tilt about the z axis between -5 and 5 degrees.
		return new Vector3(0f, 0f, UnityEngine.Random.Range(-5f, 5f));
	}

	private string CurrencyToString(float currency)
	{
		// The int cast truncates toward zero: 1234.9 becomes "x1234".
		return CurrencyToString((int)currency);
	}

	private string CurrencyToString(int currency)
	{
		return string.Format("x{0}", currency);
	}

	private void ShowCurrency(bool showBonus)
	{
		// After a skip, labels jump to final values; the total is original + loot + bonus, and the
		// bonus label is filled even on the loot pass.
		if (continuePressed)
		{
			lootCurrency = earnings.TrinketValue;
			bonusCurrency = earnings.BonusCurrency;
			lootCurrencyText.Text = CurrencyToString(lootCurrency);
			originalCurrencyText.Text = CurrencyToString(originalCurrency + lootCurrency + bonusCurrency);
			bonusLootCurrencyText.Text = CurrencyToString(bonusCurrency);
			return;
		}
		// Defaults describe the loot pass; the bonus pass swaps in the bonus ticker, label and
		// bling parent.
		GameObject gameObject = lootCurrencyBlingParent;
		NumberTicker numberTicker = lootCurrencyTicker;
		float currencyAmount = earnings.TrinketValue;
		lootCurrency = currencyAmount;
		float baseCurrency = originalCurrency;
		BriteviaText currencyText = lootCurrencyText;
		int totalCurrency = earnings.TrinketValue;
		if (showBonus)
		{
			gameObject = bonusCurrencyBlingParent;
			numberTicker = bonusLootCurrencyTicker;
			currencyAmount = earnings.BonusCurrency;
			bonusCurrency = currencyAmount;
			// On the bonus pass the total counts on from where the loot pass ended. With original
			// 1000, trinkets 300 and bonus 200, the loot pass ticks the total 1000→1300 and the
			// bonus pass 1300→1500.
			baseCurrency += lootCurrency;
			currencyText = bonusLootCurrencyText;
			totalCurrency = earnings.BonusCurrency;
		}
		GameObject targetBling = null;
		// The bling is placed at z -10 under its parent, and its particles and audio are stopped
		// when the total ticker reaches 1.
		if (tickerBlingPrefab != null)
		{
			if (showBonus)
			{
				bonusTickerBling = UnityEngine.Object.Instantiate(tickerBlingPrefab) as GameObject;
				bonusTickerBling.transform.parent = gameObject.transform;
				bonusTickerBling.transform.localPosition = new Vector3(0f, 0f, -10f);
				targetBling = bonusTickerBling;
			}
			else
			{
				tickerBling = UnityEngine.Object.Instantiate(tickerBlingPrefab) as GameObject;
				tickerBling.transform.parent = gameObject.transform;
				tickerBling.transform.localPosition = new Vector3(0f, 0f, -10f);
				targetBling = tickerBling;
			}
		}
		originalCurrencyTicker.EaseType = tickerEaseType;
		numberTicker.EaseType = tickerEaseType;
		// Both tickers share one duration and ease type, so the total and the per-row label finish
		// together; 300 currency gives 0.06 s, raised to 1 s.
		float num = Mathf.Clamp(currencyAmount / tickerCurrencyPerSecond, tickerTimeMinimum, tickerTimeMaximum);
		originalCurrencyTicker.EaseSeconds = num;
		numberTicker.EaseSeconds = num;
		// Tickers ease a 0→1 fraction that is scaled to amounts here; at exactly 1 the exact final
		// sum is written instead of a truncated product.
		originalCurrencyTicker.numberChanged += delegate(float percent)
		{
			if (percent == 1f)
			{
				originalCurrencyText.Text = CurrencyToString(baseCurrency + currencyAmount);
				if (targetBling != null)
				{
					ParticleSystem[] componentsInChildren = targetBling.GetComponentsInChildren<ParticleSystem>();
					foreach (ParticleSystem particleSystem in componentsInChildren)
					{
						particleSystem.Stop();
					}
					AudioSource[] componentsInChildren2 = targetBling.GetComponentsInChildren<AudioSource>();
					foreach (AudioSource audioSource in componentsInChildren2)
					{
						audioSource.Stop();
					}
				}
			}
			else
			{
				originalCurrencyText.Text = CurrencyToString((int)(baseCurrency + percent * currencyAmount));
			}
		};
		numberTicker.numberChanged += delegate(float percent)
		{
			if (percent == 1f)
			{
				currencyText.Text = CurrencyToString(totalCurrency);
			}
			else
			{
				currencyText.Text = CurrencyToString((int)((float)totalCurrency * percent));
			}
		};
		// EaseFromTo sets 0 at once, which fires both handlers before easing starts.
		originalCurrencyTicker.EaseFromTo(0f, 1f);
		numberTicker.EaseFromTo(0f, 1f);
	}
}
