/*
 * Runs the store's purchase flow without a real billing plugin. The constructor builds a bare
 * store screen with a product list and picks the HC_499 product. Each test calls OnBuy, and
 * Billing stands in for the plugin's answers. Tests then check the request list, the purchase
 * dialog, hard currency and the confirmed receipts.
 */
using UnityEngine;
using Xunit;

public class StoreTests : GameTest
{
	readonly StoreScreen store;
	readonly StoreData tokens;

	public StoreTests()
	{
		GameData.LoadDefaultData();
		new GameObject("PersistentUpdater").AddComponent<PersistentUpdater>();
		store = new GameObject("StoreScreen").AddComponent<StoreScreen>();
		store.productList = new GameObject("ProductList").AddComponent<BriteviaScrollList>();
		tokens = System.Array.Find(GameData.Products, p => p.name == "HC_499");
		// Two frames let the new components start before any test buys.
		Host.RunFrames(2);
	}

	// As the billing plugin answers: a message to the listener object the game registered.
	static void Billing(string method, string answer)
	{
		GameObject.Find(AInAppPurchase.ListenerObject).SendMessage(method, answer);
		// The two frames let the game handle the answer before the caller asserts.
		Host.RunFrames(2);
	}

	[Fact]
	public void AStorePurchaseIsOnlyRequestedUntilTheBillingResultArrives()
	{
		// The index before buying is where the new request lands, whatever earlier requests the
		// list holds.
		int requests = AInAppPurchase.Requests.Count;
		store.OnBuy(tokens);
		Host.RunFrames(30);
		Assert.Equal(requests + 1, AInAppPurchase.Requests.Count);
		Assert.Equal("com.zenmetor.carszombies.hc_499", AInAppPurchase.Requests[requests].ProductId);
		Assert.True(PurchaseDialog.IsShowing());
		Assert.Equal(0, Profile.HardCurrency);

		// This receipt carries the same product id that was requested.
		string receipt = "receipt-1|PURCHASED|com.zenmetor.carszombies.hc_499|inapp|4990000";
		Billing("onPurchaseStateChange", receipt);
		Assert.Equal(100, Profile.HardCurrency);
		Assert.False(PurchaseDialog.IsShowing());
		Assert.Contains("receipt-1", AInAppPurchase.Confirmed);

		// The same receipt delivered again is not granted twice.
		Billing("onPurchaseStateChange", receipt);
		Assert.Equal(100, Profile.HardCurrency);
	}

	[Fact]
	public void ACancelledPurchaseGrantsNothingAndFreesTheStore()
	{
		store.OnBuy(tokens);
		Host.RunFrames(2);
		Billing("onRequestPurchaseResponse", "RESULT_USER_CANCELED");
		Assert.Equal(0, Profile.HardCurrency);
		Assert.False(PurchaseDialog.IsShowing());

		// After the cancel, a second OnBuy has to send a fresh request.
		int requests = AInAppPurchase.Requests.Count;
		store.OnBuy(tokens);
		Host.RunFrames(2);
		Assert.Equal(requests + 1, AInAppPurchase.Requests.Count);
	}

	[Fact]
	public void OfferWallPointsArriveOnlyThroughTheGamesCallback()
	{
		store.OnBuy(System.Array.Find(GameData.Products, p => p.name == "TapJoy_Free"));
		Host.RunFrames(30);
		Assert.Equal(0, Profile.HardCurrency);

		// As the offer wall answers: points sent to the screen manager, which the wallet can't take here.
		new GameObject("ScreenManager").AddComponent<ScreenManager_V2>().gameObject.SendMessage("onTapjoyPointsReceived", "25");
		Assert.Equal(25, Profile.HardCurrency);
	}
}
