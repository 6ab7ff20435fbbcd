/*
 * Runs one in-app purchase at a time behind a spinning wait dialog. Show stores the item and
 * callback in static fields; on most builds it instantiates the dialog, whose Start sends the
 * purchase request and arms a 60-second timeout, while on one build type it sends the request
 * directly with no dialog. The static success, cancel, failure and timeout handlers set
 * wantDestroy, report through onComplete and may open follow-up dialogs; Update removes the
 * spinner once wantDestroy is set.
 */
using System;
using System.Collections;
using UnityEngine;

public class PurchaseDialog : Dialog
{
	public const string PrefabPath = "GUI/GUI_PurchaseDialog";

	public const float SpinRate = -4f;

	public BriteviaSprite thinker;

	/// <summary>
	/// Static so the static result handlers below can reach them whether or not a dialog instance
	/// exists.
	/// </summary>
	private static Action<StoreData, bool> onComplete;

	private static StoreData storeItem;

	private static bool startedPurchase;

	private static bool wantDestroy;

	private static PurchaseDialog Instance = null;

	public static bool IsShowing()
	{
		return Instance != null;
	}

	public static bool Show(StoreData item, Action<StoreData, bool> onComplete)
	{
		PurchaseDialog.onComplete = onComplete;
		storeItem = item;
		wantDestroy = false;
		// Returns false while a dialog exists; Instance is set in Awake and cleared in OnDestroy.
		if (Instance != null)
		{
			Debug.LogWarning("Update dialog instance already exists!");
			return false;
		}
		if (AJavaTools.Properties.GetBuildType() != "amazon")
		{
			GameObject gameObject = Resources.Load("GUI/GUI_PurchaseDialog") as GameObject;
			if (gameObject == null)
			{
				Debug.LogError("Unable to locate update dialog prefab!");
				return false;
			}
			UnityEngine.Object.Instantiate(gameObject);
		}
		else if (storeItem.productName.Contains("com.zenmetor.carszombies"))
		{
			AInAppPurchase.RequestPurchase(storeItem.productName.ToLower(), "subscription");
		}
		else
		{
			AInAppPurchase.RequestPurchase("com.zenmetor.carszombies." + storeItem.productName.ToLower(), string.Empty);
		}
		return true;
	}

	private static void ShowFailDialog()
	{
		GameObject prefab = Resources.Load("GUI/GUI_IAPInternetFailDialog") as GameObject;
		Dialog.Show(prefab, OnFailDialogOK);
	}

