/*
 * Sends HTTP requests to the configured server as Unity WWW coroutines hosted on one hidden,
 * persistent MonoBehaviour, and applies the JSON replies to a client-side cache of root objects
 * keyed by type name and integer id. Each reply carries an "action" verb. ProcessResponse passes
 * each keyed entry of an update or replace to UpdateObject, which finds or creates the instance
 * and deserializes into it, and passes each entry of a delete to DeleteChildMostObject.
 * "Ephemeral" data is stored on the Response for callers to read with DeserializeInto. Actions
 * queued through AfterDeserialize run after a reply's data is applied and before the success
 * callback. SendAndGetLast tags requests with serial numbers so that a reply older than one
 * already applied for the same URL is dropped.
 */
using System;
using System.Text;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

public struct NetMsg {

	public static NodeResponseHandler sResponseEvent;

    private WWW _request;
    private CallbackDelegate SuccessDelegate;
    private CallbackDelegate ErrorDelegate;
    private float startTime;
    private string msgUrl;
    /// <summary>
    /// Zero means the request is not serial-tracked; positive values come from sSerialCounter
    /// through SendAndGetLast.
    /// </summary>
    private int serialCounter;
    /// <summary>
    /// True only between StartedProcessingResponse and FinishedProcessingResponse, which is the
    /// window in which AfterDeserialize accepts actions.
    /// </summary>
    private static bool sProcessingResponse;

    private static NetMsgResponseHandler responseHandler = null;
    private static int sSerialCounter = 1;
	/// <summary>
	/// Highest serial applied per unprefixed URL; a reply whose serial is not above this value is
	/// ignored.
	/// </summary>
	private static Dictionary<string, int> sCurrentSerialVersion = new Dictionary<string, int>();
	/// <summary>
	/// Sent as the POST body when the form has no data, so the request always carries a non-empty
	/// body.
	/// </summary>
	private static readonly byte[] DUMMY_PAYLOAD = new byte[]{32};
    
    #region Types and Constructors

	public delegate void CallbackDelegate(Response response);

	public delegate void NodeResponseHandler(IDictionary dict);
		
	/// <summary>
	/// An empty component that exists only to host the request coroutines.
	/// </summary>
	internal sealed class NetMsgResponseHandler : MonoBehaviour {}

	public class Response {
		public UnityEngine.WWW rawRequest;
		/// <summary>
		/// Holds only "ephemeral" payloads, with the action key removed, in the order they were
		/// processed.
		/// </summary>
		private List<System.Collections.Generic.IDictionary<string, object>> responseData = new List<System.Collections.Generic.IDictionary<string, object>>();
		
		public Response(UnityEngine.WWW request) {
			rawRequest = request;
		}
		
		public void AddResponseData(IDictionary<string, object> data) {
			responseData.Add(data);
		}
		
		/// <summary>
		/// Applies every collected payload to the same target in arrival order, using merge mode
		/// for lists.
		/// </summary>
		public void DeserializeInto(JsonSerializable.ISerializable serializable) {
			for (int i = 0; i < responseData.Count; ++i) {
				var data = responseData[i];
		
				JsonSerializable.Deserialize(serializable, data, JsonSerializable.ListMode.kMerge);
			}
		}
		
		// Desierializes a given key from the response if it exists.
		public void DeserializeInto(string key, JsonSerializable.ISerializable serializable) {
			for (int i = 0; i < responseData.Count; ++i) {
				var data = responseData[i];
				object value;			
	
				// A missing key leaves value null, and a non-dictionary value fails the cast; in
				// both cases that payload is skipped.
				data.TryGetValue(key, out value);
				var dict = value as IDictionary<string, object>;
				if (dict != null) {
					JsonSerializable.Deserialize(serializable, dict, JsonSerializable.ListMode.kMerge);
				}
			}
		}
	}

