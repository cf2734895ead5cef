/// <summary>
/// Created only through ForQuest, which returns this context only for a quest with a mission and a
/// do-nothing context otherwise; resuming continues the quest while it still has a mission, and
/// cancelling does nothing.
/// </summary>
public sealed class QuestConflictContext : ConflictContext
{
    private readonly Quest _quest;

    private QuestConflictContext(Quest quest)
    {
        _quest = quest;
    }

    public static ConflictContext ForQuest(Quest quest)
    {
        if (quest != null && quest.mission != null)
        {
            return new QuestConflictContext(quest);
        }
        else
        {
            return new NullConflictContext();
        }
    }

    public void Resume()
    {
        if (_quest.mission != null)
        { 
            _quest.Continue();
        }
    }

    public void OnCancel()
    {
    }
}
