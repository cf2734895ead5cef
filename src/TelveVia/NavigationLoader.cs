/*
 * Loads the UI sub-scenes from asset bundles at startup and drives the loading bar from download
 * callbacks. It then loads the character's world location and ship, and after that sets
 * doneLoading. GetScenes lists each bundle-backed scene name, and Start begins the chain Load,
 * LoadUIFromBundle, EnterGame. AssetBundleManager.maxMsPerFrame is raised while this runs and
 * restored at the end. Once loading is complete, OnLoadingComplete fades the screen in, may show
 * the message of the day first, and lets CheckGameStatus pick one panel to open.
 */
using UnityEngine;
using System.Collections;
using TalreRia;

namespace TelveVia
{
	public class NavigationLoader : MonoBehaviour
	{
		/// <summary>
		/// Set only after both the UI bundles and EnterGame have finished.
		/// </summary>
		public bool doneLoading;

		/// <summary>
		/// Both counts are reset at the start of LoadUIFromBundle. Their ratio is the progress
		/// fraction shown on the loading bar.
		/// </summary>
		int curFileCount;
		int totalFiles;

		/// <summary>
		/// fileName is used twice: lowercased as the bundle name, and unchanged as the level name
		/// passed to LoadLevelAsync.
		/// </summary>
		public struct SubScene {
			public SubScene(string fn, string[] p) { 
				fileName = fn;
				paths = p;
			}
			public string[] paths;
			public string fileName;
		}

		/// <summary>
		/// Builds a new array on every call. LoadUIFromBundle loads the entries one after another
		/// in this order.
		/// </summary>
		public static SubScene[] GetScenes() {
			return new System.Collections.Generic.List<SubScene>() {
				new SubScene(
					"UIMainGUI",
					new string[] {
						"Assets/AlvaTra/Scenes/MainHUD.unity",
						"Assets/AlvaTra/Scenes/Panels/Navigation/NavMissionResponsePanel.unity",
						"Assets/AlvaTra/Scenes/Panels/PurchaseResultsPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/RewardsPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/CrewDetailsPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/ShipBattlePanel.unity",
						"Assets/AlvaTra/Scenes/Panels/DisputePanel.unity",
						"Assets/AlvaTra/Scenes/Panels/FleetPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/MailboxPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/FriendsPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/StorePanel.unity",
						"Assets/AlvaTra/Scenes/Panels/ChatPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/HUDMenuPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/ShuttlePanel.unity",
						"Assets/AlvaTra/Scenes/Panels/ShuttleBayPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/ShipBattleStartPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/ItemsInventoryPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/ItemInfoPopup.unity",
						"Assets/AlvaTra/Scenes/Panels/DailyActivityPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/TutorialMask.unity",
						"Assets/AlvaTra/Scenes/Panels/CharacterPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/NPESubtitlesPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/TutorialTooltipPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/LeaderboardPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/CinematicBarsPanel.unity"
					}
				),

				new SubScene(
					"UIMainGUI2",
					new string[] {
						"Assets/AlvaTra/Scenes/Panels/DailyRewardsPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/ActionPreviewPopup.unity",
						"Assets/AlvaTra/Scenes/Panels/ShipSelectPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/PurchasePopupPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/ConfirmationPopupPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/MOTDPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/SwitchAccount.unity",
						"Assets/AlvaTra/Scenes/Panels/SpecialRewardPopup.unity",
						"Assets/AlvaTra/Scenes/Panels/VipPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/NotificationPopupPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/FactionStorePanel.unity",
						"Assets/AlvaTra/Scenes/Panels/CurrencyStorePanel.unity",
						"Assets/AlvaTra/Scenes/Panels/QuestPopup.unity",
						"Assets/AlvaTra/Scenes/Panels/DeployShuttlePanel.unity",
						"Assets/AlvaTra/Scenes/Panels/SpecialOfferPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/MilestonePanel.unity",
						"Assets/AlvaTra/Scenes/Panels/DisputeResolutionPopup.unity",
						"Assets/AlvaTra/Scenes/Panels/ContactSupportPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/LoadingServerPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/LevelUpPanel.unity",
						"Assets/AlvaTra/Scenes/Panels/DaboWheelPanel.unity"
					}
				),

				new SubScene(
					"UISectorMap",
					new string[] {
						"Assets/AlvaTra/Scenes/SectorMap.unity"
					}
				),

				new SubScene(
					"UIConflict",
					new string[] {
						"Assets/AlvaTra/Scenes/Panels/Conflict.unity",
						"Assets/AlvaTra/Scenes/Panels/ConflictCrewSelect.unity"
					}
				)
			}.ToArray();
		}

		void Start()
		{
			UIMgr.Instance.IsUILocked = false;
			StartCoroutine(Load());
		}

		IEnumerator Load() {
			yield return StartCoroutine(LoadUIFromBundle());
		}

