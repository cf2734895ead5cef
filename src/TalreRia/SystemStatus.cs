/*
 * Fetches a status notice from a fixed URL and returns its title and message in the requested
 * language, falling back to English. SystemStatus is a lazily created singleton component on a
 * GameObject kept across scene loads, and GetSystemStatus blocks the calling thread while waiting
 * for the reply, then deserializes it into a SystemStatusMessage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static JsonSerializable;
using MiniJSON;

namespace TalreRia
{
	public class SystemStatusMessage : ISerializable
	{
		private string langCode;
		public string title;
		public string message;
		
		public SystemStatusMessage(string langCode)
		{
			if(langCode != null)
			{
				this.langCode = langCode;
			}
			else
			{
				this.langCode = "en";
			}
		}
		
		/// <summary>
		/// Reads "title.&lt;lang&gt;" and "msg.&lt;lang&gt;" first; if either stays null it is read
		/// again from the "en" key, so with "de" a missing German title falls back to "title.en".
		/// </summary>
		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("title." + langCode, ref title);
			s.Serialize("msg." + langCode, ref message);
			
			if(title == null)
			{
				s.Serialize("title.en", ref title);
			}
			
			if(message == null)
			{
				s.Serialize("msg.en", ref message);
			}
		}
	}

	public class SystemStatus : MonoBehaviour
	{
		public SystemStatus()
		{
		}

		private const string endpoint = "http://status.example/status/stt.txt";


		public static SystemStatus Instance
		{
			get
			{
				if (sInstance == null)
					InitInstance();

				return sInstance;
			}
		}

		public SystemStatusMessage GetSystemStatus(string langCode)
		{
			WWW request = new WWW(endpoint);
			// Polls with one-second sleeps until the request is done or about two seconds of real
			// time have passed, so at most two sleeps occur before giving up with null.
			float timeout = Time.realtimeSinceStartup + 2.0f;
			while (!request.isDone && timeout > Time.realtimeSinceStartup)
				System.Threading.Thread.Sleep(1000);
			if(request.isDone)
			{
				var data = Json.Deserialize(request.text) as Dictionary<string, object>;
				// A body that is not a JSON object also yields null.
				if(data != null)
				{
					SystemStatusMessage message = new SystemStatusMessage(langCode);
					JsonSerializable.Deserialize(message, data, JsonSerializable.ListMode.kReplace);
					
					return message;
				}
				return null;
			}
			else
				return null;
		}
		
		private static SystemStatus sInstance = null;
		private static void InitInstance()
		{
	        if (sInstance == null)
	        {
	            GameObject gameObject = new GameObject() { name="SystemStatus Object" };    // SystemStatus is capitalized here
	            sInstance = gameObject.AddComponent<SystemStatus>();
	            
	            DontDestroyOnLoad(sInstance.gameObject);
	        }
		}
	}

}
