/*
 * Runs the fullscreen crew-selection step for a conflict quest. The static Open call stores the
 * quest, the context and the starting mastery level. OnEnter then loads the quest's preset crew
 * into the slots, sets up the shared node field on ConflictPanel and refreshes every label, color
 * and the start button. Each slot's change event writes its crew into selectedCrew at that slot's
 * index and removes the same crew from the other slots; while updateUIOnCrewChange is true, it
 * also recolors the challenge nodes, rebuilds the trait list and rechecks the requirements. Two
 * boolean flags turn off that refresh and the requirement checks while slots are filled or cleared
 * in bulk. Starting the mission checks the crew, then asks for an energy purchase before the start
 * request is sent.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ConflictCrewSelectPanel : UIPanel {
  /// <summary>
  /// Inspector references. Only closeBtn and requirementsNotMet are null-checked before use, and
  /// scoreIcon needs at least three entries because SetCompletionStars writes to indexes 0 to 2.
  /// </summary>
  [System.Serializable]
  public class UI {
    public TextMeshProUGUI name, description;
    public Button closeBtn;

    public BuyButton startButton;
    public GameObject requirementsNotMet;

    public CanvasGroup completionGroup, lockedGroup;
    public TextMeshProUGUI suggestedTraitsText;
    public Color matchingTraitColor;

    /// <summary>
    /// Nodes and lines use the default color when no selected crew rates the challenge easier than
    /// Hard, and the achievable color when at least one does.
    /// </summary>
    public Color defaultDAGLineColor = Color.red;
    public Color achievableDAGLineColor = Color.green;

    /// <summary>
    /// Slot order defines the index each crew has in selectedCrew, and InitSelectedCrew fills the
    /// slots in the same order as the quest's crew list.
    /// </summary>
    public ConflictCrewSlot[] crewSlots;

    [Header("Chronitons")]
    public EnergyBalanceButton energyBalance;

    [Header("Mastery Info")]
    public DifficultyLevelSprites difficultySprites;
    public Button nextLevelBtn, backLevelBtn;
    public Image masteryIcon;
    public TextMeshProUGUI masteryText;

    public TextMeshProUGUI jackpotCompletionText, jackpotTotalText;
    public Button jackpotPreviewButton;

    public Image[] scoreIcon;
    public Color scoreCompleteColor, lockedColor;
    public TextMeshProUGUI lockedText;
  }

  /// <summary>
  /// The standard, elite and epic sprites are placed in that order into _difficultiesInOrder, which
  /// is indexed by the integer value of the mastery enum.
  /// </summary>
  [System.Serializable]
  public class DifficultyLevelSprites
  {
    public Sprite standard;
    public Sprite elite;
    public Sprite epic;
    public Sprite locked;
  }

  public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

  private ConflictContext _context;
  public UI ui;

  private Conflict.ConflictQuest _quest;

  // this is set to false if updating the UI so the automatic checking doesn't take effect
  private bool updateUIOnCrewChange = true;

  // A list of the crew in use
  // Indexed according to the crewslot in which they appear
  private readonly List<Crew> selectedCrew = new List<Crew>();
  private int selectedCrewIndex = 0;
  private bool requirementChecksEnabled = false;

  /// <summary>
  /// The panel is looked up, not created, so quest, context and mastery must be assigned before
  /// Open runs OnEnter, which reads _quest.
  /// </summary>
  public static void Open(Conflict.ConflictQuest quest, ConflictContext context, Quest.MasteryLevel mastery = Quest.MasteryLevel.Standard) {
    var panel = UIMgr.Instance.FindPanel<ConflictCrewSelectPanel>();
    panel._context = context;
    panel._quest = quest;
    panel._currentMasteryLevel = mastery;
    panel.Open();
  }

  void Start() {
    // Held false while the listeners are wired so that any crew event fired during setup skips the
    // UI refresh.
    updateUIOnCrewChange = false;
    // With no quest yet, the button shows a cost of 0 energy; OnDifficultyChange sets the real
    // cost later.
    var energyCost = new Cost(_quest != null ? _quest.masteryLevels[(int)_currentMasteryLevel].energy_cost : 0, Currency.Energy);
    this.ui.startButton.Set(LanguageManager.Get("conflictBuyButton"), energyCost);

    if (ui.closeBtn != null) {
      ui.closeBtn.onClick.AddListener(delegate () {
        // move the camera out
        var conflictPanel = UIMgr.Instance.FindPanel<ConflictPanel>();
        conflictPanel.SetNodeFieldVisible(false, true, true, 8);
        this._context.OnCancel();
        this.Close();
      });
    }

    // Order must match the mastery enum, because OnDifficultyChange picks the icon by
    // (int)_currentMasteryLevel.
    _difficultiesInOrder = new Sprite[] { ui.difficultySprites.standard, ui.difficultySprites.elite, ui.difficultySprites.epic };

    ui.nextLevelBtn.onClick.AddListener(delegate () {
      OnDifficultyChange(SELECT_NEXT);
    });
    ui.backLevelBtn.onClick.AddListener(delegate () {
      OnDifficultyChange(SELECT_PREVIOUS);
    });

    ui.startButton.button.onClick.AddListener(OnStartMission);
    ui.jackpotPreviewButton.onClick.AddListener(OnPreviewJackpotCompletion);

    // The index is passed through a method so each handler captures its own copy; a for-loop
    // variable is shared by all closures created in the loop.
    for (int i = 0; i < ui.crewSlots.Length; i++) {
      InitCrewSlotListener(i);
    }

    updateUIOnCrewChange = true;
  }

  private void InitCrewSlotListener(int index) {
    ui.crewSlots[index].OnCrewChanged += delegate (Crew newCrew) {
      // Pads the list so the slot index is valid even before InitSelectedCrew has run; for
      // example, slot 2 firing on an empty list adds three nulls.
      while (index >= selectedCrew.Count) {
        // fill the list with nulls to make the index valid
        selectedCrew.Add(null);
      }

      // set the crew at that index
      selectedCrew[index] = newCrew;

      // remove the crew from all other slots
      for (int i = 0; i < ui.crewSlots.Length; i++) {
        if (i == index) continue;
        // A crew may sit in only one slot. Picking a crew in slot 2 that already sits in slot 0
        // clears slot 0, whose own handler then writes null at index 0.
        if (newCrew != null && ui.crewSlots[i].crewCard.crew == newCrew) {
          ui.crewSlots[i].SetCrew(null);
        }
      }

      // Refreshes the icons, the trait text, the line colors and finally the start button, all
      // from the updated selectedCrew.
      if (updateUIOnCrewChange) {
        var conflictPanel = UIMgr.Instance.FindPanel<ConflictPanel>();
        conflictPanel.nodeField.UpdateChallengeIcons(selectedCrew.ToArray());
        RebuildSuggestedTraitText();
        HighlightReachableChallengeLines();
        CheckRequirementsMet();
      }
    };
  }

  protected override void OnEnter() {
    // Slot filling fires crew events; the refresh is suppressed until the single full UpdateUI
    // call below.
    updateUIOnCrewChange = false;

    InitSelectedCrew();

    var conflictPanel = UIMgr.Instance.FindPanel<ConflictPanel>();
    conflictPanel.nodeField.SetupBackground(_quest.star_background, _quest.material_bundle);
    conflictPanel.SetNodeFieldVisible(true, true, true, _quest.stages.Count);
    conflictPanel.nodeField.ShowChallenges(_quest, selectedCrew.ToArray());
    conflictPanel.nodeField.SelectChallenges(false);

    UpdateUI();
    this.ui.energyBalance.UpdateEnergyUI();
    this.ui.jackpotPreviewButton.interactable = true;

    updateUIOnCrewChange = true;
  }

  protected override void OnExit() {
    // Both flags are off while every slot is cleared, so none of the resulting events refreshes
    // the UI or checks requirements.
    updateUIOnCrewChange = false;
    requirementChecksEnabled = false;

    for (int i = 0; i < ui.crewSlots.Length; i++) {
      ui.crewSlots[i].SetCrew(null);
    }

    requirementChecksEnabled = true;
    updateUIOnCrewChange = true;
  }

  Sprite[] _difficultiesInOrder;

  const int SELECT_NEXT = 1;
  const int SELECT_PREVIOUS = -1;

  // Mastery level set by the difficulty buttons
  Quest.MasteryLevel _currentMasteryLevel;
  /// <summary>
  /// Direction is SELECT_NEXT, SELECT_PREVIOUS, or 0 when called from UpdateUI. The method redraws
  /// the mastery name, icon, stars, lock or jackpot area, cost and start button.
  /// </summary>
  private void OnDifficultyChange(int direction) {

    // updating
    _currentMasteryLevel = MasteryUtils.AdjacentMastery(_currentMasteryLevel, direction);

    ui.masteryText.text = MasteryUtils.ToLocalizedName(_currentMasteryLevel);
    ui.masteryIcon.sprite = _difficultiesInOrder[(int)_currentMasteryLevel];
    SetCompletionStars();


    string lockReason = null;
    // lockReason is written only when the level is locked, and that text is then shown in
    // lockedText.
    var locked = CurrentDifficultyLocked(ref lockReason);

    ui.completionGroup.SetVisible(!locked);
    ui.lockedGroup.SetVisible(locked);

    // Display Completion and Jackpot stuff
    if (locked) {
      ui.completionGroup.SetVisible(false);
      ui.lockedGroup.SetVisible(true);
      ui.lockedText.text = lockReason;

    } else {
      ui.lockedGroup.SetVisible(false);

      var jackpots = _quest.masteryLevels[(int)_currentMasteryLevel].jackpots;

      // The completion group appears only for unlocked levels that have at least one jackpot.
      if (jackpots.Count > 0) {
        ui.completionGroup.SetVisible(true);
        UpdateCompletionFields();
        HighlightUnclaimedJackpotChallenges();

      } else {
        ui.completionGroup.SetVisible(false);
      }
    }


    // Recomputed because each mastery level has its own energy_cost.
    Cost energyCost = new Cost(_quest != null ? _quest.masteryLevels[(int)_currentMasteryLevel].energy_cost : 0, Currency.Energy);
    this.ui.startButton.Set(LanguageManager.Get("conflictBuyButton"), energyCost);

    // This will only be true when the requirements are met for the
    // currently selected crew selection
    this.CheckRequirementsMet();
  }

  /// <summary>
  /// Checks the global mastery lock first, then the quest's per-level locked flag; the first lock
  /// found supplies the message.
  /// </summary>
  private bool CurrentDifficultyLocked(ref string lockReason) {
    if (MasteryUtils.LevelLocked(_currentMasteryLevel)) {
      lockReason = MasteryUtils.LevelLockedMessage(_currentMasteryLevel);
      return true;
    }

    if (_quest.masteryLevels[(int)_currentMasteryLevel].locked) {
      lockReason = MasteryUtils.CompletionLockMessage(_currentMasteryLevel);
      return true;
    }

    return false;
  }

  private void SetCompletionStars() {

    float percentComplete = 0;

    var progress = _quest.masteryLevels[(int)_currentMasteryLevel].progress;

    if (progress != null) {
      percentComplete = progress.PercentComplete;
    }
    // Thresholds: 50% lights only star 0, 70% lights stars 0 and 1, and only exactly 100 lights
    // star 2. A level with null progress counts as 0, so all three stars use the locked color.
    ui.scoreIcon[2].color = (percentComplete == 100) ? ui.scoreCompleteColor : ui.lockedColor;
    ui.scoreIcon[1].color = (percentComplete > 66) ? ui.scoreCompleteColor : ui.lockedColor;
    ui.scoreIcon[0].color = (percentComplete > 33) ? ui.scoreCompleteColor : ui.lockedColor;
  }

  /// Loads the jackpot preview for the all rewards screen
  private void OnPreviewJackpotCompletion() {

    ItemInfoPopup.ShowJackpotPreview(_quest.masteryLevels[(int)_currentMasteryLevel].jackpots);
  }

  /// <summary>
  /// Public, so it checks requirements again itself and shows a popup instead of starting. On a
  /// completed purchase it sends the selected crew and mastery, and on response reopens
  /// ConflictPanel with the character's active conflict.
  /// </summary>
  public void OnStartMission() {
    bool crewMeetsRequirements = CrewMeetsRequirements();
    if (!crewMeetsRequirements) {
      var build = ConfirmationPopupPanel.Build().
        Title("Crew Requirements Not Met").
        Message("Your crew selection does not meet the requirements for this conflict!").
        UseBigConfirm(true);
      build.Show();

      return;
    }

    var energyCost = new Cost(_quest != null ? _quest.masteryLevels[(int)_currentMasteryLevel].energy_cost : 0, Currency.Energy);

    PurchasePopupPanel.Build().Cost(energyCost).OnCompletion(delegate () {
      MissionMessages.StartConflict(_quest.id, selectedCrew, _currentMasteryLevel, delegate (NetMsg.Response response) {
        Conflict.ConflictProgress conflict = Account.Instance.character.activeConflict;
        ConflictPanel.Open(conflict, _context);
      }, ErrorPanel.DoStandardError);

    }).Show();
  }


  /// <summary>
  /// Rebuilds selectedCrew with one entry per slot from the quest's crew ids in order. A missing id
  /// or a crew that cannot be found gives null. Each slot's Init fires its change event, and with
  /// checks disabled those events skip CheckRequirementsMet.
  /// </summary>
  private void InitSelectedCrew() {
    requirementChecksEnabled = false;

    selectedCrew.Clear();
    for (int i = 0; i < ui.crewSlots.Length; i++) {
      Crew crew = null;
      if (_quest.crew != null && i < _quest.crew.Count) {
        crew = Account.Instance.character.FindCrew(_quest.crew[i]);
      }
      selectedCrew.Add(crew);

      if (i < ui.crewSlots.Length) {
        ui.crewSlots[i].Init(_quest, crew);
      }
    }

    requirementChecksEnabled = true;
  }

  private void UpdateUI() {
    ui.name.text = _quest.name;
    ui.description.text = _quest.description;

    CheckRequirementsMet();
    RebuildSuggestedTraitText();
    HighlightReachableChallengeLines();

    // Passing 0 redraws the current mastery level's display without a step request.
    OnDifficultyChange(0) ;
  }

  private bool Questing() {
    if (_quest == null) return false;
    return Account.Instance.character.FindQuestById(_quest.id) != null;
  }

  /// <summary>
  /// The start button is enabled only when the crew meets requirements and the current level is
  /// unlocked.
  /// </summary>
  private void CheckRequirementsMet() {
    if (!requirementChecksEnabled) return;

    bool requirementsMet = CrewMeetsRequirements();

    if (ui.requirementsNotMet != null) {
      ui.requirementsNotMet.SetActive(!requirementsMet);
    }

    string lockMessage = null;
    ui.startButton.button.interactable = requirementsMet && !CurrentDifficultyLocked(ref lockMessage);

  }

  /// <summary>
  /// For example, 2 claimed out of 5 jackpots shows "2" and "/5".
  /// </summary>
  private void UpdateCompletionFields() {
    var jackpots = _quest.masteryLevels[(int)_currentMasteryLevel].jackpots;

    int claimedJackpotCount = 0;
    foreach (var jackpot in jackpots) {
      if (jackpot.claimed) claimedJackpotCount++;
    }

    ui.jackpotCompletionText.text = claimedJackpotCount.ToString();
    ui.jackpotTotalText.text = string.Format("/{0}", jackpots.Count);
  }

  /// <summary>
  /// Every entry must be non-null and Idle, and at least one entry must satisfy crew_requirements.
  /// For example, three idle crew where only the second qualifies gives true. Any empty slot, or an
  /// empty list, gives false.
  /// </summary>
  private bool CrewMeetsRequirements() {
    bool requirementsMet = false;
    for (int i = 0; i < selectedCrew.Count; i++) {
      if (selectedCrew[i] == null) return false;
      if (selectedCrew[i].activeLocation.status != CrewActiveStatus.Idle) {

        return false;
      }
      requirementsMet |= _quest.crew_requirements.MeetsRequirements(selectedCrew[i]);
    }
    return requirementsMet;
  }

  /**
   * Writes the list of traits used by this quest to the suggestedTraitsText field.
   */
  private void RebuildSuggestedTraitText() {
    // Trait names are joined with ", ". A trait held by any selected crew is wrapped in a
    // TextMeshPro color tag written as RRGGBBAA hex; an opaque pure green gives <#00FF00FF>.
    ConfigFromServer conf = ConfigFromServer.Instance;

    var traitBuilder = new StringBuilder();
    for (int i = 0; i < _quest.traits_used.Count; i++) {
      string trait = _quest.traits_used[i];
      var traitName = conf.NameForTrait(trait);
      for (int j = 0; j < selectedCrew.Count; j++) {
        if (selectedCrew[j] != null && selectedCrew[j].HasTrait(trait)) {
          var c = (Color32)ui.matchingTraitColor;

          traitName = string.Format("<#{0}{1}{2}{3}>{4}</color>", c.r.ToString("X2"), c.g.ToString("X2"), c.b.ToString("X2"), c.a.ToString("X2"), traitName);

          break; // as long as any crew has the trait, it'll be highlighted
        }
      }

      if (i > 0) traitBuilder.Append(", ");
      traitBuilder.Append(traitName);
    }
    ui.suggestedTraitsText.text = traitBuilder.ToString();
  }

  /**
   * Finds all dependencies from challenges in the given conflict quest and
   * indicates which crew can complete each node through colors.
   */
  private void HighlightReachableChallengeLines() {
    var conflictPanel = UIMgr.Instance.FindPanel<ConflictPanel>();

    for (int i = 0; i < _quest.challenges.Count; i++) {
      HighlightReachableChallengeLines(conflictPanel.nodeField, _quest.challenges[i]);
    }
  }

  /// <summary>
  /// A line to a child is drawn in the achievable color only when both the parent and the child are
  /// achievable.
  /// </summary>
  private void HighlightReachableChallengeLines(ChallengeNodeField3d nodeField, Conflict.Challenge challenge) {
    ChallengeNode3d node = nodeField.FindNodeById(challenge.id);

    bool anyCrewCanComplete = AnyCrewCanComplete(challenge);
    if (anyCrewCanComplete) node.icon.color = ui.achievableDAGLineColor; else node.icon.color = ui.defaultDAGLineColor;
    for (int i = 0; i < challenge.childChallenges.Count; i++) {
      Conflict.Challenge child = challenge.childChallenges[i];
      if (!anyCrewCanComplete || !AnyCrewCanComplete(child)) node.SetLineToChildColor(child, true, ui.defaultDAGLineColor);
      else node.SetLineToChildColor(child, true, ui.achievableDAGLineColor);
    }
  }

  /// <summary>
  /// Empty slots are skipped, so with no crew selected every challenge counts as not achievable.
  /// </summary>
  private bool AnyCrewCanComplete(Conflict.Challenge challenge) {
    for (int i = 0; i < selectedCrew.Count; i++) {
      if (selectedCrew[i] == null) continue;

      RelativeDifficulty crewChallengeDiff = challenge.CalculateRelativeDifficulty(selectedCrew[i]);
      if (crewChallengeDiff != RelativeDifficulty.Hard) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Runs ShowHasReward on every challenge node with the current level's unclaimed-jackpot flag, so
  /// markers switch on or off as the level changes.
  /// </summary>
  private void HighlightUnclaimedJackpotChallenges() {
    var conflictPanel = UIMgr.Instance.FindPanel<ConflictPanel>();
    for (int i = 0; i < _quest.challenges.Count; i++) {
      ChallengeNode3d challengeNode = conflictPanel.nodeField.FindNodeById(_quest.challenges[i].id);

      bool show = _quest.masteryLevels[(int)_currentMasteryLevel].UnclaimedJackpot(_quest.challenges[i].id);

      StartCoroutine(challengeNode.ShowHasReward(show));
    }
  }
}
