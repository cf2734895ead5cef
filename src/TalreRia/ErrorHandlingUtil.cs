/*
 * Turns a server error response into one localized, bulleted message: the first overload finds the
 * error object in the raw JSON body, and the second flattens that object into lines.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

namespace TalreRia
{
	public static class ErrorHandlingUtil
	{
		public static string ParseResponseErrors(NetMsg.Response errorResponse, string errorKey = "error")
		{
			object errorObject;
			var error_response = Json.Deserialize(errorResponse.rawRequest.text) as Dictionary<string, object>;
			
			if (error_response != null && error_response.ContainsKey(errorKey) 
				&& error_response.TryGetValue(errorKey, out errorObject) 
				&& errorObject as Dictionary<string, object> != null) {
					
				var errors = errorObject as Dictionary<string, object>;
				return ParseResponseErrors(errors);
			}
			
			// Reached when the body isn't a JSON object, lacks the key, or holds a non-object
			// under it.
			return LanguageManager.Get("ErrorText");
		}
		
		public static string ParseResponseErrors(Dictionary<string, object> errors)
		{
			string errorString = LanguageManager.Get ("ErrorListVerify") + "\n";
			
			foreach (var error in errors) {
				// Strings are tested before IEnumerable because a string is itself enumerable and
				// would otherwise be split into characters. Example:
				// {"name":"short","email":["taken","bad"]} yields the header, then " - short ", "
				// - taken ", " - bad ", each ending in a newline, in dictionary enumeration order;
				// values of other types add nothing.
				if (error.Value is string) {
					errorString += string.Format(" - {0} \n", error.Value);
				} else if (error.Value is IEnumerable) {
					var objectList = error.Value as IEnumerable;
					foreach (var singleErrorMessage in objectList) {
						errorString += string.Format(" - {0} \n", singleErrorMessage.ToString());
					}
				}
			}
			
			return errorString;
		}
	}

}
