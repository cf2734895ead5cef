/// <summary>
/// Holds the tutorial until the open conflict has finished the given stage.
/// </summary>
public class ConflictWaitCommand : TutorialCommand
{
    public int stage;

    public ConflictWaitCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("stage", ref stage);
    }

    public override void Execute(System.Action callback)
    {
        var panel = UIMgr.Instance.FindPanel<ConflictPanel>();
        if (panel == null)
        {
            callback();
            return;
        }
        panel.WaitForStageComplete(stage, callback);
    }
}