	// Delegate for parsing and storing data for a 'root' object
	public interface IRootObject : JsonSerializable.IDeletable {
		string GetObjectTypeName();
	}

	/// <summary>
	/// AfterLoad adds this object to the id cache and AfterDelete removes it; both key on the
	/// public int field named id.
	/// </summary>
	public abstract class RootObject : IRootObject {
		public abstract string GetObjectTypeName();
		
		public void AfterLoad() {
            NetMsg.OnObjectCreated(this);
		}
		
		public virtual void AfterDelete() {
            NetMsg.OnObjectDeleted(this);
		}
	}
	
    /// <summary>
    /// Together these map type names to CLR types and back; they are filled by RegisterObjectType.
    /// </summary>
    private static Dictionary<string, Type> sObjectTypesByName = new Dictionary<string, Type>();
    private static Dictionary<Type, string> sObjectNamesByType = new Dictionary<Type, string>();
    /// <summary>
    /// Per type name, a map from id to the live instance; this is the cache that reply processing
    /// updates.
    /// </summary>
    private static Dictionary<string, Dictionary<int, object>> sObjectInstancesByName = new Dictionary<string, Dictionary<int, object>>();
    /// <summary>
    /// One instance per type, built during registration; NewObject hands it out once and then
    /// forgets it.
    /// </summary>
    private static Dictionary<string, object> sPreInitializedObjectInstance = new Dictionary<string, object>();
    /// <summary>
    /// Actions queued during reply processing; FinishedProcessingResponse runs them.
    /// </summary>
    private static List<Action<Response>> sAfterDeserializeActions = new List<Action<Response>>();

    /// <summary>
    /// Lazily creates the coroutine host and marks it DontDestroyOnLoad, so requests in flight
    /// survive scene loads.
    /// </summary>
    private static NetMsgResponseHandler GetResponseHandler() {
        if (responseHandler == null) {
            var go = new GameObject("NetMsg Response Handler");
            responseHandler = go.AddComponent<NetMsgResponseHandler>();
            GameObject.DontDestroyOnLoad(responseHandler.gameObject);
        }
        return responseHandler;
    }

    /// <summary>
    /// Stopping the host's coroutines means pending requests never invoke their callbacks. The type
    /// tables are cleared, so the next lookup registers them again. Serial bookkeeping in
    /// sCurrentSerialVersion and sSerialCounter is kept.
    /// </summary>
    public static void Reset() {
        if (responseHandler != null) {
            responseHandler.StopAllCoroutines();
            UnityEngine.Object.Destroy(responseHandler.gameObject);
            responseHandler = null;
        }
        sObjectInstancesByName.Clear();
        sObjectTypesByName.Clear();
        sObjectNamesByType.Clear();
        sPreInitializedObjectInstance.Clear();
    }

    /// <summary>
    /// Registration is triggered only by an empty type table, which happens on first use and again
    /// after Reset.
    /// </summary>
    public static void InitObjectTypesIfRequired() {
        if (sObjectTypesByName.Count == 0) {
            RegisterObjectType<Account>();
            RegisterObjectType<Character>();
            RegisterObjectType<Crew>();
            RegisterObjectType<DailyActivity>();
            RegisterObjectType<Dispute>();
            RegisterObjectType<Dispute>();
            RegisterObjectType<Dispute.History>();
            RegisterObjectType<Faction>();
            RegisterObjectType<Item>();
            RegisterObjectType<ItemArchetypeCache>();
            RegisterObjectType<Mission>();
            RegisterObjectType<Quest>();
            RegisterObjectType<Ship>();
            RegisterObjectType<Shuttle>();
            RegisterObjectType<ShuttleAdventure>();
            RegisterObjectType<ConfigFromServer>();
        }
    }

