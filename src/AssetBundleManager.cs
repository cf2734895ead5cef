/*
 * Maps logical bundle names to the variant actually shipped, downloads each bundle and its
 * dependencies through the Unity cache, and hands out loaded bundles by reference count. Every
 * public load or unload first runs the name through RemapVariantName, so the variant map built
 * from the manifest must exist before regular loads. Initialize starts by fetching the manifest
 * bundle itself. Each frame, Update drains delayed unloads and advances downloads within a time
 * budget while the network is verified. It also retries failures, moves finished downloads into
 * the loaded table, ticks queued operations and starts one preload when idle. Loads and unloads
 * must be paired, since each load adds one reference to the bundle and to every dependency.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class AssetBundleManager : SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest> 
{
	/// <summary>
	/// Download events carry the remapped bundle name; progress is only reported for requests that
	/// are neither finished nor in error.
	/// </summary>
	public UnityEngine.Events.UnityAction<string     > OnDownloadBegin;
	public UnityEngine.Events.UnityAction<string,float> OnDownloadProgress;
	public UnityEngine.Events.UnityAction<string,string> OnDownloadFinished;		// second param is optional error string
	public UnityEngine.Events.UnityAction<string,string> OnDownloadError;			// second param is optional error string

	/// <summary>
	/// Update stops walking the download list once this many milliseconds have passed in one frame;
	/// the remaining downloads are visited next frame.
	/// </summary>
	public static float maxMsPerFrame = 10.0f;

	/// <summary>
	/// Declaration order is the quality order GenerateVariantMap ranks by, and each name is used
	/// verbatim as the bundle suffix after the dot; numVariants is only the count.
	/// </summary>
	public enum BundleVariantLevel : int
	{
		ld = 0,
		sd,
		hd,
		xd,

		numVariants
	}

	/// <summary>
	/// One in-flight request per bundle name. refCount counts the callers waiting for it and starts
	/// at 1 for the request that created it; it may fall to 0 if every caller unloads before the
	/// download completes. retry counts toward the limit checked in Retry.
	/// </summary>
	class DownloadWithRetry
	{
		public WWW    download  = null;
		public int    retry    = 0;
		public int    refCount = 1;
		public string assetBundleName;
		
		public DownloadWithRetry(string nm, WWW dl)
		{
			download = dl;
			retry    = 0;
			assetBundleName = nm;
		}
	}

	private static BundleVariantLevel _variantLevel = BundleVariantLevel.hd;		// this SHOULD also be moved to a config (maybe UXConfig as a VariantLevel class concept), but it's spec'ed to this for now

	private AssetBundleManifest _assetBundleManifest = null;
	private HashSet<string> allBundleNames = null;

	/// <summary>
	/// Gives the folder segment used in download URLs; platforms not listed, including the editors,
	/// get null.
	/// </summary>
	public string GetPlatformFolderForAssetBundles(RuntimePlatform platform)
	{
		switch(platform)
		{
		case RuntimePlatform.Android:
			return "android";
		case RuntimePlatform.IPhonePlayer:
			return "ios";
		case RuntimePlatform.OSXWebPlayer:
		case RuntimePlatform.WindowsWebPlayer:
			return "webplayer";
		case RuntimePlatform.WindowsPlayer:
			return "win64";
		case RuntimePlatform.OSXPlayer:
			return "osx";
		case RuntimePlatform.WebGLPlayer:
			return "webgl";
		// Add more build targets for your own.
		default:
			return null;
		}
	}

	/// <summary>
	/// Static so it can be set before the instance exists; before isReady the new level is only
	/// stored and takes effect when a manifest is assigned and the map is built.
	/// </summary>
	public static BundleVariantLevel variantLevel
	{
		get
		{
			return _variantLevel;
		}
		set
		{
			if(_variantLevel != value)
			{
				_variantLevel = value;

				if(AssetBundleManager.instance.isReady)
				{
					// we are live and just changing the variant level -- regen the variant map!
					Debug.LogError("Regenerating bundle map after initialization, this will cause a glitch, 2+ megs of alloc, etc");
					AssetBundleManager.instance.GenerateVariantMap();
				}
			}
		}
	}


	/// <summary>
	/// Assigning a non-null manifest immediately builds the variant map, which also marks the
	/// manager ready; null is rejected and the previous manifest is kept.
	/// </summary>
	public AssetBundleManifest assetBundleManifest
	{
		get
		{
			return _assetBundleManifest;
		}
		set
		{
			if(value != null)
			{
				_assetBundleManifest = value;
				GenerateVariantMap();
			}
			else
			{
				Debug.LogError("null asset bundle manifest not allowed");
			}
		}
	}


	/// <summary>
	/// Loads all from asset bundle. NOTE: Will load all asset bundle dependencies too.
	/// </summary>
	/// <returns>The objects from the AssetBundle.</returns>
	/// <param name="assetBundleName">Name.</param>
	public IEnumerator LoadAllFromAssetBundle<T>(string assetBundleName, List<T> result) where T : UnityEngine.Object
	{
		if (result == null)
		{
			result = new List<T>();
		}
		else
		{
			result.Clear();
		}

		assetBundleName = RemapVariantName(assetBundleName);

		// Polls once per frame until the bundle and all its dependencies are loaded or an error is
		// recorded. The reference added here is not released in this method, so the caller must
		// unload the bundle when done.
		LoadAssetBundle(assetBundleName, false);

		string error = null;
		LoadedAssetBundle bundle = GetLoadedAssetBundle(assetBundleName, out error, false);
		while (bundle == null && string.IsNullOrEmpty(error))
		{
			bundle = GetLoadedAssetBundle(assetBundleName, out error, false);
			yield return null;
		}

		// On any recorded error the list is left empty.
		if (string.IsNullOrEmpty(error))
		{
			AssetBundleRequest request = bundle.m_AssetBundle.LoadAllAssetsAsync<T>();
			while (request.isDone == false)
			{
				yield return null;
			}
			
			if (request.allAssets != null && request.allAssets.Length > 0)
			{
				result.AddRange(ConvertObjects<T>(request.allAssets));
			}
		}

		result = null;
	}
	
	/// <summary>
	/// Loads an asset from a bundle that is already loaded.
	/// </summary>
	/// <returns>The asset, or null if the bundle is not loaded or does not contain it.</returns>
	/// <param name="assetBundleName">Name.</param>
	public T LoadAssetFromCachedBundle<T>(string assetBundleName, string assetName) where T : UnityEngine.Object
	{
		string err;
		// No load is started here; null is returned while the bundle or any dependency is still
		// downloading.
		LoadedAssetBundle lab = GetLoadedAssetBundle(assetBundleName, out err, false);
		
		if (lab == null || !lab.m_AssetBundle.Contains(assetName))
		{
			return null;
		}

		return lab.m_AssetBundle.LoadAsset<T>(assetName);
	}
	
	public string PrintLoadingState()
	{
		string str = "DownloadingWWW\n";
		foreach (DownloadWithRetry dwt in downloadingWWW)
		{
			str += dwt.assetBundleName + "  refs: " + dwt.refCount + "  retry: " + dwt.retry + "   " + (dwt.download.error == null ? "" : dwt.download.error) + "\n";
		}
		
		str += "InProgress\n";
		foreach (var op in inProgressOperations)
		{
			str += op.PrintState();
		}
		
		return str;
	}
	
	public void PreloadBundle(string assetBundleName, bool immediate = false)
	{
		assetBundleName = RemapVariantName(assetBundleName);
		
		// Nothing happens when the remapped bundle's current manifest hash is already in the Unity
		// cache.
		if (!Caching.IsVersionCached(baseDownloadUrl + assetBundleName, assetBundleManifest.GetAssetBundleHash(assetBundleName)))
		{
			if (immediate)
			{
				// Loading then unloading at once leaves the download with refCount 0, so Update
				// caches it, unloads the bundle on arrival and releases its dependencies. If the
				// bundle was already loaded, the pair nets zero on its count.
				LoadAssetBundle(assetBundleName);
				UnloadAssetBundle(assetBundleName);
			}
			else
			{
				// Queued names are started one at a time by Update, only when no download or
				// operation is running.
				preloadQueue.Enqueue(assetBundleName);
			}
		}
	}
	
	public int FileCount(string assetBundleName)
	{
		// Counts the bundle itself plus its unique remapped dependencies, e.g. 1 + 3 = 4 for a
		// bundle with three. It reads and fills the same cache as LoadDependencies.
		int numFiles = 1;
		
		assetBundleName = RemapVariantName(assetBundleName);
		
		string[] dependencies = null;
		if(!dependencyMap.TryGetValue(assetBundleName, out dependencies))
		{
			dependencies = BuildDependencyEntry(assetBundleName);
		}
		
		numFiles += dependencies.Length;
		
		return numFiles;
	}
	
	public bool ExistsAndBundleIsDownloaded(string assetBundleName, string assetName)
	{
		string err;
		LoadedAssetBundle lab = GetLoadedAssetBundle(assetBundleName, out err, false);

		if (lab == null || !lab.m_AssetBundle.Contains(assetName))
		{
			return false;
		}

		return true;
	}
	
	public T[] GetAllAssetsFromLoadedBundle<T>(string bundle) where T : UnityEngine.Object
	{
		List<T> resultList = new List<T>();
		
		string err;
		LoadedAssetBundle lab = GetLoadedAssetBundle(bundle, out err, false);
		if (lab == null)
		{
			Debug.LogError(err);
			return null;
		}

		// Loads every asset regardless of type, then drops those that do not convert to T.
		UnityEngine.Object[] res = lab.m_AssetBundle.LoadAllAssets();

		T[] array = ConvertObjects<T>(res);
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] != null)
			{
				resultList.Add(array[i]);
			}
		}

		return resultList.ToArray();
	}
	
	public static T[] ConvertObjects<T>(UnityEngine.Object[] objs) where T : UnityEngine.Object
	{
		// Keeps nulls for items that do not convert, so the result has the same length and order
		// as the input.
		T[] obj = new T[objs.Length];
		for (int i = 0; i < objs.Length; i++)
		{
			obj[i] = ConvertObject<T>(objs[i]);
		}
		
		return obj;
	}

	public static T ConvertObject<T>(UnityEngine.Object o) where T : UnityEngine.Object
	{
		// A GameObject requested as a Component type resolves to that component on it; any other
		// type mismatch gives null.
		GameObject go = o as GameObject;
		if (go != null && typeof(T).IsSubclassOf(typeof(Component)))
		{
			return go.GetComponent<T>();
		}

		return o as T;
	}
	
	public T GetAssetFromLoadedBundle<T>(string bundle, string asset) where T : UnityEngine.Object
	{
		string err;
		LoadedAssetBundle lab = GetLoadedAssetBundle(bundle, out err, false);
		if (lab == null)
		{
			Debug.LogError("Asset Loading Error : " + err + " from " + bundle + "/" + asset + ", from " + baseDownloadUrl);

			return null;
		}
		
		return ConvertObject<T>(lab.m_AssetBundle.LoadAsset(asset));		// need to handle load asset when we override assets with extended textures
	}
	
	public bool isLoading
	{
		get
		{
			return downloadingWWW.Count > 0 || inProgressOperations.Count > 0;
		}
	}
	
	/// <summary>
	/// A bundle counts as loaded only when it and every recorded dependency are in the loaded
	/// table, so null means still pending. A recorded download error is passed out through error.
	/// Manifest lookups skip the variant remap.
	/// </summary>
	public LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error, bool isManifest = false)
	{
		if (!isManifest)
		{
			assetBundleName = RemapVariantName(assetBundleName);
		}

		if (downloadingErrors.TryGetValue (assetBundleName, out error))
		{
			return null;
		}
		
		LoadedAssetBundle bundle = null;
		loadedAssetBundles.TryGetValue(assetBundleName, out bundle);
		if (bundle == null)
		{
			return null;
		}

		// No dependencies are recorded, only the bundle itself is required.
		string[] dependencies = null;
		if (!dependencyMap.TryGetValue(assetBundleName, out dependencies))
		{
			return bundle;
		}

		// Make sure all dependencies are loaded
		foreach (string dependency in dependencies)
		{
			// A failed dependency ends the wait: the bundle is returned with that dependency's
			// error in error, so polling callers stop and skip loading assets.
			if (downloadingErrors.TryGetValue (dependency, out error))
			{
				return bundle;
			}
			
			// Wait all the dependent assetBundles being loaded.
			LoadedAssetBundle dependentBundle;
			loadedAssetBundles.TryGetValue(dependency, out dependentBundle);
			if (dependentBundle == null)
			{
				return null;
			}
		}
		
		return bundle;
	}
	
	/// <summary>
	/// In-flight requests; an entry moves to loadedAssetBundles when its download completes with a
	/// reference still held.
	/// </summary>
	private List<DownloadWithRetry> downloadingWWW = new List<DownloadWithRetry>();
	private Dictionary<string, LoadedAssetBundle> loadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
	/// <summary>
	/// Failures after the final retry; entries stay until UnloadAllBundles, so later lookups of
	/// that name keep returning the error.
	/// </summary>
	private Dictionary<string, string> downloadingErrors = new Dictionary<string, string>();
	private List<AssetBundleLoadOperation> inProgressOperations = new List<AssetBundleLoadOperation>();
	
	/// <summary>
	/// Remapped, de-duplicated dependency lists cached by bundle name; an entry is dropped when its
	/// bundle is fully unloaded.
	/// </summary>
	private Dictionary<string, string[]> dependencyMap = new Dictionary<string, string[]>();
	/// <summary>
	/// Maps a base name or a non-configured variant name to the chosen variant; names absent here
	/// are used as given.
	/// </summary>
	private Dictionary<string, string> variantMap = new Dictionary<string, string>();
	
	private string baseDownloadUrl = string.Empty;
	/// <summary>
	/// Names waiting for a background cache fill, consumed one per idle frame by Update.
	/// </summary>
	private Queue<string> preloadQueue = new Queue<string>();
	
	public void Init()
	{
		Initialize();
	}
	
	public bool isReady
	{ 
		get; private set;
	}
	
	// Load AssetBundleManifest.
	public AssetBundleLoadManifestOperation Initialize()
	{
		string platformFldr = string.Empty;
		
		platformFldr = GetPlatformFolderForAssetBundles(Application.platform);
		
		// An empty compression variant and "etc2/" share the "default/" folder. Other values
		// become the folder name and must end with a slash, because they are concatenated
		// directly.
		string compressionFolder = PerformanceManager.currentLevel.textureCompressionVariant;
		if (string.IsNullOrEmpty(compressionFolder) || compressionFolder == "etc2/")
		{
			compressionFolder = "default/";
		}

		if (GameInit.exists)
		{
			// Online
			string fullScheme = ConfigFromServer.Instance.asset_server;

			if (fullScheme == null)
			{
				fullScheme = Config.GetString("asset_server");
			}

			// Produces asset_server + "bundles/<platform>/<compression folder><client
			// version>/<bundle version>/". The server-supplied asset_server is preferred over the
			// local config value.
			baseDownloadUrl = fullScheme + "bundles/" + platformFldr + "/";
			baseDownloadUrl += compressionFolder;

			// make sure the asset bundle manifest matches the supported numbers
			baseDownloadUrl += BuildVersion.ClientVersion + "/" + ConfigFromServer.Instance.assetBundleVersion + "/";
		}
		// BEST PRACTICES: ALWAYS use Application.dataPath to have absolute paths in tests inside the editor.
		// All stuff coming from an ABManifest should be treated as a "file" and not as an absolute path.
		else if (Application.platform == RuntimePlatform.OSXEditor)
		{
			// NOTE: This will only be true in the editor - iOS/Android/macPC/winPC/etc. will have their own root URLs based on their respective platform and their local asset cache
			baseDownloadUrl = "file://" + Application.dataPath.Substring(0, Application.dataPath.LastIndexOf("/Assets")) + "/Builds/Game/" + platformFldr + "/asset_bundles/";
		}
		else if (Application.platform == RuntimePlatform.WindowsEditor)
		{
			// NOTE: This will only be true in the editor - iOS/Android/macPC/winPC/etc. will have their own root URLs based on their respective platform and their local asset cache
			baseDownloadUrl = "file://" + Application.dataPath.Substring(0, Application.dataPath.LastIndexOf("/Assets")) + "/Builds/Game/" + platformFldr + "/asset_bundles/";
		}
		else if (Application.platform == RuntimePlatform.OSXPlayer)
		{
			// Cuts dataPath back to before "/Contents", then drops the last path segment, so
			// bundles are read from an asset_bundles folder beside the application package.
			baseDownloadUrl = "file://" + Application.dataPath.Substring(0, Application.dataPath.LastIndexOf("/Contents"));
			baseDownloadUrl = baseDownloadUrl.Substring(0, baseDownloadUrl.LastIndexOf("/")) + "/asset_bundles/";
		}
		else if (Application.platform == RuntimePlatform.WindowsPlayer)
		{
			baseDownloadUrl = "file://" + Application.dataPath + "/asset_bundles/";
		}

		// The manifest bundle is loaded by its plain name, with no hash or variant remap, since
		// neither exists before the manifest arrives; the returned operation is ticked by Update.
		LoadAssetBundle("asset_bundles", true);
		var operation = new AssetBundleLoadManifestOperation("asset_bundles", "AssetBundleManifest");
		inProgressOperations.Add(operation);

		return operation;
	}
	
	// Load AssetBundle and its dependencies.
	public void LoadAssetBundle(string assetBundleName, bool isLoadingAssetBundleManifest = false)
	{
		// Each call adds one reference to the bundle and one to each dependency, so every call
		// must be matched by one UnloadAssetBundle.
		if (!isLoadingAssetBundleManifest)
		{
			assetBundleName = RemapVariantName(assetBundleName);
		}
		
		LoadAssetBundleInternal(assetBundleName, isLoadingAssetBundleManifest);
		
		if (!isLoadingAssetBundleManifest)
		{
			LoadDependencies(assetBundleName);
		}
	}
	
	public System.Collections.Generic.HashSet<string> GetAllAssetBundleNames()
	{
		// Built lazily from the manifest; an empty set is rebuilt on each call, so the Clear in
		// UnloadAllBundles forces a refresh.
		if(allBundleNames == null || allBundleNames.Count == 0)
		{
			allBundleNames = new HashSet<string>(assetBundleManifest.GetAllAssetBundles());
		}
		return allBundleNames;
	}
	
	public bool AssetBundleExists(string name)
	{
		name = RemapVariantName(name);
		return GetAllAssetBundleNames().Contains(name);
	}

	//
	// bundle variant maps
	//
	public void GenerateVariantMap()
	{
		if(assetBundleManifest == null)
		{
			return; // this can happen in the editor, we dynamically load
		}

		string[] srcVariantStrings;
		BundleVariantLevel currentLevel = variantLevel;

		srcVariantStrings = assetBundleManifest.GetAllAssetBundlesWithVariant();
		if(srcVariantStrings == null || srcVariantStrings.Length == 0)
		{
			// Bad Stuff
			Debug.LogError("bundlesWithVariant is null or empty");
		}

		int numLevels = (int)BundleVariantLevel.numVariants;
		string languageKey = string.Empty;
		if (LanguageManager.CurrentLanguage != LanguageManager.ISOLanguage.EN)
		{
			languageKey = "_" + LanguageManager.CurrentLanguage.ToString().ToLower();
		}

		string[] valueTested = new string[numLevels]; 		// mainly for editor debugging, can remove if we need to
		for(int iVariant = 0; iVariant < srcVariantStrings.Length; iVariant++)
		{
			if(string.IsNullOrEmpty(srcVariantStrings[iVariant]))
			{
				Debug.LogError("bundle with variant name is null");
				continue;
			}

			if( !srcVariantStrings[iVariant].Contains("."))
			{
				Debug.LogError("Bundle with variant without variant in it " + srcVariantStrings[iVariant]);
				continue;
			}

			// Only the text before the first dot is the base name, so "ui.sd" gives "ui".
			string baseName = srcVariantStrings[iVariant].Substring(0, srcVariantStrings[iVariant].IndexOf("."));

			string bestFound = null;
			// Example with the level set to hd and the manifest holding ui.sd and ui.xd. sd is
			// found first and becomes bestFound. xd is found, but 3 is above 2, so bestFound stays
			// ui.sd. Both names are recorded in valueTested.
			for(int iLevel = 0; iLevel < numLevels; iLevel++)
			{
				// reset the slot for this bundle
				valueTested[iLevel] = null;

				BundleVariantLevel curLevel = (BundleVariantLevel)iLevel;

				string tstName = baseName + "." + curLevel.ToString();

				int tstIdx = System.Array.IndexOf(srcVariantStrings, tstName);
				if(tstIdx >= 0)
				{
					// select original level based on user config
					// don't put this in the remap even if different
					if(currentLevel != curLevel)
					{
						valueTested[iLevel] = tstName; // and set so we clean up after
					}

					// prefer the highest level not above the configured one, else the lowest available
					if(bestFound == null || iLevel <= (int)variantLevel)
					{
						bestFound = tstName;
					}
				}
			} // end level loop

			if(!string.IsNullOrEmpty(bestFound))
			{
				// Continuing the example: ui -> ui.sd, and each recorded variant maps to it too,
				// e.g. ui.xd -> ui.sd. A variant at the configured level is never recorded, so its
				// own name is not remapped here.
				variantMap[baseName] = bestFound;

				for(int iLevel = 0; iLevel < numLevels; iLevel++)
				{
					string subKey = valueTested[iLevel];
					if(!string.IsNullOrEmpty(subKey))
					{
						// for non-default languages modify the best found to expect the language appended
						// this is only used for objectives (localized backgrounds), all other items should have the key set in config to no variant
						// and the default language only gets "base"
						if(!string.IsNullOrEmpty(languageKey))
						{
							// For a non-English language, "_" plus the lowercased language name is
							// tried on the chosen name and kept only if such a bundle exists. The
							// base-name entry was written before this and keeps the unsuffixed
							// name.
							string bfTest = bestFound + languageKey;
							if(GetAllAssetBundleNames().Contains(bfTest))
							{
								bestFound = bfTest;
							}
						}
						variantMap[subKey] = bestFound;
					}
				}
			} // end if bestfound
		}

		srcVariantStrings = null;
		valueTested = null;

		System.GC.Collect();

		// isReady first becomes true here, which is what lets later variantLevel changes rebuild
		// the map.
		isReady = true;
	}

	public string RemapVariantName(string assetBundleName)
	{
		// Null or empty names are logged and returned unchanged.
		if(string.IsNullOrEmpty(assetBundleName))
		{
			Debug.LogError("Trying to load null asset bundle");
			return assetBundleName;
		}

		
		string remappedName;
		if(variantMap.TryGetValue(assetBundleName, out remappedName))
		{
			return remappedName;
		}
		
		return assetBundleName;
	}

	// Where we get all the dependencies and load them all.
	private void LoadAssetBundleInternal(string assetBundleName, bool isLoadingAssetBundleManifest)
	{
		// Check if the assetBundle has already been processed.
		if (string.IsNullOrEmpty(assetBundleName))
		{
			Debug.LogWarning("assetBundleName not provided");
		}

		LoadedAssetBundle bundle = null;
		loadedAssetBundles.TryGetValue(assetBundleName, out bundle);

		// An already loaded bundle just gains a reference; a bundle still downloading adds to that
		// request's refCount, so one download serves all callers.
		if (bundle != null)
		{
			bundle.m_ReferencedCount++;
			return;
		}

		for (int i = 0; i < downloadingWWW.Count; i++)
		{
			if (downloadingWWW[i].assetBundleName == assetBundleName)
			{
				downloadingWWW[i].refCount++;
				return;
			}
		}
		
		if (string.IsNullOrEmpty(baseDownloadUrl))
		{
			Debug.LogWarning("baseDownloadUrl not provided");
		}
		WWW download = null;
		string url = baseDownloadUrl + assetBundleName;

		// For manifest assetbundle, always download it as we don't have hash for it.
		if (isLoadingAssetBundleManifest)
		{
			download = new WWW(url);
		}
		else
		{
			if (assetBundleManifest == null)
			{
				Debug.LogWarning("assetBundleManifest was null");
				return;
			}

			// Unity reuses a cached copy only when it was stored under this manifest hash, so a
			// changed bundle downloads again; a CRC of 0 skips the CRC check.
			download = WWW.LoadFromCacheOrDownload(url, 
			                                       assetBundleManifest.GetAssetBundleHash(assetBundleName), 0);
		}
		
		downloadingWWW.Add(new DownloadWithRetry(assetBundleName, download));
		
		if(OnDownloadBegin != null)
		{
			OnDownloadBegin(assetBundleName);
		}
	}
	
	private string[] BuildDependencyEntry(string assetBundleName)
	{
		string[] dependencies = assetBundleManifest.GetAllDependencies(assetBundleName);
		// Bundles with no dependencies are not cached, so the manifest is queried again next time.
		if(dependencies.Length == 0)
		{
			return dependencies;
		}
		
		List<string> uniqueList = new List<string>(dependencies.Length);
		for(int d = 0; d < dependencies.Length; d++)
		{
			// Remapping can turn two variants into one name or into the bundle itself, so
			// duplicates and self references are dropped; e.g. a.sd and a.xd both remapped to a.sd
			// leave [a.sd].
			dependencies[d] = RemapVariantName(dependencies[d]);
			if(!uniqueList.Contains(dependencies[d]) && assetBundleName != dependencies[d])
			{
				uniqueList.Add(dependencies[d]);
			}
		}
		
		dependencies = uniqueList.ToArray();
		
		dependencyMap[assetBundleName] = dependencies;
		
		return dependencies;
	}
	
	// Find out the dependencies of the specified assetBundle and load them.
	private void LoadDependencies(string assetBundleName)
	{
		if (assetBundleManifest == null) 
		{
			Debug.LogError("Please initialize AssetBundleManifest by calling AssetBundleManager.Initialize()");
			return;
		}
		
		// Get dependecies from the AssetBundleManifest object..
		string[] dependencies;
		if(!dependencyMap.TryGetValue(assetBundleName, out dependencies))
		{
			dependencies = BuildDependencyEntry(assetBundleName);
		}
		
		// Load dependencies
		for (int i = 0; i < dependencies.Length; i++)
		{
			// Dependencies go through the internal path only, so their own dependencies are not
			// walked here; the manifest's GetAllDependencies already lists indirect ones.
			LoadAssetBundleInternal(dependencies[i], false);
		}
	}
	
	/// Unload assetbundle and its dependencies.
	public void UnloadAssetBundle(string assetBundleName)
	{
		assetBundleName = RemapVariantName(assetBundleName);
		
		UnloadAssetBundleInternal(assetBundleName);
	}

	List<string> bundlesToUnload = new List<string>(20);
	public void UnloadAssetBundleDelayed( string assetBundleName )
	{
		// Names are stored as given and run through UnloadAssetBundle at the start of the next
		// Update.
		bundlesToUnload.Add( assetBundleName );
	}
	
	private void UnloadDependencies(string assetBundleName)
	{
		string[] dependencies = null;

		if (!dependencyMap.TryGetValue(assetBundleName, out dependencies))
		{
			return;
		}
			
		// Loop dependencies.
		for (int i = 0; i < dependencies.Length; i++)
		{
			UnloadAssetBundleInternal(dependencies[i]);
		}
	}
	
	private DownloadWithRetry GetDownloadingWWW(string assetBundleName)
	{
		// potentially could keep a dictionary of the downloaded with retry lists
		for(int i = 0; i < downloadingWWW.Count; i++ )
		{
			if(downloadingWWW[i].assetBundleName == assetBundleName)
			{
				return downloadingWWW[i];
			}
		}
		
		return null;
	}
	
	private bool RemoveDownload(string assetBundleName)
	{
		DownloadWithRetry dwt = GetDownloadingWWW(assetBundleName);
		
		if(dwt != null)
		{
			// Only the count drops while the request keeps running; when it completes at 0, Update
			// unloads the bundle and its dependencies.
			dwt.refCount--;
			
			return true;
		}
		
		return false;
	}
	
	private void UnloadAssetBundleInternal(string assetBundleName)
	{
		// A bundle still downloading is released by lowering the request's count; its dependencies
		// are released later, when that download completes.
		if(RemoveDownload(assetBundleName))
		{
			return;
		}
		
		string error;
		LoadedAssetBundle bundle = GetLoadedAssetBundle(assetBundleName, out error, false);
		if (bundle == null)
		{
			Debug.LogWarning("Trying to unload asset bundle which is already unloaded: " + assetBundleName);
			return;
		}

		// At zero the bundle and every object loaded from it are unloaded, each dependency loses
		// one reference, and the cached dependency list is dropped so the next load rebuilds it.
		if (--bundle.m_ReferencedCount == 0)
		{
			if (bundle.m_AssetBundle != null)
			{
				bundle.m_AssetBundle.Unload(true);
			}
			
			UnloadDependencies(assetBundleName);
			dependencyMap.Remove(assetBundleName);
			loadedAssetBundles.Remove(assetBundleName);
		}
	}
	
	private void Retry(DownloadWithRetry dwt)
	{
		WWW req = dwt.download;
		
		TalreRia.Net.HttpStatusCode statusCode = TalreRia.WebRequestUtil.GetStatusCode(req);
			
		// Retry:
		if(dwt.retry < 2)
		{
			// While retry is below 2 the request is recreated from the same URL; only a NotFound
			// status advances the counter.
			string url = req.url;
			dwt.download.Dispose();
			dwt.download = new WWW(url);

			if(statusCode == TalreRia.Net.HttpStatusCode.NotFound) //404 URL_ASSETS_NOT_FOUND
			{
				dwt.retry++;
			}
		}
		else
		{
			// notify listeners of the failure
			downloadingErrors[dwt.assetBundleName] = req.error;
			// By here the error is stored for GetLoadedAssetBundle; both error and finished events
			// fire, then the entry is dropped and its request disposed.
			if(OnDownloadError != null)
			{
				OnDownloadError(dwt.assetBundleName, req.error);
			}
			if(OnDownloadFinished != null)
			{
				OnDownloadFinished(dwt.assetBundleName, req.error);
			}
			
			downloadingWWW.Remove(dwt);
			req.Dispose();
		}
	}
	
	Stopwatch updateTimer = new Stopwatch();
	private void Update ()
	{
		// Delayed unloads run first, before any download can complete this frame.
		for (int i = 0; i < bundlesToUnload.Count; i++)
		{
			UnloadAssetBundle( bundlesToUnload[i] );
		}
		bundlesToUnload.Clear();

		updateTimer.Reset();
		updateTimer.Start();

		bool netGood = true;
		// Without the reachability checker downloads always proceed; with it, they only advance
		// while its status is NetVerified.
		if(InternetReachabilityVerifier.Instance != null)
		{
			netGood = InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified;
		}
		

		// Process downloads only while the network is verified, within the frame time budget
		if (downloadingWWW.Count > 0 && netGood)
		{
			for(int i = 0; i < downloadingWWW.Count; i++)
			{
				DownloadWithRetry dwt = downloadingWWW[i];
				WWW req = dwt.download;
			
				// A request in error goes to Retry, which either replaces its WWW or removes the
				// entry.
				if(req.error != null)
				{
					Retry(dwt);
					continue;
				}

				if (req.isDone)
				{
					// The loaded bundle starts with the download's refCount, so every load
					// requested during the download is already counted.
					int refCount = downloadingWWW[i].refCount;
					if(refCount > 0)
					{
						// if refcount drops to zero (due to cancel unload, just put the WWW in the cache and we are done)
						var downloadedAssetBundle = req.assetBundle;
						if (downloadedAssetBundle == null)
						{
							Debug.LogError("Asset Bundle downloaded is null, name: " + dwt.assetBundleName + " retry: " + dwt.retry);
							
							// A finished request with no bundle counts one extra retry before
							// Retry, so it reaches the limit sooner.
							dwt.retry++;
							Retry(dwt);
							continue;
						}
						
						var bundle = new LoadedAssetBundle(dwt.assetBundleName, downloadedAssetBundle, refCount);
						loadedAssetBundles.Add(dwt.assetBundleName, bundle);
					}
					else
					{
						// Every requester unloaded during the download: the data stays cached, but
						// the bundle is unloaded and the dependency references taken at load time
						// are released.
						if(req.assetBundle != null)
						{
							req.assetBundle.Unload(true);
						}
						
						UnloadDependencies(dwt.assetBundleName);
						dependencyMap.Remove(dwt.assetBundleName);
					}
					
					if(OnDownloadFinished != null)
					{
						OnDownloadFinished(dwt.assetBundleName, req.error);
					}
					
					// Stepping i back keeps the next entry from being skipped after the removal.
					downloadingWWW.RemoveAt(i);
					i--;
					req.Dispose();
				}
				else if(OnDownloadProgress != null)
				{
					OnDownloadProgress(dwt.assetBundleName, req.progress);
				}
				
				// The timer runs only around download work; once the frame's budget is spent, the
				// rest waits for the next Update.
				updateTimer.Stop();
				if(updateTimer.ElapsedMilliseconds > maxMsPerFrame)
				{
					break;
				}
				updateTimer.Start();
			} // end downloading 		
			
		}// netverified
		
		updateTimer.Stop();
		
		
		// Update all in progress operations
		for (int i = 0; i < inProgressOperations.Count;)
		{
			// An operation whose Update returns false is removed; the index only advances when an
			// entry stays.
			if (!inProgressOperations[i].Update())
			{
				inProgressOperations.RemoveAt(i);
			}
			else
			{
				i++;
			}

		}
		
		// Preloads start one per frame and only when idle; the cache check is repeated because the
		// bundle may have arrived since it was queued.
		if(downloadingWWW.Count == 0 && inProgressOperations.Count == 0 && preloadQueue.Count > 0)
		{
			string assetBundleName = preloadQueue.Peek();
			
			if (!Caching.IsVersionCached(baseDownloadUrl + assetBundleName, assetBundleManifest.GetAssetBundleHash(assetBundleName)))
			{
				LoadAssetBundle(assetBundleName);
				UnloadAssetBundle(assetBundleName);
			}
			preloadQueue.Dequeue();
		}
	}
	
	public AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName)
	{
		// Adds a reference through LoadAssetBundle; the operation is ticked by Update until done,
		// and the caller owns the matching unload.
		AssetBundleLoadAssetOperation operation = null;
		assetBundleName = RemapVariantName(assetBundleName);
		LoadAssetBundle(assetBundleName, false);
		operation = new AssetBundleLoadAssetOperationFull(assetBundleName, assetName);
		inProgressOperations.Add(operation);
	
		return operation;
	}
	
	public AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive = true)
	{
		AssetBundleLoadOperation operation = null;
		assetBundleName = RemapVariantName(assetBundleName);
		assetBundleName = RemapVariantName(assetBundleName);
		LoadAssetBundle(assetBundleName, false);
		// The scene operation waits on the bundle load the same way as LoadAssetAsync.
		operation = new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive);
		inProgressOperations.Add(operation);
		
		return operation;
	}

    public void UnloadAllBundles()
	{
		// Tears down every request and bundle regardless of reference counts, and clears the maps,
		// errors and queues. baseDownloadUrl is nulled and isReady cleared, so Initialize and a
		// new manifest are needed before loading again.
		foreach (DownloadWithRetry dwt in downloadingWWW)
		{
			if (dwt.download != null)
			{
				dwt.download.Dispose();
			}
		}
		downloadingWWW.Clear();

		foreach (LoadedAssetBundle lab in loadedAssetBundles.Values)
		{
			if (lab.m_AssetBundle != null)
			{
				lab.m_AssetBundle.Unload(true);
			}
		}
		loadedAssetBundles.Clear();

		if (allBundleNames != null)
		{
			allBundleNames.Clear();
		}
		baseDownloadUrl = null;

		dependencyMap.Clear();
		downloadingErrors.Clear();

		isReady = false;
		inProgressOperations.Clear();
		preloadQueue.Clear();
		variantMap.Clear();
	}
}
