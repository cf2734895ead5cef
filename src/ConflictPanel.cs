/*
 * Runs a fullscreen conflict screen: it shows the crew as draggable cards and the current stage's
 * challenges as buttons and 3D nodes. It sends the chosen crew and challenge to the server, plays
 * the roll result, then either offers the child challenges or completes the conflict and opens a
 * rewards panel. Open must set the conflict and context before OnEnter, which resumes from the
 * last completed result or starts at the starting challenge. A select animation and the server
 * reply can finish in either order, and queuedSelectionHandler makes the later of the two run
 * OnChallengeSelectionComplete. Modifiers are summed per challenge id until FlushModifiers, and
 * stage callbacks wait until OnStageComplete passes their stage.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using Conflict;

public class ConflictPanel : UIPanel {
	public TMPro.TextMeshProUGUI title;
	public CrewCard[] crewCards;
	public CanvasGroup crewCardGroup;
	public CanvasGroup conflictButtonsGroup;
	public ConflictChallengeResult challengeResult;
	public Button cancelBtn;
	public ConflictProgress conflict;
	public Color tiredColor;
	public ConflictButton[] conflictButtons;
	public CanvasGroup stageGroup;
	public TMPro.TextMeshProUGUI stageTitle;
	public AudioClip bgMusic;
	public RewardsTally rewardsTally;
	
	public ChallengeNodeField3d nodeField;
	
	public Sprite[] skillIcons;

	/// <summary>
	/// Kept so the completion, retry and restart paths can reopen crew selection or resume with it
	/// after the panel has closed.
	/// </summary>
	private ConflictContext context;

	private Crew selectedCrew;

	/// <summary>
	/// Running total per challenge id, so +2 followed by -2 leaves 0, which FlushModifiers then
	/// skips.
	/// </summary>
	private Dictionary<int, int> queuedModifiers = new Dictionary<int, int>();

	private bool isDragging;

	/// <summary>
	/// Stays -1 until OnEnter sets it; afterwards it is one past the last finished stage, which
	/// WaitForStageComplete compares against.
	/// </summary>
	private int currentStage = -1;

	/// <summary>
	/// Callbacks keyed by stage number, added by WaitForStageComplete and removed as a batch when
	/// that stage completes.
	/// </summary>
	private Dictionary<int, List<Action>> stageCompleteListeners = new Dictionary<int, List<Action>>();

	/// <summary>
	/// Maps each button's crewCardSlot back to its button so a drop target can be resolved to a
	/// challenge; filled once per button in Start.
	/// </summary>
	private Dictionary<DropTarget, ConflictButton> buttonByDropTarget = new Dictionary<DropTarget, ConflictButton>();

	/// <summary>
	/// Linear search by sprite name: the first match wins on duplicate names, and null comes back
	/// when nothing matches.
	/// </summary>
	public Sprite FindSkillIcon(string name) {
		for (int i = 0; i < skillIcons.Length; i++) {
			if (skillIcons[i].name == name) {
				return skillIcons[i];
			}
		}

		return null;
	}

	public override UIMgr.LayerNames Layer {
		get { return UIMgr.LayerNames.Fullscreen; }
	}

	/// <summary>
	/// The fields are assigned before panel.Open, so OnEnter already sees this conflict and
	/// context.
	/// </summary>
	public static void Open(ConflictProgress conflict, ConflictContext context) {
		ConflictPanel panel = UIMgr.Instance.FindPanel<ConflictPanel>();
		panel.conflict = conflict;
		panel.context = context;
		panel.Open();
	}

	/// <summary>
	/// The node field is hidden here without touching the rendering stack; Resign asks for
	/// confirmation and closes the panel only after the server accepts the resignation.
	/// </summary>
	void Start() {
		SetNodeFieldVisible(false, false);
		cancelBtn.onClick.AddListener(() => {
				ConfirmationPopupPanel.Build()
					.TTitle("Resign")
					.TMessage("ResignMessage")
					.UseBigConfirm(true)
					.ConfirmText(LanguageManager.Get("Okay"))
					.OnConfirm(() => {
						MissionMessages.ResignConflict(conflict.id, (response) => {
							Close();
						}, ErrorPanel.DoStandardErrorUnlockUI);
					}).Show();

		});
		// Each listener is wired through a helper that takes the index, so every closure captures
		// its own card or button index.
		for (int i = 0; i < crewCards.Length; i++) { AddCrewCardListener(i); }
		for (int i = 0; i < conflictButtons.Length; i++) { AddConflictButtonListener(i); }
	}

	/// <summary>
	/// While the select animation plays, any mouse press or a single touch skips it; Kill(false)
	/// does not run the appended callback, so OnButtonSequenceComplete is called directly.
	/// </summary>
	void Update() {
		if (buttonSequence != null) {
			bool mousePressed = Input.GetMouseButton(0) || Input.touchCount == 1;
			if (mousePressed) {
				buttonSequence.Kill(false);
				OnButtonSequenceComplete();
			}
		}
	}

	protected override void OnEnter() {
		UISoundMgr.PlayMusic(bgMusic, true, true);
		title.text = conflict.title;
		SetStageText(null);
		conflict.OnModifierAdded += OnModifierAdded;
		UpdateCrewCards();
		UpdateTally();
		
		//code related to new 3D node manager
		nodeField.gameObject.SetActive(true);
		nodeField.ShowConflictProgress(conflict);
		// The camera is set for the conflict view, sized by the stage count, and a rendering-stack
		// entry is pushed that OnExit pops.
		SetNodeFieldVisible(true, true, false, conflict.stages.Count);
		
		crewCardGroup.alpha = 1;
		ConflictOverlay overlay = UIMgr.Instance.FindPanel<ConflictOverlay>();
		if (overlay != null) {
			overlay.Open();
		}
		
		// If there is no result yet, play starts at StartingChallenge; if the last result has
		// children, those are offered; otherwise the conflict is already at an end node and goes
		// straight to completion.
		ChallengeResult lastResult = conflict.GetLastCompletedResult();
		if (lastResult == null) {
			Conflict.Challenge start = conflict.StartingChallenge;
			currentStage = start.grid_x;
			ShowChallengeButtons(false, start);	
		}
		else {
			// Resumes from the final entry in results.
			ChallengeResult lastChallengeResult = conflict.results[conflict.results.Count-1];
			Conflict.Challenge lastChallenge = lastChallengeResult.GetChallenge();
			if (lastChallenge.childChallenges.Count > 0) {
				currentStage = lastChallenge.grid_x;
				ShowChallengeButtons(false, lastChallenge.childChallenges.ToArray());	
			}
			else {
				nodeField.SelectChallenges(true, new List<Conflict.Challenge>() {lastChallenge}.ToArray());
				nodeField.GetNode(lastChallenge).SetSelected(true);
				
				conflictButtonsGroup.SetVisible(false);
				challengeResult.group.SetVisible(false);
				MissionMessages.CompleteConflict(conflict.id, OnConflictCompleteResponse, ErrorPanel.DoStandardErrorUnlockUI);
			}
		}
	}

	/// <summary>
	/// Events only accumulate here; nothing is shown until FlushModifiers runs.
	/// </summary>
	void OnModifierAdded(int challengeId, int value) {
		if (queuedModifiers.ContainsKey(challengeId)) {
			queuedModifiers[challengeId] += value;
		}
		else {
			queuedModifiers[challengeId] = value;
		}
	}

	/// <summary>
	/// A positive total calls ShowModifier(true) and a negative one ShowModifier(false); ids with
	/// no node are skipped, and every entry is cleared afterward.
	/// </summary>
	public void FlushModifiers() {
		foreach (KeyValuePair<int, int> pair in queuedModifiers) {
			if (pair.Value != 0) {
				ChallengeNode3d node = nodeField.FindNodeById(pair.Key);
				if (node != null) {
					node.ShowModifier(pair.Value > 0);
				}
			}
		}

		queuedModifiers.Clear();
	}

	/// <summary>
	/// Returns the live dictionary rather than a copy, so a later flush empties what the caller
	/// holds.
	/// </summary>
	public Dictionary<int, int> GetQueuedModifiers() {
		return queuedModifiers;
	}

	/// <summary>
	/// Balances OnEnter by unsubscribing and popping the rendering stack (useStack defaults to
	/// true); it also clears the Tired flag on every crew member of the account.
	/// </summary>
	protected override void OnExit() {
		UISoundMgr.StopMusic(true);
		conflict.OnModifierAdded -= OnModifierAdded;
		
		//code related to new 3D node manager
		SetNodeFieldVisible(false);
		
		ClearAllTiredCrew();
	}

	/// <summary>
	/// A tap selects the card unless a drag is under way; a drop resolves its target to a button
	/// and commits that crew to the button's challenge.
	/// </summary>
	void AddCrewCardListener(int index) {
		crewCards[index].button.onClick.AddListener(() => {
			if (!isDragging) {
				SetSelectedCrew(crewCards[index].crew);
			}
		});
		DragSource source = crewCards[index].GetComponent<DragSource>();
		source.OnDragStarted += () => {
			// The card's button is clicked before isDragging becomes true, so the tap listener
			// still selects this crew; the other cards are then locked.
			crewCards[index].GetComponentInChildren<Button>().onClick.Invoke();
			isDragging = true;
			SetDraggingEnabled(false, crewCards[index]);
		};
		source.OnDragFinished += () => {
			isDragging = false;
			SetDraggingEnabled(true);
		};
		source.OnDropped += (target) => {
			isDragging = false;
			SelectCrewForChallenge(crewCards[index].crew, buttonByDropTarget[target].challenge);
			
			//used for tutorial
			SingletonMonoBehaviour<TutorialManager, CreateOnRequest>.instance.ForceFire(buttonByDropTarget[target].GetComponentInChildren<TutorialID>());
		};
	}

	/// <summary>
	/// Sets canDrag on every card except ignore, which keeps its current state.
	/// </summary>
	void SetDraggingEnabled(bool enabled, CrewCard ignore = null) {
		for (int i = 0; i < crewCards.Length; i++) {
			if (crewCards[i] == ignore) {
				continue;
			}
			DragSource source = crewCards[i].GetComponent<DragSource>();
			source.canDrag = enabled;
		}
	}

	/// <summary>
	/// Stays non-null while the select animation runs; the server-reply handlers use it to decide
	/// whether to defer.
	/// </summary>
	private Sequence buttonSequence;

	/// <summary>
	/// Holds a server reply that arrived while the select animation was still running, until
	/// OnButtonSequenceComplete consumes it.
	/// </summary>
	private QueuedSelectionHandler queuedSelectionHandler;
	private class QueuedSelectionHandler {
		public bool success;
		public int challengeId;
	}

	/// <summary>
	/// With a crew selected and no manual drag, a tap auto-drags that crew's card into this
	/// button's slot over 0.5 seconds and disables all cards and buttons; other cards also lose
	/// canDrag.
	/// </summary>
	void AddConflictButtonListener(int index) {
		conflictButtons[index].button.onClick.AddListener(() => {
				if (selectedCrew != null) {
					if (!isDragging) {
						CrewCard card = null;
						for (int i = 0; i < crewCards.Length; i++) {
							if (crewCards[i].crew == selectedCrew) {
								card = crewCards[i];
							}
							else {
								DragSource source = crewCards[i].GetComponentInChildren<DragSource>();
								source.canDrag = false;
							}
						}

						if (card != null) {
							card.GetComponent<DragSource>().AutoDrag(conflictButtons[index].crewCardSlot, 0.5f);

							for (int i = 0; i < crewCards.Length; i++) {
								crewCards[i].button.interactable = false;
							}

							for (int i = 0; i < conflictButtons.Length; i++) {
								conflictButtons[i].button.interactable = false;
							}

						}
					}
				}
			}
		);

		buttonByDropTarget.Add(conflictButtons[index].crewCardSlot, conflictButtons[index]);
	}

	/// <summary>
	/// Passing null clears the selection on every card and empties the button slots.
	/// </summary>
	void SetSelectedCrew(Crew crew) {
		selectedCrew = crew;
		UpdateButtonCardSlots(selectedCrew);

		for (int i = 0; i < crewCards.Length; i++) {
			crewCards[i].selected = crewCards[i].crew == crew;
		}
	}

	public bool IsCrewSelected() {
		return (selectedCrew != null);
	}

	/// <summary>
	/// visible is forced to false while the panel is inactive, and the camera is repositioned even
	/// when hiding; each push made with useStack needs a matching pop.
	/// </summary>
	public void SetNodeFieldVisible(bool visible, bool useStack = true, bool crewSelect = true, int size = 8) {
		SetCameraPosition(crewSelect, size);
		visible = visible && isActiveAndEnabled;

		if (nodeField != null) {
			if (nodeField.gameObject != null) {
				nodeField.gameObject.SetActive(visible);
			}
			
			if (nodeField.nodeFieldCamera.gameObject != null) {
				nodeField.nodeFieldCamera.gameObject.SetActive(visible);
			}
			
			nodeField.nodeFieldCamera.enabled = visible;
		}
		
		if (useStack) {
			if (visible) {
				RenderingStack.Push(RenderingStack.Mode.Whatever);
			}
			else {
				RenderingStack.Pop(RenderingStack.Mode.Whatever);
			}
		}
	}

	public void SetCameraPosition(bool crewSelect, int size) {
		if(crewSelect) {
			// t is size divided by 8: 4 stages gives 0.5, halfway between the minimum and maximum
			// transforms. Vector3.Lerp clamps t, so more than 8 stays at the maximum.
			float t = size / 8f;
			Vector3 pos = Vector3.Lerp(nodeField.crewSelectMinimumTransform.position, 
				nodeField.crewSelectMaximumTransform.position, 
				t);
			nodeField.SetConflictCamera(pos, size);
		} else {
			nodeField.SetConflictCamera(nodeField.conflictTransform.position, size);
		}
	}

	void UpdateCrewCards() {
		for (int i = 0; i < crewCards.Length; i++) {
			CrewCard card = crewCards[i];
			// Cards beyond the conflict's crew count are hidden, and their crew field is left as
			// it was.
			card.gameObject.SetActive(i < conflict.crew.Length);

			if (i < conflict.crew.Length) {
				card.crew = conflict.crew[i];
			}
		}
	}

	/// <summary>
	/// Falls back to Reset when there is no conflict or no pending rewards.
	/// </summary>
	public void UpdateTally() {
		if (conflict != null && conflict.pendingRewards != null) {			
			rewardsTally.SetRewards(conflict.pendingRewards);
		}
		else {
			rewardsTally.Reset();
		}
	}

	void UpdateButtonCardSlots(Crew crew) {
		for (int i = 0; i < conflictButtons.Length; i++) {
			conflictButtons[i].UpdateCardSlot(crew);
		}
	}

	/// <summary>
	/// A tired crew member gets every Skill value highlighted in tiredColor, and a rested one gets
	/// null. Each card returns to its previous drop target and can be dragged again, and the
	/// selection is cleared.
	/// </summary>
	public void ResetAllCrewCards() {
		for (int i = 0; i < crewCards.Length; i++) {
			CrewCard card = crewCards[i];
			card.button.interactable = true;
			if (card.crew != null) {
				card.HighlightSkills(tiredColor, card.crew.Tired ? (Skill[])Enum.GetValues(typeof(Skill)) : null);
			}
			DragSource source = card.GetComponentInChildren<DragSource>();
			source.ReturnToPreviousTarget();
			source.canDrag = true;
		}

		SetSelectedCrew(null);
	}

	/// <summary>
	/// Sorts a copy by grid_y, highest first, so the caller's array keeps its order; at least one
	/// challenge is required because index 0 picks the stage. Buttons past the challenge count are
	/// hidden, while all challenges still go to the node field.
	/// </summary>
	public void ShowChallengeButtons(bool animateSelector, params Conflict.Challenge[] challenges) {
		Conflict.Challenge[] challengesCopy = new Conflict.Challenge[challenges.Length];
		Array.Copy(challenges, challengesCopy, challenges.Length);
		Array.Sort(challengesCopy, (Challenge challenge1, Challenge challenge2) => {
			return (challenge2.grid_y.CompareTo(challenge1.grid_y));
		});

		conflict.UpdateTiredCrew();
		ResetAllCrewCards();
		crewCardGroup.alpha = 1;

		// The stage is taken from the grid_x of the first challenge after sorting, and no matching
		// stage hides the stage text.
		Conflict.Stage stageToSet = (conflict.FindStage(challengesCopy[0].grid_x));
		SetStageText(stageToSet == null ? null : stageToSet.text);

		conflictButtonsGroup.SetVisible(true);
		challengeResult.group.SetVisible(false);
		for (int i = 0; i < conflictButtons.Length; i++) {
			conflictButtons[i].DoEnterAnimation();
		}

		for (int i = 0; i < conflictButtons.Length; i++) {
			bool show = i < challengesCopy.Length;
			conflictButtons[i].gameObject.SetActive(show);
			if (show) {
				conflictButtons[i].button.interactable = true;
				conflictButtons[i].Show(conflict, challengesCopy[i]);
			}
		}

		nodeField.SelectChallenges(animateSelector, challengesCopy);
	}

	/// <summary>
	/// A null text hides the stage group.
	/// </summary>
	public void SetStageText(string text) {
		if (stageGroup != null && stageTitle != null) {
			stageGroup.SetVisible(text != null);
			stageTitle.text = text;
		}
	}

	/// <summary>
	/// Commits the choice: it marks the node, locks every card and button, plays the select
	/// animations, and sends the choice to the server.
	/// </summary>
	public void SelectCrewForChallenge(Crew crew, Conflict.Challenge challenge) {
		nodeField.SelectChallenges(true, challenge);
		nodeField.GetNode(challenge).SetSelected(true);

		for (int i = 0; i < crewCards.Length; i++) {
			crewCards[i].button.interactable = false;
			crewCards[i].selected = false;
		}

		for (int i = 0; i < conflictButtons.Length; i++) {
			conflictButtons[i].button.interactable = false;
			conflictButtons[i].emptyGroup.SetVisible(false);
		}

		// Every button's animation is inserted at time 0 so they run together, and the completion
		// callback is appended after the longest one.
		buttonSequence = DOTween.Sequence();
		queuedSelectionHandler = null;
		for (int i = 0; i < conflictButtons.Length; i++) {
			buttonSequence.Insert(0, conflictButtons[i].DoSelectAnimation(conflictButtons[i].challenge == challenge));
		}

		buttonSequence.AppendCallback(OnButtonSequenceComplete);

		crew.PlayVOClip("hero");

		// If the animation is still running, either outcome is stored for
		// OnButtonSequenceComplete; otherwise it is handled at once.
		MissionMessages.ChooseChallenge(conflict.id, challenge.id, crew.id, (request) => {
			if (buttonSequence != null) {
				queuedSelectionHandler = new QueuedSelectionHandler();
				queuedSelectionHandler.success = true;
				queuedSelectionHandler.challengeId = challenge.id;
			}
			else {
				OnChallengeSelectionComplete(true, challenge.id);
			}
		}, (request) => {
			ErrorPanel.DoStandardError(request);
			if (buttonSequence != null) {
				queuedSelectionHandler = new QueuedSelectionHandler();
				queuedSelectionHandler.success = false;
				queuedSelectionHandler.challengeId = challenge.id;
			}
			else {
				OnChallengeSelectionComplete(false, challenge.id);
			}
		});
	}

	/// <summary>
	/// buttonSequence is cleared first, so a server reply that arrives later takes the direct path.
	/// </summary>
	void OnButtonSequenceComplete() {
		buttonSequence = null;
		if (queuedSelectionHandler != null) {
			OnChallengeSelectionComplete(queuedSelectionHandler.success, queuedSelectionHandler.challengeId);
			queuedSelectionHandler = null;
		}
	}

	/// <summary>
	/// On success the stored result is rolled. On failure the node is deselected and the buttons
	/// still active are shown again, which also resets the cards.
	/// </summary>
	void OnChallengeSelectionComplete(bool success, int challengeId) {
		if (success) {
			Conflict.ChallengeResult result = conflict.FindResultById(challengeId);
			ShowRoll(result);
		} else {
			Conflict.Challenge challenge = conflict.FindChallengeById(challengeId);
			nodeField.GetNode(challenge).SetSelected(false);
			List<Conflict.Challenge> shownChallenges = new List<Conflict.Challenge>();
			for (int i = 0; i < conflictButtons.Length; i++) {
				if (conflictButtons[i].gameObject.activeSelf) {
					shownChallenges.Add(conflictButtons[i].challenge);
				}
			}
			if (shownChallenges.Count > 0) {
				ShowChallengeButtons(true, shownChallenges.ToArray());
			}
		}
	}

	/// <summary>
	/// Hides the crew cards and stage text while the result plays, and OnRollComplete runs when
	/// challengeResult reports it is done.
	/// </summary>
	public void ShowRoll(ChallengeResult result) {
		crewCardGroup.alpha = 0;

		//code related to new 3D node manager.
		nodeField.HideUnreachableLines(conflict, false);
		
		stageGroup.SetVisible(false);
		challengeResult.Show(this, result, () => {
			OnRollComplete(result);
		}, null);
	}

	public void OnRollComplete(ChallengeResult result) {
		// The stage is marked complete before branching, so waiting callbacks run before the next
		// buttons appear.
		OnStageComplete(result.GetChallenge().grid_x);

		Conflict.Challenge challenge = result.GetChallenge();
		if (challenge.childChallenges.Count > 0) {
			ShowChallengeButtons(true, challenge.childChallenges.ToArray());
		}
		else {
			conflict.UpdateTiredCrew();
			ResetAllCrewCards();
			conflictButtonsGroup.SetVisible(false);
			challengeResult.group.SetVisible(false);
			// A leaf challenge ends the conflict: tired state is refreshed and the cards reset
			// before the completion request is sent.
			MissionMessages.CompleteConflict(conflict.id, OnConflictCompleteResponse, ErrorPanel.DoStandardErrorUnlockUI);
		}
	}

	void OnConflictCompleteResponse(NetMsg.Response response) {
		// context is copied to a local before Close, and the callbacks below use that copy.
		ConflictContext context = this.context;
		Close();

		var b = RewardsPanel.Build();
		if (conflict != null) {
			// The secondary action reloads the conflict and reopens crew selection at Standard
			// mastery.
			b.OnSecondaryConfirm(() => {
				MissionMessages.ConflictInfo(conflict.id, (infoResponse) => {
					Close();
					UIMgr.Instance.IsUILocked = false;
					Conflict.ConflictQuest conflictQuest = new Conflict.ConflictQuest();
					infoResponse.DeserializeInto(conflictQuest);
					ConflictCrewSelectPanel.Open(conflictQuest,context, Quest.MasteryLevel.Standard);
				}, ErrorPanel.DoStandardErrorUnlockUI);
			});
		}

		// Success reads rewards, level-up rewards and mastery progress from the response; failure
		// shows only the narrative, and Confirm then calls Restart.
		if (conflict.status == ConflictStatus.Succeeded) {
			ConflictCompleteResponse conflictCompleteResponse = new ConflictCompleteResponse();
			response.DeserializeInto(conflictCompleteResponse);

			b.Crew(conflict.crew)
				.Rewards(conflictCompleteResponse.rewards)
				.LevelRewards(conflictCompleteResponse.levelUpRewards)				
				.NarrativeText(conflict.text)
				.Success(true)
				.OnConfirm(context.Resume)
				.FromQuestType(Quest.QuestType.ConflictQuest)
				.MasteryProgress(
						conflictCompleteResponse.masteryProgress, 
						(unlockedMastery)=>{
						// The UI stays locked while the conflict info for the unlocked mastery
						// loads, and the success callback unlocks it.
						UIMgr.Instance.IsUILocked = true;
						MissionMessages.ConflictInfo(conflict.id,
							(conflictInfoResponse) =>{
							UIMgr.Instance.IsUILocked = false;
							Conflict.ConflictQuest conflictQuest = new Conflict.ConflictQuest();
							conflictInfoResponse.DeserializeInto(conflictQuest);
							conflictQuest.OpenUI(context, unlockedMastery);
							
						}
						,ErrorPanel.DoStandardErrorUnlockUI);
			})
				.ConflictProgress(conflictCompleteResponse).Show();
		}
		else {
			b.NarrativeText(conflict.text)
				.Success(false)
				.FromQuestType(Quest.QuestType.ConflictQuest)
				.Crew(conflict.crew)
				.OnConfirm(Restart)
				.Show();
		}
	}

	void Restart() {
		// Restart reloads the conflict from the server and reopens crew selection at Standard
		// mastery.
		MissionMessages.ConflictInfo(conflict.id, (infoResponse) => {
			Close();
			UIMgr.Instance.IsUILocked = false;
			Conflict.ConflictQuest conflictQuest = new Conflict.ConflictQuest();
			infoResponse.DeserializeInto(conflictQuest);
			ConflictCrewSelectPanel.Open(conflictQuest, context, Quest.MasteryLevel.Standard);
		}, ErrorPanel.DoStandardErrorUnlockUI);
	}

	void OnStageComplete(int stage) {
		// Example: finishing stage 2 sets currentStage to 3. The listeners are removed before they
		// run, so a callback that waits on stage 2 again is run immediately.
		currentStage = stage + 1;
		if (stageCompleteListeners.ContainsKey(stage)) {
			List<Action> callbacks = stageCompleteListeners[stage];
			stageCompleteListeners.Remove(stage);
			for (int i = 0; i < callbacks.Count; i++) {
				callbacks[i]();
			}
		}
	}

	public void WaitForStageComplete(int stage, Action callback) {
		// With currentStage 3, stage 2 runs the callback now, while stage 3 is queued until
		// OnStageComplete(3).
		if (currentStage > stage) {
			callback();
		}
		else {
			if (!stageCompleteListeners.ContainsKey(stage)) {
				stageCompleteListeners[stage] = new List<Action>();
			}

			stageCompleteListeners[stage].Add(callback);
		}
	}

	void ClearAllTiredCrew() {
		// Clears the flag across the whole account crew, not only this conflict's crew.
		for (int i = 0; i < Account.Instance.character.crew.Count; i++) {
			Account.Instance.character.crew[i].Tired = false;
		}
	}
}
