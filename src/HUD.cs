/*
 * A HUD panel that keeps badge counts on its notification icons in step with mailbox, chat, crew,
 * daily activity, entitlement and map events. It also wires its buttons, two of which are gated by
 * captain level. Start subscribes each handler and calls most of them once, so the badges are
 * right before any event fires; OnDestroy removes the same handlers. Special offers come from a
 * "mini_offers" store layout request, either on a repeating timer or when the world stops being
 * covered. A quest or action can be parked until travel ends, then resumed one second after the
 * destination is reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HUD : UIPanel
{
	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Hud; }
	}

	/// <summary>
	/// The badge shows the received count, and the scheduled unread reminder is always cancelled.
	/// The two mailbox notifications are re-tried only when at least one item has been received, so
	/// with a count of 0 the reminder stays cleared.
	/// </summary>
	private void OnMailboxChanged()
	{
		menuNotification.SetCount(Account.Instance.mailboxCounts.received);
		TalreRia.Notification.RemoveScheduledLocalNotification("STT.MAILBOX.UNREAD");
		if (Account.Instance.mailboxCounts.received > 0)
		{
			TalreRia.NotificationDef.TryNotify("mailbox_1");
			TalreRia.NotificationDef.TryNotify("mailbox_2");
		}
	}
		
	void Start()
	{
		// Add a listener for entitlement changes (icons, notes), then load current ents to initialize icons
		Account.Instance.entitlements.OnEntitlementsUpdated += OnEntitlementsUpdated;

		// This list must exist before CheckOffers runs, because OnMiniOfferSuccess reads it when
		// deciding whether to open the popup.
		displayedOffers = new List<string>();

		// Offers are checked right away only when the message of the day has no text.
		if(Account.Instance.motd.text == null)
		{
			CheckOffers();
		}

		if (!Account.Instance.environment.HudSpecialOfferPollDisabled)
		{
			CheckNewOffersAtInterval();
		}

		chatNotification.SetCount(TalreRia.Notification.instance.NewChatsTotalCount());
		videoBtn.gameObject.SetActive(false);

		Account.Instance.mailboxCounts.OnCountChanges += OnMailboxChanged;
		// Called once directly so the badge reflects the current counts, not only later changes.
		OnMailboxChanged();

		OnEntitlementsUpdated();

		CrewNotificationManager.instance.Changed += OnCrewAlertsChanged;
		OnCrewAlertsChanged();

		activitiesNotification.SetCount(0);

		// Initially hide SectorMapPanel and show the system map
		ShowSystemMode();

		// Each button reference may be unassigned, so every listener is added behind a guard.
		if (btnSystemView!= null)
		{
			btnSystemView.onClick.AddListener(() => {
				UIMgr.Instance.ClosePanel<MenuPanel>();
				SectorMapPanel sectorMapPanel = GameObject.FindObjectOfType<SectorMapPanel>();
				sectorMapPanel.open = false;
			});
		}

		if (btnSectorMap != null)
		{
			FeatureUnlockDisplay display = btnSectorMap.GetComponentInChildren<FeatureUnlockDisplay>();

			if (display != null)
			{
				display.SetFeatureUnlock("gf_galaxy_map");
			}

			btnSectorMap.onClick.AddListener(() => {
				// The unlock level is read at click time. For example, with an unlock level of 10
				// and a captain level of 8, the error is shown with 10 passed to string.Format; at
				// level 10 or above the map opens instead.
				int unlockLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_galaxy_map");

				if (Account.Instance.character.level >= unlockLevel)
				{
					UIMgr.Instance.ClosePanel<MenuPanel>();
					SectorMapPanel sectorMapPanel = GameObject.FindObjectOfType<SectorMapPanel>();
					sectorMapPanel.open = true;
				}
				else
				{
					string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
					string text = LanguageManager.instance.GetValue("GalaxyMapOpenErrorText");
					string format = string.Format(text, unlockLevel);
					ErrorPanel.DoStandardError(title, format, null, null);
				}
			});
		}

		if (btnMenu)
		{
			btnMenu.onClick.AddListener(() => {
				UIMgr.Instance.TogglePanel(typeof(MenuPanel));
			});
		}

		if (btnActivities != null)
		{
			btnActivities.onClick.AddListener(() => {
				UIMgr.Instance.IsUILocked = true;
				UIMgr.Instance.GotoPanel(typeof(DailyActivityPanel));
			});
		}

		if (btnCrew != null)
			btnCrew.onClick.AddListener(() => {
				UIMgr.Instance.GotoPanel(typeof(CrewDetailsPanel));
			});

		if (btnChat != null)
		{
			FeatureUnlockDisplay display = btnChat.GetComponentInChildren<FeatureUnlockDisplay>();
			if (display != null)
			{
				display.SetFeatureUnlock("gf_chat");
			}
			
			btnChat.onClick.AddListener(() =>
			{
				int unlockLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_chat");

				if (Account.Instance.character.level >= unlockLevel)
				{
					UIMgr.Instance.GotoPanel(typeof(ChatPanel));
				}
				else
				{
					string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
					string text = LanguageManager.instance.GetValue("ChatOpenErrorText");
					string format = string.Format(text, unlockLevel);
					ErrorPanel.DoStandardError(title, format, null, null);
				}
			});
		}

		if (btnShop != null)
		{
			btnShop.onClick.AddListener(() => {
				// The layout name is set on the found StoreFront before navigating to it.
				StoreFront sf = UIMgr.Instance.FindPanel<StoreFront>();
				sf.layoutName = "crew";
				UIMgr.Instance.GotoPanel(typeof(StoreFront));	
			});
		}

		if (locationInfoPanel != null)
		{
			locationInfoPanel.Setup();
		}

		notifier.Init();

		OnDailyActivitesChanged();
		Account.Instance.character.DailyRewardsStateChanged += OnDailyActivitesChanged;
		Account.Instance.character.DailyActivitiesChanged += OnDailyActivitesChanged;
		Account.Instance.character.LevelChanged += OnDailyActivitesChanged;
		Account.Instance.entitlements.OnEntitlementsUpdated += OnDailyActivitesChanged;
		Account.Instance.character.BoostBoundryCrossed += OnDailyActivitesChanged;
		Account.Instance.character.DestinationChanged += OnTravelBegin;

		// Navigates the UI manager to this HUD panel itself.
		UIMgr.Instance.GotoPanel(GetType());

		OnNavMapNotificationsChanged();
		CallToActionManager.instance.NotificationCountChanged += OnNavMapNotificationsChanged;
		Account.Instance.character.ShuttlesChanged += OnNavMapNotificationsChanged;
		Account.Instance.character.ItemsChanged += OnNavMapNotificationsChanged;

		TalreRia.Notification.instance.AddChatCountChangedListener(OnChatUpdated);

		// Cover changes drive the throttled offer check in TestForForcedOfferCheck.
		UIMgr.Instance.OnCoveredChanged += TestForForcedOfferCheck;

		topHudBar.Open();

		StartCoroutine(TriggerAdjustHUDButtonsOnLogin());
	}

	/// <summary>
	/// The map badge is the sector-map faction notification count plus the unvisited call-to-action
	/// count. For example, 2 + 3 shows 5.
	/// </summary>
	void OnNavMapNotificationsChanged()
	{
		if (mapNotification != null)
		{
			Character character = Account.Instance.character;

			int attentionCount = 0;
			attentionCount += character.GetSectorMapFactionNotificationsCount();
			attentionCount += CallToActionManager.instance.NumUnvisited();

			mapNotification.SetCount(attentionCount);
		}
	}

	/// <summary>
	/// The singletons these handlers were added to can outlive this panel, so every subscription
	/// made in Start is removed here. The chat listener is removed only if the notification
	/// instance still exists. The sector map handler is removed only if OnTravelBegin added it.
	/// </summary>
	protected override void OnDestroy()
	{
		topHudBar.Cleanup();
		Account.Instance.mailboxCounts.OnCountChanges -= OnMailboxChanged;
		CrewNotificationManager.instance.Changed -= OnCrewAlertsChanged;
		Account.Instance.character.DailyRewardsStateChanged -= OnDailyActivitesChanged;
		Account.Instance.character.DailyActivitiesChanged -= OnDailyActivitesChanged;
		Account.Instance.character.LevelChanged -= OnDailyActivitesChanged;
		Account.Instance.entitlements.OnEntitlementsUpdated -= OnDailyActivitesChanged;
		Account.Instance.character.BoostBoundryCrossed -= OnDailyActivitesChanged;
		Account.Instance.character.DestinationChanged -= OnTravelBegin;
		CallToActionManager.instance.NotificationCountChanged -= OnNavMapNotificationsChanged;
		Account.Instance.character.ShuttlesChanged -= OnNavMapNotificationsChanged;
		Account.Instance.character.ItemsChanged -= OnNavMapNotificationsChanged;
		Account.Instance.entitlements.OnEntitlementsUpdated -= OnEntitlementsUpdated;

		if (TalreRia.Notification.exists)
		{
			TalreRia.Notification.instance.RemoveChatCountChangedListener(OnChatUpdated);
		}

		if (sectorMapListenerInitialized && SectorMapPanel.instance != null)
		{
			SectorMapPanel.instance.OnDestinationReached -= OnDestinationReached;
		}

		UIMgr.Instance.OnCoveredChanged -= TestForForcedOfferCheck;
		base.OnDestroy();
	}

	/// <summary>
	/// Schedules an in-game notification under OfferPollNoteKey after
	/// hud_special_offer_poll_frequency seconds. Its callback checks offers and reschedules itself,
	/// which forms a repeating chain; with a value of 300 a check runs about every 300 s. The this
	/// == null test uses Unity's destroyed-object equality, so the chain stops once the HUD is
	/// gone.
	/// </summary>
	private void CheckNewOffersAtInterval()
	{
		int pollSeconds = Account.Instance.environment.hud_special_offer_poll_frequency;
		TimeSpan pollTimeSpan = TimeSpan.FromSeconds(pollSeconds);
		TalreRia.Notification pollTimer = TalreRia.Notification.instance;
		pollTimer.ScheduleInGameNotification(OfferPollNoteKey, string.Empty, pollTimeSpan, delegate ( string key, string msg )
		{
			if (this == null)
			{
				return;
			}
			CheckOffers(false);
			CheckNewOffersAtInterval();
		});
	}

	private static readonly string OfferPollNoteKey = "STT_INTERNAL.OFFERS.HUD_SPECIAL_OFFER_POLL";
	public CanvasGroup cvsSectorMap;
	public CanvasGroup cvsSystemView;
	public Button btnSectorMap;
	public Button btnSystemView;
	public Button btnMenu;
	public Button btnShop;
	public Button btnChat;
	public Button btnCrew;
	public Button btnActivities;
	public Button videoBtn;
	public NotificationIcon mapNotification;
	public NotificationIcon menuNotification;
	public NotificationIcon shopNotification;
	public NotificationIcon chatNotification;
	public NotificationIcon activitiesNotification;
	public NotificationIcon crewNotification;
	public HUDNotifier notifier;
	public StoreContentPrefab specialOfferPopup;
	public CanvasGroup specialOfferGroup;
	public TopHudBar topHudBar;
	public LocationInfoPanel locationInfoPanel;

	// Quests
	bool showBack;
	/// <summary>
	/// The pending quest and callbacks are held until OnDestinationReached resumes them.
	/// </summary>
	Quest questPendingTravel;
	Action<bool> questPendingTravelCallback;
	Action actionPendingTravelCallback;

	/// SECTOR MAP NOTIFICATIONS
	private bool sectorMapListenerInitialized;

	/// <summary>
	/// True from a destination change until arrival; while set, the special offer popup is not
	/// opened automatically.
	/// </summary>
	bool inTransit;

	/// <summary>
	/// Currency bundle names whose popup was already opened; this class only ever adds to it.
	/// </summary>
	private List<string> displayedOffers;

	[HideInInspector]
	public bool featuredOfferIsActive;

	/// <summary>
	/// Stamped when a check passes its guards and read by TestForForcedOfferCheck to throttle
	/// checks.
	/// </summary>
	private DateTime lastOfferCheckTime;

	public void RegisterOfferDisplayed(string offerName)
	{
		displayedOffers.Add(offerName);
	}

	/// <summary>
	/// Opens the featured offer's link only while an offer is shown.
	/// </summary>
	public void ForceSpecialOfferPopupIfActive()
	{
		if (featuredOfferIsActive)
		{
			specialOfferPopup.GotoLink();
		}
	}

	/// <summary>
	/// Unless forced, returns early when an offer is already active or a panel covers the world.
	/// The timestamp is updated even when RMT is disabled and no request is sent.
	/// </summary>
	public void CheckOffers(bool forceCheck = false)
	{
		if (featuredOfferIsActive && !forceCheck)
		{
			return;
		}

		if (UIMgr.Instance.isCoveringWorld && !forceCheck)
		{
			return;
		}

		lastOfferCheckTime = DateTime.Now;

		if (Account.Instance.RmtEnabled())
		{
			CommerceMessages.GetStoreLayout("mini_offers", OnMiniOfferSuccess, OnMiniOfferFailure);
		}
	}

	/// <summary>
	/// Only the first grid of the layout is considered. Non-null primary content marks the offer
	/// active and shows the group. The popup opens automatically only when every listed condition
	/// holds and SpecialOfferPanel is found and initialized. The bundle is recorded only when the
	/// popup opens, so an offer that was blocked can still open later.
	/// </summary>
	void OnMiniOfferSuccess(NetMsg.Response response)
	{
		TalreRia.StoreLayout layout = new TalreRia.StoreLayout();
		response.DeserializeInto(layout);

		if (layout.grids[0].primary_content != null)
		{
			featuredOfferIsActive = true;
			specialOfferPopup.Set(layout.grids[0], "mini_offers", 0, null);
			specialOfferGroup.SetVisible(true);

			if (layout.grids[0].primary_content.offer != null
				&& layout.grids[0].primary_content.offer.currency_bundle != null
				&& !displayedOffers.Contains(layout.grids[0].primary_content.offer.currency_bundle)
				&& !inTransit
				&& Account.Instance.npe_complete
				&& UIMgr.Instance.IsPanelHighestShown(this))
			{
				SpecialOfferPanel popup = UIMgr.Instance.FindPanel<SpecialOfferPanel>();

				if (popup != null && popup.isInitialized)
				{
					specialOfferPopup.GotoLink();
					RegisterOfferDisplayed(layout.grids[0].primary_content.offer.currency_bundle);
				}
			}
		}
		else
		{
			featuredOfferIsActive = false;
			specialOfferGroup.SetVisible(false);
		}
	}

	/// <summary>
	/// A failed request clears the active flag, so the next unforced check is not skipped.
	/// </summary>
	void OnMiniOfferFailure(NetMsg.Response response)
	{
		featuredOfferIsActive = false;
		specialOfferGroup.SetVisible(false);
	}

	/// <summary>
	/// Conditionally triggers the periodic offer check if no higher priority events are present
	/// </summary>
	/// <param name="worldIsCovered"></param>
	void TestForForcedOfferCheck(bool worldIsCovered)
	{
		// If a panel opens which covers the world then special offers should not check for
		// new content since it would trigger a popup as soon as the panel opens

		if ( worldIsCovered || Account.Instance.environment.HudSpecialOfferPollDisabled || ((DateTime.Now - lastOfferCheckTime).TotalSeconds < Account.Instance.environment.hud_special_offer_poll_frequency))
		{
			return;
		}

		// Reached only when the world is uncovered, polling is enabled and enough time has passed.
		// For example, with a frequency of 300 and the last check 120 s ago, the method returns;
		// after 300 s it checks and schedules another poll.
		CheckOffers();
		CheckNewOffersAtInterval();
	}

	/// <summary>
	/// Both static setters look up the HUD through UIMgr.FindPanel and store the value on that
	/// instance.
	/// </summary>
	public static void SetQuestPendingTravel(Quest quest, Action<bool> callback = null)
	{
		HUD hud = UIMgr.Instance.FindPanel<HUD>();
		hud.DoSetQuestPendingTravel(quest, callback);
	}

	void DoSetQuestPendingTravel(Quest quest, Action<bool> callback)
	{
		questPendingTravel = quest;
		questPendingTravelCallback = callback;
	}

	public static void SetActionPendingTravel(Action callback)
	{
		HUD hud = UIMgr.Instance.FindPanel<HUD>();
		hud.DoSetActionPendingTravel(callback);
	}

	void DoSetActionPendingTravel(Action callback)
	{
		actionPendingTravelCallback = callback;
	}

	/// <summary>
	/// Subscribes to the sector map's arrival event on the first destination change only, then
	/// marks the HUD as in transit.
	/// </summary>
	void OnTravelBegin()
	{
		if (sectorMapListenerInitialized == false)
		{
			sectorMapListenerInitialized = true;
			SectorMapPanel.instance.OnDestinationReached += OnDestinationReached;
		}

		inTransit = true;
	}

	/// <summary>
	/// The location panel is told at once and inTransit is cleared at once. Each resume coroutine
	/// waits one second before running its pending work.
	/// </summary>
	void OnDestinationReached()
	{
		locationInfoPanel.OnDestinationReached();

		StartCoroutine(ResumeQuestPendingTravel());
		StartCoroutine(ResumeActionPendingTravel());

		inTransit = false;
	}

	/// <summary>
	/// Counts the claimable daily activities, plus at most one for the monthly card. The collect
	/// entitlement is checked first and renewal is used as the fallback. For example, 2 claimable
	/// with a granted collect entitlement gives 3; with collect missing but renewal granted, the
	/// result is also 3.
	/// </summary>
	void OnDailyActivitesChanged()
	{
		int totes = 0;

		// Daily Activities
		foreach (DailyActivity da in Account.Instance.character.dailyActivities)
		{
			if (da.Claimable())
			{
				totes++;
			}
		}

		// Monthly card daily activity
		Entitlements.Entitlement e = Account.Instance.entitlements.FindOwnedDetailed( "monthly_card_daily_collect" );
		if ( null == e || e.state != "granted" )
		{
			e = Account.Instance.entitlements.FindOwnedDetailed( "monthly_card_daily_renewal" );
		}

		totes += ( e != null && e.state == "granted" ) ? 1 : 0;

		// update the notification
		activitiesNotification.SetCount(totes);
	}

	IEnumerator ResumeQuestPendingTravel()
	{
		if (questPendingTravel != null)
		{
			yield return Yielders.Seconds(1f);

			// The quest is cleared after resuming, so a later arrival does not resume it again.
			questPendingTravel.Resume(questPendingTravelCallback);
			questPendingTravel = null;
		}
	}

	IEnumerator ResumeActionPendingTravel()
	{
		if (actionPendingTravelCallback != null)
		{
			yield return Yielders.Seconds(1f);

			actionPendingTravelCallback();
			actionPendingTravelCallback = null;
		}
	}

	public void OnChatUpdated()
	{
		chatNotification.SetCount(TalreRia.Notification.instance.NewChatsTotalCount());
	}

	private IEnumerator TriggerAdjustHUDButtonsOnLogin()
	{
		//There are interactions with the tutorial GoalToShow if its called in this frame, delay the call for a second to avoid.
		yield return Yielders.Seconds(1);
		AdjustNotificationButton();
	}

	/// <summary>
	/// Computes the same sum as OnNavMapNotificationsChanged, after the delayed login call.
	/// </summary>
	void AdjustNotificationButton()
	{
		int attentionCount = 0;
		attentionCount += Account.Instance.character.GetSectorMapFactionNotificationsCount();
		attentionCount += CallToActionManager.instance.NumUnvisited();

		mapNotification.SetCount(attentionCount);
	}

	private void OnCrewAlertsChanged()
	{
		int count = CrewNotificationManager.instance.NumCrewAlerts;
		crewNotification.SetCount(count);
	}

	/// <summary>
	/// Counts the granted entitlements whose name contains the gift substring. For example, three
	/// granted entitlements with two matches show 2 on the shop badge.
	/// </summary>
	void OnEntitlementsUpdated()
	{
		int gifts = 0;
		HashSet<string> ents = Account.Instance.entitlements.GetGranted();
		foreach (string product in ents)
		{
			if (product.Contains("gift_direct_game_item"))
			{
				gifts++;
			}
		}
		shopNotification.SetCount(gifts);
	}

	/// <summary>
	/// Shows cvsSectorMap, hides cvsSystemView and keeps the notifier visible; ShowMapMode swaps
	/// the two groups and hides the notifier.
	/// </summary>
	public void ShowSystemMode()
	{
		cvsSectorMap.SetVisible(true);
		cvsSystemView.SetVisible(false);

		// Always keep the following visible
		locationInfoPanel.canvas.SetVisible(true);
		notifier.group.SetVisible(true);
	}

	public void ShowMapMode()
	{
		cvsSectorMap.SetVisible(false);
		cvsSystemView.SetVisible(true);

		// Always keep the following visible
		locationInfoPanel.canvas.SetVisible(true);
		notifier.group.SetVisible(false);
	}
}