    /// <summary>
    /// The instance built here only to ask for its type name is kept as that type's pre-initialized
    /// instance.
    /// </summary>
    private static void RegisterObjectType<T>() where T : IRootObject, new() {
        var instance = (IRootObject)new T();
        var objectName = instance.GetObjectTypeName();
        var objectType = typeof(T);

        sObjectTypesByName[objectName] = objectType;
        sObjectNamesByType[objectType] = objectName;
        sPreInitializedObjectInstance[objectName] = instance;
    }

    public static void OnObjectCreated(IRootObject instance) {
        InitObjectTypesIfRequired();

        var objectName = instance.GetObjectTypeName();
        if (!sObjectInstancesByName.ContainsKey(objectName)) {
            sObjectInstancesByName[objectName] = new Dictionary<int, object>();
        }

        // Reflection requires a public field named id of type int; if it is absent or typed
        // otherwise, the lookup or the cast throws.
        var idField = instance.GetType().GetField("id");
        var id = (int)idField.GetValue(instance);
        // A second instance with the same type and id replaces the first in the cache.
        sObjectInstancesByName[objectName][id] = instance;
    }
	
    public static void OnObjectDeleted(IRootObject instance) {
        InitObjectTypesIfRequired();

        var objectName = instance.GetObjectTypeName();
        // If no bucket exists for the type, there is nothing to remove and the call does nothing.
        if (sObjectInstancesByName.ContainsKey(objectName)) {
            var idField = instance.GetType().GetField("id");
            var id = (int)idField.GetValue(instance);
            sObjectInstancesByName[objectName].Remove(id);
        }
    }

    public static T GetInstanceById<T>(int id) where T : class, IRootObject {
        InitObjectTypesIfRequired();

        // Throws KeyNotFoundException if T was never registered, because this uses the indexer
        // rather than TryGetValue.
        var objectName = sObjectNamesByType[typeof(T)];
        Dictionary<int, object> idToInstance;
        if (!sObjectInstancesByName.TryGetValue(objectName, out idToInstance)) {
            return null;
        }
        object obj;
        if (!idToInstance.TryGetValue(id, out obj)) {
            return null;
        }
        return (T)obj;
    }

    /// <summary>
    /// If the pre-initialized instance has not yet been used, that uncached instance is returned.
    /// Otherwise it returns whichever cached instance dictionary enumeration yields first. It
    /// throws if the type has neither.
    /// </summary>
    public static T GetFirstAvailableInstance<T>(string objectTypeName) where T : class, IRootObject {
        InitObjectTypesIfRequired();

        if (sPreInitializedObjectInstance.ContainsKey(objectTypeName)) {
            return (T)(sPreInitializedObjectInstance[objectTypeName]);
        }

        if (sObjectInstancesByName.ContainsKey(objectTypeName) && sObjectInstancesByName[objectTypeName].Count > 0) {
            var idToInstance = sObjectInstancesByName[objectTypeName].Values;
            var enumerator = idToInstance.GetEnumerator();
            if (!enumerator.MoveNext()) {
                throw new Exception("Unable to enumerate NetMsg object type: " + objectTypeName);
            }
            return (T)(enumerator.Current);
        }
        throw new Exception("Invalid NetMsg object type: " + objectTypeName);
    }

    /// <summary>
    /// The first creation of a type reuses its registration instance, and later ones use the
    /// parameterless constructor. For example, the first "update" for a new Ship id gets the
    /// registered Ship, and a second new id gets a fresh one.
    /// </summary>
    private static object NewObject(string objectTypeName) {
        InitObjectTypesIfRequired();

        object currentObject;
        if (sPreInitializedObjectInstance.ContainsKey(objectTypeName)) {
            currentObject = sPreInitializedObjectInstance[objectTypeName];
            sPreInitializedObjectInstance.Remove(objectTypeName);
        } else {
            if (!sObjectTypesByName.ContainsKey(objectTypeName)) {
                throw new Exception("Invalid NetMsg object type: " + objectTypeName);
            }
            currentObject = Activator.CreateInstance(sObjectTypesByName[objectTypeName]);
        }
        return currentObject;
    }

