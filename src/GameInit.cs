/*
 * Bootstraps the game and controls its app-wide lifecycle. Start reads config and brings up crash
 * reporting, AppsFlyer, CloudOnce and Facebook, while Awake ensures the tutorial runner and
 * back-button handler exist. LoadScene tears down any current space world and unloads its bundle,
 * then loads the next map bundle's scene and can report per-file progress through UpdateProgress.
 * Pausing records a timestamp; on resume the game may call ForceRestart, which stops playback,
 * resets many managers and bundles, and reloads the Login scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TelveVia;
using UnityEngine;
using UnityEngine.UI;
using Trollpants.CloudOnce;
using TalreRia;
using DG;
using DG.Tweening;

public class GameInit : SingletonMonoBehaviour<GameInit, DontCreateOnRequest> {
	public static bool isFullGame { get; private set; }
	string lastSpaceBundle;
	int fileCount, curFile;
	private DateTime timeAppWasPaused;
	private bool bRestartOnResume;

	void Start() {
		// Config is initialized first because the calls below read the environment, keys and
		// volume from it.
		Config.Init();

		isFullGame = true;
		
		NetMsg.InitObjectTypesIfRequired();

		UnityEngine.CrashLog.CrashReporting.Init(Config.GetString("unity_performance_id"), BuildVersion.Revision);
		
		AppsFlyerDelegate.Initialize();
		
		// CloudOnce
		Cloud.Provider.OnInitializeComplete += CloudOnceDelegate.onCloudOnceInitializeComplete;
		Cloud.Provider.OnCloudLoadComplete += CloudOnceDelegate.onCloudLoadComplete;
		// Both handlers are subscribed before Initialize so that callbacks raised during
		// initialization are not missed.
		Cloud.Provider.Initialize(true);
		
		// Facebook SDK
		Facebook.Unity.FB.Init(OnFacebookInitComplete);
		
		// Set sound levels
		AudioListener.volume = Config.GetFloat("volume");
		iPhoneSpeaker.ForceToSpeaker();
	}

	public void OnFacebookInitComplete() {
	}

    public override void Awake()
    {
        base.Awake();
		
        // Force TutorialRunner to exist
        SingletonMonoBehaviour<TutorialRunner,CreateOnRequest>.EnsureExists();
        SingletonMonoBehaviour<AndroidBackButton, CreateOnRequest>.EnsureExists();
    }

    public enum ViewMode {
		Space,
		Conflict,
		SectorMap,
		Other,
	}
	/// <summary>
	/// Checks in priority order: an entered conflict panel wins over an open sector map, and only
	/// when neither applies does the existence of the space world choose between Space and Other.
	/// </summary>
	public ViewMode currentViewMode {
		get {
			ConflictPanel conflictPanel = UIMgr.Instance.FindPanel<ConflictPanel>();
			SectorMapPanel sectorMapPanel = SectorMapPanel.instance;
			if(conflictPanel != null && conflictPanel.Entered)
				return ViewMode.Conflict;
			else if(sectorMapPanel != null && sectorMapPanel.open)
				return ViewMode.SectorMap;
			else if(!TelveVia.SpaceWorld.exists)
				return ViewMode.Other;
			else
				return ViewMode.Space;
		}
	}
	/// <summary>
	/// Coroutine, run through StartCoroutine. It ends with an error if the location's system is not
	/// in the character's nav map, and it checks this before anything is destroyed.
	/// </summary>
	public IEnumerator LoadScene(Location loc, bool showLoadingBar) {
		NavMap.System system = Account.Instance.character.navMap.FindSystem(loc.system);
		if(system == null) {
			Debug.LogError("Could not find system " + loc.system + " in NavMap");
			yield break;
		}
		// Destroy old 
		if(TelveVia.SpaceWorld.exists) {
			// The old world and its bundle are released before lastSpaceBundle is overwritten,
			// since that field is the only record of which bundle to unload.
			DestroyImmediate(SpaceWorld.instance.gameObject);
			SingletonMonoBehaviour<AssetBundleManager,CreateOnRequest>.instance.UnloadAssetBundle(lastSpaceBundle);
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
			yield return null;	// Wait for it all to unload
		}

		lastSpaceBundle = loc.FindMapFile();
		if(showLoadingBar) {
			fileCount = SingletonMonoBehaviour<AssetBundleManager,CreateOnRequest>.instance.FileCount(lastSpaceBundle);
			curFile = 0;
			LoadingBarPanel.StartTask("loadWorld", "loadParked", showProgress: true);
			// Progress is counted per finished download and the handler is removed after the load,
			// so fileCount and curFile describe this load only.
			SingletonMonoBehaviour<AssetBundleManager,CreateOnRequest>.instance.OnDownloadFinished += UpdateProgress;
		}
		AssetBundleLoadOperation op = SingletonMonoBehaviour<AssetBundleManager,CreateOnRequest>.instance.LoadLevelAsync(lastSpaceBundle, "scene");
		// Wait for it all to load (but show the loading bar)
		while(!op.IsDone()) {
			yield return null;
		}
		if(showLoadingBar) {
			SingletonMonoBehaviour<AssetBundleManager,CreateOnRequest>.instance.OnDownloadFinished -= UpdateProgress;
			LoadingBarPanel.EndTask("loadWorld");
		}
		yield return null;
	}
	private void UpdateProgress(string arg0, string arg1) {
		curFile++;
		// Development builds show the first argument as is; other environments show a generic
		// localized message.
		string taskDisplay = Config.GetString("env") == "development" ? arg0 : LanguageManager.Get("loadDownloadingFiles");
		// The fraction of files done, clamped to 0..1; for example, 3 of 12 files gives 0.25.
		LoadingBarPanel.SetTaskProgress("loadWorld", Mathf.Clamp01((float)curFile / (float)fileCount));
		LoadingBarPanel.SetTaskDisplay("loadWorld", taskDisplay, false);
	}

	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus) {
			new TalreRia.CustomEvent(instance, "ui:game_paused").Send();
			timeAppWasPaused = System.DateTime.Now;
			return;
		}

		new TalreRia.CustomEvent(instance, "ui:game_resumed").Send();
		Prime31.EtceteraAndroid.checkForNotifications();

		// See if we want to restart the app
		if (bRestartOnResume) {
			bRestartOnResume = false;
			ForceRestart();
			return;
		}

		TimeSpan timeDifference = System.DateTime.Now - timeAppWasPaused;
		int resetPeriod = Account.Instance.environment.background_idle_period;

		// A background_idle_period of zero turns off the idle restart; with a period of 600, a
		// resume after 601 seconds away restarts the game.
		if ((resetPeriod != 0) && (timeDifference.TotalSeconds > resetPeriod)) {
			ForceRestart();
		}
	}

	public static void RestartOnResume() {
		instance.bRestartOnResume = true;
	}

	/// <summary>
	/// Unless ignoreLoadingState is true, this returns without effect while the bundle manager is
	/// not ready or is loading. Otherwise it stops playback, fades to black, resets the subsystems
	/// below, reinitializes the bundle manager, loads the Login scene and fades back in.
	/// </summary>
	public static void ForceRestart(bool ignoreLoadingState = false) {
		// Don't allow this to happen while loading
		if (!ignoreLoadingState) {
			if (!SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.isReady ||
				SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.isLoading)
				return;
		}

		new TalreRia.CustomEvent(instance, "ui:force_restart").Send();
		// Stop all Animations
		Animation[] animations = FindObjectsOfType(typeof(Animation)) as Animation[];
		for (int i = 0; i < animations.Length; ++i) {
			Animation anim = animations[i];
			anim.Stop();
		}

		// Stop all Audio
		AudioSource[] audioSources = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
		for (int i = 0; i < audioSources.Length; ++i) {
			audioSources[i].Stop();
		}

		// SceneFader
		SceneFader.FadeOut(0.0f, Color.black, Ease.InOutCubic);

		// Destroy all cameras
		Camera[] allCameras = Camera.allCameras;
		for (int i = 0; i < allCameras.Length; i++) {
			Destroy(allCameras[i]);
		}

		// Net Messages
		NetMsg.Reset();

		// Account
		Account.Reset();
		Account.FullReset();

		// Config From Server
		ConfigFromServer.Reset();

		// Notification Manager
		SingletonMonoBehaviour<TalreRia.Notification, CreateOnRequest>.instance.Reset();

		// GameData
		GameDataUpdates.Reset();

		// Tutorial Manager
		SingletonMonoBehaviour<TutorialManager, CreateOnRequest>.instance.DestroySelf();

		// SectorMapPanel
		if (SectorMapPanel.instance != null)
		{
			DestroyImmediate(SectorMapPanel.instance, true);
			SectorMapPanel.instance = null;
		}

		// RenderingStack
		RenderingStack.Reset();

		// ObjectPool
		ObjectPool.Reset();

		// Purchase Delegate
		PurchaseDelegate.Reset();

		// Call to Action Asset Manager
		CallToActionManager.Reset();

		// UIButtonSound
		UIButtonSound.Reset();
		
		// Clear platform session
		PlatformUser.Reset();
		OAuth2Client.Reset();

		// AssetBundleManager
		SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.UnloadAllBundles();
		SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.Init();

		// Destroy GameObjects that we want to kill
		GameObject loadingbar = GameObject.Find("CanvasLoadingbar");
		if(loadingbar != null)
			DestroyObject(loadingbar);

		// Load Splash Scene
		Application.LoadLevel("Login");
		SceneFader.FadeIn(0.2f, Color.black, Ease.InOutCubic);
	}
}
