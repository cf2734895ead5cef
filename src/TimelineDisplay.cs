using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The quests of a dispute's missions (or of one story mission) in a row, made from itemPrefab
/// under the scroll view's content, at the chosen mastery level.
/// </summary>
public class TimelineDisplay : MonoBehaviour
{
    public TimelineQuestItem itemPrefab;
    public ScrollRect scroll;

    private readonly List<TimelineQuestItem> _items = new List<TimelineQuestItem>();

    private Quest.MasteryLevel _mastery = Quest.MasteryLevel.Standard;

    public void Clear()
    {
        for (int i = 0; i < _items.Count; i++)
        {
            Destroy(_items[i].gameObject);
        }
        _items.Clear();
    }

    /// <summary>
    /// Shows the quests of first and then second (either may be null).
    /// </summary>
    public void Set(Dispute dispute, Mission first, Mission second, Quest.MasteryLevel mastery)
    {
        Clear();
        _mastery = mastery;
        AddQuests(first);
        AddQuests(second);
    }

    public void SetMasteryTab(Quest.MasteryLevel mastery)
    {
        _mastery = mastery;
        for (int i = 0; i < _items.Count; i++)
        {
            _items[i].Set(_items[i].quest, mastery);
        }
    }

    public void ScrollToQuest(int questId)
    {
        for (int i = 0; i < _items.Count; i++)
        {
            if (_items[i].quest.id == questId)
            {
                scroll.horizontalNormalizedPosition = _items.Count > 1 ? (float)i / (_items.Count - 1) : 0f;
                return;
            }
        }
    }

    private void AddQuests(Mission mission)
    {
        if (mission == null || mission.quests == null)
        {
            return;
        }
        for (int i = 0; i < mission.quests.Count; i++)
        {
            var item = Instantiate(itemPrefab);
            item.transform.SetParent(scroll.content, false);
            item.Set(mission.quests[i], _mastery);
            _items.Add(item);
        }
    }
}
