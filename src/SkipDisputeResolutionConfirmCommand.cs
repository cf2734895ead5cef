/// <summary>
/// Tells the dispute panel to skip its confirmation the next time a dispute is resolved, then
/// continues; the panel must already be findable.
/// </summary>
public class SkipDisputeResolutionConfirmCommand : TutorialCommand
{
    public SkipDisputeResolutionConfirmCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
    }

    public override void Execute(System.Action callback)
    {
        var panel = UIMgr.Instance.FindPanel<DisputePanel>();
        panel.SkipNextConfirmOnResolve();
        callback();
    }
}
