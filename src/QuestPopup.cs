/*
 * Shows a popup for one replayable quest at a chosen mastery level and lets the player engage it
 * or warp through it for energy. Builder.Show finds the existing panel, copies in the quest,
 * mastery, callback and state, clears any previously fetched quest, and calls Show. Show fills
 * stars, icon, rewards and warp buttons from the selected mastery entry. For unlocked conflict or
 * ship battle quests it also requests the full quest with the UI locked and relabels the action
 * button when the reply arrives. Warping goes through a purchase popup, then a warp request whose
 * rewards are shown in a rewards panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public class QuestPopup : UIPanel
{
    public WebSprite difficultyIcon;
    public TextMeshProUGUI questName;
    public WebSprite questPreview;
    public RewardScrollView rewardList;
    public StarDisplay[] stars;
    public Button closeBtn;
    public BuyButton warpBtn;
    public BuyButton warpMultiBtn;
    public Button actionBtn;
    public TextMeshProUGUI actionTxt;
    public TextMeshProUGUI warpUnlockTxt;

    Timeline.ReplayableQuest _quest;
    Quest.MasteryLevel _masteryLevel;
    Action<Quest> _callback;
    /// <summary>
    /// Set only by the detail responses in Show, so it stays null until one arrives and for any
    /// other quest type; the action callback then receives null.
    /// </summary>
    Quest _fullQuest;

    TimelineQuestItem.QuestState _state;

    public override UIMgr.LayerNames Layer
    {
        get
        {
            return UIMgr.LayerNames.Popup;
        }
    }

    private void Start()
    {
        // Listeners are added once here, while the panel's data is replaced on every Builder.Show.
        closeBtn.onClick.AddListener(Close);
        actionBtn.onClick.AddListener(OnActionClicked);

        warpBtn.button.onClick.AddListener(OnWarp);
        warpMultiBtn.button.onClick.AddListener(OnWarpMulti);
    }

    /// <summary>
    /// Uses the enum's integer value as the array index, so the masteryLevels order must match the
    /// enum order.
    /// </summary>
    public QuestMastery Mastery => _quest.masteryLevels[(int)_masteryLevel];

    private void OnActionClicked()
    {
        // The popup closes before the callback runs, so the callback may open other panels.
        Close();
        _callback?.Invoke(_fullQuest);
    }

    private void Show()
    {
        UpdateStars();
        UpdateMasteryIcon();
        UpdateRewards();
        UpdateWarpButtons();

        questName.text = _quest.name;
        questPreview.ImageRef = _quest.timeline_icon;


        // The local function ShowAction captures this variable, so the value assigned inside a
        // response callback is what the later relabel reads.
        string place = string.Empty;
        if (!_quest.locked)
        {
            switch (_quest.questType)
            {
                case Quest.QuestType.ConflictQuest:
                    // The UI stays locked until the response handler clears it; the error handler
                    // is the shared one that unlocks the UI.
                    UIMgr.Instance.IsUILocked = true;
                    MissionMessages.ConflictInfo(_quest.id, (response) =>
                    {
                        UIMgr.Instance.IsUILocked = false;
                        var quest = new Conflict.ConflictQuest();
                        response.DeserializeInto(quest);
                        _fullQuest = quest;

                        place = quest.placeSymbol;
                        ShowAction();

                    }, ErrorPanel.DoStandardErrorUnlockUI);
                    break;
                case Quest.QuestType.ShipBattleQuest:
                    UIMgr.Instance.IsUILocked = true;
                    ShipBattleMessages.ReplayDescription(_quest.id, (response) =>
                    {
                        UIMgr.Instance.IsUILocked = false;
                        var quest = new Quest.ShipBattleQuest();
                        response.DeserializeInto(quest);
                        _fullQuest = quest;
                        place = quest.placeSymbol;
                        ShowAction();
                    }, ErrorPanel.DoStandardErrorUnlockUI);
                    break;
            }
        }
        // Only the locked state matters here: it disables the action button and selects the locked
        // message instead of the warp unlock hint.
        actionBtn.interactable = _state != TimelineQuestItem.QuestState.locked;
        warpUnlockTxt.text = _state == TimelineQuestItem.QuestState.locked ? LanguageManager.Get("QuestLockedMission") : LanguageManager.Get("UnlockWarp");
        // Sets an initial label now; a detail response calls ShowAction again once place is known.
        ShowAction();
        void ShowAction() => actionTxt.text = place == Account.Instance.character.location.place ? LanguageManager.Get("Engage") : LanguageManager.Get("Travel");

        Open();
    }

    private void UpdateStars()
    {
        // Stars returns how many to light for this mastery, capped by stars.Length; with a count
        // of 2 and three stars, indices 0 and 1 show and index 2 hides.
        var starCount = _quest.Stars(_masteryLevel, stars.Length);
        for (var i = 0; i < stars.Length; ++i)
        {
            stars[i].SetActive(i < starCount);
        }
    }

    private void UpdateMasteryIcon()
    {
        ImageRef imageRef = null;
        // Elite gets the medium icon, Epic the highest, and Standard or any other value the
        // lowest.
        switch (_masteryLevel)
        {
            case Quest.MasteryLevel.Elite:
                imageRef = new ImageRef("mastery_medium_icon", "atlas_stt_icons_info");
                break;
            case Quest.MasteryLevel.Epic:
                imageRef = new ImageRef("mastery_highest_icon", "atlas_stt_icons_info");
                break;
            case Quest.MasteryLevel.Standard:
            default:
                imageRef = new ImageRef("mastery_lowest_icon", "atlas_stt_icons_info");
                break;
        }
        difficultyIcon.ImageRef = imageRef;
    }

    private void UpdateRewards()
    {
        rewardList.Set(Mastery.rewards, false, true);
    }

    private void UpdateWarpButtons()
    {
        // Warping unlocks only when progress reaches 1; a value of 0.99 keeps both warp buttons
        // disabled and the hint visible.
        var locked = !(Mastery.progress.NormPercentComplete >= 1f);

        warpUnlockTxt.gameObject.SetActive(locked);

        // A button is usable only when the mastery is complete and the matching VIP perk is
        // unlocked.
        warpBtn.button.interactable = !locked && Account.Instance.VIPUnlocked("warp_1");
        warpMultiBtn.button.interactable = !locked && Account.Instance.VIPUnlocked("warp_10");

        var energyIcon = new ImageRef("energy_icon", "atlas_stt_icons_info");

        // Unlocked buttons show the energy cost with an icon; otherwise the label shows the VIP
        // requirement with no icon.
        if (Account.Instance.VIPUnlocked("warp_1"))
        {
            warpBtn.SetManual(LanguageManager.Get("WarpX", 1), Mastery.energy_cost.ToString(), energyIcon);
        }
        else
        {
            warpBtn.SetManual(LanguageManager.Get("WarpX", 1), LanguageManager.Get("VipRequiresX", 1), null);
        }

        if (Account.Instance.VIPUnlocked("warp_10"))
        {
            // The tenfold button shows ten times the single cost, so an energy_cost of 8 displays
            // 80.
            warpMultiBtn.SetManual(LanguageManager.Get("WarpX", 10), (Mastery.energy_cost * 10).ToString(), energyIcon);
        }
        else
        {
            warpMultiBtn.SetManual(LanguageManager.Get("WarpX", 10), LanguageManager.Get("VipRequiresX", 10), null);
        }

    }

    private void OnWarp()
    {
        Warp(1);
    }

    private void OnWarpMulti()
    {
        Warp(10);
    }

    private void Warp(int factor)
    {
        // Cost scales with the factor, matching the price shown on the buttons.
        var cost = new Cost(factor * Mastery.energy_cost, Currency.Energy);

        // CompleteWarp runs only when the purchase popup reports completion.
        PurchasePopupPanel.Build().Message(LanguageManager.Get("PurchaseWarp")).Cost(cost).OnCompletion(() =>
        {
            CompleteWarp(factor);
        }).Show();
    }

    private void CompleteWarp(int factor)
    {
        UIMgr.Instance.IsUILocked = true;
        // The server receives the quest id, the mastery level as its integer value, and the warp
        // count.
        MissionMessages.Warp(_quest.id, (int)_masteryLevel, factor, (response) =>
            {
                UIMgr.Instance.IsUILocked = false;
                Close();
                // Both this popup and any open DisputePanel close before the rewards panel
                // appears.
                UIMgr.Instance.ClosePanel<DisputePanel>();

                var se = new Rewards.EphemeralResponse();
                response.DeserializeInto(se);

                RewardsPanel.Build()
                    .Success(true)
                    .Rewards(se.rewards).FromQuestType(_quest.questType)
                    .Show();

            }, ErrorPanel.DoStandardErrorUnlockUI);
    }

    /// <summary>
    /// Collects the popup's settings through chained calls and hands them to the single existing
    /// panel.
    /// </summary>
    public class Builder
    {
        private Timeline.ReplayableQuest _quest;
        private TimelineQuestItem.QuestState _state;
        private Quest.MasteryLevel _mastery;
        private Action<Quest> _callback;


        public Builder CurrentQuest(Timeline.ReplayableQuest quest)
        {
            _quest = quest;
            return this;
        }

        public Builder MasteryLevel(Quest.MasteryLevel mastery)
        {
            _mastery = mastery;
            return this;
        }

        public Builder OnSelected(Action<Quest> callback)
        {
            _callback = callback;
            return this;
        }

        public Builder State(TimelineQuestItem.QuestState state)
        {
            _state = state;
            return this;
        }

        public void Show()
        {
           // When no QuestPopup panel is found, Show does nothing and reports nothing.
           var panel = UIMgr.Instance.FindPanel<QuestPopup>();
           if (panel != null)
            {
                panel._quest = _quest;
                panel._masteryLevel = _mastery;
                panel._callback = _callback;
                panel._state = _state;
                // Clearing this stops a quest fetched for an earlier popup from reaching the new
                // callback.
                panel._fullQuest = null;
                panel.Show();
            }
        }
    }


    public static Builder Build()
    {
        return new Builder();
    }
}