    /// <summary>
    /// Calls made outside reply processing are logged and dropped, so this works only from code
    /// that runs while a reply is being deserialized.
    /// </summary>
    public static void AfterDeserialize(Action<Response> action) {
        if (!sProcessingResponse) {
            Debug.LogError("Cannot enqueue action for after deserialize if not deserializing");
            return;
        }
        sAfterDeserializeActions.Add(action);
    }

    private void StartedProcessingResponse() {
        sProcessingResponse = true;
        // Clears actions left over from an earlier reply before new ones are queued.
        sAfterDeserializeActions.Clear();
    }

    /// <summary>
    /// The finally block resets the flag and clears the queue even if an action throws; in that
    /// case the remaining actions are skipped and the exception propagates out of the coroutine.
    /// </summary>
    private void FinishedProcessingResponse(Response response) {
        try {
            for (int i = 0; i < sAfterDeserializeActions.Count; ++i) {
                sAfterDeserializeActions[i].Invoke(response);
            }
        } finally {
            sProcessingResponse = false;
            sAfterDeserializeActions.Clear();
        }
    }

    /// <summary>
    /// Builds an authorized message without starting its coroutine or logging it; the caller must
    /// run SendMessage on its own coroutine host.
    /// </summary>
    public static NetMsg New(string url, bool isPost, CallbackDelegate success, CallbackDelegate error, params string[] kvp) {
        return new NetMsg(url, isPost, success, error, kvp, includeAuth: true);
    }

    public static void Send(string url, bool isPost, CallbackDelegate success, CallbackDelegate error, params string[] kvp) {
        var msg = new NetMsg(url, isPost, success, error, kvp, includeAuth: true);
        AddToScript(url, isPost, kvp);
        GetResponseHandler().StartCoroutine(msg.SendMessage());
    }

    /// <summary>
    /// Serials come from one global counter, so they increase across all URLs. Seeding the URL's
    /// version at 0 lets the first reply pass the check. For example, if serials 5 and 6 hit the
    /// same URL and 6 returns first, the version becomes 6 and the reply for 5 is discarded.
    /// </summary>
    public static void SendAndGetLast(string url, bool isPost, CallbackDelegate success, CallbackDelegate error, params string[] kvp) {
        var id = sSerialCounter++;
        if (!sCurrentSerialVersion.ContainsKey(url)) {
            sCurrentSerialVersion[url] = 0;
        }
        var msg = new NetMsg(url, isPost, success, error, kvp, id);
        AddToScript(url, isPost, kvp);
        GetResponseHandler().StartCoroutine(msg.SendMessage());
    }

    public static void GetWithoutAuth(string url, CallbackDelegate success, CallbackDelegate error, params string[] kvp) {
        var msg = new NetMsg(url, isPost: false, success: success, error: error, kvp: kvp, includeAuth: false);
        AddToScript(url, isPost: false, kvp: kvp);
        GetResponseHandler().StartCoroutine(msg.SendMessage());
    }

    public static void Post(string url, CallbackDelegate success, CallbackDelegate error, params string[] kvp) {
        Send(url, true, success, error, kvp);
    }

    public static void Get(string url, CallbackDelegate success, CallbackDelegate error, params string[] kvp) {
        Send(url, false, success, error, kvp);
    }

    /// <summary>
    /// Expands an array into repeated key pairs for kvp; for example, key "ids" with values {3, 7}
    /// gives {"ids[]", "3", "ids[]", "7"}. A null element throws on ToString.
    /// </summary>
    public static string[] ArrayParam<T>(string key, T[] values) {
        var arrayKey = key + "[]";
        var output = new string[values.Length * 2];
        for (int i = 0; i < values.Length; ++i) {
            output[i * 2] = arrayKey;
            output[i * 2 + 1] = values[i].ToString();
        }
        return output;
    }