	private static void ShowTimeoutDialog()
	{
		GameObject prefab = Resources.Load("GUI/GUI_IAPInternetTimeoutDialog") as GameObject;
		Dialog.Show(prefab, null, null, null, true);
	}

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		thinker.Visible = true;
		// Names already carrying the full package prefix are requested as a subscription; others
		// get the prefix prepended and an empty type, both lower-cased.
		if (storeItem.productName.Contains("com.zenmetor.carszombies"))
		{
			AInAppPurchase.RequestPurchase(storeItem.productName.ToLower(), "subscription");
		}
		else
		{
			AInAppPurchase.RequestPurchase("com.zenmetor.carszombies." + storeItem.productName.ToLower(), string.Empty);
		}
		// Unity stops the coroutine if the dialog is destroyed first, so the timeout fires only
		// while the purchase is still pending.
		StartCoroutine(LoadingTimeout());
		startedPurchase = true;
	}

	private IEnumerator LoadingTimeout()
	{
		Debug.Log("count timing 2 ");
		yield return new WaitForSeconds(60f);
		Debug.Log("count timing 3");
		wantDestroy = true;
		OnIapTimedOut();
	}

	private void OnDestroy()
	{
		Instance = null;
		storeItem = null;
	}

	public static void OnIapSuccess(StoreData item, string productID = null)
	{
		Debug.Log("PurchaseDialog::OnIapSuccess " + productID);
		wantDestroy = true;
		if (item != null)
		{
			Flurry.LogEvent("IAP_Completed", item.Price, 0, "CARSZOMBIES_" + item.productName);
		}
		// With a callback registered, crediting is left to it and nothing is awarded or shown
		// here.
		if (onComplete != null)
		{
			onComplete(item, true);
			return;
		}
		if (item != null)
		{
			Debug.Log("Awarding asynchronous transaction " + item.productName);
			// A bolts pack of 500 adds 500 both through the wallet helper and to
			// Profile.SoftCurrency.
			if (item.productName.Contains("SCDIRECT"))
			{
				GWalletHelper.AddSoftCurrency(item.quantity, "CREDIT_SC", "com.zenmetor.carszombies." + item.productName);
				Profile.SoftCurrency += item.quantity;
			}
			else if (GWallet.IsDeviceSupported())
			{
				GWalletHelper.AddCurrency(item.quantity, "CREDIT_GC_PURCHASE", "com.zenmetor.carszombies." + item.productName);
			}
			else
			{
				Profile.HardCurrency += item.quantity;
			}
		}
		// On the build type that skips the dialog in Show, no success popup is shown.
		if (!(AJavaTools.Properties.GetBuildType() != "amazon"))
		{
			return;
		}
		GameObject gameObject = null;
		if (item == null)
		{
			// A null item is treated as a subscription and gets the subscription success popup.
			gameObject = UnityEngine.Object.Instantiate(Resources.Load("GUI/GUI_IAPSuccessSub") as GameObject) as GameObject;
		}
		else if (item.productName.Contains("SCDIRECT"))
		{
			gameObject = UnityEngine.Object.Instantiate(Resources.Load("GUI/GUI_IAPSuccessBolts") as GameObject) as GameObject;
			BriteviaText component = GenUtil.findChild(gameObject, "prompt_text").GetComponent<BriteviaText>();
			component.Localize = false;
			component.Text = string.Format(BriteviaCore.FindString("Android_TransactionSuccessBolts"), item.quantity);
		}
		else
		{
			gameObject = UnityEngine.Object.Instantiate(Resources.Load("GUI/GUI_IAPSuccessGC") as GameObject) as GameObject;
			BriteviaText component2 = GenUtil.findChild(gameObject, "prompt_text").GetComponent<BriteviaText>();
			component2.Localize = false;
			component2.Text = string.Format(BriteviaCore.FindString("Android_TransactionSuccessGC"), item.quantity);
		}
		Dialog.Show(gameObject, null, null, null, false);
	}

	public static void OnIapCancelled(StoreData item)
	{
		wantDestroy = true;
		if (item == null)
		{
			Flurry.LogEvent("IAP_Purchase_Cancelled");
		}
		else
		{
			Flurry.LogEvent("IAP_Purchase_Cancelled", item.Price, 0, item.name);
		}
		if (onComplete != null)
		{
			onComplete(item, false);
		}
	}

	public static void OnIapFailed(StoreData item)
	{
		wantDestroy = true;
		if (item == null)
		{
			Flurry.LogEvent("IAP_Purchase_Failed");
		}
		else
		{
			Flurry.LogEvent("IAP_Purchase_Failed", item.Price, 0, item.name);
		}
		// Failure reaches onComplete only after the player dismisses the fail dialog, through
		// OnFailDialogOK.
		ShowFailDialog();
	}

	private static void OnFailDialogOK()
	{
		if (onComplete != null)
		{
			onComplete(storeItem, false);
		}
		wantDestroy = true;
	}

	private static void OnIapTimedOut()
	{
		wantDestroy = true;
		Flurry.LogEvent("IAP_Purchase_TimedOut");
		if (onComplete != null)
		{
			// The timeout reports a null item, unlike cancel and failure.
			onComplete(null, false);
		}
		ShowTimeoutDialog();
	}

	protected override void Update()
	{
		if (thinker.Visible)
		{
			Vector3 localEulerAngles = thinker.transform.localEulerAngles;
			localEulerAngles.z += -4f;
			thinker.transform.localEulerAngles = localEulerAngles;
			// Destruction is checked only while the spinner is visible, and never on the build
			// type that skips the dialog.
			if (wantDestroy && AJavaTools.Properties.GetBuildType() != "amazon")
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
	}
}
