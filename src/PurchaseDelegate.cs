/*
 * Connects the Unibill store to a server-checked purchase flow. InitCurrencyBundles turns the
 * server's currency bundles into consumable product definitions, subscribes the Unibiller handlers
 * and initialises the biller. startPurchase first asks the service for a nonce/transaction pair.
 * Only when that pair arrives does it store the caller's callbacks and start the store purchase.
 * onPurchased then sends the store result and the pair to the service, whose reply leads to
 * successfulPurchase or failedPurchase. The pair, the service and the callback events are static
 * state shared by all of these: each outcome clears the pair and its own callback, and Reset
 * clears everything.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TalreRia;
using Unibill;
using Unibill.Impl;

public static class PurchaseDelegate
{
	/// <summary>
	/// Non-null while a purchase is under way. startPurchase's handler ignores a new pair while one
	/// is held, and onPurchased reports to the server only when it is set.
	/// </summary>
	private static TalreRia.NonceTransactionPair nonceTxPair;
	private static TalreRia.InAppPurchaseService service;
	
	private static event TalreRia.InAppPurchaseService.PurchaseCallback successCallback;
	private static event TalreRia.InAppPurchaseService.PurchaseCallback failCallback;
	private static event TalreRia.InAppPurchaseService.PurchaseCallback cancelledCallback;	
	public static event System.Action<PurchaseEvent> PurchaseSuccessful;
	
	public static void InitCurrencyBundles()
	{
		if(ConfigFromServer.Instance.platform != null)
		{
			List<CurrencyBundle> bundles = ConfigFromServer.Instance.platform.commerce.currencyBundles;
			if(bundles != null)
			{
				List<ProductDefinition> products = new List<ProductDefinition>();
				foreach(CurrencyBundle bundle in bundles)
				{
					string bundleId = bundle.productid_am_production;
					ProductDefinition product = new ProductDefinition(bundle.symbol, bundleId, PurchaseType.Consumable);
					Dictionary<string,object> platforms = new Dictionary<string, object>();
					Dictionary<string,object> ios = new Dictionary<string, object>();
					Dictionary<string, object> am = new Dictionary<string, object>();
					Dictionary<string, object> sr = new Dictionary<string, object>();
                    // Each store gets its id under a "<Platform>.Id" key: the iOS production id
                    // for Apple, the Google Play production id for Google, and the bundle symbol
                    // itself for Samsung.
                    ios.Add(string.Format("{0}.Id", BillingPlatform.AppleAppStore.ToString()), bundle.productid_ios_production);
					am.Add(string.Format("{0}.Id", BillingPlatform.GooglePlay.ToString()), bundle.productid_am_production);
					sr.Add(string.Format("{0}.Id", BillingPlatform.SamsungApps.ToString()), bundle.symbol);
					platforms.Add(BillingPlatform.AppleAppStore.ToString(), ios);
					platforms.Add(BillingPlatform.GooglePlay.ToString(), am);
					platforms.Add(BillingPlatform.SamsungApps.ToString(), sr);
					product.Details.Add("platforms", platforms);
					products.Add(product);
				}
				
				Unibiller.onBillerReady += onBillerReady;
				Unibiller.onTransactionsRestored += onTransactionsRestored;
				Unibiller.onPurchaseFailed += onFailed;
				Unibiller.onPurchaseCompleteEvent += onPurchased;
				Unibiller.onPurchaseDeferred += onDeferred;
				
				Unibiller.Initialise(products);
			}
		}
	}
	
	public static void onBillerReady(UnibillState state)
	{
		if(state != UnibillState.CRITICAL_ERROR)
		{
			// Uses the ISO currency of the first item that is available to purchase. If no item is
			// available it stays empty, and the warning below is logged instead.
			string currency = string.Empty;
			foreach (PurchasableItem item in Unibiller.AllPurchasableItems)
			{
				if(item.AvailableToPurchase)
				{
					if(string.IsNullOrEmpty(currency))
						currency = item.isoCurrencySymbol;
				}
			}
			
			if(AppsFlyerDelegate.initComplete)
			{
				if(!string.IsNullOrEmpty(currency))
				{
					try
                    {
						AppsFlyer.setCurrencyCode(currency);
					}
					catch
					{
					}
				}
				else
				{
					Debug.LogWarning("[AppsFlyer] Unable to set currency code.");
				}
			}
		}
	}
	
	public static void onTransactionsRestored(bool success)
	{
	}
	
	public static void onPurchased(PurchaseEvent e)
	{
		if(nonceTxPair != null && service != null)
		{
			// The account id, the store event and the pair held since startPurchase go to the
			// server. The server's reply decides whether success or failure callbacks run.
			service.androidPurchase(Account.Instance.dbid.ToString(), e, nonceTxPair, delegate {
				successfulPurchase(e);
			}, delegate(NetMsg.Response  response) {
				failedPurchase();
			});
		}
	}
	
	public static void onDeferred(PurchasableItem item)
	{
	}
	
	public static void onFailed(PurchaseFailedEvent e)
	{
		// A user cancel reaches only the cancelled callback. Any other reason runs the fail path
		// and, when the service has an owner, sends a client_error/billing event naming the reason
		// and the item id.
		if(e.Reason == PurchaseFailureReason.UserCancelled)
		{
			cancelledPurchased();
		}
		else
		{
			failedPurchase();

            if (service != null && service.owner != null)
			new TalreRia.CustomEvent(service.owner, "purchase_failed:" + e.Reason.ToString())
                .Category("client_error")
                .Subcategory("billing")
                .Value(e.PurchasedItem.Id)
                .Send();
		}
	}
	
	public static void startPurchase(MonoBehaviour owner, string symbol, TalreRia.InAppPurchaseService.PurchaseCallback success,
	                                 TalreRia.InAppPurchaseService.PurchaseCallback fail, TalreRia.InAppPurchaseService.PurchaseCallback cancelled)
	{
		// Each call builds a new service, which replaces any earlier one.
		service = new TalreRia.InAppPurchaseService(owner, Config.GetString("server"));
		TalreRia.InAppPurchaseService.NonceTxCallback nchandler = delegate(TalreRia.NonceTransactionPair data) {
			// A pair that arrives while another purchase holds one is dropped, so this call's
			// callbacks are never added and no store purchase starts.
			if(nonceTxPair == null)
			{
				nonceTxPair = data;
				
				// add callbacks
				successCallback += success;
				failCallback += fail;
				cancelledCallback += cancelled;

				Unibiller.initiatePurchase(symbol, "");
			}
		};

		service.GetNonceTransactionPair(nchandler, delegate(NetMsg.Response response)
        {
			failedPurchase();
		});
    }
	
	private static void successfulPurchase(PurchaseEvent e)
	{
		// Clearing the pair lets the next startPurchase accept a new one. The success event is
		// emptied after it is invoked, so its handlers run once.
		nonceTxPair = null;
		successCallback();
        successCallback = null;

		if(PurchaseSuccessful != null)
			PurchaseSuccessful(e);
		
		if(e != null && AppsFlyerDelegate.initComplete)
		{
			try
            {
				Dictionary<string, string> eventValue = new Dictionary<string, string>();
				eventValue.Add("af_currency", e.PurchasedItem.isoCurrencySymbol);
				// Revenue is sent as the item's local price in text form, and the quantity is
				// fixed at one per purchase.
				eventValue.Add("af_revenue", e.PurchasedItem.priceInLocalCurrency.ToString());
				eventValue.Add("af_quantity", "1");
				AppsFlyer.trackRichEvent("af_purchase", eventValue );
			}
			catch
			{
				Debug.LogWarning("[AppsFlyer] Unable to track purchase");
			}
		}
	}
	
	private static void failedPurchase()
	{
		nonceTxPair = null;
		if(failCallback != null)
			failCallback();
        failCallback = null;
	}
	
	private static void cancelledPurchased()
	{
		nonceTxPair = null;
		cancelledCallback();
        cancelledCallback = null;
	}

	/// <summary>
	/// Clears the pending pair, the service and all three callback events. The Unibiller handlers
	/// added in InitCurrencyBundles stay subscribed.
	/// </summary>
	public static void Reset()
	{
		nonceTxPair = null;
		service = null;
		successCallback = null;
		failCallback = null;
		cancelledCallback = null;
	}
}
