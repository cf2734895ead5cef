/// <summary>
/// Masks the whole screen and holds the tutorial there until the next command is queued.
/// </summary>
public class MaskUntilNextCommand : TutorialCommand
{
    private System.Action _callback;

    public MaskUntilNextCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
    }

    public override void Execute(System.Action callback)
    {
        _callback = callback;
        var panel = (TutorialMaskPanel)UIMgr.Instance.GotoPanel(typeof(TutorialMaskPanel));
        panel.SetTarget(null);
    }

    public override void CheckInterrupt()
    {
        if (_callback == null)
        {
            return;
        }
        UIMgr.Instance.ClosePanel<TutorialMaskPanel>();
        var callbackCopy = _callback;
        _callback = null;
        callbackCopy();
    }
}