		/// <summary>
		/// Called once for each finished bundle download while LoadUIFromBundle is subscribed. The
		/// first argument is displayed only in the development environment, and the localized
		/// loadLcars text is shown otherwise. For example, with totalFiles 40, the tenth call sets
		/// the progress to 10 / 40 = 0.25.
		/// </summary>
		void UpdateProgress(string a, string b) {
			++curFileCount;
			string loadString = Config.GetString("env") == "development" ? a : LanguageManager.Get("loadLcars");
			LoadingBarPanel.SetTaskProgress("uiLoad", curFileCount / (float)totalFiles);
			LoadingBarPanel.SetTaskDisplay("uiLoad", loadString, false);
		}

		IEnumerator LoadUIFromBundle() { 
			// The very large limit lets the bundle manager use nearly the whole frame for loading.
			// The previous value is saved so it can be restored after EnterGame also finishes.
			float oldMaxMsPerFrame = AssetBundleManager.maxMsPerFrame;
			AssetBundleManager.maxMsPerFrame = 999999;

			LoadingBarPanel.StartTask("uiLoad", "loadLcars", true, true);

			SubScene[] scenes = GetScenes();

			// File counts for every scene are summed before any loading starts, so the progress
			// fraction has a fixed denominator.
			totalFiles = 0;
			curFileCount = 0;
			for(int i = 0; i < scenes.Length; ++i) {
				SubScene scene = scenes[i];
				totalFiles += AssetBundleManager.instance.FileCount(scene.fileName.ToLower());
			}

			// The handler stays subscribed only for the duration of the load loop. Later downloads
			// therefore do not move this task's progress.
			AssetBundleManager.instance.OnDownloadFinished += UpdateProgress;

			for(int i = 0; i < scenes.Length; ++i) {
				SubScene scene = scenes[i];

				// Scenes load one at a time: each operation is polled once per frame until it is
				// done before the next one starts.
				AssetBundleLoadOperation op = AssetBundleManager.instance.LoadLevelAsync(scene.fileName.ToLower(), scene.fileName, true);
				while(!op.IsDone())
					yield return null;
			}

			AssetBundleManager.instance.OnDownloadFinished -= UpdateProgress;

			LoadingBarPanel.EndTask("uiLoad");
			new CustomEvent(this, "load:ui_finished")
				.Category("enter_game").Subcategory("ui_finished")
				.Send();

			// A full collection is forced between the UI phase and the world phase.
			System.GC.Collect();

			// EnterGame saves and restores the limit itself, but the value it saves is the already
			// raised one. The restore below is what brings back the original value.
			yield return StartCoroutine(EnterGame());

			doneLoading = true;

			AssetBundleManager.maxMsPerFrame = oldMaxMsPerFrame;
		}

		IEnumerator EnterGame()
		{
			LoadingBarPanel.SetHeader(LanguageManager.Get("loadConstructMultiverse"));

			float oldMaxMsPerFrame = AssetBundleManager.maxMsPerFrame;
			AssetBundleManager.maxMsPerFrame = 999999;
			// The world scene for the character's current location loads first. The ship loads
			// next, and each stage sets its own loading header.
			yield return StartCoroutine(GameInit.instance.LoadScene(Account.Instance.character.location, true));
			new CustomEvent(this, "load:world_loaded")
				.Category("enter_game").Subcategory("world_loaded")
				.Send();

			LoadingBarPanel.SetHeader(LanguageManager.Get("loadTurbolift"));
			yield return StartCoroutine(SpaceWorld.LoadShipAsync(this));
			// Later ship changes reload the ship through a coroutine on GameInit.instance rather
			// than on this loader.
			Account.Instance.character.CurrentShipChanged += () => GameInit.instance.StartCoroutine(SpaceWorld.LoadShipAsync(GameInit.instance));
			new CustomEvent(this, "load:ship_loaded")
				.Category("enter_game").Subcategory("ship_loaded")
				.Send();
	
			AssetBundleManager.maxMsPerFrame = oldMaxMsPerFrame;

			// The header is cleared once the world and ship are both loaded.
			LoadingBarPanel.SetHeader(string.Empty);
		}

		enum PanelToLaunch
		{
			None,
			MailboxPanel,
			PvpPanel,
			MissionsPanel,
			Shuttle,
			CurrencyPanel,
		}

