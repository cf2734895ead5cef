/*
 * Shows one crew member from the character's crew in a fullscreen panel and drives the actions on
 * it: equipment slots, rank-up, fusion, XP training, selling and the crew store. Open stores the
 * crew to show first, then OnEnter subscribes to the character's crew and item count events and
 * builds the crew selector. The selector reports each pick to OnCrewSelected, which moves the
 * Changed subscription to the newly chosen crew and refreshes the view through UpdateCrewDetails.
 * OnExit removes the handlers that OnEnter and OnCrewSelected added and resets the sub-panels, so
 * every OnEnter must be matched by an OnExit.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

/**
 * This panel shows details of crew held in the Character Inventory.
 */
public class CrewDetailsPanel : UIPanel
{
    // Header
    public UnityEngine.UI.Button btnClose;
    public UnityEngine.UI.Button detailsCloseBtn;
    public TextMeshProUGUI crewInventoryTxt;

    // Fusion Controls
    [Header("Fusion")]
    public UnityEngine.UI.Button fuseBtn;
    /// <summary>
    /// Shown and pulsed by CheckButtonState only while the selected crew can be fused.
    /// </summary>
    public GameObject fuseHighlightObject;
    public UIPulse fuseHighlight;
    public RarityDisplay fuseRarity;
    public CanvasGroup fuseRarityGroup;
    public TextMeshProUGUI fuseBtnText;
    // Experience Controls
    [Header("Experience Points")]
    public UnityEngine.UI.Button xpBtn;

    //Details
    [Header("Details")]
    public UnityEngine.UI.Button infoDetailsBtn;
    public CanvasGroup infoDetailsGroup;
    public TextMeshProUGUI infoText;
    //Equipment Controls
    [Header("Equipment Slots")]
    public UnityEngine.UI.Button equipBoostBtn;
    /// <summary>
    /// Shown and pulsed only while every equipment slot of the selected crew is filled; the
    /// particle may be left unassigned because RankUp checks it for null.
    /// </summary>
    public GameObject advanceHighlightObject;
    public UIPulse advanceHighlight;
    public ParticleSystem advanceParticle;

    // Misc
    [Header("Misc")]
    public CrewCardXL detailCrewCard;
    public UnityEngine.UI.Button sellBtn;
    public UnityEngine.UI.Button moreCrewBtn;
    /// <summary>
    /// Made visible by UpdateCrewCount only when the crew count is above the limit.
    /// </summary>
    public CanvasGroup vipGroup;
    public UnityEngine.UI.Button vipBtn;

    //Subpanels
    [Header("Sub Panels")]
    public SelectCrewPanel selectCrewPanel;
    public EquipItemPanel equipItemPanel;
    public EquipGetPanel equipGetPanel;
    public CraftingPanel craftingPanel;
    /// <summary>
    /// Opened by the XP button; its Entered flag stops OpenXpTrainingSelector from opening it a
    /// second time.
    /// </summary>
    public TrainingPopUpPanel applyExpTrainingsPanel;

    /// <summary>
    /// Receives the multi-line text composed by BuildDetails.
    /// </summary>
    public TextMeshProUGUI _traitsText;

    /// <summary>
    /// Set by the static Open before the panel opens, then passed to the selector as the current
    /// crew; OnExit does not clear it, so reopening shows the same crew again.
    /// </summary>
    private Crew _initialCrew;
    /// <summary>
    /// Crew currently displayed; OnCrewSelected keeps a single Changed subscription on it, and
    /// OnExit sets it back to null.
    /// </summary>
    private Crew _selectedCrew;
    /// <summary>
    /// Cached in OnEnter so that OnExit unsubscribes from the same character instance it subscribed
    /// to.
    /// </summary>
    private Character _character;

    public override UIMgr.LayerNames Layer
    {
        get
        {
            return UIMgr.LayerNames.Fullscreen;
        }
    }

    /// <summary>
    /// The panel instance is found through UIMgr rather than created, so the crew must be stored on
    /// it before Open is called.
    /// </summary>
    public static void Open(Crew initialCrew)
    {
        CrewDetailsPanel detailPanel = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
        detailPanel._initialCrew = initialCrew;
        detailPanel.Open();
    }

