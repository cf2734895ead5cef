/*
 * Downloads files and textures through Unity's WWW and mirrors them under
 * persistentDataPath/cache, reusing a cached copy only when a sidecar .revision file matches the
 * caller's revision key. LoadTexture goes through GetBytes and the LoadBytesInternal coroutine,
 * while LoadString runs the GetText coroutine. Both derive the remote URL and the cache path from
 * the given path, and both check IsInsideCache before reading or writing a cached file. Concurrent
 * loads of the same path share one WWW through sCurrentRequests, and results arrive only through
 * callbacks.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class WebCache{
	/// <summary>
	/// When non-empty, GetBytes replaces the whole download URL with this prefix plus the raw path,
	/// which drops both the server prefix and the revision query.
	/// </summary>
	public static string sLocalBasePath = null;
	
    public enum WWWTextureFormat{ARGB32 = 0, RGB24}
    /// <summary>
    /// Indexed by WWWTextureFormat, whose two values select the first two entries.
    /// </summary>
    private static TextureFormat[] sFormatMap = new TextureFormat[]{TextureFormat.ARGB32, TextureFormat.RGB24, TextureFormat.DXT1, TextureFormat.DXT5, TextureFormat.Alpha8};
    /// <summary>
    /// In-flight requests, keyed by the caller's path rather than the full URL.
    /// </summary>
    private static Dictionary<string, WWW> sCurrentRequests = new Dictionary<string, WWW>();

    /// <summary>
    /// Builds the year, then a three-digit day of the year, two-digit hour and two-digit minute;
    /// day 5 at 14:07 appends 005, 14 and 07 to the year.
    /// </summary>
    public static string GenerateRevisionKey(){
        string revisionKey = DateTime.Now.Year.ToString();
        if (DateTime.Now.DayOfYear < 10){
            revisionKey += "0";
        }
        if (DateTime.Now.DayOfYear < 100){
            revisionKey += "0";
        }
        revisionKey += DateTime.Now.DayOfYear;

        if (DateTime.Now.Hour < 10){
            revisionKey += "0";
        }
        revisionKey += DateTime.Now.Hour;

        if (DateTime.Now.Minute < 10){
            revisionKey += "0";
        }
        revisionKey += DateTime.Now.Minute;
        return revisionKey;
    }
    /// <summary>
    /// Stores the key in a file next to the cached file; a null or empty key writes nothing.
    /// </summary>
    private static void WriteRevisionKey(string path, string key){
      if (path != null && path.Length > 0 && key != null && key.Length > 0){
        path += ".revision";
        StreamWriter f = File.CreateText(path);
        f.Write(key);
        f.Close();
      }
    }
	/// <summary>
	/// Resolves the path fully and requires it to start with the cache root plus a separator. A
	/// path such as "../x" that climbs out of the cache, or one that fails to resolve, is refused.
	/// </summary>
	private static bool IsInsideCache(string localPath) {
		try {
			string cacheRoot = Path.GetFullPath(Path.Combine(Application.persistentDataPath, "cache")).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(localPath);
			return fullPath.StartsWith(cacheRoot, StringComparison.Ordinal);
		} catch (Exception) {
			return false;
		}
	}

	/// <summary>
	/// Deletes the whole cache directory, including the revision files.
	/// </summary>
	public static void Clear() {
		string path = Path.Combine(Application.persistentDataPath, "cache");
		if(Directory.Exists(path)) {
			Directory.Delete(path, true);
		}
	}
 
    /// <summary>
    /// A hit needs a non-empty key and both files to exist, so loads with no key always go to the
    /// network.
    /// </summary>
    private static bool RevisionMatches(string path, string key){
        string revPath = path + ".revision";

        bool fileExists = File.Exists(path);
        bool revExists = fileExists && File.Exists(revPath);
        if (key != null && key.Length > 0 && fileExists && revExists){
          string pathRevision;
          pathRevision = File.ReadAllText(revPath);
          return pathRevision == key;
        }
        return false;
    }

    /// <summary>
    /// A second caller for the same path waits on the first caller's WWW instead of starting
    /// another one.
    /// </summary>
    private static WWW FindOrCreateRequest(string path, string url) {
        WWW request;
        if(sCurrentRequests.ContainsKey(path)) {
            request = sCurrentRequests[path];
        } else {
            request = new WWW(url);
            sCurrentRequests[path] = request;
        }
        return request;
    }
    
    private static void GetBytes(MonoBehaviour owner, string path, Action<byte[]> result, string revisionKey){
        if(string.IsNullOrEmpty(path)){
            return;
        }

        if(path.StartsWith("file://")) {
            owner.StartCoroutine(LoadBytesInternal(path, path, result, revisionKey, true));            
        } else {
            string localBasePath = Application.persistentDataPath;
            string localPath = localBasePath + "/cache/";

            string webPath = path;
            // Relative paths get the configured server prefix and are cached under the same
            // relative path. Absolute URLs drop everything up to and including ://, so the host
            // becomes the first cache folder.
            if(!webPath.StartsWith("http://") && !webPath.StartsWith("https://")) {
                webPath = Config.GetString("server") + webPath;
                localPath += path;
            } else {
                localPath += path.Substring(path.IndexOf("://") + 3);
            }
            if(revisionKey != null){
              webPath = webPath + "?v=" + WWW.EscapeURL(revisionKey);
            }

            if(!string.IsNullOrEmpty(sLocalBasePath)) {
                webPath = sLocalBasePath + path;
            }
            
            // A cache hit calls result before GetBytes returns, while a miss calls it later from
            // the coroutine.
            if (IsInsideCache(localPath) && RevisionMatches(localPath, revisionKey)){
              result(File.ReadAllBytes(localPath));
            }
            else{
              // If we didn't get it from local, get it from the server.
              owner.StartCoroutine(LoadBytesInternal(path, webPath, result, revisionKey, false));
            }
        }
    }
    
    private static IEnumerator LoadBytesInternal(string path, string fullPath, Action<byte[]> result, string revisionKey, bool local = false){
        WWW request = FindOrCreateRequest(path, fullPath);
        yield return request;
        // The entry is removed only while it still holds this request, so a newer request
        // registered for the same path stays tracked.
        if(sCurrentRequests.ContainsKey(path) && sCurrentRequests[path] == request) {
            sCurrentRequests.Remove(path);
        }
        // On error only a log entry is written, and result is not called.
        if(!string.IsNullOrEmpty(request.error)){
            Debug.LogError("Could not load from server: " + request.error + "\n" + request.url);
        } else {
            byte[] bytes = request.bytes;
            if(!local){
                string localBasePath = Application.persistentDataPath;
                string localPath = localBasePath + "/cache/";
                if(!path.StartsWith("http://") && !path.StartsWith("https://")) {
                    localPath += path;
                } else {
                    localPath += path.Substring(path.IndexOf("://") + 3);
                }
                if(IsInsideCache(localPath)){
                    // Creates every missing folder up to the last '/' before writing the file.
                    Directory.CreateDirectory(localPath.Substring(0, localPath.LastIndexOf('/')));
                    FileStream f = File.Create(localPath);
                    f.Write(bytes, 0, bytes.Length);
                    f.Close();
                    WriteRevisionKey(localPath, revisionKey);
                }
            }
            result(bytes);
        }
    }
    
    private static IEnumerator GetText(string path, Action<string> result, string revisionKey){
        if(string.IsNullOrEmpty(path)){
            yield break;
        }

        string webPath = path;
        if(!webPath.StartsWith("http://") && !webPath.StartsWith("https://")) {
            webPath = Config.GetString("server") + webPath;
        }
        if(revisionKey != null){
          webPath = webPath + "?v=" + WWW.EscapeURL(revisionKey);
        }
        string localBasePath = Application.persistentDataPath;
        string localPath = Path.Combine(localBasePath, "cache/" + path);
        
        if (IsInsideCache(localPath) && RevisionMatches(localPath, revisionKey)){
          result(File.ReadAllText(localPath));
          yield break;
        }

        // Only the caller that created the request writes the cache file; later callers sharing it
        // just receive the text.
        bool newRequest = !sCurrentRequests.ContainsKey(path);
        WWW request = FindOrCreateRequest(path, webPath);
        yield return request;
        if(sCurrentRequests.ContainsKey(path) && sCurrentRequests[path] == request) {
            sCurrentRequests.Remove(path);
        }
        if(!string.IsNullOrEmpty(request.error)){
            Debug.Log("Could not load from server: " + webPath + "\n" + request.error);
        } else {
            if(newRequest){
                string p = Application.persistentDataPath + "/cache/" + path;
                if(IsInsideCache(p)){
                    Directory.CreateDirectory(p.Substring(0, p.LastIndexOf('/')));
                    StreamWriter f = File.CreateText(p);
                    f.Write(request.text);
                    f.Close();
                    WriteRevisionKey(p, revisionKey);
                }
            }
            result(request.text);
        }
    }
    
    public static Coroutine LoadString(MonoBehaviour owner, string path, Action<string> result, string revisionKey = null){
        return owner.StartCoroutine(GetText(path, result, revisionKey));
    }
    
    public static void LoadTexture(MonoBehaviour owner, string path, Action<Texture2D> result, string revisionKey = null, TextureWrapMode wrapMode = TextureWrapMode.Repeat, bool mipMaps = true, bool linear = false, WWWTextureFormat format = WWWTextureFormat.ARGB32, FilterMode filter = FilterMode.Bilinear, int anisoLevel = 1){
        GetBytes(owner, path, delegate(byte[] bytes){
            // Null or empty data produces no callback.
            if(bytes != null && bytes.Length > 0) {
                // The 4x4 size is a placeholder that LoadImage replaces with the decoded image
                // size. Apply(true, true) refreshes mipmaps and drops the CPU-side copy of the
                // pixels.
                Texture2D texture = new Texture2D(4, 4, sFormatMap[(int)format], mipMaps, linear);
                texture.LoadImage(bytes);
                texture.name = path;
                texture.wrapMode = wrapMode;
                texture.filterMode = filter;
                texture.anisoLevel = anisoLevel;
                texture.Apply(true, true);
                result(texture);
            }
        }, revisionKey);
    }
}
