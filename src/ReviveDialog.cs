/*
 * A popup that offers two revive purchases defined in generic game data. Show instantiates the
 * prefab and stores the purchase and cancel callbacks, and Start fills each option row. The option
 * buttons call OnBuy, which either succeeds, invokes onPurchase and destroys the popup, or opens a
 * not-enough-currency prompt leading to PurchaseDialog and OnIapDone. OnIapDone only credits hard
 * currency, so the player must press the option again to buy. Cancel or the Escape key calls
 * onCancel and destroys the popup.
 */
using UnityEngine;

public class ReviveDialog : MonoBehaviour 
{    
    /// <summary>
    /// Widgets for one purchase row; serializable so they can be assigned in the inspector.
    /// </summary>
    [System.Serializable] public class PurchaseOption
    {
        public BriteviaText name    = null;
        public BriteviaText price   = null;
        public BriteviaSprite icon  = null;

        public BriteviaButton buyButton = null;
    }

    public PurchaseOption[] option  = null;
    
    public BriteviaButton       cancelButton    = null;
    public BriteviaText         cancelText      = null;

    public GameObject       dialogPrefab    = null;
    public BriteviaWidget       dialogAnchor    = null;

    System.Action<StoreData, bool>  onPurchase  = null;
    OnCancelDelegate                onCancel    = null;    

    /// <summary>
    /// Index i holds the StoreData shown in option row i.
    /// </summary>
    StoreData[]                     optionData = null;
    /// <summary>
    /// Set by OnBuy and read by OnCurrencyPrompt.
    /// </summary>
    StoreData                       suggestedPurchase = null;

    public static ReviveDialog Show(GameObject revivePrefab, System.Action<StoreData, bool> onPurchase, OnCancelDelegate onCancel)
    {
        GameObject newDialog = Instantiate(revivePrefab) as GameObject;
        ReviveDialog rDialog = newDialog.GetComponent<ReviveDialog>();

        // The callbacks are stored right after instantiation, before Start or any button can use
        // them.
        rDialog.onPurchase = onPurchase;
        rDialog.onCancel = onCancel;

        return rDialog;
    }

    void Start()
    {
        optionData = new StoreData[option.Length];
        // Entry 0 is the low option and entry 1 the high option, matching OnBuyOption1 and
        // OnBuyOption2.
        optionData[0] = GameData.GenericGameData.LoseReviveOption_Low;
        optionData[1] = GameData.GenericGameData.LoseReviveOption_High;

        for ( int i = 0; i != option.Length; i++ )
        {
            option[i].name.SetLocText(optionData[i].itemName, optionData[i].itemNameLocalized);
            option[i].price.Text    = optionData[i].Price.ToString();
            option[i].icon.Texture  = (Texture2D)optionData[i].iconTexture;
        }
    }

    void OnBuy(StoreData item)
    {
        if ( !Profile.CanAfford(item) )
        {
            // The suggestion is always requested in hard currency, whatever the item's own
            // currency.
            StoreUtil.CurrencySuggestion cs = StoreUtil.GetCurrencySuggestion(StoreData.Currency.Hard, item.Price);
            suggestedPurchase = cs != null ? cs.storeData : null;

            GameObject dialogInstance = Dialog.Show(dialogPrefab, StoreUtil.DialogOptions_NotEnoughTokens( BriteviaCore.FindString(item.itemName, item.itemNameLocalized), cs), OnCurrencyPrompt);
            if ( dialogAnchor )
            {
                dialogInstance.transform.parent = dialogAnchor.transform;
                dialogInstance.transform.localPosition = Vector3.zero;
            }
            else
            {
                // Without an anchor, the prompt keeps its position but gets a z value 100 units
                // below this popup's.
                Vector3 pos = dialogInstance.transform.position;
                pos.z = this.transform.position.z - 100.0f;
                dialogInstance.transform.position = pos;
            }
        }
        else
        {
            OnPurchaseDone(item, true);
        }
    }

    /// <summary>
    /// A failure does nothing, so the popup stays open.
    /// </summary>
    void OnPurchaseDone(StoreData item, bool success)
    {
        if ( success )
        {            
            GUIAudio.PlayEvent(GameData.storeLayout.purchaseAudioEvent);
            onPurchase.Invoke(item, true);
            Destroy(this.gameObject);
        }
    }

    void OnCurrencyPrompt(bool result)
    {
        if ( result && suggestedPurchase != null )
        {
            PurchaseDialog.Show(suggestedPurchase, OnIapDone);
        }

        if ( suggestedPurchase != null )
            Flurry.LogEvent("Not_Enough_Hard_Currency", suggestedPurchase.Price, result ? 1 : 0, suggestedPurchase.name);
    }

    /// <summary>
    /// Credits the bought amount only; the revive itself is not bought here.
    /// </summary>
    void OnIapDone(StoreData item, bool success)
    {
        if ( success )
        {
            if ( GWallet.IsDeviceSupported() )
            {
                GWalletHelper.AddCurrency(item.quantity, "CREDIT_GC_PURCHASE", "com.example.carszombies." + item.itemName);
            }
            else
            {
                Profile.HardCurrency += item.quantity;
            }
        }
    }

    public void OnCancel()
    {
        onCancel.Invoke();
        Destroy(this.gameObject);
    }

    public void OnBuyOption1()
    {
        OnBuy(optionData[0]);        
    }

    public void OnBuyOption2()
    {
        OnBuy(optionData[1]);        
    }

    /// <summary>
    /// Polled every frame; GetKeyUp fires once per Escape release.
    /// </summary>
    public void Update()
    {
        if ( Input.GetKeyUp(KeyCode.Escape) )
        {
            OnCancel();
        }
    }
   
    // Custom typedef of the function prototype needed to handle the dynamic state of the cancel button.
    public delegate void OnCancelDelegate();
}