    /// <summary>
    /// Colors a button orange with a pulsing highlight when its action is ready and blue otherwise.
    /// Rank-up is ready when every equipment slot is full; fusion is ready when rarity is below
    /// maxRarity and FindCrewToFuse returns at least one match. Dereferences _selectedCrew, so it
    /// must not be null.
    /// </summary>
    void CheckButtonState()
    {
        // ColorBlock is a struct, so this is a copy; the edits only take effect when it is
        // assigned back to the button.
        ColorBlock cb = equipBoostBtn.colors;
        if (_selectedCrew.AreEquipmentSlotsFull())
        {
            cb.highlightedColor = UIConfig.UIColor.OrangeHighlight;
            cb.normalColor = UIConfig.UIColor.Orange;
            advanceHighlightObject.SetActive(true);
            advanceHighlight.StartPulse();
        }
        else
        {
            cb.highlightedColor = UIConfig.UIColor.BlueHighlight;
            cb.normalColor = UIConfig.UIColor.Blue;
            advanceHighlightObject.SetActive(false);
            advanceHighlight.StopImmediate();
        }
        equipBoostBtn.colors = cb;

        cb = fuseBtn.colors;
        // The rarity test runs first, so FindCrewToFuse is skipped for crew already at maximum
        // rarity.
        if (_selectedCrew.rarity == _selectedCrew.maxRarity || _selectedCrew.FindCrewToFuse().Count < 1)
        {
            cb.highlightedColor = UIConfig.UIColor.BlueHighlight;
            cb.normalColor = UIConfig.UIColor.Blue;
            fuseHighlightObject.SetActive(false);
            fuseHighlight.StopImmediate();
        }
        else
        {
            cb.highlightedColor = UIConfig.UIColor.OrangeHighlight;
            cb.normalColor = UIConfig.UIColor.Orange;
            fuseHighlightObject.SetActive(true);
            fuseHighlight.StartPulse();
        }
        fuseBtn.colors = cb;
    }

    // Use this for initialization
    void Start()
    {
        // Listeners are added here, once for the component's lifetime, rather than on every
        // OnEnter, so reopening the panel does not stack duplicate handlers.
        btnClose.onClick.AddListener(Close);

        // Both highlights start hidden and stopped; CheckButtonState switches them on for each
        // crew.
        fuseHighlightObject.SetActive(false);
        advanceHighlightObject.SetActive(false);
        fuseHighlight.StopPulse(true);
        advanceHighlight.StopPulse(true);


        vipBtn.onClick.AddListener(() =>
        {
            UIMgr.Instance.GotoPanel(typeof(VipPanel));
            Close();
        });
        moreCrewBtn.onClick.AddListener(OnMoreCrewClick);
        xpBtn.onClick.AddListener(OpenXpTrainingSelector);
        fuseBtn.onClick.AddListener(OnFuseClick);
        equipBoostBtn.onClick.AddListener(RankUp);
        sellBtn.onClick.AddListener(SellCrew);

        // Each slot button on the detail card opens the equip panel for its own slot index.
        for (int i = 0; i < detailCrewCard.eqpSlots.Length; i++)
        {
            CreateEquipmentSlot(i);
        }

        infoDetailsBtn.onClick.AddListener(() =>
        {
            infoDetailsGroup.SetVisible(true);
        });
        detailsCloseBtn.onClick.AddListener(() =>
        {
            infoDetailsGroup.SetVisible(false);
        });
    }

    // Enter the Panel
    protected override void OnEnter()
    {
        _character = Account.Instance.character;
        _character.CrewCountChanged += UpdateCrewCount;
        _character.ItemCountChanged += OnItemCountChanged;

        // Draws the count immediately; afterwards it only updates when CrewCountChanged fires.
        UpdateCrewCount();

        // The selector sorts with CrewSelectorSort, reports picks to OnCrewSelected and
        // auto-selects _initialCrew.
        SelectCrewPanel.Build(selectCrewPanel).CrewSorter(CrewSelectorSort).OnSelected(OnCrewSelected)
                       .CurrentCrew(_initialCrew).ShowOverflow(true).AutoSelectInitialCrew(true).Show();

        // CheckButtonState dereferences _selectedCrew, so a crew must already be selected at this
        // point.
        CheckButtonState();
        CheckTrainingButtonState();
    }

