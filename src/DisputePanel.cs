/*
 * Full-screen view of a dispute timeline in one of three modes: a live Dispute, a finished
 * Dispute.History, or a main story Mission. Each static Open overload sets one of these and calls
 * DoOpen. DoOpen builds the UI, selects the mastery tab, scrolls to a focus quest after a delay
 * and subscribes UpdateLater to the source's Changed event. OnExit undoes the subscriptions and
 * clears all sources. Missions are fetched asynchronously under a UI lock before faction rows,
 * backgrounds and the timeline are filled. The resolve buttons can start a resolution on the
 * server and then travel to that mission.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DisputePanel : UIPanel
{
	public Button btnClose;
	public TMPro.TextMeshProUGUI disputeTxt;
	public CanvasGroup factionRoot;
	public DisputeFactionItem[] factionItems;
	public TimelineResolutionItem[] resolveBtns;
	public ItemDisplay[] factionRewards;

	public GameObject progressBg;

	public GameObject completionBg;
	public WebSprite completionFactionImg;
	public TMPro.TextMeshProUGUI completionTxt;

	public GameObject storyQuestBg;
	public WebSprite storyQuestPortrait;
	public TMPro.TextMeshProUGUI storyQuestText;

	public TimelineDisplay tl;

	Dispute _dispute;
	Dispute.History _history;
	Mission _mainStoryMission;

	Mission _disputeFirstMission;
	Dictionary<int, Mission> _missions;

	bool _skipConfirmOnResolve;

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

	void Start ()
	{
		btnClose.onClick.AddListener (Close);

		for (int i = 0; i < resolveBtns.Length; i++) {
			// Copying i gives each lambda its own index; capturing the shared loop variable would
			// make every button report resolveBtns.Length.
			int index = i;
			resolveBtns [index].btn.onClick.AddListener (() => OnResolveClick (index));
		}
	}

	/// <summary>
	/// All three sources are nulled because UpdateUI picks the first non-null one in order
	/// (dispute, history, story). A leftover field would override the mode chosen by the next Open.
	/// </summary>
	protected override void OnExit()
	{
		if (_dispute != null)
			_dispute.Changed -= UpdateLater;
		if (_history != null)
			_history.Changed -= UpdateLater;
		if (_mainStoryMission != null)
			_mainStoryMission.Changed -= UpdateLater;

		_dispute = null;
		_history = null;
		_mainStoryMission = null;

		_missions = null;
	}

	public static void Open(Dispute dispute, int focusQuestId = 0, Quest.MasteryLevel forceMasteryLevel = Quest.MasteryLevel.Standard)
	{
		var panel = UIMgr.Instance.FindPanel<DisputePanel> ();
		panel._dispute = dispute;
		panel.DoOpen (focusQuestId, forceMasteryLevel);
	}

	public static void Open(Dispute.History history, int focusQuestId = 0, Quest.MasteryLevel forceMasteryLevel = Quest.MasteryLevel.Standard)
	{
		var panel = UIMgr.Instance.FindPanel<DisputePanel> ();
		panel._history = history;
		panel.DoOpen (focusQuestId, forceMasteryLevel);
	}

	public static void Open(Mission mainStoryMission, int focusQuestId = 0, Quest.MasteryLevel forceMasteryLevel = Quest.MasteryLevel.Standard)
	{
		var panel = UIMgr.Instance.FindPanel<DisputePanel> ();
		panel._mainStoryMission = mainStoryMission;
		panel.DoOpen (focusQuestId, forceMasteryLevel);
	}

	/// <summary>
	/// Open runs before UpdateUI, and the Changed subscriptions come after the first build. Each
	/// subscription is removed in OnExit, so repeated opens do not stack handlers as long as every
	/// open is followed by an exit.
	/// </summary>
	public void DoOpen(int focusQuestId, Quest.MasteryLevel forceMasteryLevel)
	{
		Open ();
		UpdateUI ();

		tl.SetMasteryTab (forceMasteryLevel);

		// The scroll runs 0.5 s later, while dispute and story modes are still filling the
		// timeline from asynchronous callbacks.
		StartCoroutine (WaitAndScrollTo (focusQuestId, 0.5f));

		if (_dispute != null)
			_dispute.Changed += UpdateLater;
		if (_history != null)
			_history.Changed += UpdateLater;
		if (_mainStoryMission != null)
			_mainStoryMission.Changed += UpdateLater;
	}

	public void SkipNextConfirmOnResolve()
	{
		_skipConfirmOnResolve = true;
	}

	IEnumerator WaitAndScrollTo(int questId, float time)
	{
		yield return new WaitForSeconds (time);
		ScrollToQuest (questId);
	}

	/// <summary>
	/// Changed handlers queue the rebuild through NetMsg.AfterDeserialize rather than calling
	/// UpdateUI directly.
	/// </summary>
	void UpdateLater()
	{
		NetMsg.AfterDeserialize (response => {
			UpdateUI ();
		});
	}

	/// <summary>
	/// Clears the timeline, then dispatches on the first non-null source. Dispute mode must first
	/// fetch its first mission into _disputeFirstMission, which BuildFactionList and
	/// UpdateQuestDisplay read.
	/// </summary>
	void UpdateUI()
	{
		tl.Clear ();

		if (_dispute != null) {
			UIMgr.Instance.IsUILocked = true;
			_dispute.FirstMission (firstMission => {
				UIMgr.Instance.IsUILocked = false;
				_disputeFirstMission = firstMission;

				UpdateUIForDispute ();
			});
		} else if (_history != null) {
			UpdateUIForHistory ();
		} else if (_mainStoryMission != null) {
			UpdateUIForMainStoryMission ();
		}
	}

	void UpdateUIForDispute()
	{
		BuildFactionList ();

		storyQuestBg.SetActive (false);
		Faction victory = null;
		// The winning faction is the one whose resolution_mission_id matches the resolution
		// mission; if several match, the last one wins.
		var winnerMission = _dispute.GetResolutionMission ();
		if (winnerMission != null) {
			for (int i = 0; i < _dispute.factionDatas.Count; i++) {
				if (_dispute.factionDatas [i].resolution_mission_id == winnerMission.id) {
					victory = _dispute.factionDatas [i].Faction;
				}
			}
		}
		// The completion and progress backgrounds are exclusive: completion needs both a
		// resolution mission and a matching faction.
		completionBg.SetActive (victory != null && winnerMission != null);
		progressBg.SetActive (victory == null || winnerMission == null);
		if (victory != null && winnerMission != null) {
			UpdateFactionVictoy (victory);
		}

		disputeTxt.text = _dispute.name;
		UpdateResolutionButtons ();
		UpdateQuestDisplay ();

		// Only reward slots that have faction data are refreshed; any extra slots keep their
		// previous content.
		for (int i = 0; i < factionRewards.Length; i++) {
			if (_dispute.factionDatas.Count > i)
				factionRewards [i].Set (_dispute.factionDatas [i].reward);
		}
	}

	void UpdateFactionVictoy(Faction faction)
	{
		completionFactionImg.ImageRef = faction.icon;
		completionTxt.text = LanguageManager.Get ("DisputeFactionVictory", faction.name);
	}

	/// <summary>
	/// A history is always finished, so only the completion background shows, using the stored
	/// faction_id.
	/// </summary>
	void UpdateUIForHistory()
	{
		BuildFactionList ();
		completionBg.SetActive (true);
		storyQuestBg.SetActive (false);
		progressBg.SetActive (false);

		UpdateFactionVictoy (Account.Instance.character.FindFactionById (_history.faction_id));
		disputeTxt.text = _history.name;

		// Each mission fetch takes the UI lock and its callback releases it. The timeline is
		// filled once the dictionary holds as many entries as mission_ids. Duplicate ids would
		// leave it short, so that count would never be reached.
		_missions = new Dictionary<int, Mission> ();

		for (int i = 0; i < _history.mission_ids.Length; i++) {
			int missionId = _history.mission_ids [i];
			UIMgr.Instance.IsUILocked = true;
			Account.Instance.character.FindOrFetchMission (missionId, mission => {
				UIMgr.Instance.IsUILocked = false;
				_missions [mission.id] = mission;
				if (_missions.Count == _history.mission_ids.Length) {
					UpdateQuestDisplay ();
				}
			});
		}
	}

	void UpdateUIForMainStoryMission()
	{
		BuildFactionList ();
		completionBg.SetActive (false);
		storyQuestBg.SetActive (true);
		progressBg.SetActive (false);

		UIMgr.Instance.IsUILocked = true;
		Account.Instance.character.FindOrFetchMission (_mainStoryMission.id, mission => {
			UIMgr.Instance.IsUILocked = false;
			// The fetched mission replaces the stored one, so the texts and timeline use the
			// fetched data.
			_mainStoryMission = mission;

			disputeTxt.text = _mainStoryMission.episode_title;
			storyQuestText.text = _mainStoryMission.description;
			storyQuestPortrait.ImageRef = _mainStoryMission.episode_portrait;
			UpdateQuestDisplay ();
		});
	}

	void OpenOverview()
	{
		DisputeOverviewPopUp.Open (_dispute);
	}

	/// <summary>
	/// Faction rows appear only in dispute mode. Row i pairs with resolveBtns[i], so resolveBtns
	/// must be at least as long as factionItems. Every row gets the same progress, taken from
	/// _disputeFirstMission. Example: 99.6 percent is passed to the resolve button as 99, and the
	/// shuttle button stays visible because 99.6 &lt; 100.
	/// </summary>
	void BuildFactionList()
	{
		if (_dispute != null) {
			factionRoot.SetVisible (true);
			var factionDatas = _dispute.factionDatas;
			for (int i = 0; i < factionItems.Length; i++) {
				if (i < factionDatas.Count) {
					var factionData = factionDatas [i];
					factionItems [i].gameObject.SetActive (true);
					var factionItem = factionItems [i];
					float percent_complete = _disputeFirstMission.PercentComplete ();
					factionItem.Set (_dispute, factionData, 0f, false);

					// The resolve button is enabled only while the dispute has neither a
					// resolution mission nor an active quest.
					resolveBtns [i].Set (factionData.name, (int)percent_complete, _dispute.GetResolutionMission () == null && !_dispute.HasQuest ());
					factionItem.btnFactionMission.gameObject.SetActive (percent_complete < 100);
					// Old listeners are cleared first because this runs on every rebuild.
					factionItem.btnFactionMission.onClick.RemoveAllListeners ();
					if (percent_complete < 100)
						factionItem.btnFactionMission.onClick.AddListener (() => OnSendShuttleClick (factionData));
				} else {
					factionItems [i].gameObject.SetActive (false);
					resolveBtns [i].gameObject.SetActive (false);
				}
			}
		} else
			factionRoot.SetVisible (false);
	}

	/// <summary>
	/// Each row's resolution toggle follows its faction's CanResolve result.
	/// </summary>
	void UpdateResolutionButtons()
	{
		for (int i = 0; i < factionItems.Length; i++) {
			if (i < _dispute.factionDatas.Count) {
				var factionData = _dispute.factionDatas [i];
				factionItems [i].AllowResolution (factionData.CanResolve ());
			}
		}
	}

	/// <summary>
	/// History timelines support one or two missions: the second id fills the winner slot. Other
	/// lengths leave the timeline cleared. The dictionary lookups require all fetches to have
	/// completed.
	/// </summary>
	void UpdateQuestDisplay()
	{
		if (_dispute != null) {
			var winner = _dispute.GetResolutionMission ();
			tl.Set (_dispute, _disputeFirstMission, winner, Quest.MasteryLevel.Standard);
		} else if (_history != null) {
			if (_history.mission_ids.Length == 1) {
				tl.Set (
					null, 
					_missions[_history.mission_ids[0]], 
					null,
					Quest.MasteryLevel.Standard);
			} else if (_history.mission_ids.Length == 2) {
				tl.Set (
					null,
					_missions[_history.mission_ids[0]],
					_missions[_history.mission_ids[1]], 
					Quest.MasteryLevel.Standard);
			}
		} else if (_mainStoryMission != null) {
			tl.Set (null, _mainStoryMission, null, Quest.MasteryLevel.Standard);
		}
	}

	void ScrollToQuest(int focusQuestId)
	{
		tl.ScrollToQuest (focusQuestId);
	}
	
	/// <summary>
	/// An active quest blocks resolution with an information popup. A pending skip flag resolves at
	/// once and is used up. Otherwise resolution waits for the player to confirm.
	/// </summary>
	void OnResolveClick(int index)
	{
		var factionData = _dispute.factionDatas [index];
		if (_dispute.HasQuest ()) {
			ConfirmationPopupPanel.Build ()
				.Title (LanguageManager.Get ("DisputeResolveIncomplete"))
				.Message (LanguageManager.Get ("DisputeResolveIncompleteMsg"))
				.UseBigConfirm (true)
				.Show ();
		} else if (_skipConfirmOnResolve) {
			AcceptMission (factionData.resolution_mission_id);
			_skipConfirmOnResolve = false;
		} else {
			ConfirmationPopupPanel.Build ()
				.Title (LanguageManager.Get ("DisputeResolveConfirm"))
				.Message (LanguageManager.Get ("DisputeResolveConfirmMsg"))
				.OnConfirm (() => {
					AcceptMission (factionData.resolution_mission_id);
				})
				.Show ();
		}
	}

	/// <summary>
	/// Shuttle adventures open only at or above the configured unlock level. The target faction is
	/// set on ShuttleBayPanel before navigating so that panel can focus on it.
	/// </summary>
	void OnSendShuttleClick(Dispute.FactionData factionData)
	{
		int unlockLevelForFeature = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature ("gf_shuttleadventures");
		if (Account.Instance.character.level >= unlockLevelForFeature) {
			UIMgr.Instance.FindPanel<ShuttleBayPanel>().focusFactionId = factionData.id;
			UIMgr.Instance.GotoPanel (typeof(ShuttleBayPanel));
		} else {
			string title = LanguageManager.instance.GetValue ("InsufficientCaptainLevel");
			string message = LanguageManager.instance.GetValue ("ShuttleAdventuresOpenError");
			string finalMessage = string.Format (message, unlockLevelForFeature);

			ErrorPanel.DoStandardError (title, finalMessage);
		}
	}

	void AcceptMission(int missionId)
	{
		// The id is read before Close, since OnExit sets _dispute to null.
		var disputeId = _dispute.id;
		Close ();

		//make sure the sector map isn't in the way during the transition
		SectorMapPanel.instance.open = false;
		DisputeMessages.StartResolution (
			disputeId,
			missionId,
			response => {
				OpenMission (missionId);
			},
			ErrorPanel.DoStandardError);
	}

	/// <summary>
	/// Travel happens only if the mission has a current quest after resolution starts.
	/// </summary>
	void OpenMission(int missionId)
	{
		var mission = Account.Instance.character.GetMissionById (missionId);
		if (mission.current_quest != null)
			mission.current_quest.TravelAndResumeNoConfirm ();
	}
}
