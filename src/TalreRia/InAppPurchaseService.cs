/*
 * Runs the server side of an in-app purchase as Unity coroutines on the owner MonoBehaviour. A
 * caller first fetches a nonce and transaction id with GetNonceTransactionPair, then passes that
 * NonceTransactionPair to iosPurchase, androidPurchase or fullFillTestPurchase, which post it with
 * the store receipt or a product symbol. Every request finishes the same way: a transport error or
 * a JSON body with an "error" key goes to the error callback, anything else to the success
 * callback. Endpoints are fixed at construction, so the service must be rebuilt to target a
 * different server.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Unibill;

namespace TalreRia
{
	/// <summary>
	/// Immutable pair of the nonce string and numeric transaction id returned by the nonce
	/// endpoint; both are sent back on each purchase request.
	/// </summary>
	public class NonceTransactionPair
	{
		string nonce;
		long tx;
		
		public NonceTransactionPair(string nonce, long transactionid)
		{
			this.nonce = nonce;
			this.tx = transactionid;
			
		}
		public string Nonce {
			get {
				return nonce;
			}
		}
		
		public long TransactionId {
		get {
				return tx;
			}
		}
	}
	
	public class InAppPurchaseService
	{
		public delegate void NonceTxCallback(NonceTransactionPair data);
		public delegate void PurchaseCallback();

		private const string acceptHeader = "application/json";

		public MonoBehaviour owner;
		
		private string server;
		private string prePurchaseEndpoint;
		private string iosPurchaseEndpoint;
		private string testPurchaseEndpoint;
		private string googlePurchaseEndpoint;
		
		/// <summary>
		/// Each endpoint is server followed directly by a path, so server must end with a
		/// separator; with server "S/" the nonce endpoint is "S/thorium/iapnonce".
		/// </summary>
		public InAppPurchaseService(MonoBehaviour o, string server)
		{
			this.owner = o;
			this.server = server;
			
			prePurchaseEndpoint = string.Format("{0}{1}", this.server, "thorium/iapnonce");
			iosPurchaseEndpoint = string.Format("{0}{1}", this.server, "thorium/payment/ios");
			testPurchaseEndpoint = string.Format("{0}{1}", this.server, "thorium/payment/test");
			googlePurchaseEndpoint = string.Format("{0}{1}", this.server, "thorium/payment/google");
			
		}
		
		public void GetNonceTransactionPair(NonceTxCallback success, NetMsg.CallbackDelegate error)
		{
			owner.StartCoroutine(QueryNonceTransactionPair(success, error));
		}
	
		private IEnumerator QueryNonceTransactionPair(NonceTxCallback SuccessDelegate, NetMsg.CallbackDelegate ErrorDelegate)
		{
			// No form data is passed, so this is a plain GET.
			WWW request = new WWW(prePurchaseEndpoint);
			
			yield return request;

			if (!string.IsNullOrEmpty(request.error))
			{
				ErrorDelegate( new NetMsg.Response(request));
				yield break;
			}
			
			var table = Json.Deserialize(request.text) as Dictionary<string, object>;
			
			if(table.ContainsKey("error"))
			{
				ErrorDelegate( new NetMsg.Response(request));
				yield break;
			}
			else
			{
				// A missing nonce becomes an empty string and a missing txid becomes 0, through
				// the helpers below.
				string nonce = GetString("nonce", table);
				long txid = GetInteger("txid", table);
				
				SuccessDelegate(new NonceTransactionPair(nonce, txid) );
			}
		}
		
		public void fullFillTestPurchase(string dbid, NonceTransactionPair pair, string symbol, PurchaseCallback success, PurchaseCallback fail)
		{
			owner.StartCoroutine(QueryTestPurchase(dbid, symbol, pair, success, fail));
		}
		
		public void androidPurchase(string dbid, PurchaseEvent pevent, NonceTransactionPair pair, PurchaseCallback success, NetMsg.CallbackDelegate error)
		{
			owner.StartCoroutine(QueryAndroidPurchase(dbid, pevent, pair, success, error));
		}
		

		public void iosPurchase(string dbid, PurchaseEvent pevent, NonceTransactionPair pair, PurchaseCallback success, NetMsg.CallbackDelegate error)
		{
			owner.StartCoroutine(QueryIOSPurchase(dbid, pevent, pair, success, error));
		}
	
		private IEnumerator QueryIOSPurchase(string dbid, PurchaseEvent pevent, NonceTransactionPair pair, PurchaseCallback SuccessDelegate, NetMsg.CallbackDelegate ErrorDelegate)
		{
			WWWForm form = new WWWForm();
			
			// When any input is null the real fields are skipped and a single empty "dummy" field
			// is posted instead, so the form is never empty and the request still goes out.
			if(dbid != null && pevent != null && pevent.Receipt != null && pair != null )
			{
				form.AddField("dbid", dbid);
				form.AddField("receipt", pevent.Receipt);
				// The transaction id is sent as its decimal text; lp and lc carry the purchased
				// item's local price text and ISO currency code.
				form.AddField("txid", pair.TransactionId.ToString());
				form.AddField("nonce", pair.Nonce);
				form.AddField("lp", pevent.PurchasedItem.priceInLocalCurrency.ToString());
				form.AddField("lc", pevent.PurchasedItem.isoCurrencySymbol);
			}
			else
			{
				form.AddField("dummy", string.Empty);
			}
			// The Accept header is added to the form's own headers so the content type that
			// WWWForm supplies is kept.
			Dictionary<string,string> headers = form.headers;
			headers.Add("Accept", acceptHeader);

			WWW request = new WWW(iosPurchaseEndpoint, form.data, headers);
			
  	        yield return request;

			if (!string.IsNullOrEmpty(request.error))
			{
				ErrorDelegate( new NetMsg.Response(request));
				yield break;
			}
			
			// The body must parse to a JSON object; success only means no top-level "error" key,
			// and nothing else in the reply is read.
			var table = Json.Deserialize(request.text) as Dictionary<string, object>;
			
			if(table.ContainsKey("error"))
			{
				ErrorDelegate( new NetMsg.Response(request));
				yield break;
			}
			else
			{
				SuccessDelegate();
				
			}
		}
		
		/// <summary>
		/// Same request and outcome handling as the iOS path; only the endpoint differs.
		/// </summary>
		private IEnumerator QueryAndroidPurchase(string dbid, PurchaseEvent pevent, NonceTransactionPair pair, PurchaseCallback SuccessDelegate, NetMsg.CallbackDelegate ErrorDelegate)
		{
			WWWForm form = new WWWForm();
			
			if(dbid != null && pevent != null && pevent.Receipt != null && pair != null )
			{
				form.AddField("dbid", dbid);
				form.AddField("receipt", pevent.Receipt);
				form.AddField("txid", pair.TransactionId.ToString());
				form.AddField("nonce", pair.Nonce);
				form.AddField("lp", pevent.PurchasedItem.priceInLocalCurrency.ToString());
				form.AddField("lc", pevent.PurchasedItem.isoCurrencySymbol);
			}
			else
			{
				form.AddField("dummy", string.Empty);
			}
			Dictionary<string,string> headers = form.headers;
			headers.Add("Accept", acceptHeader);
		
			WWW request = new WWW(googlePurchaseEndpoint, form.data, headers);
			
  	        yield return request;
  	        
			if (!string.IsNullOrEmpty(request.error))
			{
				ErrorDelegate( new NetMsg.Response(request));
				yield break;
			}
			
			var table = Json.Deserialize(request.text) as Dictionary<string, object>;
			
			if(table.ContainsKey("error"))
			{
				ErrorDelegate( new NetMsg.Response(request));
				yield break;
			}
			else
			{
				SuccessDelegate();
				
			}
		}
		
		/// <summary>
		/// Sends the product symbol instead of a receipt and needs no store event; both callbacks
		/// take no arguments, so the caller learns only success or failure, not the server reply.
		/// </summary>
		private IEnumerator QueryTestPurchase(string dbid, string symbol, NonceTransactionPair pair, PurchaseCallback SuccessDelegate, PurchaseCallback ErrorDelegate)
		{
			WWWForm form = new WWWForm();
			
			if(dbid != null && symbol != null && pair != null)
			{
				form.AddField("dbid", dbid);
				form.AddField("symbol", symbol);
				form.AddField("txid", pair.TransactionId.ToString());
				form.AddField("nonce", pair.Nonce);
			}
			else
			{
				form.AddField("dummy", string.Empty);
			}
			Dictionary<string,string> headers = form.headers;
			headers.Add("Accept", acceptHeader);

			WWW request = new WWW(testPurchaseEndpoint, form.data, headers);
			
  	        yield return request;
  	        

			if (!string.IsNullOrEmpty(request.error))
			{
				ErrorDelegate();
				yield break;
			}
			
			var table = Json.Deserialize(request.text) as Dictionary<string, object>;
			
			if(table.ContainsKey("error"))
			{
				ErrorDelegate();
				yield break;
			}
			else
			{
				SuccessDelegate();
				
			}
		}
		
		/// <summary>
		/// Returns empty when the key is missing but null when the value is present and not a
		/// string.
		/// </summary>
		private static string GetString(string key, Dictionary<string, object> table)
	    {
	        if (table.ContainsKey(key))
	        {
	            return table[key] as string;
	        }
	        else
	        {
	            return string.Empty;
	        }
	    }
	    
	    /// <summary>
	    /// Convert.ToInt64 accepts the integer or floating types a JSON parser yields; a floating
	    /// value is rounded, so 12.6 becomes 13, and a missing key gives 0.
	    /// </summary>
	    private static long GetInteger(string key, Dictionary<string, object> table)
	    {
	        if (table.ContainsKey(key))
	        {
	            return Convert.ToInt64(table[key]);
	        }
	        else
	        {
	            return 0L;
	        }
	    }
	    
	    /// <summary>
	    /// A missing key gives a new empty dictionary; a present value that isn't an object gives
	    /// null.
	    /// </summary>
	    private static Dictionary<string, object> GetTable(string key, Dictionary<string, object> table)
	    {
	        if (table.ContainsKey(key))
	        {
	            return table[key] as Dictionary<string, object>;
	        }
	        else
	        {
	            return new Dictionary<string, object>();
	        }
	    }
	
	}
}
