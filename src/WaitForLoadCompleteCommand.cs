/// <summary>
/// Waits for AutoSignInPanel to complete before continuing, or continues at once when no such panel
/// is found.
/// </summary>
public class WaitForLoadCompleteCommand : TutorialCommand
{
    public WaitForLoadCompleteCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
    }

    public override void Execute(System.Action callback)
    {
        var loadingPanel = UIMgr.Instance.FindPanel<AutoSignInPanel>();
        if(loadingPanel == null)
        {
            callback();
        }
        else
        {
            loadingPanel.CallWhenComplete(callback);
        }
    }
}
