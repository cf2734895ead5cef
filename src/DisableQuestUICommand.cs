/// <summary>
/// Takes the quest screens away (the quest popup and the dispute timeline) so the tutorial leads.
/// </summary>
public class DisableQuestUICommand : TutorialCommand
{
    public DisableQuestUICommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
    }

    public override void Execute(System.Action callback)
    {
        UIMgr.Instance.ClosePanel<QuestPopup>();
        UIMgr.Instance.ClosePanel<DisputePanel>();
        callback();
    }
}
