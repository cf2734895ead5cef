/*
 * Runs one real-time ship battle screen from loading to rewards. Open stores a Battle and opens
 * the panel, OnEnter resets the UI, and Load builds a player and an enemy ShipBattleUnit that
 * target each other, then sets the state to Ongoing. While Ongoing, Update advances both units
 * each frame, lets the enemy start actions, checks for a death or a timeout, and queues a camera
 * shot when shield advantage shifts. Complete freezes the battle and, except for client test
 * battles, sends the result and log after a delay; the reply decides which rewards panel appears.
 * OnExit tears everything down.
 */
using System;
using System.Collections;
using UnityEngine;
using TelveVia;
using NewShipBattle;
using UnityEngine.UI;
using TalreRia.Net;
using ShipBattle.Log;

public class ShipBattlePanel : UIPanel
{
	public AudioClip battleMusic;
	public ShipBattleAbilityPopover playerAbilityConfirm;
	public ShipBattleAbilityPopover opponentAbilityConfirm;
	public NewShipBattleUnitDisplay playerDisplay;
	public NewShipBattleUnitDisplay enemyDisplay;
	public Button closeBtn;
	public CrewAvatarDisplay opponentAvatar;
	public CrewAvatarDisplay playerAvatar;
	public ShipBattleActionButton[] actionButtons;
	public ShipBattleAttackTextManager attackTextManager;
	public TMPro.TextMeshProUGUI timerText;
	public UIPulse timerPulse;

	/// <summary>
	/// Battle logic in Update, OnShipHit and UpdateTimer runs only in Ongoing. Unstarted covers the
	/// loading window between OnEnter and the end of Load.
	/// </summary>
	public enum State
	{
		Unstarted,
		Ongoing,
		PlayerWon,
		EnemyWon,
		Timeout
	}

	public override UIMgr.LayerNames Layer
	{
		get
		{
			return UIMgr.LayerNames.Fullscreen;
		}
	}

	Battle _battle;
	State _state;
	Quest.ShipBattleQuest _quest;

	BattleLog _log;
	ShipBattleUnit _playerUnit;
	ShipBattleUnit _enemyUnit;

	/// <summary>
	/// Advantage for which a shot was last queued; CheckForNewShot compares against it every frame.
	/// </summary>
	BattleAdvantage _lastAdvantage;

	/// <summary>
	/// Absolute end time on the Time.time clock; the whole seconds left are cached next to it so
	/// the display changes only when the value does.
	/// </summary>
	float _endTime;
	int _lastSecondsRemaining;

	/// <summary>
	/// Returns null when no panel is found, and also after OnExit, because that clears _battle.
	/// </summary>
	public static Battle ActiveBattle()
	{
		ShipBattlePanel panel = UIMgr.Instance.FindPanel<ShipBattlePanel>();
		return (panel != null) ? panel._battle : null;
	}

	/// <summary>
	/// The battle must be assigned before Open, because OnEnter reads it straight away.
	/// </summary>
	public static void Open(Battle battle)
	{
		ShipBattlePanel panel = UIMgr.Instance.FindPanel<ShipBattlePanel>();
		panel._battle = battle;
		panel.Open();
	}

	void Start()
	{
		closeBtn.onClick.AddListener(OnCloseClick);
	}

	protected override void OnEnter()
	{
		// Leaves any music that is already playing untouched.
		if (!UISoundMgr.IsMusicPlaying())
		{
			UISoundMgr.PlayMusic(battleMusic, true, true);
		}

		Character character = Account.Instance.character;

		_quest = character.FindQuestById(_battle.questId) as Quest.ShipBattleQuest;

		playerAvatar.crewAvatar = character.crewAvatar;
		opponentAvatar.portrait.ImageRef = _battle.opponentIcon;

		playerDisplay.SetName(character.display_name);
		enemyDisplay.SetName(_battle.opponentName);

		// Unstarted keeps Update and hit callbacks idle while Load is still running.
		_state = State.Unstarted;
		timerText.text = null;

		ClearButtons();

		// The UI stays locked until Load finishes, so no input reaches half-built units.
		UIMgr.Instance.IsUILocked = true;
		StartCoroutine(Load());
	}

