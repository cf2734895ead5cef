/*
 * Posts a restore request to a tutorial URL built from the server, the two ids and gt, and ends
 * once the reply arrives without reading it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TalreRia {

	public class RestoreTutorial 
	{
		private const string acceptHeader = "application/json";
		
		private MonoBehaviour owner;
		private string endpoint;
		
		public RestoreTutorial(MonoBehaviour owner, string svr, long cid, string pid, long gt)		
		{
			this.owner = owner;
			// Example: svr "S/", cid 3, pid "p", gt 9 give "S/tutorial/3/p/9/restore"; svr needs
			// its trailing separator.
			endpoint = svr + "tutorial/" + cid + "/" + pid + "/"  + gt + "/restore";
		}
	
		public void Send() 
		{
			owner.StartCoroutine(SendCustomEvent());
		}
		
		private IEnumerator SendCustomEvent() 
		{
			WWWForm form = new WWWForm();
			// A single throwaway field gives the form a body, so WWW sends the request as a POST.
			form.AddField("x", "y");
			
			Dictionary<string,string> headers = form.headers;
			
			WWW request = new WWW(endpoint, form.data, headers);
			yield return request;
		}

	}
}
