/*
 * Shows the pre-battle screen for a starship fight in one of three modes: a PvP match against an
 * opponent from the character's cached list, a quest battle at a chosen mastery level, or an event
 * stage. The static Open methods set the quest, event and autostart fields before the panel opens.
 * OnEnter reads those fields to pick the mode, and OnExit clears them again. Engaging goes through
 * a purchase popup, and then StartBattle sends a server request. On success a coroutine preloads
 * the battle and waits out the intro animation, then hands over to ShipBattlePanel and closes.
 */
using DG.Tweening;
using TalreRia;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ShipBattleStartPanel : UIPanel {
	override public UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

	public Button closeBtn;
	public Button backBtn;
	public WebSprite ship_icon;
	public CrewAvatarDisplay playerAvatar;
	public TMPro.TextMeshProUGUI playerName;
	public TMPro.TextMeshProUGUI playerRank;
	public BattleStat shieldsStat;
	public BattleStat hullStat;
	public BattleStat attackStat;
	public BattleStat accuracyStat;
	public BattleStat evasionStat;
	public Button playerInfoBtn;
	public TMPro.TextMeshProUGUI shipName;
	public TMPro.TextMeshProUGUI shipLevel;
	public RarityDisplay rarityDisplay;
	public Button refreshBtn;
	public BuyButton engageBtn;
	public EnergyBalanceButton energyBalance;
	public TMPro.TextMeshProUGUI titleText;
	public CanvasGroup energyAndTitleGroup;
	public GameObject difficultyDisplay;
	public Button nextLevelBtn;
	public Button backLevelBtn;
	public TMPro.TextMeshProUGUI difficultyTitle;
	public Image difficultyIcon;
	[System.Serializable]
	public class DifficultyLevelSprites {
		public Sprite standard;
		public Sprite elite;
		public Sprite epic;
		public Sprite locked;
	}
	public DifficultyLevelSprites difficultySprites;
	public CanvasGroup lockedIcon;
	public PvpOpponentItem opponentItem;
	public CanvasGroup detectingCanvas;
	public CanvasGroup opponentCanvas;
	public Animation ani;
	public AudioClip redAlertSound;
	public BattleStationsDisplay battleStations;
	public GameObject redAlertBits;
	public AudioClip battleMusic;

	Ship _ship;
	/// <summary>
	/// Position in character.pvpOpponents of the PvP opponent shown. It is kept across openings and
	/// is advanced by the refresh button and after each started PvP battle. It goes back to 0 when
	/// a new list arrives.
	/// </summary>
	int _opponentIndex;
	bool _autostartQuest;

	/// <summary>
	/// Non-null for quest and event battles and null for PvP; most branches in this panel test it
	/// to choose the mode.
	/// </summary>
	Quest.ShipBattleQuest _quest;
	GameEvent _event;
	NewShipBattle.Battle _battle;

	Quest.MasteryLevel _currentMasteryLevel;
	/// <summary>
	/// Icons indexed by the integer value of a MasteryLevel, filled in Start from standard, elite
	/// and epic in that order.
	/// </summary>
	Sprite[] _difficultiesInOrder;

	/// <summary>
	/// Opens with no quest or event set, so OnEnter takes the PvP branch, given that OnExit cleared
	/// the fields of the previous opening.
	/// </summary>
	static public void OpenForPvp() {
		UIMgr.Instance.GotoPanel(typeof(ShipBattleStartPanel));
	}

	/// <summary>
	/// Fields are written before Open so that OnEnter sees them. With autostart, OnEnter sends the
	/// battle request without the player pressing engage.
	/// </summary>
	static public void OpenForQuest(Quest.ShipBattleQuest quest, bool autostart = false, Quest.MasteryLevel mastery = Quest.MasteryLevel.Standard) {
		var panel = UIMgr.Instance.FindPanel<ShipBattleStartPanel>();
		panel._quest = quest;
		panel._autostartQuest = autostart;
		panel._currentMasteryLevel = mastery;
		panel.Open();
	}

	/// <summary>
	/// Event battles use the quest of the event's current stage and always start at standard
	/// mastery. Keeping _event set makes StartBattle use the event stage request and also shows the
	/// back button.
	/// </summary>
	static public void OpenForEvent(GameEvent evt) {
		var panel = UIMgr.Instance.FindPanel<ShipBattleStartPanel>();
		panel._event = evt;
		panel._quest = evt.stage.quest;
		panel._autostartQuest = false;
		panel._currentMasteryLevel = Quest.MasteryLevel.Standard;
		panel.Open();
	}

	void Start() {
		if (closeBtn != null) {
			closeBtn.onClick.AddListener(Close);
		}
		if (backBtn != null) {
			backBtn.onClick.AddListener(delegate {
				UIMgr.Instance.GotoPanel(typeof(LeaderboardPanel));
			});
		}
		// The order must match the MasteryLevel integer values used as the index in
		// OnDifficultyChange.
		_difficultiesInOrder = new Sprite[] {
			difficultySprites.standard, difficultySprites.elite, difficultySprites.epic
		};
		// Steps of +1 and -1; MasteryUtils.AdjacentMastery decides what lies beyond either end.
		nextLevelBtn.onClick.AddListener(delegate {
			OnDifficultyChange(1);
		});
		backLevelBtn.onClick.AddListener(delegate {
			OnDifficultyChange(-1);
		});

		opponentItem.btn.onClick.AddListener(OnOpponentClick);
		refreshBtn.onClick.AddListener(OnNextOpponentClick);
		battleStations.onRosterChanged.AddListener(UpdateStats);
		playerInfoBtn.onClick.AddListener(ShowPlayerInfo);
	}

	protected override void OnEnter() {
		SectorMapPanel.instance.open = false;
		energyAndTitleGroup.SetVisible(true);
		energyBalance.UpdateEnergyUI();

		var character = Account.Instance.character;
		_ship = character.CurrentShip;
		ship_icon.ImageRef = _ship.icon;
		shipName.text = _ship.name;
		if (playerAvatar != null) {
			playerAvatar.crewAvatar = character.crewAvatar;
		}
		playerName.text = character.display_name;
		shipLevel.text = string.Format("LVL {0}", _ship.Level);
		rarityDisplay.SetRarity(_ship.rarity, _ship.rarity);

		refreshBtn.interactable = true;

		// ResetAnimation samples the first frame of the intro clip and stops it, so the panel
		// holds its starting pose until a battle is started.
		ShowRedAlert(true);
		ResetAnimation();
		titleText.text = _quest != null ? _quest.name : string.Empty;
		ShowEnergy(_quest != null);

		// PvP mode has no difficulty selector and no energy cost on the engage button.
		if (_quest == null) {
			difficultyDisplay.SetActive(false);
			engageBtn.Set(LanguageManager.Get("shipBattleStartBtn"), null);
			UpdateOpponents();
		}
		else {
			difficultyDisplay.SetActive(true);
			// A direction of 0 keeps the mastery level set by the Open method but still refreshes
			// the title, icon, lock, opponent and cost.
			OnDifficultyChange(0);
		}

		UpdateStats();
		refreshBtn.gameObject.SetActive(_quest == null);
		// Back leads to the leaderboard and is shown for PvP and events, but not for plain quests.
		backBtn.gameObject.SetActive(_quest == null || _event != null);
		if (_quest != null) {
			playerRank.text = null;
			// Autostart skips the purchase popup and the battle station check that OnOpponentClick
			// performs.
			if (engageBtn != null && _autostartQuest) {
				StartBattle();
			}
		}
		else {
			UpdatePlayerRank();
			// Subscribed only in PvP mode and removed in OnExit, so the rank label follows rank
			// changes only while the panel is open.
			character.PvpRankChanged += UpdatePlayerRank;

			// A new opponent list is requested only when there is no cached list or the stored
			// index is past its end; otherwise the last shown opponent is reused.
			if (GetOpponent(_opponentIndex) == null) {
				Refresh();
			}
			if (character.pvpRank == null) {
				// The request is given a null success handler, so any label change after it comes
				// through the PvpRankChanged subscription above.
				FetchPlayerRank();
			}
		}
		if (_event != null) {
			_event.OnStageChanged += OnEventStageChanged;
		}

		battleStations.Init();
	}

	/// <summary>
	/// Clears the mode fields so the next Open starts fresh; _opponentIndex and
	/// _currentMasteryLevel are kept.
	/// </summary>
	protected override void OnExit() {
		if (_event != null) {
			_event.OnStageChanged -= OnEventStageChanged;
		}

		var character = Account.Instance.character;
		character.PvpRankChanged -= UpdatePlayerRank;

		detectingCanvas.SetVisible(false);
		ship_icon.ImageRef = null;
		playerName.text = null;
		if (playerAvatar != null) {
			playerAvatar.crewAvatar = null;
		}

		_ship = null;
		opponentItem.SetPvp(null);
		ani.Stop();
		_quest = null;
		_event = null;
		_battle = null;
		_autostartQuest = false;
		battleStations.Cleanup();

		ShowRedAlert(false);
	}

	/// <summary>
	/// direction is -1 or +1 from the buttons and 0 from OnEnter. The resulting level's integer
	/// value selects the sprite, the quest's masteryLevels entry and its energy cost.
	/// </summary>
	void OnDifficultyChange(int direction) {
		_currentMasteryLevel = MasteryUtils.AdjacentMastery(_currentMasteryLevel, direction);

		difficultyTitle.text = MasteryUtils.ToLocalizedName(_currentMasteryLevel);
		difficultyIcon.sprite = _difficultiesInOrder[(int)_currentMasteryLevel];

		// A locked level still shows its opponent and cost, but the engage button is disabled.
		var locked = CurrentDifficultyLocked();
		lockedIcon.SetVisible(locked);
		UpdateOpponents();

		var cost = new Cost(_quest != null ? _quest.masteryLevels[(int)_currentMasteryLevel].energy_cost : 0, Currency.Energy);
		engageBtn.Set(LanguageManager.Get("shipBattleStartBtn"), cost);
		engageBtn.button.interactable = !locked;
	}

	bool CurrentDifficultyLocked() {
		// Locked either by the quest's own data for this level or by MasteryUtils.LevelLocked;
		// dereferences _quest, so it runs only in quest mode.
		return _quest.masteryLevels[(int)_currentMasteryLevel].locked || MasteryUtils.LevelLocked(_currentMasteryLevel);
	}

	void ShowEnergy(bool show) {
		if (engageBtn != null && engageBtn.costImage != null) {
			// The cost icon is hidden by making it transparent rather than by deactivating it.
			engageBtn.costImage.ImageCom.color = show ? Color.white : Color.clear;
		}
		if (energyBalance != null) {
			energyBalance.gameObject.SetActive(show);
		}
	}

	void ShowRedAlert(bool show) {
		if (redAlertBits != null) {
			redAlertBits.SetActive(show);
		}
	}

	void UpdateOpponents() {
		if (_quest != null) {
			UpdateQuestOpponent();
		}
		else {
			UpdatePvpOpponent();
		}
	}

	void UpdateQuestOpponent() {
		opponentItem.SetQuest(_quest.masteryLevels[(int)_currentMasteryLevel].opponent);
		opponentCanvas.SetVisible(true);
	}

	void UpdatePvpOpponent() {
		var opponent = GetOpponent(_opponentIndex);
		// A null opponent means either there is no list or the index is past its end; the
		// detecting view is shown until a refresh fills the list.
		if (opponent == null) {
			detectingCanvas.SetVisible(true);
			opponentCanvas.SetVisible(false);
		}
		else {
			opponentItem.SetPvp(opponent);
			detectingCanvas.SetVisible(false);
			opponentCanvas.SetVisible(true);
		}
	}

	void Refresh() {
		// The button stays disabled until one of the two callbacks re-enables it, so repeated
		// presses cannot start overlapping requests.
		refreshBtn.interactable = false;
		ShipBattleMessages.Opponents(OnOpponentsSuccess, OnOpponentsError);
	}

	void FetchPlayerRank() {
		PvpMessages.PlayerRank(null, ErrorPanel.DoStandardError);
	}

	/// <summary>
	/// For example, with 3 cached opponents at index 2, a press moves the index to 3. GetOpponent
	/// then returns null, so the detecting view shows, and Refresh fetches a new list whose success
	/// resets the index to 0.
	/// </summary>
	void OnNextOpponentClick() {
		var character = Account.Instance.character;
		var opponents = character.pvpOpponents;
		if (opponents == null) return;

		_opponentIndex++;
		UpdateOpponents();

		if (_opponentIndex >= opponents.Length) {
			Refresh();
		}
	}

	void UpdatePlayerRank() {
		var character = Account.Instance.character;
		var playerRank = character.pvpRank;

		this.playerRank.text = playerRank != null ? playerRank.Description() : null;
	}

	void OnOpponentsSuccess(NetMsg.Response response) {
		_opponentIndex = 0;
		// The reply may arrive after the panel has closed or switched to a quest, so the UI is
		// touched only when the panel is entered in PvP mode; the index is reset in either case.
		if (Entered && _quest == null) {
			refreshBtn.interactable = true;
			UpdateOpponents();
		}
	}

	void OnOpponentsError(NetMsg.Response response) {
		ErrorPanel.DoStandardError(response);
		if (Entered) {
			refreshBtn.interactable = true;
		}
	}

	void OnOpponentClick() {
		// The energy cost is zero in PvP. After the purchase step completes, a roster with fewer
		// crew than the unlocked stations asks for confirmation before starting.
		Cost cost = new Cost(_quest != null ? _quest.masteryLevels[(int)_currentMasteryLevel].energy_cost : 0, Currency.Energy);

		PurchasePopupPanel.Build().Cost(cost).OnCompletion(delegate {
				if (HasFullBattleStations()) {
					StartBattle();
				} else {
					ConfirmationPopupPanel.Build()
					.TTitle("BattleStationEmptySlotTitle")
					.TMessage("BattleStationEmptySlotMsg")
					.UseBigConfirm(false)
					.CancelText("Cancel")
					.ConfirmText("Start Battle")
					.OnConfirm(StartBattle)
					.Show();
				}
			}
		).Show();
	}

	void ResetAnimation() {
		ani.Play("ShipBattlePreviewStart");
		ani.Sample();
		ani.Stop();
	}

	/// <summary>
	/// Event is checked before quest because event mode also sets _quest. The request is sent
	/// first, and the music, loading animation, fade, alert sound and UI lock start at once without
	/// waiting for the reply; OnShipBattleError undoes them.
	/// </summary>
	void StartBattle() {
		if (_event != null) {
			EventMessages.StartStage(_event.id, OnShipBattleStart, OnShipBattleError);
		}
		else if (_quest != null) {
			ShipBattleMessages.StartForQuest(_quest.id, _currentMasteryLevel, OnShipBattleStart, OnShipBattleError);
		}
		else {
			// Uses the opponent stored on the displayed item rather than the index, so the battle
			// is against the opponent the player saw.
			var opponent = opponentItem.Opponent;
			ShipBattleMessages.CreateForId(opponent.id, OnShipBattleStart, OnShipBattleError);
			// Notifications are rescheduled as soon as each PvP request is sent, whatever the
			// server replies.
			UpdatePvPNotifications();
		}

		UISoundMgr.PlayMusic(battleMusic, true, true);
		ani.Play("ShipBattlePreviewStart");
		ani.PlayQueued("ShipBattlePreviewLoading");
		energyAndTitleGroup.DOFade(0, 1);
		UISoundMgr.PlayClip(redAlertSound);
		UIMgr.Instance.LockUIQuiet();
	}

	bool HasFullBattleStations() {
		Character character = Account.Instance.character;
		Ship currentShip = character.CurrentShip;
		BattleStations.Roster battleStations = character.battleStations;
		ConfigFromServer.ShipConfig shipConfig = ConfigFromServer.Instance.ship;

		// For example, a ship with 5 station slots and a config unlocking 3 at the character's
		// level gives 3, so a roster of 3 or more crew counts as full.
		int maxStations = Mathf.Min(currentShip.battleStations.Length, shipConfig.UnlockedBattleStationsAtLevel(character.level));
		return battleStations.CrewCount >= maxStations;
	}

	void OnShipBattleStart(NetMsg.Response response) {
		_battle = new NewShipBattle.Battle();
		response.DeserializeInto("ship_battle", _battle);
		if (_quest == null) {
			// Advancing the index means the next opening shows the following opponent, or
			// refreshes if none is left.
			_opponentIndex++;
		}
		StartCoroutine(LoadBattle());
	}

	void OnShipBattleError(NetMsg.Response response) {
		// Reverses StartBattle's effects: it resets the animation, kills the running fade and
		// restores the group, stops the music, and lets the error panel unlock the UI.
		ResetAnimation();
		energyAndTitleGroup.DOKill();
		energyAndTitleGroup.SetVisible(true);
		UISoundMgr.StopMusic(true);
		ErrorPanel.DoStandardErrorUnlockUI(response);
	}

	IEnumerator LoadBattle() {
		// Loads the enemy model and background scenes first; preloaded tells ShipBattlePanel this
		// has been done.
		yield return StartCoroutine(TelveVia.BattleShotManager.LoadSetup(_battle.enemy.model, TelveVia.FeatureSetup.currentSetup, _battle.backgroundBattles));

		_battle.preloaded = true;

		// wait for the animation to play out
		while (ani.IsPlaying("ShipBattlePreviewStart")) {
			yield return null;
		}

		// Lifts the lock set in StartBattle just before handing over to the battle panel.
		UIMgr.Instance.IsUILocked = false;
		ShipBattlePanel.Open(_battle);
		Close();
	}

	Pvp.Opponent GetOpponent(int index) {
		Character character = Account.Instance.character;
		Pvp.Opponent[] opponents = character.pvpOpponents;
		// Returns null when the list is missing or the index is at or past its end.
		if (opponents != null && index < opponents.Length) {
			return opponents[index];
		}
		return null;
	}

	/// <summary>
	/// Reads from _ship, so it has to run after OnEnter sets it; it is also called on roster
	/// changes and event stage changes.
	/// </summary>
	void UpdateStats() {
		shieldsStat.Set(BattleStat.StatType.Shields, _ship.shields, false, false);
		hullStat.Set(BattleStat.StatType.Hull, _ship.hull, false, false);
		attackStat.Set(BattleStat.StatType.Attack, _ship.attack, true, true);
		accuracyStat.Set(BattleStat.StatType.Accuracy, _ship.accuracy, true, true);
		evasionStat.Set(BattleStat.StatType.Evasion, _ship.evasion, true, true);
	}

	void OnEventStageChanged() {
		UpdateStats();
		UpdateOpponents();
	}

	void ShowPlayerInfo() {
		ItemInfoPopup.ShowShip(_ship);
	}

	/// <summary>
	/// Schedules a local reminder ahead of the next league relegation, replacing any existing one.
	/// Nothing is scheduled if the definition is missing or disabled, the day's PvP battles are
	/// used up, the leaderboard panel is not found, or the time falls in the restricted window.
	/// </summary>
	void UpdatePvPNotifications() {
		// clear existing notifications
		Notification.RemoveScheduledLocalNotification("STT.LEAGUE_ATTACKS");

		if (ConfigFromServer.Instance.platform.notificationDefs.ContainsKey("league_attacks")) {
			// early out if this notification is disabled
			NotificationDef myDef = ConfigFromServer.Instance.platform.notificationDefs["league_attacks"];
			if (myDef.enabled == false) {
				return;
			}
			// if we've used our max pvp battles, early out
			int pvpsToday = Account.Instance.character.PvpBattlesToday;
			int maxBattlesPerDay = ConfigFromServer.Instance.pvp.battlesPerDay;
			if (pvpsToday >= maxBattlesPerDay) {
				return;
			}

			LeaderboardPanel leaderBoardPanel = UIMgr.Instance.FindPanel<LeaderboardPanel>();

			if (leaderBoardPanel != null) {
				Timestamp nextRelegationTime = leaderBoardPanel.RelegatesIn();
				// Check to see if the time returns a valid response.
				if (nextRelegationTime.IsDefined) {
					// Only schedule if the notification time is > 30 mins in the future so we allow
					// for reasonable drift
					if (nextRelegationTime.SecondsFromNow > 1805f) {
						System.TimeSpan notificationTime = new System.TimeSpan();
						// For example, a relegation 3600 seconds away gives a notification in 1800
						// seconds; at 1805 seconds or less nothing is scheduled.
						notificationTime = notificationTime.Add(System.TimeSpan.FromSeconds(nextRelegationTime.SecondsFromNow - 1800f));

						if (TalreRia.Notification.IsTimeInRestrictedWindow(notificationTime) == false) {
							TalreRia.Notification.ScheduleLocalNotification(myDef.noteId, myDef.trackingId, myDef.title, myDef.message, notificationTime);
						}
					}
				} else {
					Debug.LogWarning("Next Relegation time not available so notification not scheduled");
				}
			}
		} 
	}
}
