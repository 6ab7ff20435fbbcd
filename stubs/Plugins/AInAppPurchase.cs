// Stand-in for the Android in-app purchase plugin (AInAppPurchase). It always answers unpaid: each
// purchase request is recorded in AInAppPurchase.Requests and never confirmed, and no pending
// purchase is ever found. A purchase result reaches the game only when a test itself calls the
// listener's onPurchaseStateChange ("signedData|state|productId|type|priceMicros") on
// PersistentUpdater; the confirmations the game sends back are kept in AInAppPurchase.Confirmed.
using System.Collections.Generic;

public static class AInAppPurchase
{
	public class Request
	{
		public string ProductId;
	}

	// Set by the game from the listener callbacks (onBillingSupported and the like).
	public static bool BillingSupported;
	public static bool SubscriptionSupported;
	public static string UserID;

	// True from a purchase request until the game has handled a purchase state change.
	public static bool RequestedIAP;

	// Name of the GameObject that would receive the store's answers.
	public static string ListenerObject { get; private set; }

	public static readonly List<Request> Requests = new List<Request>();
	public static readonly List<string> Confirmed = new List<string>();

	public static void Init(string listenerObject)
	{
		ListenerObject = listenerObject;
	}

	public static void RequestPurchase(string productId, string type)
	{
		Requests.Add(new Request { ProductId = productId });
		RequestedIAP = true;
	}

	// Nothing was bought, so nothing is pending.
	public static void RequestPendingPurchases()
	{
	}

	public static void ConfirmPurchase(string signedData)
	{
		Confirmed.Add(signedData);
	}
}
