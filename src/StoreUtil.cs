/*
 * Store helpers: CanUseIap requires network reachability and loaded game data;
 * GetCurrencySuggestion works out how much currency the player lacks and which pack to offer;
 * DialogOptions_NotEnoughTokens turns that into dialog text and buttons; GetCurrencyString maps a
 * currency or category to its localized plural name.
 */
using UnityEngine;

public static class StoreUtil
{
	public class CurrencySuggestion
	{
		/// <summary>
		/// The pack to offer, or null when no eligible product was found.
		/// </summary>
		public StoreData storeData;

		/// <summary>
		/// Price minus current balance; zero or negative when the player already has enough.
		/// </summary>
		public int difference;
	}

	public enum Transaction
	{
		Gain_HC,
		Spend_HC,
		Gain_SC,
		Spend_SC
	}

	public enum PurchaseResult
	{
		Purchased,
		Waiting_On_Dialog,
		Waiting_For_Tapjoy,
		Bail_Out
	}

	public static bool CanUseIap
	{
		get
		{
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				return false;
			}
			if (!GameData.HasCurrentData)
			{
				return false;
			}
			return true;
		}
	}

	public static CurrencySuggestion GetCurrencySuggestion(StoreData.Currency currency, int price)
	{
		// Hard currency is bought with real money, so no suggestion is made while IAP is
		// unavailable; soft currency is still suggested.
		if (currency == StoreData.Currency.Hard && !CanUseIap)
		{
			return null;
		}
		int difference;
		switch (currency)
		{
		case StoreData.Currency.Hard:
			difference = price - Profile.HardCurrency;
			break;
		case StoreData.Currency.Soft:
			difference = price - Profile.SoftCurrency;
			break;
		default:
			Debug.LogWarning("Attempting to get a currency suggestion for an unsupported type (" + currency.ToString());
			return null;
		}
		StoreData bestProduct = null;
		int? bestQuantity = null;
		StoreData[] products = GameData.Products;
		foreach (StoreData product in products)
		{
			if (product.hidden)
			{
				continue;
			}
			if (currency == StoreData.Currency.Hard && product.category != StoreData.Category.Hard_Currency)
			{
				continue;
			}
			if (currency == StoreData.Currency.Soft && product.category != StoreData.Category.Soft_Currency)
			{
				continue;
			}
			// Soft currency packs priced in Cash are skipped, leaving those priced in another
			// currency.
			if (currency == StoreData.Currency.Soft && product.category == StoreData.Category.Soft_Currency && product.currency == StoreData.Currency.Cash)
			{
				continue;
			}
			// The first eligible product seeds the choice; later ones replace it only if they
			// cover the difference and are smaller. With difference 30 and packs 100, 50, 20 in
			// that order, 100 seeds, 50 replaces it, 20 falls short, so 50 is offered.
			if (!bestQuantity.HasValue)
			{
				bestQuantity = product.quantity;
				bestProduct = product;
			}
			else if (product.quantity >= difference && product.quantity < bestQuantity)
			{
				bestQuantity = product.quantity;
				bestProduct = product;
			}
		}
		// A suggestion is returned even when storeData is null.
		CurrencySuggestion currencySuggestion = new CurrencySuggestion();
		currencySuggestion.difference = difference;
		currencySuggestion.storeData = bestProduct;
		return currencySuggestion;
	}

	public static Dialog.Options DialogOptions_NotEnoughTokens(string itemName, CurrencySuggestion suggestion)
	{
		string currencyName = string.Empty;
		if (suggestion != null && suggestion.storeData != null)
		{
			if (suggestion.storeData.category == StoreData.Category.Hard_Currency)
			{
				currencyName = BriteviaCore.FindString("StoreScreen_tokens");
			}
			else if (suggestion.storeData.category == StoreData.Category.Soft_Currency)
			{
				currencyName = BriteviaCore.FindString("StoreScreen_bolts");
			}
		}
		Dialog.Options options = new Dialog.Options();
		options.title = string.Format(BriteviaCore.FindString("StoreScreen_notEnough"), currencyName);
		// No recognized currency (no suggestion, no product, or another category) gives a plain
		// cannot-purchase message with OK only.
		if (string.IsNullOrEmpty(currencyName))
		{
			options.body = string.Format(BriteviaCore.FindString("StoreScreen_cannotPurchase"), itemName);
			options.ShowOk();
		}
		else if (suggestion != null && suggestion.storeData != null && CanUseIap)
		{
			string productName = BriteviaCore.FindString(suggestion.storeData.itemName, suggestion.storeData.itemNameLocalized);
			// "<N>" markers in the product name become spaces so it reads on one line.
			string productNameSingleLine = productName.Replace("<N>", " ");
			options.body = string.Format(BriteviaCore.FindString("StoreScreen_needMoreBuy"), suggestion.difference, currencyName, itemName, productNameSingleLine);
			options.ShowYesNo();
		}
		else
		{
			options.body = string.Format(BriteviaCore.FindString("StoreScreen_dontHaveEnoughCurrency"), currencyName, itemName);
			options.ShowOk();
		}
		return options;
	}

	public static string GetCurrencyString(StoreData.Category category)
	{
		return GetCurrencyString(category, true);
	}

	public static string GetCurrencyString(StoreData.Category category, bool usePlural)
	{
		switch (category)
		{
		case StoreData.Category.Hard_Currency:
			return GetCurrencyString(StoreData.Currency.Hard, usePlural);
		case StoreData.Category.Soft_Currency:
			return GetCurrencyString(StoreData.Currency.Soft, usePlural);
		default:
			return string.Empty;
		}
	}

	public static string GetCurrencyString(StoreData.Currency currency)
	{
		return GetCurrencyString(currency, true);
	}

	public static string GetCurrencyString(StoreData.Currency currency, bool usePlural)
	{
		// With usePlural false every currency yields an empty string, as does any currency besides
		// Soft and Hard.
		if (usePlural)
		{
			switch (currency)
			{
			case StoreData.Currency.Soft:
				return BriteviaCore.FindString("StoreScreen_bolts");
			case StoreData.Currency.Hard:
				return BriteviaCore.FindString("StoreScreen_tokens");
			}
		}
		return string.Empty;
	}
}
