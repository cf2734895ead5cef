/// <summary>
/// Reopens the gather quest panel for the stored quest, both on resume and on cancel.
/// </summary>
public sealed class GatherConflictContext : ConflictContext
{
    private readonly Quest.GatherQuest _quest;

    public GatherConflictContext(Quest.GatherQuest quest)
    {
        _quest = quest;
    }

    public void Resume()
    {
        UIMgr.Instance.FindPanel<GatherQuestPanel>().Open(_quest);
    }

    public void OnCancel()
    {
        Resume();
    }   
}
