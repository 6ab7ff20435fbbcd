/*
 * Shows an equipped item card next to a recommended card, with the recommendation's price and
 * currency icon, and sells that card to the player. Awake picks the recommendation through
 * GetRecommendedCard and fills the widgets. SetDialogData must run before OnBuy can show a
 * shortfall dialog. OnBuy either completes the sale at once or opens a not-enough-currency dialog;
 * the answer flows through OnCurrencyPrompt and OnIapPurchaseComplete into OnPurchaseComplete,
 * which charges, adds and equips the card, and reports through onDone. Price and Currency are
 * recomputed from the recommendation's loot table on every read, including a mission discount.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReloadRevive : MonoBehaviour
{  
    public BriteviaText     buyButtonText                   = null;
    public BriteviaSprite   buyIcon                         = null;
    public BriteviaText     priceText                       = null;

    public BriteviaWidget   ownedAnchor                     = null;
    public BriteviaWidget   recommendedAnchor               = null;

    public GameObject   itemCardPrefab                  = null;

    public Texture2D    ownedEmptyTexture               = null;
    public GameObject   ownedEmptyPrefab                = null;

    public BriteviaText     flavorText                      = null;

    public GameObject                   discountStickerPrefab       = null;
    public BriteviaWidget                   discountStickerAnchor       = null;
    public LocalizedString              discountStickerString       = null;

    public BriteviaSprite currencySprite                    = null;
    public Texture2D  hardCurrencyIcon                  = null;
    public Texture2D  softCurrencyIcon                  = null;

    /// <summary>
    /// Set once in Awake; Price, Currency, the display code and the purchase path all read it
    /// afterwards.
    /// </summary>
    private CardRecommendation.RecommendedData recommendedData  = null;
    /// <summary>
    /// Stored by OnBuy when the balance falls short, and read later by OnCurrencyPrompt when the
    /// dialog answers.
    /// </summary>
    private StoreUtil.CurrencySuggestion        currencySuggestion = null;

    /// <summary>
    /// Supplied through SetDialogData; OnBuy shows its dialogs from this prefab and parents them
    /// under this anchor.
    /// </summary>
    private GameObject                  dialogPrefab            = null;
    private BriteviaWidget                  dialogAnchor            = null;

    void Awake()
    {
        recommendedData = GetRecommendedCard();

        // An owned card with an invalid Guid or without card data gets the empty placeholder
        // instead of an item card.
        if ( recommendedData.owned.Guid == Inventory.InvalidGuid || recommendedData.owned.CardData == null )
        {
            ShowEmptyCard(ownedAnchor);
        }
        else
        {
            ShowCard(ownedAnchor, recommendedData.owned);
        }

        ShowCard(recommendedAnchor, recommendedData.recommendation);

        flavorText.Text = recommendedData.recommendation.CardData.reloadReviveText;

        // Display and purchase both read the discounted Price, so the number shown matches what
        // OnPurchaseComplete charges.
        priceText.Text = Price.ToString();

        // A currency other than Hard or Soft leaves the sprite's texture as it was.
        if ( Currency == StoreData.Currency.Hard )
            currencySprite.Texture = hardCurrencyIcon;
        else if ( Currency == StoreData.Currency.Soft )
            currencySprite.Texture = softCurrencyIcon;

        // The button's existing text is used as the format string, with {0} replaced by the price.
        buyButtonText.Text = string.Format(buyButtonText.Text, Price.ToString());

        if ( WantDiscount )
        {
            GameObject discountStickerInstance = Instantiate(discountStickerPrefab) as GameObject;

            // Parenting and labelling happen only when the sticker string is non-empty.
            if ( discountStickerInstance != null && !string.IsNullOrEmpty(discountStickerString) )
            {
                discountStickerInstance.transform.parent = discountStickerAnchor.transform;
                discountStickerInstance.transform.localPosition = Vector3.zero;

                BriteviaText discountText = discountStickerInstance.GetComponentInChildren<BriteviaText>();
                if ( discountText != null )
                {
                    // Localization is switched off before assigning, so the sticker string is
                    // displayed as given.
                    discountText.Localize = false;
                    discountText.Text = discountStickerString;
                }
            }
        }
    }

    /// <summary>
    /// Must be called before OnBuy reaches a shortfall, since both the prefab and the anchor are
    /// used there.
    /// </summary>
    public void SetDialogData(GameObject dialogPrefab, BriteviaWidget dialogAnchor)
    {
        this.dialogPrefab = dialogPrefab;
        this.dialogAnchor = dialogAnchor;
    }

    /// <summary>
    /// Completes at once when the balance covers Price. Otherwise it asks StoreUtil for a currency
    /// pack and shows an OK-only message that reports false if there is no pack, if pack plus
    /// balance is still short, or if the pack cannot be afforded. Example: Price 50, balance 20,
    /// pack of 25 gives 45 &lt; 50, so the OK-only dialog is shown. Otherwise a buy prompt is
    /// shown, and its answer goes to OnCurrencyPrompt.
    /// </summary>
    public void OnBuy(System.Action<bool> onDone)
    {
        if ( Profile.CanAfford(Price, Currency) )
        {
            OnPurchaseComplete(true, onDone);
        }
        else
        {
            currencySuggestion = StoreUtil.GetCurrencySuggestion(Currency, Price);
            GameObject dialogInstance = null;

            // Any currency other than Hard reads the soft balance here.
            int balance = (Currency == StoreData.Currency.Hard ? Profile.HardCurrency : Profile.SoftCurrency);
            if ( currencySuggestion == null
              || currencySuggestion.storeData == null 
              || (currencySuggestion.storeData.quantity + balance) < Price
              || !Profile.CanAfford(currencySuggestion.storeData) )
            {
                string currencyStr = BriteviaCore.FindString("StoreScreen_tokens");
                if ( Currency == StoreData.Currency.Soft )
                    currencyStr = BriteviaCore.FindString("StoreScreen_bolts");

                CollectibleData item = recommendedData.recommendation.CollectibleData;
                string itemName = BriteviaCore.FindString(item.fancyName, item.fancyNameLocalized);

                Dialog.Options dialogOptions = new Dialog.Options();
                dialogOptions.title = string.Format(BriteviaCore.FindString("StoreScreen_notEnough"), currencyStr);
                // When the currency name lookup is empty, the body names only the item.
                if ( string.IsNullOrEmpty(currencyStr) )
                    dialogOptions.body = string.Format(BriteviaCore.FindString("StoreScreen_cannotPurchase"), itemName);
                else
                    dialogOptions.body = string.Format(BriteviaCore.FindString("StoreScreen_dontHaveEnoughCurrency"), currencyStr, itemName);
                dialogOptions.ShowOk();
                // Whatever button closes this dialog, the caller is told the revive was not
                // bought.
                dialogInstance = Dialog.Show(dialogPrefab, dialogOptions, (result) => { onDone.Invoke(false); } );
            }
            else
            {
                CardData cardData = recommendedData.recommendation.CardData;
                Dialog.Options options = StoreUtil.DialogOptions_NotEnoughTokens( BriteviaCore.FindString(cardData.fancyName, cardData.fancyNameLocalized), currencySuggestion);
                dialogInstance = Dialog.Show(dialogPrefab, options, (result) => { OnCurrencyPrompt(result, onDone); } );
            }

            // Either dialog is parented under the anchor at its origin, so it appears inside this
            // screen's hierarchy.
            if (dialogInstance != null)
            {
                dialogInstance.transform.parent = dialogAnchor.transform;
                dialogInstance.transform.localPosition = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Price and Currency need the loot table, and the display needs the recommendation's card
    /// data. The owned card is not checked here; Awake handles a missing owned card itself.
    /// </summary>
    public static bool IsRecommendedDataValid(CardRecommendation.RecommendedData data)
    {
        if ( data == null
          || data.recommendation == null
          || data.recommendation.CardData == null
          || data.lootTable == null )
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Tries the strict filter first, then GetLastResort. Returns null when the car has no item
    /// slots or when neither pass yields valid data.
    /// </summary>
    public static CardRecommendation.RecommendedData GetRecommendedCard()
    {
        List<Inventory.Card> ownedCards = GetOwnedCards();
        if (ownedCards == null)
        {
            return null;
        }

        // First, find something to recommend that's the same type and bigger than the owned equipped item.
        CardRecommendation.RecommendationFilter filter = delegate (Inventory.Card ownedCard, Inventory.Card checkCard)
        {
            // An owned card without collectible data accepts any candidate.
            if ( ownedCard.CollectibleData == null )
                return true;

            // A candidate must be at least as rare as the owned card, must not already be in the
            // inventory by name, and must beat its gear score by the tolerance unless the
            // tolerance is ignored. Example: tolerance 10 and owned score 40 reject a candidate at
            // 48 and accept one at 50.
            if ( (int)ownedCard.CollectibleData.rarity <= (int)checkCard.CollectibleData.rarity
                 && (GameData.LoadoutData.ignoreTolerance_ReloadRevive || (checkCard.GearScore - ownedCard.GearScore) >= GameData.LoadoutData.gearScoreTolerance_ReloadRevive )
                 && Profile.Inventory.AsList().FindIndex(anyCard => anyCard.Name == checkCard.Name) == -1 )
            {
                return true;
            }

            return false;
        };

        CardRecommendation.RecommendedData result = CardRecommendation.GetRecommendation(ownedCards, filter);
        if ( !IsRecommendedDataValid(result) )
        {
            result = GetLastResort(ownedCards);
            if ( !IsRecommendedDataValid(result) )
            {
                // Return null now and the caller should cancel the reload revive. 
                return null;
            }
        }

        return result;
    }

    /// <summary>
    /// Sets localScale on the transform and on every descendant, so passing Vector3.one leaves the
    /// whole hierarchy at unit scale relative to the root's parent.
    /// </summary>
    static void UpdateScale(Transform transform, Vector3 scale)
    {
        transform.localScale = scale;

        foreach ( Transform child in transform )
        {
            UpdateScale(child, scale);
        }
    }

    /// <summary>
    /// Relaxes the rules in stages and returns the first valid result, or null if every stage
    /// fails.
    /// </summary>
    static CardRecommendation.RecommendedData GetLastResort(List<Inventory.Card> ownedCards)
    {
        // First pass is to just pick out something bigger.
        CardRecommendation.RecommendationFilter filter = delegate (Inventory.Card ownedCard, Inventory.Card checkCard)
        {
            // First stage: the owned card must be an item, and the candidate needs an equal or
            // higher gear score with no rarity rule. A FindIndex result of -1 or less means the
            // name is not in the inventory.
            if ( ownedCard.IsItem
              && ownedCard.GearScore <= checkCard.GearScore
              && Profile.Inventory.AsList().FindIndex(anyCard => anyCard.Name == checkCard.Name) <= -1)
            {
                return true;
            }

            return false;
        };

        CardRecommendation.RecommendedData result = CardRecommendation.GetRecommendation(ownedCards, filter);
        if ( IsRecommendedDataValid(result) )
        {
            return result;
        }

        // Second pass is to pick out something the same, from the highest rarity down.
        Rarity[] rarities = (Rarity[])System.Enum.GetValues(typeof(Rarity));
        // Tries Rarity values from the last declared one to the first. Example: with four values,
        // indexes 3, 2, 1 and 0 are tried in that order.
        for (int rarityIndex = rarities.Length-1; rarityIndex >= 0; rarityIndex--)
        {
            CardRecommendation.RecommendationFilter rarityFilter = delegate (Inventory.Card ownedCard, Inventory.Card checkCard)
            {
                if ( ownedCard.IsItem
                && checkCard.CollectibleData.rarity == rarities[rarityIndex]
                && Profile.Inventory.AsList().FindIndex(anyCard => anyCard.Name == checkCard.Name) <= -1 )
                {
                    return true;
                }

                return false;
            };

            result = CardRecommendation.GetRecommendation(ownedCards, rarityFilter);
            if ( IsRecommendedDataValid(result) )
            {
                return result;
            }
        }
        
        
        return null;
    }

    /// <summary>
    /// On success it plays the purchase sound and deducts Price. Hard currency goes through
    /// GWalletHelper when GWallet reports device support and through Profile otherwise. Soft
    /// currency is taken from Profile and also reported to GWalletHelper. onDone, when set,
    /// receives success in both the success and failure cases.
    /// </summary>
    void OnPurchaseComplete(bool success, System.Action<bool> onDone)
    {
        if (success)
        {
            GUIAudio.PlayEvent(GameData.storeLayout.purchaseAudioEvent);
            if ( Currency == StoreData.Currency.Hard )
            {
                if ( GWallet.IsDeviceSupported() )
                {
                    GWalletHelper.SubtractCurrency(Price, "DEBIT_IN_APP_PURCHASE", recommendedData.lootTable.name);
                }
                else
                {
                    Profile.HardCurrency -= Price;
                }
            }
            else if ( Currency == StoreData.Currency.Soft )
            {
                Profile.SoftCurrency -= Price;
                GWalletHelper.SubtractSoftCurrency( Price, "DEBIT_SC", recommendedData.lootTable.name );
            }

            // Only item cards are equipped; a car card or any other kind only logs an error.
            Inventory.Card card = Profile.Inventory.AddCard(recommendedData.recommendation.Name);
            if ( card.IsCar )
            {
                Debug.LogError("Car cards not supported!");
            }
            else if ( card.IsItem )
            {
                Profile.Inventory.EquipItem(Profile.CurrentCar, card);

                // The objects returned by addWeapon are switched off together with all their
                // children.
                List<GameObject> newItems = CarControl.get().addWeapon(card);
                foreach ( GameObject component in newItems )
                {
                    component.SetActiveRecursively(false);
                }
            }
            else
            {
                Debug.LogError("Recommended card is neither a Car or an Item!");
            }
        }

        if ( onDone != null )
        {
            onDone.Invoke(success);
        }
    }

    /// <summary>
    /// Credits storeData.quantity in this screen's Currency, not the pack's, and logs the
    /// transaction with the prior balance. It then re-checks affordability, so a pack that still
    /// leaves the player short ends in failure without charging. Example: Price 50, balance 20,
    /// pack 40 gives 60, so the card is bought and 10 remain.
    /// </summary>
    void OnIapPurchaseComplete(StoreData storeData, bool result, System.Action<bool> onDone)
    {
        if (result)
        {
            if ( Currency == StoreData.Currency.Hard )
            {
                int oldBalance = Profile.HardCurrency;
                if ( GWallet.IsDeviceSupported() )
                {
                    // On the wallet path, the prior balance is read from GWalletHelper before the
                    // credit rather than from Profile.
                    oldBalance = GWalletHelper.GetBalance();
                    GWalletHelper.AddCurrency(storeData.quantity, "CREDIT_GC_PURCHASE", "com.example.carszombies." + storeData.name);
                }
                else
                {
                    Profile.HardCurrency += storeData.quantity;
                }

                Flurry.LogEvent("Hard_Currency_Transaction", storeData.quantity, oldBalance, storeData.name);
            }
            else if ( Currency == StoreData.Currency.Soft )
            {
                int oldBalance = Profile.SoftCurrency;
                Profile.SoftCurrency += storeData.quantity;
                GWalletHelper.AddSoftCurrency( storeData.quantity, "CREDIT_SC", storeData.name );

                Flurry.LogEvent("Soft_Currency_Transaction", storeData.quantity, oldBalance, storeData.name);
            }
        }

        if ( !Profile.CanAfford(Price, Currency) )
            result = false;

        OnPurchaseComplete(result, onDone);
    }

    /// <summary>
    /// When the prompt is accepted and the suggested pack is priced in in-game currency, its Price
    /// is deducted from the matching Profile balance and the pack is credited directly. Cash packs
    /// go to PurchaseDialog instead, whose callback continues into OnIapPurchaseComplete. In all
    /// cases with a suggestion, an analytics event records the pack price and whether the prompt
    /// was accepted.
    /// </summary>
    void OnCurrencyPrompt(bool result, System.Action<bool> onDone)
    {
        if ( result && currencySuggestion != null )
        {
            StoreData storeData = currencySuggestion.storeData;
            if ( storeData != null && storeData.currency != StoreData.Currency.Cash)
            {
                if ( storeData.currency == StoreData.Currency.Soft )
                {
                    Profile.SoftCurrency -= storeData.Price;
                }
                else if ( storeData.currency == StoreData.Currency.Hard )
                {
                    Profile.HardCurrency -= storeData.Price;
                }

                OnIapPurchaseComplete(storeData, result, onDone);
            }
            else
            {
                // On amazon builds the IAP prompt may fail when IAPs are unavailable, so the revive is reported as not done.
                PurchaseDialog.Show(currencySuggestion.storeData, (iapStoreData, purchaseResult) => { OnIapPurchaseComplete(iapStoreData, purchaseResult, onDone); } );
                if ( (AJavaTools.Properties.GetBuildType() == "amazon"))
                onDone.Invoke(false);
            }
        }
        else if ( currencySuggestion == null )
        {
            // No suggestion means nothing can be bought, so the caller is told false.
            onDone.Invoke(false);
        }
        else
        {
            // If result was false going into this method, then the player chose cancel during the dialog.
            onDone.Invoke(result);
        }

        if ( currencySuggestion != null )
        {
            StoreData storeData = currencySuggestion.storeData;

            string eventStr = "Not_Enough_Hard_Currency";
            if ( Currency == StoreData.Currency.Soft )
                eventStr = "Not_Enough_Soft_Currency";

            // Logs 1 if the prompt was accepted and 0 if it was declined.
            Flurry.LogEvent(eventStr, storeData.Price, result ? 1 : 0, storeData.name);
        }
    }

    /// <summary>
    /// Places a new card under parent at its origin with unit scale, strips its touch blockers, and
    /// fills its ItemCard with card.
    /// </summary>
    void ShowCard(BriteviaWidget parent, Inventory.Card card)
    {
        GameObject card_instance = (GameObject)Instantiate(itemCardPrefab);
        card_instance.transform.parent = parent.transform;
        card_instance.transform.localPosition = Vector3.zero;
        UpdateScale(card_instance.transform, Vector3.one);

        // Remove any touchable components from the card.
        foreach ( Transform child in card_instance.transform )
        {
            // Only direct children are checked; deeper descendants with these names stay.
            if ( child.gameObject.name == "screen_darkener"
              || child.gameObject.name == "gui_hotspot" )
            {
                Object.Destroy(child.gameObject);
            }
        }

        ItemCard itemCard = card_instance.GetComponent<ItemCard>();
        itemCard.SetCardData(card, false);
    }

    /// <summary>
    /// The enUS locale builds a sprite sized to the parent widget from ownedEmptyTexture. Other
    /// locales instantiate ownedEmptyPrefab, and if it is unset they log and show nothing.
    /// </summary>
    void ShowEmptyCard(BriteviaWidget parent)
    {
        GameObject card = null;

        if(BriteviaSettings.CurrentLocale == "enUS")
        {
            card = new GameObject("Empty Card");
            BriteviaSprite sprite = card.AddComponent<BriteviaSprite>();
            sprite.Size = parent.GetComponent<BriteviaWidget>().Size;
            sprite.Texture = ownedEmptyTexture;
        }
        else
        {
            if(ownedEmptyPrefab == null)
            {
                Debug.Log("ownedEmptyPrefab is null!");
                return;
            }
            card = Instantiate(ownedEmptyPrefab) as GameObject;
        }

        card.transform.parent = parent.transform;
        card.transform.localPosition = Vector3.zero;
        card.transform.localScale = Vector3.one;
    }


    #region Properties
    /// <summary>
    /// True once the revives used reach the threshold minus one. Example: a threshold of 3 gives
    /// the discount once 2 revives have been used.
    /// </summary>
    bool WantDiscount
    {
        get
        {
            MissionData missionData = GameManagerScript.get().levelParams.missionData;
            return MissionManagerScript.get().GetNumRevivesUsed() >= (missionData.failureDiscountThreshold-1);
        }
    }

    int Price
    {
        get
        {
            // The discount percentage is a multiplier, and the cast truncates. Example: price 25
            // at 0.5 gives 12.
            int result = recommendedData.lootTable.price;
            if ( WantDiscount )
            {
                MissionData missionData = GameManagerScript.get().levelParams.missionData;
                result = (int)(result * missionData.failureDiscountPercentage);
            }

            return result;
        }
    }

    StoreData.Currency Currency 
    { 
        get 
        {
            return recommendedData.lootTable.currency;
        }
    }
    #endregion

    #region ReloadReviveLogic
    /// <summary>
    /// With returnCars false, this returns GetOwnedItems' list, which is null when the car has no
    /// item slots.
    /// </summary>
    static List<Inventory.Card> GetOwnedCards()
    {
        List<Inventory.Card> results = new List<Inventory.Card>();

        bool returnCars = false;
        if ( returnCars )
        {
            results.Add(GetOwnedCar());
        }
        else
        {
            results = GetOwnedItems();
        }

        return results;
    }

    // Returns the current car card
    static Inventory.Card GetOwnedCar()
    {
        return Profile.Inventory.GetCarAt(Profile.CurrentCar);
    }

    // Returns the sorted list of items equipped on the current car, with empty slot cards for unequipped slots.
    static List<Inventory.Card> GetOwnedItems()
    {
        List<Inventory.Card> results = new List<Inventory.Card>();
        Inventory.Card car = Profile.Inventory.GetCarAt(Profile.CurrentCar);
        // Visits every ItemSlot value and skips the slots the current car's CarData lacks.
        ItemSlot[] slots = (ItemSlot[])System.Enum.GetValues(typeof(ItemSlot));
        foreach ( ItemSlot slot in slots )
        {
            if ( !car.GetData<CarData>().HasSlot(slot) )
                continue;

            Inventory.Card cardToAdd = Profile.Inventory.GetEquippedItem(Profile.CurrentCar, slot);
            // A slot with nothing equipped, or without ItemData, is represented by an empty-slot
            // card so that every slot appears.
            if ( cardToAdd == null || cardToAdd.GetData<ItemData>() == null )
            {
                cardToAdd = LoadoutData.CreateEmptySlotCard(slot);
            }

            results.Add(cardToAdd);
        }
    
        if ( results.Count == 0 )
        {
            return null;
        }
        else if ( results.Count == 1 )
        {
            return results;
        }

        if ( results.Count > 1 )
        {
            // Ascending sort by RarityPriority, then GearScore, then SlotPriority, using
            // subtraction as the comparison. Example: two cards with equal priority and gear
            // scores 30 and 45 put the 30 card first.
            results.Sort(delegate(Inventory.Card lhs, Inventory.Card rhs)
            {
                int lhsVal = CardRecommendation.RarityPriority(lhs);
                int rhsVal = CardRecommendation.RarityPriority(rhs);

                if ( lhsVal == rhsVal )
                {    
                    if ( lhs.GearScore == rhs.GearScore )
                    {
                        return CardRecommendation.SlotPriority(lhs) - CardRecommendation.SlotPriority(rhs);
                    }
                    else
                    {
                        return lhs.GearScore - rhs.GearScore;
                    }

                }
                else
                {
                    return lhsVal - rhsVal;
                }
            }
            );
        }

        return results;
    }
    #endregion
}
