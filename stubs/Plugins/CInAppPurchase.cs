// Stand-in for the iOS in-app purchase plugin, a StoreKit binding (CInAppPurchase, its delegate
// base class ICInAppPurchaseDelegate, products, transactions and the IAPListenerScript component
// that receives the native answers). It always answers unpaid: there are no transactions to sync,
// and product-data requests are never answered, since no store can be reached.
using UnityEngine;

public abstract class ICInAppPurchaseDelegate
{
	public enum BuyProductState
	{
		Success,
		Cancelled,
		Failed
	}

	public enum SyncTransactionsState
	{
		Success,
		Failed
	}

	public enum RequestProductDataState
	{
		Success
	}

	public abstract void BuyProductComplete(BuyProductState state, ICInAppPurchaseTransaction transaction);
	public abstract void SyncTransactionsComplete(SyncTransactionsState state, ICInAppPurchaseTransaction[] transactions);
	public abstract void RequestProductDataComplete(RequestProductDataState state, ICInAppPurchaseProduct[] validProducts);
}

public class ICInAppPurchaseProduct
{
	private readonly string m_productId;
	private readonly string m_price;

	public ICInAppPurchaseProduct(string productId, string price)
	{
		m_productId = productId;
		m_price = price;
	}

	public string GetProductIdentifier() { return m_productId; }
	public string GetPriceAsString() { return m_price; }
}

public class ICInAppPurchaseTransaction
{
	private readonly string m_productId;

	public ICInAppPurchaseTransaction(string productId)
	{
		m_productId = productId;
	}

	public string GetProductIdentifier() { return m_productId; }
}

// The GameObject named at Init carries this to receive the store's answers; none come here.
public class IAPListenerScript : MonoBehaviour
{
}

public static class CInAppPurchase
{
	public static void Init(ICInAppPurchaseDelegate purchaseDelegate, string listenerObject, string callbackObject)
	{
	}

	public static bool IsTransactionActive()
	{
		return false;
	}

	// Never reached: with no active transaction there is nothing to sync.
	public static void SyncTransactions()
	{
	}

	public static void RequestProductData(string[] productIds, int timeoutMs)
	{
	}
}