		/// <summary>
		/// Notifications are matched by id prefix (IndexOf equal to 0) in a fixed priority order:
		/// shuttle, mailbox, league, PvP lost, daily available, monthly card available, monthly
		/// card expire. The first match wins, so a list holding both an STT.MAILBOX and an
		/// STT.LEAGUE id opens the mailbox. An empty list leaves the choice at None.
		/// </summary>
		void CheckGameStatus(System.Collections.Generic.List<DENotification> receivedNotifications) 
		{
			PanelToLaunch panelToLaunch = PanelToLaunch.None;
			DENotification shuttleNotification = null;

			if (receivedNotifications.Count > 0) {
				// The shuttle notification itself is kept because its custom data supplies the map
				// coordinates used below.
				shuttleNotification = receivedNotifications.Find((DENotification notification) => notification.id.IndexOf("STT.SHUTTLE_ADV") == 0);
				if (shuttleNotification != null) {
					panelToLaunch = PanelToLaunch.Shuttle;	
				} else {
					DENotification noti = receivedNotifications.Find((DENotification notification) => notification.id.IndexOf("STT.MAILBOX") == 0);
					if (noti != null) {
						panelToLaunch = PanelToLaunch.MailboxPanel;
					} else {
						noti = receivedNotifications.Find((DENotification notification) => notification.id.IndexOf("STT.LEAGUE") == 0);
						if (noti != null) {
							panelToLaunch = PanelToLaunch.PvpPanel;
						} else {
							noti = receivedNotifications.Find((DENotification notification) => notification.id.IndexOf("STT.PVPLOST") == 0);
							if (noti != null) {
								panelToLaunch = PanelToLaunch.PvpPanel;
							} else {
								noti = receivedNotifications.Find((DENotification notification) => notification.id.IndexOf("STT.DAILY.AVAIL") == 0);
								if (noti != null) {
									panelToLaunch = PanelToLaunch.MissionsPanel;
								} else {
									noti = receivedNotifications.Find((DENotification notification) => notification.id.IndexOf("STT.MONTHLYCARD.AVAIL") == 0);
									if (noti != null) {
										panelToLaunch = PanelToLaunch.MissionsPanel;
									} else {
										noti = receivedNotifications.Find((DENotification notification) => notification.id.IndexOf("STT.MONTHLYCARD.EXPIRE") == 0);
										if (noti != null) {
											panelToLaunch = PanelToLaunch.CurrencyPanel;
										}
									}
								}
							}
						}
					}
				}
			}

			Character character = Account.Instance.character;
			// An active conflict takes precedence over everything else, and pending packs come
			// second. The panel chosen from notifications opens only when neither applies.
			if (character.activeConflict != null) {
				var conflictState    = character.activeConflict;
				var quest            = character.FindQuestById(conflictState.id);
				var conflictContext  = QuestConflictContext.ForQuest(quest);
				ConflictPanel.Open(conflictState, conflictContext);
			} else if (character.openPacks != null && character.openPacks.Count > 0) {
				PurchaseResultsPanel panel = UIMgr.Instance.FindPanel<PurchaseResultsPanel>();
				panel.purchaseResults = new System.Collections.Generic.List<Reward>();
				// Each open pack is wrapped as a Reward for the results list. Continue just closes
				// the panel, and the repurchase button is hidden.
				foreach(var op in character.openPacks) { panel.purchaseResults.Add(op.MakeRewardWrapper()); }
				panel.onContinue = () => { panel.Close(); 
				};
				panel.showRePurchaseButton = false;
				UIMgr.Instance.GotoPanel(typeof(PurchaseResultsPanel));
			} else {
				// None matches no case, so nothing opens.
				switch(panelToLaunch) {
				case PanelToLaunch.Shuttle:
					float xCoord = (float)shuttleNotification.customData["xcoord"];
					float yCoord = (float)shuttleNotification.customData["ycoord"];
					// The sector map pans to the shuttle notification's coordinates over one
					// second.
					SectorMapPanel.Open()
						.ToPoint(new Vector2(xCoord, yCoord))
						.Time(1f)
						.Show();
					break;
				case PanelToLaunch.PvpPanel:
					UIMgr.Instance.GotoPanel(typeof(ShipBattleStartPanel));
					break;
				case PanelToLaunch.MailboxPanel:
					UIMgr.Instance.GotoPanel(typeof(MailPanel));
					break;
				case PanelToLaunch.MissionsPanel:
					UIMgr.Instance.GotoPanel(typeof(DailyActivityPanel));
					break;
				case PanelToLaunch.CurrencyPanel:
					CurrencyStorePanel.OpenCurrency();
					break;
				}
			}
		}
		
		/// <summary>
		/// The screen is set to black and then fades in over 1.3 seconds. If there is
		/// message-of-the-day text, CheckGameStatus waits until that panel closes. The listener
		/// removes all close listeners on its first run, so it fires only once. Offers are checked
		/// only on that path.
		/// </summary>
		public void OnLoadingComplete(System.Collections.Generic.List<DENotification> receivedNotifications) {
			SceneFader.DrawColor(Color.black, 1f);
			SceneFader.FadeIn(1.3f, Color.black);
			if(Account.Instance.motd.text != null) 
			{
				MOTDPanel panel = UIMgr.Instance.FindPanel<MOTDPanel>();
				panel.Open();
				panel.onClose.AddListener(delegate() {
					CheckGameStatus(receivedNotifications);
					panel.onClose.RemoveAllListeners();
					HUD hud = UIMgr.Instance.FindPanel<HUD>();
					hud.CheckOffers(false);
				});
			} else {
				CheckGameStatus(receivedNotifications);
			}
		}
	}
}
