// Stand-in for the wallet / subscription SDK of the "GGN" network (GWallet, GWalletHelper). The
// device is never supported (IsDeviceSupported() is false), so the game keeps its own currency;
// balances and the subscription still live in memory here for whoever calls them, there are no
// subscription recommendations, and what the wallet is asked to show or hide is added to
// GWalletHelper.Calls ("shown ...", "opened ...", "closed ...").
using System.Collections.Generic;
using UnityEngine;

public static class GWallet
{
	public static string SubscriptionPriceMicros { get; private set; }
	public static string SubscriptionUserId { get; private set; }

	public static bool IsDeviceSupported()
	{
		return false;
	}

	public static bool IsSubscriber()
	{
		return SubscriptionPriceMicros != null;
	}

	public static void Subscribe(string priceMicros, string userId)
	{
		SubscriptionPriceMicros = priceMicros;
		SubscriptionUserId = userId;
	}
}

// Added to the persistent object by name (AddComponent("GWalletHelper")) to run the wallet.
public class GWalletHelper : MonoBehaviour
{
	public class Sale
	{
		public string m_popupText;
	}

	public class SubscriptionRecommendation
	{
		public string m_planName;
		public string m_storeSkuCode;
		public Sale m_sale;
	}

	public static SubscriptionRecommendation[] subscription_recommendations = new SubscriptionRecommendation[0];

	public static readonly List<string> Calls = new List<string>();

	private static int s_balance;
	private static int s_softBalance;

	public static int SoftBalance { get { return s_softBalance; } }

	public static int GetBalance() { return s_balance; }
	public static void AddCurrency(int amount, string type, string description) { s_balance += amount; }
	public static void SubtractCurrency(int amount, string type, string description) { s_balance -= amount; }
	public static void AddSoftCurrency(int amount, string type, string description) { s_softBalance += amount; }
	public static void SubtractSoftCurrency(int amount, string type, string description) { s_softBalance -= amount; }

	public static bool IsSubscriptionRecommendationAvailable()
	{
		return subscription_recommendations.Length > 0;
	}

	public static void SetupPrestitial(string name, string prizesName, string bronze, string silver, string gold, string platinum)
	{
		Calls.Add("setup prestitial " + name);
	}

	public static void SetupGGN(string name, string badgeTexture, string extra)
	{
		Calls.Add("setup GGN " + name);
	}

	public static void SetupGGNButton(int x, int y, int offsetX, int offsetY, int width, int height, int gravity)
	{
		Calls.Add("setup GGN button");
	}

	public static void SetupGGNBadge(int width, int height, int x, int y, int offsetX, int offsetY, int gravity)
	{
		Calls.Add("setup GGN badge");
	}

	public static void ShowAd(string placement, int x, int y, int height) { Calls.Add("shown ad " + placement); }
	public static void HideAd() { Calls.Add("closed ad"); }
	public static void ShowNotification(string placement) { Calls.Add("shown notification " + placement); }
	public static void ShowGGN() { Calls.Add("shown GGN"); }
	public static void HideGGN() { Calls.Add("closed GGN"); }
	public static void GoVIP() { Calls.Add("opened VIP"); }
	public static void LaunchGGNBenefits() { Calls.Add("opened GGN benefits"); }
}
