/*
 * Receives the store's purchase, restore-sync and product-price results and finds each product's
 * StoreData by its product identifier. Purchase and sync outcomes become calls to the onComplete,
 * onCancelled or onFailed callbacks held in one Actions value. Price requests instead write the
 * price string onto the matching StoreData. A product with no matching StoreData is logged and
 * gets no callback.
 */
using System;
using UnityEngine;

public class IapDelegate : ICInAppPurchaseDelegate {
	/// <summary>
	/// Any callback left null is skipped, so a state with no handler is ignored without notice.
	/// </summary>
	public struct Actions {
		public System.Action<StoreData> onComplete;
		public System.Action<StoreData> onCancelled;
		public System.Action<StoreData> onFailed;
	}

	private Actions onPurchaseActions;

	/// <summary>
	/// Only onComplete is set here, so cancelled and failed results reach no handler.
	/// </summary>
	public IapDelegate( System.Action<StoreData> onPurchaseComplete ) {
		onPurchaseActions.onComplete = onPurchaseComplete;
	}

	public IapDelegate( Actions onPurchaseActions ) {
		this.onPurchaseActions = onPurchaseActions;
	}

	public override void BuyProductComplete( ICInAppPurchaseDelegate.BuyProductState state, ICInAppPurchaseTransaction transaction ) {
		if ( transaction == null ) {
			Debug.LogError( "ERROR: Attempted to execute IAP transaction using null transaction" );
			return;
		}

		Debug.Log( "BuyProductComplete() called with product " + transaction.GetProductIdentifier() );
		
		StoreData purchasedItem = GameData.FindStoreDataByProductName( transaction.GetProductIdentifier() );

		if ( purchasedItem == null ) {
			Debug.LogError( "ERROR: Attempted to execute IAP transaction for nonexistent product " + transaction.GetProductIdentifier() );
		} else {
			// Each state maps to one callback, and a state not listed here makes no call.
			switch ( state ) {
			case ICInAppPurchaseDelegate.BuyProductState.Success:
				if ( onPurchaseActions.onComplete != null ) {
					onPurchaseActions.onComplete( purchasedItem );
				}
				break;
			case ICInAppPurchaseDelegate.BuyProductState.Cancelled:
				if ( onPurchaseActions.onCancelled != null ) {
					onPurchaseActions.onCancelled( purchasedItem );
				}
				break;
			case ICInAppPurchaseDelegate.BuyProductState.Failed:
				if ( onPurchaseActions.onFailed != null ) {
					onPurchaseActions.onFailed( purchasedItem );
				}
				break;
			}
		}
	}

	/// <summary>
	/// Each non-null transaction is handled on its own, so one sync can fire onComplete several
	/// times; Success maps to onComplete just as a purchase does, and there is no cancelled case
	/// here.
	/// </summary>
	public override void SyncTransactionsComplete( ICInAppPurchaseDelegate.SyncTransactionsState state, ICInAppPurchaseTransaction[] transactions ) {
		if ( transactions == null ) {
			Debug.Log( " ************* No transactions to sync ************* " );
			return;
		}

		foreach ( ICInAppPurchaseTransaction transaction in transactions ) {
			if ( transaction == null ) continue;

			Debug.Log( " ************* Synchronizing " + transaction.GetProductIdentifier() + " ************* " );
			
			StoreData syncedItem = GameData.FindStoreDataByProductName( transaction.GetProductIdentifier() );
			
			if ( syncedItem == null ) {
				Debug.LogError( "ERROR: Attempted to sync IAP transaction for nonexistent product " + transaction.GetProductIdentifier() );
			} else {
				switch ( state ) {
				case ICInAppPurchaseDelegate.SyncTransactionsState.Success:
					if ( onPurchaseActions.onComplete != null ) {
						onPurchaseActions.onComplete( syncedItem );
					}
					break;
				case ICInAppPurchaseDelegate.SyncTransactionsState.Failed:
					if ( onPurchaseActions.onFailed != null ) {
						onPurchaseActions.onFailed( syncedItem );
					}
					break;
				}
			}
		}
	}

	public override void RequestProductDataComplete( ICInAppPurchaseDelegate.RequestProductDataState state, ICInAppPurchaseProduct[] validProducts ) {
		if ( validProducts == null ) {
			Debug.Log( " ************* No valid IAP products available ************* " );
			return;
		}

		// The null check comes first, so a failed request with no product list logs only the first
		// message.
		if ( state != ICInAppPurchaseDelegate.RequestProductDataState.Success ) {
			Debug.Log( " ************* Error retrieving IAP product pricing info ************* " );
			return;
		}

		foreach ( ICInAppPurchaseProduct validProduct in validProducts ) {
			if ( validProduct == null ) continue;

			string productId = validProduct.GetProductIdentifier();

			Debug.Log( " ************* Retrieving info for " + productId + " ************* " );
			
			StoreData validItem = GameData.FindStoreDataByProductName( productId );
			
			if ( validItem == null ) {
				Debug.LogError( "ERROR: Attempted to retrieve IAP product info for nonexistent product " + productId );
			} else {
				// The price is stored as the text the store returns, with no parsing, and a later
				// request overwrites an earlier one.
				validItem.IAPPrice = validProduct.GetPriceAsString();
			}
		}
	}
}