	/// <summary>
	/// Preloaded battles skip scene setup. The units are built only after setup because they need
	/// the loaded ship models: ship1 for the player and ship2 for the enemy.
	/// </summary>
	IEnumerator Load()
	{
		if (!_battle.preloaded)
		{
			yield return StartCoroutine(BattleShotManager.LoadSetup(_battle.enemy.model, FeatureSetup.currentSetup, _battle.backgroundBattles));
		}

		UIMgr.Instance.IsUILocked = false;

		BattleShotManager shotManager = BattleShotManager.instance;
		BattleShotController shotController = shotManager.controller;

		// Hit callbacks arrive here before the state is Ongoing, but OnShipHit ignores them until
		// then.
		shotManager.OnShipHit = OnShipHit;

		_log = new BattleLog();
		_playerUnit = new ShipBattleUnit(
			_battle.player,
			shotController.ship1.model,
			_battle.config,
			_log.MakeLogger(ActorType.Player),
			playerDisplay);
		_enemyUnit = new ShipBattleUnit(
			_battle.enemy,
			shotController.ship2.model,
			_battle.config,
			_log.MakeLogger(ActorType.Enemy),
			enemyDisplay);

		_playerUnit.SetEnemy(_enemyUnit);
		_enemyUnit.SetEnemy(_playerUnit);

		InitButtons();
		InitTimer();

		// Seeds the advantage so the first frame queues a shot only if the shields have actually
		// changed.
		_lastAdvantage = CalculateAdvantage();

		attackTextManager.SetupDamageText(ParticleCamera.transform);
		
		// Set last, so Update never runs before the units, buttons and timer exist.
		_state = State.Ongoing;
	}

	protected override void OnExit()
	{
		if (UISoundMgr.exists)
		{
			UISoundMgr.StopMusic(true);
		}

		if (BattleShotManager.exists)
		{
			BattleShotManager.instance.Cleanup();
		}

		attackTextManager.RemoveDamageText();

		playerAvatar.crewAvatar = null;
		opponentAvatar.portrait.ImageRef = null;

		_log = null;
		_playerUnit = null;
		_enemyUnit = null;

		playerDisplay.SetName(null);
		enemyDisplay.SetName(null);

		ClearButtons();

		_battle = null;

		// Cancels a pending Load or a delayed SendComplete if the panel closes early.
		StopAllCoroutines();
	}

	public bool IsActionReady(int index)
	{
		// Returns false before entry and after OnExit clears the units; the index must lie within
		// the unit's actions.
		if (!Entered || _playerUnit == null) return false;

		ActionState state = _playerUnit.actions[index];
		return state.Ready;
	}

	void Update()
	{
		// After Complete the state leaves Ongoing, so the battle stops advancing from the next
		// frame.
		if (!Entered || !IsOngoing())
		{
			return;
		}

		if (_playerUnit != null)
		{
			_playerUnit.Update();
		}

		if (_enemyUnit != null)
		{
			_enemyUnit.Update();
		}

		// The completion check follows the unit updates, so a unit that dies this frame ends the
		// battle in the same frame.
		ChooseEnemyAction();
		CheckForComplete();

		UpdateTimer();

		// Check for advantage change
		CheckForNewShot();
	}

	void CheckForNewShot()
	{
		BattleAdvantage advantage = CalculateAdvantage();
		if (_lastAdvantage != advantage)
		{
			if (BattleShotManager.exists)
			{
				BattleShotManager.instance.QueueShotForMove(BattleShotType.Combat, advantage);
			}

			_lastAdvantage = advantage;
		}
	}

	void OnShipHit(BattleWeaponType weaponType, bool isPlayer, WeaponHit hit)
	{
		if (!IsOngoing()) return;

		// isPlayer picks both the unit that takes the hit and the ship whose position anchors the
		// damage text.
		ShipBattleUnit unit = (isPlayer) ? _playerUnit : _enemyUnit;
		BattleShotController shotController = BattleShotManager.instance.controller;
		BattleShotController.BattleShip bship = isPlayer ? shotController.ship1 : shotController.ship2;

		// The hit is processed even when it is null; only the floating text needs a non-null hit.
		unit.ProcessHit(hit);

		if (bship.model != null)
		{
			Vector3 attackPosition = WorldToGuiPoint(bship.model.transform.position);

			if (hit != null)
			{
				attackTextManager.GenerateTextFromHit(hit, attackPosition);
			}
			
		}
	}