    /// <summary>
    /// Each key compares c2 against c1, so every key sorts in descending order. The keys are
    /// Available, then notification count, level, maxRarity and rarity. Example: with equal earlier
    /// keys, levels 5 and 8 give 8.CompareTo(5) &gt; 0, so the level 8 crew is listed first.
    /// </summary>
    private int CrewSelectorSort(Crew c1, Crew c2)
    {
        CrewNotificationManager crewNotificationManager = CrewNotificationManager.instance;

        int comparison = c2.Available.CompareTo(c1.Available);
        if (comparison != 0) return comparison;
        comparison = crewNotificationManager.CrewNotificationCount(c2).CompareTo(crewNotificationManager.CrewNotificationCount(c1));
        if (comparison != 0) return comparison;
        comparison = c2.level.CompareTo(c1.level);
        if (comparison != 0) return comparison;
        comparison = c2.maxRarity.CompareTo(c1.maxRarity);
        if (comparison != 0) return comparison;
        comparison = c2.rarity.CompareTo(c1.rarity);
        return comparison;
    }

    /// <summary>
    /// Orange when the character holds any CrewExperienceTraining item, blue otherwise; rerun on
    /// entry and on each item count change.
    /// </summary>
    private void CheckTrainingButtonState()
    {
        ColorBlock cb = xpBtn.colors;
        if (_character.HasItemOfType(ItemType.CrewExperienceTraining))
        {
            cb.highlightedColor = UIConfig.UIColor.OrangeHighlight;
            cb.normalColor = UIConfig.UIColor.Orange;
        }
        else
        {
            cb.highlightedColor = UIConfig.UIColor.BlueHighlight;
            cb.normalColor = UIConfig.UIColor.Blue;
        }
        xpBtn.colors = cb;
    }

    // Exit the Panel
    protected override void OnExit()
    {
        _character.CrewCountChanged -= UpdateCrewCount;
        _character.ItemCountChanged -= OnItemCountChanged;

        // Must run before _selectedCrew is cleared below, or the Changed handler could no longer
        // be found and removed.
        RemoveCrewChangedListener();

        // clear all card views
        detailCrewCard.crew = null;
        _character = null;
        _selectedCrew = null;

        // Resets the Entered flag of each sub-panel and cleans them up, so the next entry starts
        // with no sub-panel marked open.
        craftingPanel.Entered = false;
        applyExpTrainingsPanel.Entered = false;
        equipGetPanel.Entered = false;
        equipGetPanel.Cleanup();
        equipItemPanel.Entered = false;
        equipItemPanel.Cleanup();
        selectCrewPanel.Entered = false;
        selectCrewPanel.Cleanup(true);
    }

    /// <summary>
    /// Renders "count/limit" and turns the count red when over the limit. Example: 52 crew with a
    /// limit of 50 gives a red 52 and shows the VIP group, while 50/50 stays plain with the group
    /// hidden.
    /// </summary>
    private void UpdateCrewCount()
    {
        int c = _character.crew.Count;
        int limit = _character.crewLimit;
        string t = c <= limit ? "{0}/{1}" : "<color=red>{0}</color>/{1}";

        vipGroup.SetVisible(c > limit);

        crewInventoryTxt.text = string.Format(t, c, limit);
    }

    private void OnItemCountChanged()
    {
        CheckTrainingButtonState();
    }

    /// <summary>
    /// Existing listeners are removed first, so calling this again leaves only one handler. The
    /// index arrives as a parameter, so each lambda captures its own value instead of the loop
    /// variable i that all iterations of the for loop share.
    /// </summary>
    void CreateEquipmentSlot(int index)
    {
        if (detailCrewCard.eqpSlots[index].button != null)
        {
            detailCrewCard.eqpSlots[index].button.onClick.RemoveAllListeners();
            detailCrewCard.eqpSlots[index].button.onClick.AddListener(() =>
            {
                OnEquipmentSlotClick(index);
            });
        }
    }

    void OnEquipmentSlotClick(int index)
    {
        // Opening the equip panel clears the Entered flag on the sibling sub-panels.
        equipItemPanel.Open(new EquipPanelContext(_selectedCrew, index));
        craftingPanel.Entered = false;
        equipGetPanel.Entered = false;
        selectCrewPanel.Entered = false;
        applyExpTrainingsPanel.Entered = false;
    }

