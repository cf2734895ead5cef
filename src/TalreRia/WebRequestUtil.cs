/*
 * Sorts HTTP responses from Unity's WWW into broad status classes and builds URL query strings.
 * GetStatus(WWW) extracts a numeric code with GetStatusCode and then classifies it with the enum
 * overload. When the response headers give no usable code, the result depends on whether WWW
 * reported an error.
 */
using System.Text.RegularExpressions;
using TalreRia.Net;
using UnityEngine;

namespace TalreRia
{
    public static class WebRequestUtil
    {
        /// <summary>
        /// Any code that no case lists, including enum values not named here, maps to NotSupported.
        /// </summary>
        public static HttpStatus GetStatus(HttpStatusCode code)
        {
            switch (code)
            {
            case HttpStatusCode.Continue:
            case HttpStatusCode.SwitchingProtocols:
                return HttpStatus.Informational;
            case HttpStatusCode.OK:
            case HttpStatusCode.Created:
            case HttpStatusCode.Accepted:
            case HttpStatusCode.NonAuthoritativeInformation:
            case HttpStatusCode.NoContent:
            case HttpStatusCode.ResetContent:
            case HttpStatusCode.PartialContent:
                return HttpStatus.Successful;
            case HttpStatusCode.MultipleChoices:
            case HttpStatusCode.MovedPermanently:
            case HttpStatusCode.Found:
            case HttpStatusCode.SeeOther:
            case HttpStatusCode.NotModified:
            case HttpStatusCode.UseProxy:
            case HttpStatusCode.TemporaryRedirect:
                return HttpStatus.Redirection;
            case HttpStatusCode.BadRequest:
            case HttpStatusCode.Unauthorized:
            case HttpStatusCode.PaymentRequired:
            case HttpStatusCode.Forbidden:
            case HttpStatusCode.NotFound:
            case HttpStatusCode.MethodNotAllowed:
            case HttpStatusCode.NotAcceptable:
            case HttpStatusCode.ProxyAuthenticationRequired:
            case HttpStatusCode.RequestTimeout:
            case HttpStatusCode.Conflict:
            case HttpStatusCode.Gone:
            case HttpStatusCode.LengthRequired:
            case HttpStatusCode.PreconditionFailed:
            case HttpStatusCode.RequestEntityTooLarge:
            case HttpStatusCode.RequestUriTooLong:
            case HttpStatusCode.UnsupportedMediaType:
            case HttpStatusCode.RequestedRangeNotSatisfiable:
            case HttpStatusCode.ExpectationFailed:
                return HttpStatus.ClientError;
            case HttpStatusCode.InternalServerError:
            case HttpStatusCode.NotImplemented:
            case HttpStatusCode.BadGateway:
            case HttpStatusCode.ServiceUnavailable:
            case HttpStatusCode.GatewayTimeout:
            case HttpStatusCode.HttpVersionNotSupported:
                return HttpStatus.ServerError;
            default:
                return HttpStatus.NotSupported;
            }
        }
		
		public static HttpStatus GetStatus(WWW www)
		{
			return GetStatus(GetStatusCode(www));
		}

        public static HttpStatusCode GetStatusCode(WWW www)
        {
            try
            {
                string statusStr;
                // Takes the first run of three digits in the STATUS header, so "HTTP/1.1 404 Not
                // Found" yields 404. The value is used only if it parses and is a defined
                // HttpStatusCode member.
                if (www.responseHeaders.TryGetValue("STATUS", out statusStr))
                {
                    string digits = Regex.Match(statusStr, @"\d{3}").Value;
                    int code;
                    if (int.TryParse(digits, out code) && System.Enum.IsDefined(typeof(HttpStatusCode), code))
                    {
                        return (HttpStatusCode)code;
                    }
                }
            }
            catch 
            {
            }
			
			// This line is reached on any exception while reading the headers, and on a missing,
			// unparsable or undefined code. An empty error string then means OK, and any other
			// error means ServiceUnavailable.
			return string.IsNullOrEmpty(www.error) ? HttpStatusCode.OK : HttpStatusCode.ServiceUnavailable; // if no error assume "OK", else service is probably unavailable
        }

        public static string ToQueryString(System.Collections.Specialized.NameValueCollection nvc)
        {
            var list = new System.Collections.Generic.List<string>();
			
            foreach (string key in nvc.AllKeys)
            {
                list.Add(string.Format("{0}={1}", WWW.EscapeURL(key), WWW.EscapeURL(nvc.Get(key))));
            }
			
            return string.Join("&", list.ToArray());
        }
    }
}