    /// <summary>
    /// When the LogPlay config flag is set, this appends one line per request to LogPlayFile. POST
    /// pairs are written with param= and value= markers, and GET pairs in query form; for example,
    /// "/a" with {"x","1","y","2"} becomes "/a?x=1&amp;y=2". Values are not URL-escaped in the log.
    /// </summary>
    private static void AddToScript(string url, bool isPost, params string[] kvp) {
        if (Config.GetBool("LogPlay")) {
            var logFile = Config.GetString("LogPlayFile");
            var writer = System.IO.File.AppendText(logFile);
            var line = url;
            if (isPost) {
                for (int i = 0; i < kvp.Length; ++i) {
                    if (i % 2 == 0) {
                        line += "\r param= ";
                    } else {
                        line += " value= ";
                    }
                    line += kvp[i];
                }
            } else if (kvp != null) {
                line += "?";
                for (int i = 0; i < kvp.Length; ++i) {
                    if (i % 2 == 0) {
                        if (i > 0) {
                            line += "&";
                        }
                    } else {
                        line += "=";
                    }
                    line += kvp[i];
                }
            }
            writer.WriteLine(line);
            writer.Close();
        }
    }

    #endregion Types and Constructors

    #region Internal Implementation

    /// <summary>
    /// Auth is added only when requested and when the dbid_enabled config value is 1. POST requests
    /// send the token in an Authorization header; GET requests send it as an access_token query
    /// parameter. msgUrl keeps the URL without the server prefix, because it is the key for serial
    /// tracking.
    /// </summary>
    private NetMsg(string url, bool isPost, CallbackDelegate success, CallbackDelegate error, string[] kvp, bool includeAuth = true) {
        this.SuccessDelegate = success;
        this.ErrorDelegate = error;
        this.msgUrl = url;
		serialCounter = 0;

		bool authorized = includeAuth && Config.GetInt("dbid_enabled") == 1;
        url = Config.GetString("server") + url;
        if (isPost) {
            var form = ParamToForm(kvp);
            var headers = form.headers;
            headers.Add("Accept", "application/json");
            if (authorized) {
				headers.Add("Authorization",TalreRia.OAuth2Client.GenerateAuthorizationHeader(TalreRia.AccessToken.TokenInstance.Token));
            }
			
            var data = form.data;
            // Empty or missing form data is replaced with the one-byte dummy payload.
            if (data == null || data.Length == 0) {
                data = DUMMY_PAYLOAD;
            }
            _request = new WWW(url, data, headers);
        } else {
            var builder = new UrlBuilder(url);
            builder.AddMany(kvp);
            if (authorized) {
                builder.AddParam("access_token", TalreRia.AccessToken.TokenInstance.Token);
            }
            _request = new WWW(builder.Build());
        }
        
        this.startTime = Time.realtimeSinceStartup;
    }
	
	/// <summary>
	/// Chains to the authorized constructor, then overrides the zero serial that constructor set.
	/// </summary>
	private NetMsg(string url, bool isPost, CallbackDelegate success, CallbackDelegate error, string[] kvp, int serialCount)
        : this(url, isPost, success, error, kvp, includeAuth: true) {
		this.serialCounter = serialCount;
    }
	