    /// <summary>
    /// Reselecting the same crew returns early, so the Changed handler is never added twice.
    /// Otherwise the handler moves from the old crew to the new one, and a null selection clears
    /// the card without subscribing.
    /// </summary>
    public void OnCrewSelected(Crew selectedCrew)
    {
        if (_selectedCrew == selectedCrew)
        {
            return;
        }

        RemoveCrewChangedListener();
        _selectedCrew = selectedCrew;
        detailCrewCard.crew = _selectedCrew;

        if (_selectedCrew != null)
        {
            _selectedCrew.Changed += UpdateCrewDetails;
            UpdateCrewDetails();
        }
    }

    /// <summary>
    /// Runs on selection and on every Changed event of the selected crew, recomputing all state
    /// that depends on that crew.
    /// </summary>
    private void UpdateCrewDetails()
    {
        CheckButtonState();
        xpBtn.interactable = !_selectedCrew.XpSaturated();
        BuildDetails();

        // The preview shows the next rarity. Example: a crew at rarity 2 with maxRarity 4 previews
        // rarity 3, while a crew at 4 of 4 hides the preview and disables the button.
        fuseBtn.interactable = _selectedCrew.rarity < _selectedCrew.maxRarity;
        if (_selectedCrew.rarity < _selectedCrew.maxRarity)
        {
            fuseRarityGroup.alpha = 1;
            fuseRarity.SetRarity(_selectedCrew.rarity + 1, _selectedCrew.rarity + 1);
            fuseBtnText.text = LanguageManager.Get("FuseButton_Available");
        }
        else
        {
            fuseRarityGroup.alpha = 0;
            fuseBtnText.text = LanguageManager.Get("FuseButton_MaxRarity");
        }

        // Selling is only allowed when the crew is both passive-idle and active-idle.
        sellBtn.interactable = _selectedCrew.PassiveIdle && _selectedCrew.ActiveIdle;
    }

    /// <summary>
    /// Each line is a localized label followed by a value. The flavor and ship bonus lines are
    /// skipped when their text is empty.
    /// </summary>
    private void BuildDetails()
    {
        StringBuilder builder = new StringBuilder();

        builder.Append(LanguageManager.Get("CrewDetails_Name"));
        builder.Append(_selectedCrew.name);
        builder.Append("\n");

        if (!string.IsNullOrEmpty(_selectedCrew.flavor))
        {
            builder.Append(LanguageManager.Get("CrewDetails_Description"));
            builder.Append(_selectedCrew.flavor);
            builder.Append("\n");
        }

        builder.Append(LanguageManager.Get("CrewDetails_Level"));
        builder.Append(_selectedCrew.level.ToString());
        builder.Append("\n");

        builder.Append(LanguageManager.Get("CrewDetails_EquipmentRank"));
        builder.Append(_selectedCrew.equipmentRank.ToString());
        builder.Append("\n");

        builder.Append(LanguageManager.Get("CrewDetails_Traits"));
        ConfigFromServer configFromServer = ConfigFromServer.Instance;
        for (int i = 0; i < _selectedCrew.traits.Count; ++i) 
        {
            if (i > 0) builder.Append(", ");
            builder.Append(configFromServer.NameForTrait(_selectedCrew.traits[i]));
        }
        builder.Append("\n");

        builder.Append(LanguageManager.Get("CrewDetails_Skills"));
        int skillCount = 0;
        // Lists only the Skill enum values for which GetSkill returns a value, printing core plus
        // range_min to core plus range_max. Example: core 100 with a range of 20 to 50 prints
        // "(120-150)". The first skill is preceded by a space and later ones by a comma.
        foreach (Skill field in System.Enum.GetValues(typeof(Skill))) 
        {
            SkillValue skillValue = _selectedCrew.GetSkill(field);
            if (skillValue == null)
                continue;
            builder.Append(skillCount > 0 ? ", " : " ");
            builder.Append(SkillUtil.ToLocalizedName(field, false)
                + " ("
                + (skillValue.core + skillValue.range_min)
                + "-"
                + (skillValue.core + skillValue.range_max)
                + ")");
            ++skillCount;
        }

        // The ship bonus goes on its own line, which is added only when ToString produces text.
        if (_selectedCrew.shipBonus != null) 
        {
            string shipBonusStr = _selectedCrew.shipBonus.ToString();
            if (!string.IsNullOrEmpty(shipBonusStr))
            {
                builder.Append("\n");
                builder.Append(LanguageManager.Get("CrewDetails_PassiveShip"));
                builder.Append(shipBonusStr);
            }
        }

        _traitsText.text = builder.ToString();
    }

