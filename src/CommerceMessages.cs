/*
 * Sends store and purchase requests. Store layouts are fetched or refreshed by putting the layout
 * name into the path. Currency and inventory resyncs, featured-offer refreshes and the
 * monthly-card claim pass false as Send's flag. The buy and redeem calls pass true. Currency
 * exchange posts the enum values as integers. Monthly-card renewal goes through PurchaseDelegate
 * instead of NetMsg and bridges its outcome back to the NetMsg-style callbacks.
 */
using UnityEngine;
using TalreRia;

public static class CommerceMessages
{
	//--------------------------------------
	//--------------------------------------
	public static void GetStoreLayout( string layout, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		// The layout name is appended straight to the path, so "main" requests
		// "commerce/store_layout/main", and an empty name leaves just the trailing slash.
		NetMsg.Send( "commerce/store_layout/" + layout, false, success, error );
	}

	public static void RefreshStoreLayout( string layout, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "commerce/refresh_store_layout/" + layout, false, success, error );
	}

	public static void RefreshPlayerCurrency( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "player/resync_currency", false, success, error );
	}

	public static void ExecuteExchange ( Currency source, Currency target, int count, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		// Currencies go as their integer enum values, not as the string names AdminMessages uses.
		// The server therefore has to agree with the enum's numbering.
		NetMsg.Post( "player/exchange_currency", success, error,
		             "source", ((int)source).ToString(),
		             "target", ((int)target).ToString(),
		             "count", count.ToString() );
	}
	//--------------------------------------
	//--------------------------------------
	public static void RefreshPlayerInventory( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "player/resync_inventory", false, success, error );
	}

	//--------------------------------------
	//--------------------------------------
	public static void RefreshFeaturedOffers( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "commerce/refresh_featured_offers", false, success, error );
	}

	public static void RenewMonthlyCard( MonoBehaviour owner, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		// The purchase is started on the given MonoBehaviour for the "monthly_card_renewal_bundle"
		// product. The outcome is mapped onto the NetMsg-style callbacks.
		PurchaseDelegate.startPurchase(
			owner, "monthly_card_renewal_bundle",
			delegate()
			{
				// Both success and error are invoked without a null check and are passed a null
				// response. Callers must therefore supply both and must not read the response.
				success( null );
			},
			delegate() 
			{
				error( null );
			},
			delegate()
			{
			});
	}

	public static void ClaimMonthlyCardReward( NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "commerce/claim_monthly_card", false, success, error );
	}

	//--------------------------------------
	//--------------------------------------
	public static void ExecuteItemBundlePurchase( string symbol, bool useEntitlement, string layout, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		// The entitlement choice is sent as "1" or "0" under "e". The same encoding is used by the
		// game-item and direct-offer purchases below.
		string entitlementString = useEntitlement ? "1" : "0";
		NetMsg.Send( "commerce/buy_item_bundle", true, success, error, "id", symbol, "layout", layout, "e", entitlementString );
	}

	//--------------------------------------
	//--------------------------------------
	public static void ExecuteGameItemPurchase( string hashKey, bool useEntitlement, string layout, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		string entitlementString = useEntitlement ? "1" : "0";
		NetMsg.Send( "commerce/buy_game_item", true, success, error, "hash_key", hashKey, "layout", layout, "e", entitlementString );
	}

	//--------------------------------------
	//--------------------------------------
	public static void ExecuteDirectOfferPurchase( string symbol, bool useEntitlement, string layout, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		string entitlementString = useEntitlement ? "1" : "0";
		NetMsg.Send( "commerce/buy_direct_offer", true, success, error, "id", symbol, "layout", layout, "e", entitlementString );
	}

	//--------------------------------------
	//--------------------------------------
	public static void ExecuteEntitlementCurrencyPurchase( string symbol, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		// Only the bundle symbol is sent: there is no layout and no entitlement flag, unlike the
		// other purchase calls.
		NetMsg.Send( "commerce/e_buy_cur_bundle", true, success, error, "id", symbol );
	}

	//--------------------------------------
	//--------------------------------------
	public static void ExecuteLayawayRedeem( string symbol, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error )
	{
		NetMsg.Send( "commerce/redeem_layaway", true, success, error, "id", symbol );
	}
}