	void InitButtons()
	{
		ActionState[] actions = _playerUnit.actions;
		// Binds only as many buttons as there are both actions and buttons, and hides the rest.
		int buttonCount = Mathf.Min(actions.Length, actionButtons.Length);
		for (int i = 0; i < buttonCount; i++)
		{
			// Copies the loop variable so that each listener captures its own index rather than
			// the shared loop counter.
			int index = i;
			ShipBattleActionButton button = actionButtons[i];
			button.Set(actions[i], Account.Instance.character.CurrentShip);
			button.gameObject.SetActive(true);
			// Removes listeners left over from an earlier battle so that one click doesn't start
			// an action twice.
			button.button.onClick.RemoveAllListeners();
			button.button.onClick.AddListener(() => OnActionClick(index));
		}

		for (int i = buttonCount; i < actionButtons.Length; i++)
		{
			ShipBattleActionButton button = actionButtons[i];
			button.gameObject.SetActive(false);
		}
	}

	void ClearButtons()
	{
		for (int i = 0; i < actionButtons.Length; i++)
		{
			ShipBattleActionButton button = actionButtons[i];
			button.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Zero or fewer shields counts as down. Player1 means only the enemy is down; for example,
	/// player 0 and enemy 5 gives Player2.
	/// </summary>
	BattleAdvantage CalculateAdvantage()
	{
		if (_playerUnit.Shields <= 0 && _enemyUnit.Shields > 0)
		{
			return BattleAdvantage.Player2;
		}

		if (_playerUnit.Shields > 0 && _enemyUnit.Shields <= 0)
		{
			return BattleAdvantage.Player1;
		}

		if (_playerUnit.Shields <= 0 && _enemyUnit.Shields <= 0)
		{
			return BattleAdvantage.Both;
		}

		return BattleAdvantage.None;
	}

	void OnActionClick(int index)
	{
		_playerUnit.StartAction(index);
		// The same index is used for the unit's actions and for the battle's player actions, so
		// both arrays must share the same order.
		NewShipBattle.UnitAction action = _battle.player.actions[index];
		if (action.isCrew)
		{
			Crew crew = Account.Instance.character.FindCrew(action.crewId);
			if (crew != null)
			{
				crew.PlayVOClip("action");
			}
		}
		if (playerAbilityConfirm != null)
		{
			playerAbilityConfirm.Show(action);
		}

		if (BattleShotManager.exists)
		{
			BattleAdvantage advantage = CalculateAdvantage();
			// Queues a combat shot on every player action, whether or not the advantage has
			// changed.
			BattleShotManager.instance.QueueShotForMove(BattleShotType.Combat, advantage);
		}

		new TalreRia.CustomEvent(this, "action_select")
			.Category("ship_battle")
			.Subcategory(_battle.contextId.ToString())
			.Value(action.symbol)
			.Send();
	}

	void ChooseEnemyAction()
	{
		// Runs every frame and starts at most one enemy action per frame.
		ActionState state = _enemyUnit.FindAvailableAction();
		if (state != null)
		{
			_enemyUnit.StartAction(state.Index);
			if (opponentAbilityConfirm != null)
			{
				opponentAbilityConfirm.Show(state.Action);
			}
		}
	}

	bool IsOngoing()
	{
		return _state == State.Ongoing;
	}

	void CheckForComplete()
	{
		// The player's death is checked first, so if both ships die in the same frame, the enemy
		// wins.
		if (_playerUnit.Dead)
		{
			Complete(State.EnemyWon);
		}
		else if (_enemyUnit.Dead)
		{
			Complete(State.PlayerWon);
		}
	}

	void InitTimer()
	{
		// For example, a 60-second limit ends at the current time plus 60 and shows 60 straight
		// away.
		_endTime = Time.time + _battle.timeLimit;
		_lastSecondsRemaining = _battle.timeLimit;

		// Reset pulse/color
		timerPulse.StopPulse(true);
		timerText.color = Color.white;

		DisplayTimer();
	}

	void DisplayTimer()
	{
		timerText.text = _lastSecondsRemaining.ToString();
		// Integer division: with a limit of 60 the threshold is 20, so the red pulse starts at 19.
		// The IsPlaying check stops the pulse from restarting every second.
		if (_lastSecondsRemaining < _battle.timeLimit / 3 && !timerPulse.IsPlaying())
		{
			timerText.color = UIConfig.UIColor.RedIncomplete;
			timerPulse.StartPulse();
		}
	}

	void UpdateTimer()
	{
		if (!IsOngoing()) return;

		// CeilToInt shows 1 while 0.2 seconds remain, so 0 appears only once the time has fully
		// run out.
		int remainingSeconds = Mathf.CeilToInt(_endTime - Time.time);
		if (remainingSeconds != _lastSecondsRemaining)
		{
			_lastSecondsRemaining = remainingSeconds;
			DisplayTimer();

			// Complete is called once, because the state leaves Ongoing and UpdateTimer then
			// returns early.
			if (remainingSeconds <= 0)
			{
				Complete(State.Timeout);
			}
		}
	}

	void Complete(State state)
	{
		_state = state;
		ClearButtons();

		switch (state)
		{
			case State.PlayerWon:
				timerText.text = LanguageManager.Get("RewardsTitleBattleWin");
				break;
			case State.EnemyWon:
				timerText.text = LanguageManager.Get("RewardsTitleBattleLoss");
				break;
			case State.Timeout:
				timerText.text = "Out of time!";
				break;
		}

		_log.Complete();

		// Client test battles end here, with no server call and no rewards.
		if(_battle.type != ShipBattle.BattleType.ClientTest)
		{
			StartCoroutine(SendCompleteInABit());
		}
	}

	IEnumerator SendCompleteInABit()
	{
		yield return Yielders.Seconds(5.5f);
		SendComplete();
	}
	
	string ResultForState()
	{
		switch (_state)
		{
			case State.PlayerWon:
				return "player_won";

			case State.EnemyWon:
				return "enemy_won";

			case State.Timeout:
				return "timeout";

			default:
				// Reached only if the state is still Unstarted or Ongoing.
				return "invalid";
		}
	}

	void SendComplete()
	{
		UIMgr.Instance.IsUILocked = true;

		// For example, a limit of 60 with 12 seconds left gives 48. On a timeout the remaining
		// value is 0 or below, so the result is at least the full limit.
		int timeTaken = _battle.timeLimit - _lastSecondsRemaining;

		ShipBattleMessages.Complete(ResultForState(), _log.Build(), timeTaken, OnCompleteSuccess, OnCompleteError);
	}

	void OnCompleteSuccess(NetMsg.Response response)
	{
		UIMgr.Instance.IsUILocked = false;

		// Copies the battle and the state first, because Close runs OnExit, which sets _battle to
		// null.
		Battle battle = _battle;
		State prevState = _state;
		Close();

		// Display result
		if (battle.type == ShipBattle.BattleType.Quest && prevState == State.PlayerWon)
		{
			var questResponse = new Rewards.EphemeralQuestResponse();
			response.DeserializeInto(questResponse);
			string text = questResponse.rewards != null ? questResponse.rewards.text : null;
			RewardsPanel.Builder rewardsPanel = RewardsPanel.Build();
			rewardsPanel
			.Rewards(questResponse.rewards)
			.Crew(Account.Instance.character.battleStations.ToArray())
			.LevelRewards(questResponse.levelUpRewards)
			.NarrativeText(text)
			.OnConfirm(OnRewardsComplete)
			.FromQuestType(Quest.QuestType.ShipBattleQuest)
			.MasteryProgress(questResponse.masteryProgress, delegate (Quest.MasteryLevel unlockedMastery)
			{
				UIMgr.Instance.IsUILocked = true;
				ShipBattleMessages.ReplayDescription(battle.questId, delegate (NetMsg.Response replayDescResponse)
				{
					UIMgr.Instance.IsUILocked = false;
					Quest.ShipBattleQuest leveledUpQuest = new Quest.ShipBattleQuest();
					replayDescResponse.DeserializeInto(leveledUpQuest);
					ShipBattleStartPanel.OpenForQuest(leveledUpQuest, false, unlockedMastery);
				}, ErrorPanel.DoStandardErrorUnlockUI);
			});

			if (battle != null)
			{
				rewardsPanel
					.OnSecondaryConfirm(delegate
					{
						// Replays the quest at the player's current mastery level.
						ShipBattleMessages.ReplayDescription(battle.questId, delegate (NetMsg.Response response2)
						{
							UIMgr.Instance.IsUILocked = false;
							var quest = new Quest.ShipBattleQuest();
							response2.DeserializeInto(quest);
	
							// Start a new battle at their current mastery level
							ShipBattleStartPanel.OpenForQuest(quest, false, questResponse.masteryProgress.progress.level);
						}, ErrorPanel.DoStandardErrorUnlockUI);
					});
			}
			rewardsPanel.Show();
		}
		else if (battle.type == ShipBattle.BattleType.Pvp)
		{
			var experienceResults = new Rewards.EphemeralResponse();
			response.DeserializeInto(experienceResults);

			var results = new Pvp.Results();
			response.DeserializeInto("pvp", results);

			RewardsPanel.Build()
				.Success(_state == State.PlayerWon)
				.Crew(Account.Instance.character.battleStations.ToArray())
				.Rewards(experienceResults.rewards)
				.PvpResults(results)
				.OnConfirm(() => LeaderboardPanel.Show())
				.FromQuestType(Quest.QuestType.ShipBattleQuest)
				.Show();
		}
		else if (battle.type == ShipBattle.BattleType.Event)
		{
			var questResponse = new Rewards.EphemeralQuestResponse();
			response.DeserializeInto(questResponse);
			string text = questResponse.rewards != null ? questResponse.rewards.text : null;
			RewardsPanel.Build()
			.Rewards(questResponse.rewards)
			.Crew(Account.Instance.character.battleStations.ToArray())
			.LevelRewards(questResponse.levelUpRewards)
			.NarrativeText(text)
			.OnConfirm(OnRewardsComplete)
			.FromQuestType(Quest.QuestType.ShipBattleQuest)
			.Show();
		}
		else
		{
			RewardsPanel.Builder builder = RewardsPanel.Build()
			 .Success(_state == State.PlayerWon)
			 .Crew(Account.Instance.character.battleStations.ToArray())
			 .FromQuestType(Quest.QuestType.ShipBattleQuest);

			if (battle != null)
			{
				builder
					.OnSecondaryConfirm(delegate
					{
						ShipBattleMessages.ReplayDescription(battle.questId, delegate (NetMsg.Response response2)
						{
							UIMgr.Instance.IsUILocked = false;
							var quest = new Quest.ShipBattleQuest();
							response2.DeserializeInto(quest);
							
							// The fallback replay always starts at the standard mastery level.
							ShipBattleStartPanel.OpenForQuest(quest, false, Quest.MasteryLevel.Standard);
						}, ErrorPanel.DoStandardErrorUnlockUI);
					});
			}

			builder.Show();
		}

		if (battle.type == ShipBattle.BattleType.Pvp)
		{
			PvpMessages.LeagueRankings((response3) =>
			{
				var leagueResponse = new Pvp.LeagueLeaderboard();
				response3.DeserializeInto("league", leagueResponse);
				if (leagueResponse.player != null)
				{
					int myRank = leagueResponse.player.rank;
					int leagueId = leagueResponse.id;

					// For example, rank 1 in league 2 gives 1000 + 2000 = 3000. Ranks above 1001
					// add nothing beyond the league term.
					long pvpRankBestScore = Mathf.Max(1001 - myRank, 0) + 1000 * leagueId;

					CloudOnceDelegate.submitLeaderboardScore("pvp_rank_bestscore", pvpRankBestScore);

					LeaderboardPanel.OfferLeaderboard(leagueResponse);
				}
			}, (response4) =>
			{
			});
		}
	}

	void OnCompleteError(NetMsg.Response response)
	{
		var statusCode = TalreRia.WebRequestUtil.GetStatusCode(response.rawRequest);
		// A forbidden reply closes the panel without retrying. Any other error offers a retry
		// through SendComplete.
		if (statusCode == HttpStatusCode.Forbidden)
		{
			// Quest should not complete, so no rewards need to be collected
			ErrorPanel.DoStandardErrorUnlockUI(response);
			Close();
		}
		else
		{
			ErrorPanel.DoStandardErrorUnlockUI(response, SendComplete);
		}
	}

	void OnRewardsComplete()
	{
		// Continues the quest only when one was found at entry and it has a mission.
		if (_quest != null && _quest.mission != null)
		{
			_quest.Continue();
		}
	}

	public Vector3 WorldToGuiPoint(Vector3 position)
	{
		// Projects through the main camera to screen space, then into the particle camera's world
		// so the text lines up over the ship.
		Vector3 screenPos = Camera.main.WorldToScreenPoint(position);
		Vector3 textPos = ParticleCamera.ScreenToWorldPoint(screenPos);
		return textPos;
	}

	void OnCloseClick()
	{
		ConfirmationPopupPanel.Build()
			.TTitle("Resign")
			.Message("Are you sure you want to resign the ship battle?")
			.OnConfirm(Resign)
			.Show();
	}

	void Resign()
	{
		// Notifies the server except in client test battles, then closes without waiting for a
		// reply.
		if(_battle.type != ShipBattle.BattleType.ClientTest)
		{
			ShipBattleMessages.Resign(null, ErrorPanel.DoStandardError);
		}
		Close();
	}
}