    private void OpenXpTrainingSelector()
    {
        if (applyExpTrainingsPanel.Entered) return;

        applyExpTrainingsPanel.Open(_selectedCrew);
    }

    /// <summary>
    /// With full slots it sends the rank-up request and plays the particle right away, without
    /// waiting for the response; otherwise a popup explains that the slots are not yet filled.
    /// </summary>
    private void RankUp()
    {
        if (_selectedCrew.AreEquipmentSlotsFull())
        {
            CrewMessages.RankUp(_selectedCrew.id, (request) => { }, ErrorPanel.DoStandardError);

            if (advanceParticle != null) advanceParticle.Play();
        }
        else
        {
            ConfirmationPopupPanel.Build()
                                  .TTitle("RankCrewInsufficientTitle")
                                  .TMessage("RankCrewInsufficientMessage")
                                  .ConfirmText(LanguageManager.Get("Understood"))
                                  .UseBigConfirm(true)
                                  .Show();
        }
    }

    private void RemoveCrewChangedListener()
    {
        if (_selectedCrew != null)
        {
            _selectedCrew.Changed -= UpdateCrewDetails;
        }
    }

    /// <summary>
    /// After confirmation the sell button stays disabled while the request is in flight and is
    /// re-enabled on both success and error, so it cannot be pressed again before a response
    /// arrives.
    /// </summary>
    private void SellCrew()
    {
        ConfirmationPopupPanel.Build()
                              .TTitle("SellCrewTitle", _selectedCrew.name)
                              .TMessage("SellCrewMessage", _selectedCrew.name)
                              .ConfirmText(LanguageManager.Get("Dismiss"))
                              .OnConfirm(() =>
                                  {
                                      sellBtn.interactable = false;
                                      CrewMessages.Sell(_selectedCrew.id,
                                                        (request) => { sellBtn.interactable = true; },
                                                        (request) =>
                                                        {
                                                            sellBtn.interactable = true;
                                                            ErrorPanel.DoStandardError(request);
                                                        });
                                  })
                              .Show();
    }

    /// <summary>
    /// With no fusion candidates, a popup offers to go to the crew layout of the store; otherwise
    /// control passes to FusionPanel with the matches.
    /// </summary>
    private void OnFuseClick()
    {
        List<Crew> matches = _selectedCrew.FindCrewToFuse();
        if (matches.Count < 1)
        {
            ConfirmationPopupPanel.Build()
                                  .TTitle("FuseCrewStandardErrorTitle")
                                  .TMessage("FuseCrewStandardErrorMessage", _selectedCrew.name)
                                  .UseBigConfirm(true)
                                  .ConfirmText(LanguageManager.Get("GetMoreCrew"))
                                  .OnConfirm(() =>
                                  {
                                      UIMgr.Instance.FindPanel<StoreFront>().layoutName = "crew";
                                      UIMgr.Instance.GotoPanel(typeof(StoreFront));
                                      Close();
                                  })
                                  .Show();
            return;
        }

        // The crew is copied before Close because OnExit sets _selectedCrew to null.
        Crew crew = _selectedCrew;
        Close();
        FusionPanel fusionPanel = UIMgr.Instance.FindPanel<FusionPanel>();
        fusionPanel.Open(crew, matches);
        UIMgr.Instance.GotoPanel(typeof(FusionPanel));
    }

    /// <summary>
    /// Closes this panel and opens the crew store layout; its callback reopens this panel, which
    /// shows _initialCrew again.
    /// </summary>
    private void OnMoreCrewClick()
    {
        Close();

        StoreFront.OpenLayout("crew", () =>
        {
            Open();
        });
    }
}
