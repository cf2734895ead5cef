/*
 * Runs the startup screen. It waits for cloud initialization, fetches server config, then signs in
 * using a saved token, a token refresh or a new guest account. After that it loads platform config
 * and attaches a NavigationLoader, while a DOTween intro sequence and intro audio play alongside.
 * Update polls shared flags each frame: _loginComplete gates StartAudio, a non-null loader means
 * game loading has begun, and a non-null masterSequence means the intro can still be skipped. The
 * panel tears itself down only once both loading and audio are complete. It then runs the
 * registered callbacks and destroys its own objects.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using DG.Tweening;
using TalreRia;
using TMPro;
using TelveVia;

public class AutoSignInPanel : UIPanel
{
	public Button playBtn;
	public Button resetBtn;
	public AudioSource introNarration;
	public AudioSource introMusicOnly;
	public AudioSource[] postNPEIntroNarrations;
	public string[] postNPEIntroBundles;
	public string[] postNPEIntroAssets;
	
	public CanvasGroup alvatraLogo;
	public CanvasGroup choiceText;
	public CanvasGroup startrekLogo;

	public float fadeDuration = 0.5f;
	public float choiceTextDuration = 5.0f;
	public float musicStartOffest = 4.0f;

	public TextMeshProUGUI DBIDnumberText = null;

	/// <summary>
	/// One-shot latch: Update clears it the first frame the cloud reports ready, so
	/// RequestServerConfig runs only once from there.
	/// </summary>
	private bool _loginWhenCloudInitComplete = true;
	
	/// <summary>
	/// Replaced with a new client by each of RefreshToken, CreateNewAccount and ResetAccount.
	/// </summary>
	private OAuth2Client oauth2Client = null;
	
	/// <summary>
	/// Stays null until platform config succeeds, and is set back to null after teardown, so the
	/// completion block in Update runs at most once per loader.
	/// </summary>
	private NavigationLoader loader = null;
	private bool _loadingComplete = false;
	private bool _loginComplete = false;
	
	/// <summary>
	/// _audioStarted is set by StartAudio; _audioComplete is set when the intro source stops
	/// playing or by OnPlay.
	/// </summary>
	private bool _audioStarted = false;
	private bool _audioComplete = false;

	/// <summary>
	/// Non-null while the intro can be skipped; both the skip path and the teardown null it.
	/// </summary>
	private Sequence masterSequence;
	
	private List<Action> completeCallbacks = new List<Action>();
	
	private AudioSource _introAudio;
	/// <summary>
	/// Captured in OnSigninSuccess and handed to the loader on completion.
	/// </summary>
	private List<DENotification> receivedNotifications;
	
	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }
	
	void Start()
	{
		playBtn.onClick.AddListener(OnPlay);
		playBtn.GetComponent<CanvasGroup>().SetVisible(false);
		UIMgr.Instance.GotoPanel(GetType());
		
		// Track the cloud initialization on the loading bar
		LoadingBarPanel.StartTask("initcloud", "loadCommunication");
		
		// Reparent our audio sources to the music audio mixer group
		introNarration.outputAudioMixerGroup = MasterMixer.instance.groups.music;
		introMusicOnly.outputAudioMixerGroup = MasterMixer.instance.groups.music;
		
		// Sometimes the intro uses a longer audio track at random
		postNPEIntroBundles = new string[5];
		postNPEIntroAssets = new string[5];
		
		postNPEIntroBundles[0] = "intros_q_bonjourcapitan";
		postNPEIntroAssets[0] = "q_bonjourcapitan";
		
		postNPEIntroBundles[1] = "intros_q_didyoumissme";
		postNPEIntroAssets[1] = "q_didyoumissme";
		
		postNPEIntroBundles[2] = "intros_q_everythingiswhereyouleftit";
		postNPEIntroAssets[2] = "q_everythingiswhereyouleftit";
		
		postNPEIntroBundles[3] = "intros_q_imgladyoucouldmaketime";
		postNPEIntroAssets[3] = "q_imgladyoucouldmaketime";
		
		postNPEIntroBundles[4] = "intros_q_ihopeyouenjoyed";
		postNPEIntroAssets[4] = "q_ihopeyouenjoyed";
		
		
		// Disable the DBID number as default
		if (DBIDnumberText != null)
		{
			DBIDnumberText.gameObject.SetActive(false);
		}
		
		if (resetBtn != null)
		{
			resetBtn.onClick.AddListener(ResetAccount);
		}
	}
	
	void Update()
	{
		if (_loginWhenCloudInitComplete)
		{
			if (CloudOnceDelegate.IsCloudInitialized)
			{
				LoadingBarPanel.EndTask("initcloud");
				_loginWhenCloudInitComplete = false;
				
				RequestServerConfig();
			}
		}
		
		if (loader != null)
		{
			// Loading counts as complete only when the loader is done and either the new-player
			// flow is finished or tutorial commands are queued. Otherwise the check repeats every
			// frame, and HasTask keeps the waiting task from being started twice.
			if (!_loadingComplete && loader.doneLoading)
			{
				if (Account.Instance.npe_complete || TutorialManager.instance.HasCommands())
				{
					_loadingComplete = true;
					new CustomEvent(this, "load:waiting_for_play")
						.Category("enter_game")
						.Subcategory("waiting_for_play")
						.Send();
					
					playBtn.GetComponent<CanvasGroup>().SetVisible(true);
					LoadingBarPanel.EndTask("waitingForNPE");
					
					TutorialManager.instance.StartProcessingCommands();
				}
				else
				{
					if (!LoadingBarPanel.HasTask("waitingForNPE"))
					{
						LoadingBarPanel.StartTask("waitingForNPE", "loadRomulanSpace");
					}
				}
			}
			
			// _introAudio is assigned only inside StartAudio, so the _audioStarted guard keeps
			// this line from reading it while it is unset.
			if (_audioStarted && !_audioComplete && !_introAudio.isPlaying)
			{
				new CustomEvent(this, "load:audio_complete")
					.Category("enter_game")
					.Subcategory("audio_complete")
					.Send();
				_audioComplete = true;
			}
			
			// Teardown order matters: notifications go to the loader before it is dropped, and
			// textures are cleared before UnloadUnusedAssets so they can be freed.
			// DestroyImmediate on this gameObject does not stop the rest of this method from
			// running in this frame.
			if (_loadingComplete && _audioComplete)
			{
				new CustomEvent(this, "load:loading_complete")
					.Category("enter_game")
					.Subcategory("loading_complete")
					.Send();
				Close();
				loader.OnLoadingComplete(receivedNotifications);
				loader = null;
				
				// Call all callbacks
				for (int i = 0; i < completeCallbacks.Count; i++)
				{
					completeCallbacks[i]();
				}
				completeCallbacks.Clear();
				
				// Kill the sequence if it's not done yet
				masterSequence.Kill();
				masterSequence = null;
				
				// Blow away the sprites so they don't get counted in the resource count
				alvatraLogo.GetComponent<RawImage>().texture = null;
				startrekLogo.GetComponent<Image>().sprite = null;
				
				// Kill the panel and it's gameobject
				GameObject.DestroyImmediate(startrekLogo.gameObject);
				GameObject.DestroyImmediate(alvatraLogo.gameObject);
				GameObject.DestroyImmediate(gameObject);
				
				// Flush the resource cache
				Resources.UnloadUnusedAssets();

				// Unlock the quality manager and apply the screen size
				QualityManager.instance.canApplyScreenSize = true;
				QualityManager.instance.ApplyScreenSize();
			}
		}
		
		if (masterSequence != null)
		{
			// A touch or held left mouse button snaps the alphas to the sequence's end state and
			// calls StartAudio, as the sequence's callback would. If login hasn't finished,
			// StartAudio does nothing, and the audio starts later from OnSigninSuccess.
			if (Input.touchCount > 0 || Input.GetMouseButton(0))
			{
				// Skip the intros if the player clicks or touches the screen
				masterSequence.Kill();
				masterSequence = null;
				
				alvatraLogo.alpha = 0f;
				choiceText.alpha = 0f;
				startrekLogo.alpha = 1f;
				
				StartAudio();
			}
		}
	}
	
	/// <summary>
	/// Queues an action to run after the panel finishes loading and audio and closes.
	/// </summary>
	public void CallWhenComplete(Action callback)
	{
		completeCallbacks.Add(callback);
	}
	
	protected override void OnEnter()
	{
		base.OnEnter();
		
		startrekLogo.alpha = 0f;
		
		// Steps are appended, so they run one after another. With the defaults (0.5, 5, 4): wait
		// until 0.5 s, choice text in by 1.0, StartAudio at 5.0, wait until 6.0, choice text out
		// by 6.5, first logo out by 7.0, final logo in by 7.5.
		masterSequence = DOTween.Sequence();
		masterSequence.AppendInterval(fadeDuration);
		masterSequence.Append(
			choiceText.DOFade(1f, fadeDuration)
		);
		masterSequence.AppendInterval(musicStartOffest);
		masterSequence.AppendCallback(StartAudio);
		masterSequence.AppendInterval(choiceTextDuration - musicStartOffest);
		masterSequence.Append(
			choiceText.DOFade(0f, fadeDuration)
		);
		masterSequence.Append(
			alvatraLogo.DOFade(0f, fadeDuration)
		);
		masterSequence.Append(
			startrekLogo.DOFade(1f, fadeDuration)
		);
	}
	
	void StartAudio()
	{
		// Reached from the sequence callback, the skip path and OnSigninSuccess. Whichever call
		// comes after login completes starts the audio, and later calls do nothing.
		if (!_audioStarted && _loginComplete)
		{
			_audioStarted = true;
			// English plays the narration with voice-overs unmuted, but returning players get the
			// music-only track plus a random spoken clip. Other languages get music only with
			// voice-overs muted.
			if (LanguageManager.CurrentLanguage == LanguageManager.ISOLanguage.EN)
			{
				_introAudio = introNarration;
				MasterMixer.instance.unmuteVoiceOvers();
				
				if (Account.Instance.npe_complete && postNPEIntroAssets.Length > 0)
				{
					_introAudio = introMusicOnly;
					_introAudio.Play();
					// Started by method name, so renaming AlternateAudio breaks this call without
					// a compile error.
					StartCoroutine("AlternateAudio");
				}
				else
				{
					_introAudio.Play();
				}
			}
			else
			{
				_introAudio = introMusicOnly;
				MasterMixer.instance.muteVoiceOvers();
				_introAudio.Play();
			}
		}
	}
	
	IEnumerator AlternateAudio()
	{
		// The int overload of Random.Range excludes its upper bound, so with five entries the
		// index is 0 to 4.
		int randIndex = UnityEngine.Random.Range(0, postNPEIntroAssets.Length);
		string soundBundleName = postNPEIntroBundles[randIndex];
		string soundAssetName = postNPEIntroAssets[randIndex];
		
		var op = AssetBundleManager.instance.LoadAssetAsync(soundBundleName, soundAssetName);
		
		if (op == null)
		{
			Debug.LogError("Could not find " + soundAssetName + " in " + soundBundleName);
			AssetBundleManager.instance.UnloadAssetBundleDelayed(soundBundleName);
		}
		else
		{
			// The fixed wait means the spoken clip begins at least four seconds after the music,
			// even if the load finished sooner.
			yield return new WaitForSeconds(4f);
			
			while (!op.IsDone())
			{
				yield return null;
			}

			AudioClip introSoundClip = op.GetAsset() as AudioClip;
			
			// The clip goes through UISoundMgr, not _introAudio, so Update's audio-complete check
			// follows only the music track.
			UISoundMgr.PlayClip(introSoundClip);
			
			AssetBundleManager.instance.UnloadAssetBundleDelayed(soundBundleName);
		}
	}
	
	/// <summary>
	/// The play button becomes visible only after the loader exists, and the loader is created
	/// after OnSigninSuccess has already called StartAudio. So _introAudio is set by then. Marking
	/// audio complete lets Update tear the panel down right away.
	/// </summary>
	void OnPlay()
	{
		_audioComplete = true;
		_introAudio.Stop();

		HUD hud = UIMgr.Instance.FindPanel<HUD>();
		if (hud != null)
			hud.ForceSpecialOfferPopupIfActive();
	}
	
	IEnumerator WaitForSignin()
	{
		// Polled every frame; sign-in waits for both the asset bundles and the cloud.
		while (!AssetBundleManager.instance.isReady
			|| !CloudOnceDelegate.IsCloudInitialized
		)
		{
			yield return null;
		}
		
		SignIn();
	}
	
	private void RequestServerConfig()
	{
		LoadingBarPanel.StartTask("serverConfig", "loadStarfleet");
		
		// The failure path ends the task before the error panel's retry calls this method again,
		// so each attempt starts its loading-bar task afresh.
		LoginMessages.Config(
			(NetMsg.Response response) =>
			{
				LoadingBarPanel.EndTask("serverConfig");
				
				// Initialize the game currency bundles
				PurchaseDelegate.InitCurrencyBundles();
				
				// Make sure the PerformanceManager exists
				PerformanceManager.EnsureExists();
				
				// Shader prewarming and sign-in run as parallel coroutines.
				StartCoroutine(PrewarmShaders());
				StartCoroutine(WaitForSignin());
			},
			(NetMsg.Response response) => 
			{
				LoadingBarPanel.EndTask("serverConfig");
				
				ErrorPanel.DoStandardErrorUnlockUI(response,
					() => 
					{
						RequestServerConfig();
					}
				);
			}
		);
	}
	
	void SignIn()
	{
		// A saved token is refreshed if expired and otherwise used directly; with no token, a
		// guest account is created.
		if (AccessToken.IsTokenLoaded)
		{
			LoadingBarPanel.StartTask("signIn", "loadCombadge");
			
			if (AccessToken.TokenInstance.IsExpired)
			{
				RefreshToken();
			}
			else
			{
				RequestPlayer();
			}
		}
		else
		{
			LoadingBarPanel.StartTask("signIn", "loadMaru");
			
			CreateNewAccount();
		}
	}
	
	void RefreshToken()
	{
		oauth2Client = new OAuth2Client(this,
			Config.GetString("platform"), Config.GetString("client_id")
		);
		
		UIMgr.Instance.IsUILocked = true;
		AccessToken.TokenInstance.Refresh(oauth2Client,
			(AccessToken token) => 
			{
				UIMgr.Instance.IsUILocked = false;
				
				AccessToken.SaveInstance(token);
				RequestPlayer();
			},
			OnSigninFail
		);
	}
	
	void CreateNewAccount()
	{
		// Guest provisioning happens only when this config value equals 1.
		if (Config.GetInt("dbid_enabled") == 1)
		{
			oauth2Client = new OAuth2Client(this,
				Config.GetString("platform"), Config.GetString("client_id")
			);
			
			// The lock is released by RequestPlayer's later handlers or by OnSigninFail.
			UIMgr.Instance.IsUILocked = true;
			
			oauth2Client.ProvisionGuest(
				(AccessToken token) => 
				{
					AccessToken.SaveInstance(token);
					RequestPlayer();
				},
				OnSigninFail
			);
		}
	}
	
	void ResetAccount()
	{
		ErrorPanel.DoStandardError("Account Reset", "Are you sure you want to reset your account? All progress and data will be lost.",
		    // Yes Action
		    delegate ()
			{
				UIMgr.Instance.IsUILocked = true;
				oauth2Client = new OAuth2Client(this,
					Config.GetString("platform"), Config.GetString("client_id")
				);
				oauth2Client.ProvisionGuest(
					(AccessToken token) =>
					{
						AccessToken.SaveInstance(token);
						ErrorPanel.DoStandardError("Account Reset", "Your account has been reset. Please exit and restart the app.", null, null);
						UIMgr.Instance.IsUILocked = false;
					},
					OnSigninFail
				);	
			},
		    // No Action
		    delegate ()
			{
			}
		);
	}
	
	public void OnWebTokenReceived(string token)
	{
		// A token from this entry point is saved and sent straight to RequestPlayer, skipping the
		// expiry check in SignIn.
		AccessToken tokenInstance = new AccessToken(token, string.Empty, 0L);
		AccessToken.SaveInstance(tokenInstance);
		LoadingBarPanel.StartTask("signIn", "loadCombadge");
		RequestPlayer();
	}
	
	private void RequestPlayer()
	{
		// Stays locked until the platform config response arrives or OnSigninFail unlocks it.
		UIMgr.Instance.IsUILocked = true;
		
		LoginMessages.Player(
			OnSigninSuccess,
			OnSigninFail
		);
	}

	IEnumerator PrewarmShaders()
	{
		while (!AssetBundleManager.instance.isReady)
		{
			yield return null;
		}

		var op = AssetBundleManager.instance.LoadAssetAsync("s_shared_shaders", "prewarm");

		while (!op.IsDone())
		{
			yield return null;
		}

		ShaderVariantCollection collection = op.GetAsset() as ShaderVariantCollection;
		collection.WarmUp();
		// The shader bundle is unloaded once its variants have been warmed.
		AssetBundleManager.instance.UnloadAssetBundle("s_shared_shaders");
	}

	/// <summary>
	/// Also reached from SwitchAccount with that panel's response.
	/// </summary>
	void OnSigninSuccess(NetMsg.Response response)
	{
		// Force the quality settings to the defaults
		QualityManager.instance.SetToDefaults();

		LoadingBarPanel.StartTask("initPlatform", "loadStarfleet");
		Notification.instance.RegisterForNotification();
		receivedNotifications = Notification.CurrentNotifications();

		// Setting the flag before calling StartAudio lets audio begin here if the intro already
		// passed its audio point.
		_loginComplete = true;
		StartAudio();

		// Asynchronous: the DBID label and the identifier calls below run before this response
		// arrives.
		NetMsg.Get("config/platform", 
			(NetMsg.Response platformConfigResponse) => 
			{
				UIMgr.Instance.IsUILocked = false;
				
				CustomEvent.SetServer(Config.GetString("platform"),
					ConfigFromServer.Instance.platform.realm.cid, ConfigFromServer.Instance.platform.realm.pid,
					Account.Instance.dbid
				);
				
				SubscribeForNotificationsAndChat();
				Notification.instance.StartHeartbeat(Config.GetString("platform"),
					ConfigFromServer.Instance.platform.realm.cid, ConfigFromServer.Instance.platform.realm.pid,
					Account.Instance.dbid
				);

				UpdateReengagementNotifications();
				Account.Instance.character.UpdateNotifications();
				GameNotificationChat.Notification.UpdateMonthlyCardNotifications();
				
				PlatformUser.LoadCurrentUser(this,null, null);
				FriendMessages.GetFriendsAndBlocked(null, null);
				LocationMessage.GetLocationPlayers(5);
				
				LoadingBarPanel.EndTask("initPlatform");
				LoadingBarPanel.EndTask("signIn");
				
				new CustomEvent(this, "load:connected")
					.Category("enter_game")
					.Subcategory("connected_to_platform")
					.Send();
				// Start loading the game
				loader = gameObject.AddComponent<NavigationLoader>();
				
			},
			(NetMsg.Response platformConfigResponse) => 
			{
				LoadingBarPanel.EndTask("initPlatform");
				
				OnSigninFail(platformConfigResponse);
			}
		);

		if (DBIDnumberText != null)
		{
			DBIDnumberText.text = string.Format("DBID: {0}", Account.Instance.dbid.ToString());
			DBIDnumberText.gameObject.SetActive(true);
		}
		
		FuseDelegate.Initialize();
		
		// Each third-party block is wrapped so a failure there doesn't interrupt sign-in.
		try
		{
			Crashlytics.SetUserIdentifier( Account.Instance.dbid.ToString() );
			Crashlytics.SetKeyValue("player_id", Account.Instance.id.ToString() );
			Crashlytics.SetKeyValue("display_name", Account.Instance.character.display_name);
		}
		catch
		{
			// no-op
		}

		if(AppsFlyerDelegate.initComplete)
		{
			try
			{
				AppsFlyer.setCustomerUserID(Account.Instance.dbid.ToString());
				Dictionary<string, string> eventValues = new Dictionary<string, string>();
				eventValues.Add("gamer_tag", Account.Instance.dbid.ToString());
				eventValues.Add("player_id", Account.Instance.id.ToString());
				AppsFlyer.trackRichEvent("af_signin", eventValues);
			}
			catch
			{
				// no-op
			}
		}

		try
		{
			if (ApptentiveAlvaTra.IsApptentiveInitialized()) {
				ApptentiveAlvaTra.AddPersonData("dbid", Account.Instance.dbid.ToString());
				ApptentiveAlvaTra.AddPersonData("player_id",Account.Instance.id.ToString());
				ApptentiveAlvaTra.AddPersonData("level",Account.Instance.character.level.ToString());
				ApptentiveAlvaTra.SetPersonName(Account.Instance.character.display_name);
			}
		}
		catch (Exception ex)
		{
			Debug.Log("ApptentiveAlvaTra: An Error occurred while setting custom data => " + ex.Message);
		}
	}

	void OnSigninFail(NetMsg.Response response)
	{
		LoadingBarPanel.EndTask("signIn");
		UIMgr.Instance.IsUILocked = false;
		
		// The retry action reruns SignIn; the other action opens account switching.
		ErrorPanel.DoStandardError(
			"Sign In",
			"An error occurred during sign in. Please try again later.",
			SignIn,
			SwitchAccount
		);
	}
	
	private void SwitchAccount()
	{
		// The result feeds back into the same success and failure handlers, so a switched account
		// follows the normal path.
		SwitchAccountPanel.Build()
			.OnComplete((bool success, NetMsg.Response response) =>
			{
				if (success)
					OnSigninSuccess(response);
				else
					OnSigninFail(response);
			}
		).Show();
	}
	
	public IEnumerator DoSelfPubnubPing(MonoBehaviour owner)
	{
		// Loops until the coroutine is stopped, publishing a ping every five seconds.
		while (true)
		{
			yield return Yielders.Seconds(5.0f);
			Notification.instance.PublishNotificationPing();
		}
	}

	/// <summary>
	/// Registered as the notification-ready listener in SubscribeForNotificationsAndChat, so it
	/// runs once the subscription is ready.
	/// </summary>
	public void SignalGameStartEvent(MonoBehaviour owner)
	{
		new CustomEvent(owner, "ui:game_start").Send();
		if (Account.Instance.environment.current_tutorial != null)
		{
			new RestoreTutorial(owner, Config.GetString("platform"),
				ConfigFromServer.Instance.platform.realm.cid, ConfigFromServer.Instance.platform.realm.pid,
				Account.Instance.dbid
			).Send();
		}

		// start a timer so we can refresh character daily refresh timers shortly after they expire
		GlobalGameTimerUtils.Instance.StartDailyRefreshTimer(() => {
			CharacterMessages.UpdateAllDailyRefreshTimer();
		});
	}
	
	void SubscribeForNotificationsAndChat()
	{
		Notification.instance.AddNotificationReceivedListener(GameNotificationChat.Notification.ProcessReceived);
		Notification.instance.AddErrorListener(GameNotificationChat.Notification.ProcessError);
		Notification.instance.AddChatReceivedListener(GameNotificationChat.Chat.ProcessChat);
		Notification.instance.AddPresenceListener(GameNotificationChat.Chat.ProcessPresence);
		Notification.instance.AddFriendStatusListener(GameNotificationChat.Chat.ProcessFriendStatus);
		Notification.instance.AddChannelStatusListener(GameNotificationChat.Chat.ProcessChannelStatus);
		Notification.instance.AddNotificationReadyListener(SignalGameStartEvent);
		
		// All listeners are attached before subscribing, so no early message is missed.
		Notification.instance.NotificationAndChatSubscribe();
	}
	
	private void UpdateReengagementNotifications()
	{
		// At login we schedule the next week's worth of reengagement notifications.
		// First remove all the old ones within our control
		Notification.RemoveScheduledLocalNotification("STT.ENGAGEMENT");
		
		// A fleetID of 0 selects the non-fleet set of three notifications.
		if (Account.Instance.fleetInfo.fleetID != 0) {
			// Player is in a fleet
			// Only add the first 3 of five since the last two are added when the fleet events update
			NotificationDef.TryNotify("fleet_engagement_1");
			NotificationDef.TryNotify("fleet_engagement_2");
			NotificationDef.TryNotify("fleet_engagement_3");
		} else {
			NotificationDef.TryNotify("engagement_1");
			NotificationDef.TryNotify("engagement_2");
			NotificationDef.TryNotify("engagement_3");
		}
	}
}
