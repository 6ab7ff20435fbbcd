/*
 * Keeps a single game object alive across scene loads. It initialises the wallet, analytics, ad
 * and in-app purchase plugins and holds their callback methods, which take only strings. A second
 * instance destroys itself in Awake, and OnDestroy frees the static slot only when the registered
 * instance goes. Analytics sessions end on quit and on pause and restart on resume. A purchase
 * update arrives as one pipe-separated string. It is matched to a currency product, sent to the
 * purchase dialog and analytics, remembered by its signed data so a repeat is ignored, and
 * confirmed back to the billing plugin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;

public class PersistentUpdater : MonoBehaviour {

    /// <summary>
    /// Signed-data strings of purchase updates already handled. The list is checked and appended
    /// under a lock on itself and is never cleared here, so it only grows while the object lives.
    /// </summary>
    private List<string> processedIDs = new List<string>();

    private static PersistentUpdater instance = null;

    void Awake()
    {
        // Only the first instance survives; later copies destroy their own game object before
        // doing any plugin setup.
        if (instance != null) {
            Destroy(gameObject);
            return;
        }
        else {
            instance = this;
        }
		DontDestroyOnLoad(gameObject);
		if (BuildConfig.EnableDebug)
			DebugMenuScript.Get();

		// Setup gwallet prestitial.
		GWalletHelper.SetupPrestitial("prestitial", "prestitial_prizes", "vipbronze", "vipsilver", "vipgold", "vipplat");

		// Setup GWallet GGN button.
		GWalletHelper.SetupGGN("ggn", "redcircle", string.Empty);
		// The button goes at a tenth of the screen width and a sixth of its height, so 1280x720
		// gives 128 and 120.
		GWalletHelper.SetupGGNButton(Screen.width / 10, Screen.height / 6, 53, 0, 100, 50/* button size*/,
									 0/* gravity up */);
		GWalletHelper.SetupGGNBadge(50, 50/* badge size */, 53, 0, -25, -25/* badge pos offsets */,
											0/* gravity down */);
		// Start gwallet process.
		gameObject.AddComponent("GWalletHelper");
		
		AStats.Init();
		AStats.MobileAppTracking.Init();

		AStats.Flurry.StartSession();
		AJavaTools.Util.LogEventOBB();
		AJavaTools.Util.LogEventDataRestored();

		// Hands the billing plugin this object's name; the string-only handlers below are the ones
		// it addresses.
		AInAppPurchase.Init(gameObject.name);

		// Init Playhaven plugin if allowed.
		if (Profile.AllowPlayHaven) {
			PlayHavenInterface.Init(GeneralConfig.PlayHavenToken, GeneralConfig.PlayHavenSecret);
		}

		Debug.Log("In PersistentUpdater::Awake()");
		DontDestroyOnLoad(this);
    }

    /// <summary>
    /// PlayHaven is torn down under the same flag that guarded its setup in Awake.
    /// </summary>
    private void OnApplicationQuit() {
        Debug.Log("In PersistentUpdater::OnApplicationQuit");
		// Destroy PlayHaven plugin.
		if (Profile.AllowPlayHaven) {
			PlayHavenInterface.Destroy();
		}
		
		AStats.Flurry.EndSession();
    }

    private void OnDestroy()
    {
        // Only the registered instance clears the slot, so a duplicate destroyed in Awake leaves
        // the live instance registered.
        if (instance == this) {
            instance = null;
        }
    }

	public void OnPlayHavenContentDidDismiss(string placement) {}
	public void OnPlayHavenRequestFailedWithError(string placement, string error) {}

    private void OnApplicationPause(bool pause) {
        Debug.Log("In PersistentUpdater::OnApplicationPause " + pause);
        // Handle tracking app sessions manually, since we need to do it at specific times.
        // http://developer.android.com/guide/appendix/faq/commontasks.html#tracksessions
        if (pause)
            AStats.Flurry.EndSession();
        else
            AStats.Flurry.StartSession();
    }

	/// <summary>
	/// Only a dismissed prestitial shows the GGN button, and not while onboarding is active; other
	/// dismissals just log.
	/// </summary>
	private void onGWalletDisplayDismissed(bool prestitial) {
		Debug.Log("onGWalletDisplayDismissed( " + prestitial + " )");
		if (prestitial)
		{
			// Show GWallet GGN button in case any messages for the user are waiting.
			if (!OnboardingData.Active) 
				GWalletHelper.ShowGGN();
		}
	}
	
	/// <summary>
	/// Refreshes whichever store screen and front-end bar exist right now; either one may be absent
	/// and is then skipped.
	/// </summary>
	private void onGWalletSubscriptionRecommendationsChanged() {
		Debug.Log("onGWalletSubscriptionRecommendationsChanged()");
		var store = FindObjectOfType(typeof(StoreScreen)) as StoreScreen;
		if (store != null)
			store.UpdateList();

		var fe = FindObjectOfType(typeof(FrontEndBars_V2)) as FrontEndBars_V2;
		if (fe != null)
			fe.UpdateGoVIPButton();
	}

	private void onBillingSupported(string supported) {
		// bool.Parse accepts only true or false in any letter case, with surrounding whitespace
		// allowed. Any other string throws before the log line runs.
		AInAppPurchase.BillingSupported = bool.Parse(supported);
		Debug.Log("Unity: onBillingSupported: " + supported);
	}

	private void onSubscriptionSupported(string supported) {
		AInAppPurchase.SubscriptionSupported = bool.Parse(supported);
		Debug.Log("Unity: onSubscriptionSupported: " + supported);
	}

	void onGetUserIdResponse(string userID)
	{
		AInAppPurchase.UserID = userID;
		Debug.Log("Unity: onGetUserIdResponse: " + userID);
	}

	/// <summary>
	/// Expects at least five fields in this order: signed data, state, product id, type and price,
	/// as in "sig|PURCHASED|id|subscription|4990000". Fewer fields throw at the indexing below.
	/// </summary>
	void onPurchaseStateChange(string response)
	{
		// Holding the lock from the duplicate check through the add stops two concurrent updates
		// with the same signed data from both being processed.
		lock (this.processedIDs) {
			Debug.Log("Unity: onPurchaseStateChange: " + response);

			string[] separators = new string[] {"|"};
			// StringSplitOptions.None keeps empty fields, so positions stay fixed: "s||id|t|p"
			// still puts the product id at index 2.
			string[] results = response.Split(separators, System.StringSplitOptions.None);

			string signedData = results[0];
			string purchaseState = results[1];
			string productId = results[2];
			string type = results[3];
			string price_micros = results[4];

			// A repeat returns at once, which also skips the RequestedIAP reset and the
			// ConfirmPurchase call at the end.
			if (processedIDs.Contains(signedData)) {
				return;
			} else {
				StoreData prod = null;
				foreach (StoreData storeProduct in GameData.Products) {
					// Only hard and soft currency products can match. The store id is the fixed
					// package prefix plus productName, compared ignoring case, and the first match
					// wins.
					if (storeProduct.category == StoreData.Category.Hard_Currency || storeProduct.category == StoreData.Category.Soft_Currency) {
						string productIdGoogle = "com.zenmetor.carszombies." + storeProduct.productName;
						if (string.Equals(productId, productIdGoogle, System.StringComparison.CurrentCultureIgnoreCase)) {
							prod = storeProduct;
							break;
						}
					}
				}
				// An unknown id leaves prod null; processing continues and the dialog receives
				// null.
				if (prod == null) {
					Debug.Log("uh-oh..unknown productId " + productId);
				}
				// States are compared case-sensitively. A state matching none of the branches is
				// still recorded and confirmed below.
				if (purchaseState.Equals("PURCHASED") || purchaseState.Equals("SUCCESSFUL")) {
					AStats.MobileAppTracking.TrackAction("iap_purchased");

					// Handle successful purchase with validated product data.
					PurchaseDialog.OnIapSuccess(prod);

					// Flurry IAP events
					AStats.Flurry.LogEvent("IAP_PURCHASED",
						"product",  productId,
						"device",   AJavaTools.DeviceInfo.IsTablet() ? "tablet" : "phone"
					);

					// If the user didn't request an IAP, then it's a recovery from Market.
					if (!AInAppPurchase.RequestedIAP)
						AStats.Flurry.LogEvent("IAP_RECOVERED",
							"product",  productId,
							"device",   AJavaTools.DeviceInfo.IsTablet() ? "tablet" : "phone"
						);

					// PlayHaven resolve.
					AAds.PlayHaven.ReportResolution("buy");

					// Check to see if this was a subscription purchase.
					if (type.ToLower().Equals("subscription")) {
						// Check with GWallet.
						GWallet.Subscribe(price_micros, AInAppPurchase.UserID);
						AStats.Flurry.LogEvent("SUBSCRIPTION_PURCHASED", productId);

						// Any product id containing "gold", in any case, also completes the Tapjoy
						// action.
						if (productId.ToLower().Contains("gold"))
							AAds.Tapjoy.ActionComplete(AJavaTools.Properties.GetTapjoyPPASubscription());
					}
					else {
						Debug.Log("TODO HANDLE PURCHASED: " + productId + ": " + type);
					}
				}
				else if (purchaseState.Equals("CANCELED")) {
					// PlayHaven resolve.
					AAds.PlayHaven.ReportResolution("error");

					// Handle the case where the user purchased an item and then refunded it through the Market
					// order management.
					Debug.Log("HANDLE CANCELED BY GOOGLE: " + productId + ": " + type);
					PurchaseDialog.OnIapFailed(prod);
				}
				else if (purchaseState.Equals("FAILED")) {
					// PlayHaven resolve.
					AAds.PlayHaven.ReportResolution("error");
				}
			}
			// Runs for every non-repeat update, including unrecognised states. After it, an update
			// arriving without a fresh request is logged as IAP_RECOVERED.
			AInAppPurchase.RequestedIAP = false;
			// A null or literal "null" signed data is not remembered, so such updates are never
			// deduplicated, though they are still confirmed.
			if (signedData != null && !signedData.Equals("null")) {
				processedIDs.Add(signedData);
			}
			AInAppPurchase.ConfirmPurchase(signedData);
		}
	}

	/// <summary>
	/// RESULT_OK takes no action here. Any response other than RESULT_OK or RESULT_USER_CANCELED
	/// counts as failure, and both non-OK paths pass a null product to the dialog.
	/// </summary>
	void onRequestPurchaseResponse(string response)
	{
		Debug.Log("onRequestPurchaseResponse: " + response);
		if (response.Equals("RESULT_OK")) {
		} else if (response.Equals("RESULT_USER_CANCELED")) {
			// PlayHaven resolve.
			AAds.PlayHaven.ReportResolution("cancel");

			// The user canceled the purchase
			Debug.Log("HANDLE REQUEST CANCELED BY USER");
			PurchaseDialog.OnIapCancelled(null);
		} else {
			// PlayHaven resolve.
			AAds.PlayHaven.ReportResolution("error");

			// The purchase failed
			Debug.Log("HANDLE REQUEST ERRORED OUT");
			PurchaseDialog.OnIapFailed(null);
		}
	}

	void onRestoreTransactionsResponse(string response)
	{
		Debug.Log("onRestoreTransactionsResponse: " + response);
		if (response.Equals("RESULT_OK") || response.Equals("SUCCESSFUL")) {
			Debug.Log("TODO HANDLE RESTORE TRANSACTIONS SUCCESSFUL");
		}
		else {
			Debug.Log("TODO HANDLE RESTORE TRANSACTIONS FAILED");
		}
	}
}
