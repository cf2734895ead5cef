/*
 * Describes one API call for a token-authenticated client: HTTP verb, relative route, form data, a
 * query string made from that data, and a timeout. Every value is fixed in the constructor and
 * exposed read-only, and subclasses only pass fixed verbs, routes and data to it.
 */
using System.Collections.Specialized;

namespace TalreRia
{    
    /// <summary>
    /// API request usically sent as JSON data, authenticated via OAuth2 as the username
    /// </summary>
    public class TokenRequest
    {
        /// <summary>
        /// HTTP Verb
        /// </summary>
        public enum Verb {
            GET,
            POST,
            PUT,
            DELETE,
        }
        
        Verb _method;
        string _uri;
        NameValueCollection _data;
        string _queryString;
        int _timeout;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="method">HTTP method to use</param>
        /// <param name="uri">URI route</param>
        /// <param name="data">POST data to send if any</param>
        /// <param name="timeout">Timeout to use</param>
        public TokenRequest (Verb method, string uri, NameValueCollection data = null, int timeout=10)
        {
            _method = method;
            _uri = uri;
            // A null argument becomes an empty collection, so RequestData is never null.
            _data = (data == null) ? new NameValueCollection () : data;
            // Reads RequestData, so it must run after _data is assigned; the string is built once,
            // and later edits to the returned collection do not change RequestQueryString.
            _queryString = WebRequestUtil.ToQueryString (RequestData);
			// No subclass here passes a timeout, so they all use the default of 10.
			_timeout = timeout;
        }
        
        /// <summary>
        /// Gets the request method.
        /// </summary>
        /// <value>The method.</value>
        public Verb RequestMethod {
            get {
                return _method;
            }
        }
        
        /// <summary>
        /// Gets the request URI
        /// </summary>
        /// <value>The URI.</value>
        public string RequestUri {
            get {
                return _uri;
            }
        }
        
        /// <summary>
        /// Gets the request data
        /// </summary>
        /// <value>The data.</value>
        public NameValueCollection RequestData {
			get {
				return _data;
			}	
		}
		
        /// <summary>
        /// Gets the request query string.
        /// </summary>
        /// <value>The query string.</value>
        public string RequestQueryString {
			get {
				return _queryString;
			}
		}
		
        /// <summary>
        /// Gets the request timeout.
        /// </summary>
        /// <value>The timeout.</value>
        public int RequestTimeout {
            get {
                return _timeout;
            }
        }

        /// <summary>
        /// Logging string representation
        /// </summary>
        public override string ToString ()
        {
            return string.Format ("[TalreRia.Request: method => {0}, uri => {1}, timeout => {2}, data => {3}]", RequestMethod, RequestUri, RequestTimeout, RequestData);
        }
    }
}