    /// <summary>
    /// A transport error calls only ErrorDelegate, and nothing is logged when that delegate is
    /// null. Short-circuiting means the serial table is read only for tracked requests, so
    /// untracked URLs need no entry in it. A JSON value that is neither an object nor a list
    /// applies nothing, but success is still reported.
    /// </summary>
    public System.Collections.IEnumerator SendMessage() {
        yield return _request;
        if (!string.IsNullOrEmpty(_request.error)) {
            if (ErrorDelegate != null) {
                Debug.LogFormat("Request Error: {0}", _request.error);
                ErrorDelegate(new Response(_request));
            }
        } else {
            // Ignore old data if subsequent request has already succeeded
            if (serialCounter == 0 || serialCounter > sCurrentSerialVersion[msgUrl]) {
                float responseTime = Time.realtimeSinceStartup - startTime;
				if (serialCounter > 0) {
					// Recorded before processing, so a later reply with a lower serial for this
					// URL is rejected.
					sCurrentSerialVersion[msgUrl] = serialCounter;
				}
				string xRuntime;
				_request.responseHeaders.TryGetValue("X-Runtime", out xRuntime);
				if (UnityEngine.Application.isEditor) {
					var responseText = _request.text;
				}
				var bytes = _request.bytes;
                var rawResponse = SmallerJSON.Json.Deserialize(bytes);

				var response = new Response(_request);
				// Processing is marked as started before deserializing, so AfterDeserialize calls
				// made while objects are loaded are accepted.
				StartedProcessingResponse();
				var dict = rawResponse as IDictionary<string, object>;
				if (dict != null) {
					ProcessResponse(dict, response);
				} else {
					var list = rawResponse as List<object>;
					if (list != null) {
						ProcessListResponse(list, response);
					}
				}
				FinishedProcessingResponse(response);

                // Runs after all data and queued actions are applied, so the callback sees the
                // updated cache.
                if (SuccessDelegate != null) {
                    SuccessDelegate(response);
                }
            } else {
                Debug.LogFormat("Response {0} out of serial synch for {1}", serialCounter, msgUrl);
            }
        }
    }

    /// <summary>
    /// Expects kvp to alternate key and value; an odd length makes the last kvp[i + 1] out of
    /// range.
    /// </summary>
    private UnityEngine.WWWForm ParamToForm(string[] kvp) {
        WWWForm form = new WWWForm();

        if (kvp != null && kvp.Length > 0) {
            for (int i = 0; i < kvp.Length; i += 2) {
                form.AddField(kvp[i], kvp[i + 1]);
            }
        }

        return form;
    }

	/// <summary>
	/// Treats each dictionary element as a separate reply and skips elements that are not
	/// dictionaries.
	/// </summary>
	public static void ProcessListResponse(List<object> list, Response response) {
		for (int i = 0; i < list.Count; ++i) {
			
			IDictionary<string, object> dict = list[i] as IDictionary<string, object>;
			if (dict != null) {
				ProcessResponse(dict, response);
			}
		}
	}

	/// <summary>
	/// A reply without an action key is ignored. For other verbs, every remaining key is a type
	/// name; for example, {"action":"update","Ship":{"id":12,...}} updates Ship 12 in merge mode,
	/// and "replace" uses replace mode. A non-dictionary value is wrapped as a one-entry map under
	/// its own key. Verbs other than update, replace, delete and ephemeral do nothing.
	/// </summary>
	public static void ProcessResponse(IDictionary<string, object> dict, Response response) {
		object action;
		if (dict.TryGetValue("action", out action)) {
			var verb = action as string;
			if (verb == "ephemeral") { 
				// Client-only 'ephemeral' actions aren't keyed like everything else. They are an ad-hoc dictionary from the server.
				var modifiedDict = new Dictionary<string, object>(dict);
				modifiedDict.Remove("action");
				response.AddResponseData(modifiedDict);
			} else {
				foreach (var kvp in dict) {
					if (kvp.Key == "action") { 
						continue;
					}
					
					var objMap = kvp.Value as IDictionary<string, object>;
					if (objMap == null) {
						objMap = new Dictionary<string, object>{{ kvp.Key, kvp.Value }};
					}
					
					if (verb == "update" || verb == "replace") {
						// Convert.ToInt64 accepts any numeric type the parser produced; the value
						// is then narrowed to int for the cache key.
						var id = Convert.ToInt64(objMap["id"]);
						JsonSerializable.ListMode mode = JsonSerializable.ListMode.kMerge;
						if (verb == "replace") {
							mode = JsonSerializable.ListMode.kReplace;
						}
						UpdateObject(kvp.Key, (int)id, objMap, mode);
					} else if (verb == "delete") {
						// Unlike update, this is a direct unboxing cast, so it succeeds only when
						// the parsed id is boxed as a long.
						var id = (long)objMap["id"];
						DeleteChildMostObject(kvp.Key, (int)id, objMap);
					}
				}
			}
		}
	}
	
