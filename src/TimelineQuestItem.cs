/*
 * Works out the quest's state from its entry for the chosen mastery level and shows it with the
 * quest's name and icon. A click passes quest, state and mastery to the quest popup, and whatever
 * the popup selects is travelled to after the dispute panel closes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A quest on a mission timeline: locked, open or complete at the chosen mastery level. Pressing it
/// shows the quest popup, which plays the quest.
/// </summary>
public class TimelineQuestItem : MonoBehaviour
{
    public enum QuestState
    {
        locked,
        unlocked,
        complete
    }

    public Button btn;
    public TextMeshProUGUI nameTxt;
    public WebSprite icon;
    public GameObject lockedMark;
    public GameObject completeMark;

    public Timeline.ReplayableQuest quest { get; private set; }

    public QuestState state { get; private set; }

    private Quest.MasteryLevel _mastery;

    private void Start()
    {
        btn.onClick.AddListener(OnClick);
    }

    public void Set(Timeline.ReplayableQuest quest, Quest.MasteryLevel mastery)
    {
        this.quest = quest;
        _mastery = mastery;
        // The mastery value is used as an index into masteryLevels, and a value past the end
        // counts as no level, so the quest shows as locked: mastery 2 with two entries gives null.
        var level = (int)mastery < quest.masteryLevels.Count ? quest.masteryLevels[(int)mastery] : null;
        if (quest.locked || level == null || level.locked)
        {
            state = QuestState.locked;
        }
        else
        {
            // Complete needs recorded progress of 100% or more, so an open level with no progress
            // yet shows as unlocked.
            state = level.progress != null && level.progress.PercentComplete >= 100f ? QuestState.complete : QuestState.unlocked;
        }
        nameTxt.text = quest.name;
        icon.ImageRef = quest.timeline_icon;
        lockedMark.SetActive(state == QuestState.locked);
        completeMark.SetActive(state == QuestState.complete);
    }

    private void OnClick()
    {
        QuestPopup.Build()
            .CurrentQuest(quest)
            .State(state)
            .MasteryLevel(_mastery)
            .OnSelected(fullQuest =>
            {
                // The panel closes before travel starts, and a null selection falls back to the
                // mission's current quest.
                UIMgr.Instance.ClosePanel<DisputePanel>();
                (fullQuest ?? quest.GetMission().current_quest)?.TravelAndResumeNoConfirm();   // none once its mission is complete
            })
            .Show();
    }
}
