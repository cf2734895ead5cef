/*
 * Talks to an OAuth2 server: guest provisioning and registration post to the user endpoint, while
 * password, third-party and refresh-token logins post to the token endpoint, and each of these
 * yields an AccessToken built from access_token, refresh_token and expires_in. PerformTokenRequest
 * then makes authenticated calls with such a token and returns the raw JSON object. All requests
 * run as coroutines on one shared hidden GameObject created on first use and kept across scene
 * loads; Reset tears it down, cancelling anything in flight. Failures go to the error callback
 * when one is given, and otherwise to the standard error panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using UnityEngine;

namespace TalreRia
{
	public class OAuth2Client
	{
		/// <summary>
		/// Receives the token parsed from a successful login or provisioning reply.
		/// </summary>
		public delegate void CallbackDelegate(AccessToken token);
		/// <summary>
		/// Receives the whole JSON object returned by PerformTokenRequest.
		/// </summary>
		public delegate void RequestCallback(Dictionary<string, object> data);

		private const string acceptHeader = "application/json";

		private string server;
		private string clientId;

		private string tokenEndpoint;
		private string userEndpoint;

		/// <summary>
		/// Endpoints are server followed directly by the path, so server needs a trailing
		/// separator; with server "S/" the token endpoint is "S/oauth2/token".
		/// </summary>
		public OAuth2Client(MonoBehaviour o, string server, string clientId) 
		{
			this.server = server;
			this.clientId = clientId;

			tokenEndpoint = string.Format("{0}{1}", this.server, "oauth2/token");
			userEndpoint = string.Format("{0}{1}", this.server, "api/user");
		}

		// Response Handler
		internal sealed class PlatformResponseHandler : MonoBehaviour
		{
		}
		
		/// <summary>
		/// Static, so every OAuth2Client instance shares one handler; GetResponseHandler creates it
		/// on first use and DontDestroyOnLoad keeps it alive across scene changes.
		/// </summary>
		private static PlatformResponseHandler responseHandler = null;
	    private static PlatformResponseHandler GetResponseHandler()
	    {
	        if (responseHandler == null)
	        {
	            GameObject responseHolder = new GameObject() { name="Platform Response Handler" };
	            responseHandler = responseHolder.AddComponent<PlatformResponseHandler>();
	            
	            UnityEngine.Object.DontDestroyOnLoad(responseHandler.gameObject);
	        }
	        
	        return responseHandler;
	    }

		/// <summary>
		/// Stops every coroutine on the shared handler, so pending requests never call their
		/// callbacks, then destroys it; the next request builds a fresh one.
		/// </summary>
		public static void Reset()
		{
			if(responseHandler != null)
			{
				responseHandler.StopAllCoroutines();
				GameObject.Destroy(responseHandler.gameObject);
				responseHandler = null;
			}
		}

		/// <summary>
		/// Guest provisioning passes null credentials, which makes QueryProvisionUser post only its
		/// placeholder field.
		/// </summary>
		public void ProvisionGuest(CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			GetResponseHandler().StartCoroutine(QueryProvisionUser(null, null, success, error));
		}

		/// <summary>
		/// Shares the provisioning request with ProvisionGuest, posting the given username and
		/// password.
		/// </summary>
		public void RegisterUser(string username, string password, string firstName, string lastName, CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			GetResponseHandler().StartCoroutine(QueryProvisionUser(username, password, success, error));
		}

		public void LoginUser(string username, string password, CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			GetResponseHandler().StartCoroutine(QueryPasswordGrant(username, password, success, error));
		}

		public void LoginThirdParty(string thirdParty, string thirdPartyToken, string thirdPartyUserId, CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			GetResponseHandler().StartCoroutine(QueryThirdParty(thirdParty, thirdPartyToken, thirdPartyUserId, success, error));
		}

		public void RefreshToken(string token, CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			GetResponseHandler().StartCoroutine(QueryRefreshToken(token, success, error));
		}

		public void PerformTokenRequest(TokenRequest tokenRequest, AccessToken accessToken, RequestCallback success, NetMsg.CallbackDelegate error)
		{
			GetResponseHandler().StartCoroutine(QueryTokenRequest(tokenRequest, accessToken, success, error));
		}
		
		/// <summary>
		/// Unlike the token grants, this call identifies the client with an Authorization header
		/// built from "clientId:none".
		/// </summary>
		private IEnumerator QueryProvisionUser(string username, string password, CallbackDelegate SuccessDelegate, NetMsg.CallbackDelegate ErrorDelegate)
		{
			WWWForm form = new WWWForm();
			
			if(username != null && password != null)
			{
				form.AddField("username", username);
				form.AddField("password", password);
			}
			else
			{
				// An empty placeholder field keeps the form non-empty when no credentials are
				// given.
				form.AddField("dummy", string.Empty);
			}
			
			Dictionary<string,string> headers = form.headers;
			headers.Add("Accept", acceptHeader);
			// Example: clientId "abc" gives "abc:none", which GenerateAuthorizationHeader turns
			// into "Bearer YWJjOm5vbmU=".
			headers.Add("Authorization", GenerateAuthorizationHeader(string.Format("{0}:none", clientId)));
			
			WWW request = new WWW(userEndpoint, form.data, headers);
			yield return request;

			// A transport error goes to ErrorDelegate if supplied, otherwise
			// ErrorPanel.DoStandardErrorUnlockUI(null) is called; either way the coroutine ends.
			if (!string.IsNullOrEmpty(request.error))
			{
				if(ErrorDelegate != null){
					ErrorDelegate( new NetMsg.Response(request));
				
				}
				else{
					ErrorPanel.DoStandardErrorUnlockUI(null);
				}
				yield break;
			}
			
			var table = Json.Deserialize(request.text) as Dictionary<string, object>;
			
			// A body that is not a JSON object, or one with an "error" key, takes the same failure
			// path as a transport error.
			if(table == null || table.ContainsKey("error"))
			{
				if(ErrorDelegate != null)
				{
					ErrorDelegate( new NetMsg.Response(request));
				}
				else
				{
					ErrorPanel.DoStandardErrorUnlockUI(null);
				}
				yield break;
			}
			else
			{
				// Missing token strings become empty and a missing expires_in becomes 0;
				// SuccessDelegate has no null check, so callers must always supply it.
				string token = GetString("access_token", table);
				string refreshToken = GetString("refresh_token", table);
				long expiresIn = GetInteger("expires_in", table);

				AccessToken accessToken = new AccessToken(token, refreshToken, expiresIn);
				SuccessDelegate(accessToken);
			}

		}

		/// <summary>
		/// OAuth2 password grant: credentials and client_id go in the form body, with no
		/// Authorization header.
		/// </summary>
		private IEnumerator QueryPasswordGrant(string username, string password, CallbackDelegate SuccessDelegate, NetMsg.CallbackDelegate ErrorDelegate)
		{
			WWWForm form = new WWWForm();
			form.AddField("grant_type", "password");
			form.AddField("username", username);
			form.AddField("password", password);
			form.AddField("client_id", clientId);

			Dictionary<string,string> headers = form.headers;
			headers.Add("Accept", acceptHeader);

			WWW request = new WWW(tokenEndpoint, form.data, headers);
			yield return request;

			if (!string.IsNullOrEmpty(request.error))
			{
				if(ErrorDelegate != null)
				{
					ErrorDelegate( new NetMsg.Response(request));
				}
				else
				{
					ErrorPanel.DoStandardErrorUnlockUI(null);
				}
				yield break;
			}
			
			var table = Json.Deserialize(request.text) as Dictionary<string, object>;
			
			if(table == null || table.ContainsKey("error"))
			{
				if(ErrorDelegate != null)
				{
					ErrorDelegate( new NetMsg.Response(request));
				}
				else
				{
					ErrorPanel.DoStandardErrorUnlockUI(null);
				}
				yield break;
			}
			else
			{
				string token = GetString("access_token", table);
				string refreshToken = GetString("refresh_token", table);
				long expiresIn = GetInteger("expires_in", table);

				AccessToken accessToken = new AccessToken(token, refreshToken, expiresIn);
				SuccessDelegate(accessToken);
			}
		}
		
		/// <summary>
		/// Posts a "third_party" grant carrying thirdParty, its access token and user id, plus
		/// client_id, to the token endpoint.
		/// </summary>
		private IEnumerator QueryThirdParty(string thirdParty, string thirdPartyToken, string thirdPartyUserId, CallbackDelegate SuccessDelegate, NetMsg.CallbackDelegate ErrorDelegate)
		{
			WWWForm form = new WWWForm();
			form.AddField("grant_type", "third_party");
			form.AddField("third_party.third_party", thirdParty);
			form.AddField("third_party.access_token", thirdPartyToken);
			form.AddField("third_party.uid", thirdPartyUserId);
			form.AddField("client_id", clientId);

			Dictionary<string,string> headers = form.headers;
			headers.Add("Accept", acceptHeader);

			WWW request = new WWW(tokenEndpoint, form.data, headers);
			yield return request;

			if (!string.IsNullOrEmpty(request.error))
			{
				if(ErrorDelegate != null)
				{
					ErrorDelegate( new NetMsg.Response(request));
				}
				else
				{
					ErrorPanel.DoStandardErrorUnlockUI(null);
				}
				yield break;
			}
			
			Dictionary<string,object> table = null;
			// An empty body skips parsing and leaves table null, which is then treated as a
			// failure.
			if(!string.IsNullOrEmpty(request.text))
			{
				table = Json.Deserialize(request.text) as Dictionary<string, object>;
			}
			
			if(table == null || table.ContainsKey("error"))
			{
				if(ErrorDelegate != null)
				{
					ErrorDelegate( new NetMsg.Response(request));
				}
				else
				{
					ErrorPanel.DoStandardErrorUnlockUI(null);
				}
				yield break;
			}
			else
			{
				string token = GetString("access_token", table);
				string refreshToken = GetString("refresh_token", table);
				long expiresIn = GetInteger("expires_in", table);

				AccessToken accessToken = new AccessToken(token, refreshToken, expiresIn);
				SuccessDelegate(accessToken);
			}
		}

		/// <summary>
		/// The refresh grant sends only the refresh token, without client_id or an Authorization
		/// header.
		/// </summary>
		private IEnumerator QueryRefreshToken(string rt, CallbackDelegate SuccessDelegate, NetMsg.CallbackDelegate ErrorDelegate)
		{
			WWWForm form = new WWWForm();
			form.AddField("grant_type", "refresh_token");
			form.AddField("refresh_token", rt);

			Dictionary<string,string> headers = form.headers;
			headers.Add("Accept", acceptHeader);

			WWW request = new WWW(tokenEndpoint, form.data, headers);
			yield return request;

			if (!string.IsNullOrEmpty(request.error))
			{
				if(ErrorDelegate != null)
				{
					ErrorDelegate( new NetMsg.Response(request));
				}
				else
				{
					ErrorPanel.DoStandardErrorUnlockUI(null);
				}
				yield break;
			}
			
			Dictionary<string,object> table = null;
			if(!string.IsNullOrEmpty(request.text)){
				table = Json.Deserialize(request.text) as Dictionary<string, object>;
			}
			
			if(table == null || table.ContainsKey("error"))
			{
				if(ErrorDelegate != null)
				{
					ErrorDelegate( new NetMsg.Response(request));
				}
				else
				{
					ErrorPanel.DoStandardErrorUnlockUI(null);
				}
				yield break;
			}
			else
			{
				string token = GetString("access_token", table);
				string refreshToken = GetString("refresh_token", table);
				long expiresIn = GetInteger("expires_in", table);

				AccessToken accessToken = new AccessToken(token, refreshToken, expiresIn);
				SuccessDelegate(accessToken);
			}
		}

		private IEnumerator QueryTokenRequest(TokenRequest tokenRequest, AccessToken accessToken, RequestCallback SuccessDelegate, NetMsg.CallbackDelegate ErrorDelegate)
		{
			// For GET the query string is appended to the URI and no body is sent; for any other
			// verb it becomes the UTF-8 body, which WWW posts. Example: RequestUri "api/items"
			// with query "a=1" as GET requests server + "api/items?a=1".
			string queryString = tokenRequest.RequestMethod == TokenRequest.Verb.GET ? "?" + tokenRequest.RequestQueryString : string.Empty;
			byte[] postData = tokenRequest.RequestMethod == TokenRequest.Verb.GET ? null : Encoding.UTF8.GetBytes(tokenRequest.RequestQueryString);
			string requestUri = string.Format("{0}{1}{2}", this.server, tokenRequest.RequestUri, queryString);

			Dictionary<string,string> headers = new Dictionary<string, string>();
			headers.Add("Content-Type", "application/x-www-form-urlencoded");
			headers.Add("Accept", acceptHeader);
			// Uses the caller's access token as is, unlike the encoded client header of
			// provisioning.
			headers.Add("Authorization", string.Format("Bearer {0}", accessToken.Token));

			WWW request = new WWW(requestUri, postData, headers);
			yield return request;

			// request.error is not consulted: any body that parses to a JSON object goes to
			// SuccessDelegate, even one with an "error" key, and only an empty or non-object body
			// fails.
			Dictionary<string,object> table = null;
			if(!string.IsNullOrEmpty(request.text)){
				table = Json.Deserialize(request.text) as Dictionary<string, object>;
			}
			
			if(table != null)
			{
				SuccessDelegate(table);
			}
			else
			{
				if(ErrorDelegate != null)
				{
					ErrorDelegate(new NetMsg.Response(request));
				}
				else
				{
					ErrorPanel.DoStandardErrorUnlockUI(null);
				}
			}
		}

		/// <summary>
		/// Base64-encodes the UTF-8 bytes of token and prefixes "Bearer ".
		/// </summary>
		public static string GenerateAuthorizationHeader(string token)
		{
			string authorizationHeader = string.Format("Bearer {0}", ToBase64(GetBytes(token)));
			
			return authorizationHeader;
		}

	    /// <summary>
	    /// A missing key gives an empty string; a present non-string value gives null.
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
	    /// Convert.ToInt64 accepts whichever numeric type the parser produced; a fractional
	    /// expires_in like 3599.5 rounds to the even neighbour 3600, and a missing key gives 0.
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
	    /// A missing key gives a new empty dictionary; a present non-object value gives null.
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

	    public static byte[] GetBytes(string input)
	    {
	        return Encoding.UTF8.GetBytes(input);
	    }
	    
	    public static string ToBase64(byte[] input)
	    {
	        return Convert.ToBase64String(input);
	    }
	    
	    /// <summary>
	    /// Returns null instead of throwing when input is null or not valid Base64.
	    /// </summary>
	    public static string FromBase64(string input)
	    {
	        try {
	            return Encoding.UTF8.GetString(Convert.FromBase64String(input));
	        }
	        catch {
	            return null;
	        }
	    }

	}
}