    /// <summary>
    /// A new instance is placed in the cache before deserializing, so it is cached even if
    /// deserialization then fails.
    /// </summary>
    public static void UpdateObject(string objectTypeName, int objectId, IDictionary<string, object> data, JsonSerializable.ListMode mode) {
        // Ensure there's a "bucket" for this object
        if (!sObjectInstancesByName.ContainsKey(objectTypeName)) {
            sObjectInstancesByName[objectTypeName] = new Dictionary<int, object>();
        }

        object currentObject = null;
        if (sObjectInstancesByName[objectTypeName].ContainsKey(objectId)) {
            currentObject = sObjectInstancesByName[objectTypeName][objectId];
        } else {
            currentObject = NewObject(objectTypeName);
            sObjectInstancesByName[objectTypeName][objectId] = currentObject;
        }

        JsonSerializable.Deserialize(currentObject as JsonSerializable.ISerializable, data, mode); 
    }

    /// <summary>
    /// Throws KeyNotFoundException for a type name that has no bucket yet.
    /// </summary>
    public static Dictionary<int, object> GetObjectInstancesOfType(string objectTypeName) {
        return sObjectInstancesByName[objectTypeName];
    }

    /// <summary>
    /// An unknown type or id is only logged. A payload holding nothing but id deletes the whole
    /// object through AfterDelete; any other payload lists nested data for JsonSerializable.Delete
    /// to remove, and the object stays cached.
    /// </summary>
    private static void DeleteChildMostObject(string objectTypeName, int objectId, IDictionary<string, object> data) {
        object currentObject = null;
        Dictionary<int, object> idToInstance;
        if (sObjectInstancesByName.TryGetValue(objectTypeName, out idToInstance)) {
            idToInstance.TryGetValue(objectId, out currentObject);
        }
        if (currentObject == null) {
            Debug.LogWarning(string.Format("Unable to find {0} with id {1}", objectTypeName, objectId));
            return;
        }
        if (data.Count == 1 && data.ContainsKey("id")) {
            var deletable = currentObject as JsonSerializable.IDeletable;
            if (deletable != null) {
                deletable.AfterDelete();
            }
        } else {
            JsonSerializable.Delete(currentObject as JsonSerializable.ISerializable, data);
        }
    }

    /// <summary>
    /// This is a set of url parameters that can be split apart on the server.
    /// Eg. url?key=value&key2=value2
    /// </summary>
    private struct UrlBuilder {
        private StringBuilder _builder;
        /// <summary>
        /// Chooses '?' before the first parameter and '&amp;' before every later one; for example,
        /// "/x" plus a=1 and b=2 gives "/x?a=1&amp;b=2".
        /// </summary>
        private bool _hasParams;

        public UrlBuilder(string url){
            _builder = new StringBuilder(url);
            _hasParams = false;
        }

        public string Build() {
            return _builder.ToString();
        }

        /// <summary>
        /// Takes kvp as alternating keys and values, so an odd length throws on the final value.
        /// </summary>
        public void AddMany(string[] kvp) {
            if (kvp == null) { return; }
            for (int i = 0; i < kvp.Length; i += 2) {
                AddParam(kvp[i], kvp[i + 1]);
            }
        }

        public void AddParam(string key, string value) {
            _builder.Append(_hasParams ? '&' : '?');
            _builder.Append(key);
            _builder.Append('=');
            // Only the value is URL-escaped; keys are appended as given.
            _builder.Append(WWW.EscapeURL(value));
            _hasParams = true;
        }
    }
    #endregion Internal Implementation
}
