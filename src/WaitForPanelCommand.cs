/// <summary>
/// Waits until the named panel has entered or exited. Execute checks the panel's Entered flag first
/// and calls the callback at once if that state already holds. Otherwise it subscribes to OnEntered
/// or OnExited, and the handler unsubscribes itself before calling the stored callback, so the
/// callback runs once per Execute. The panel is looked up by name and must exist. The serialized
/// key for panelName is "panel".
/// </summary>
public class WaitForPanelCommand : TutorialCommand
{
    public enum PanelOperation
    {
        Entered,
        Exited
    }

    public string panelName;

    public PanelOperation operation;


    private UIPanel _panel;

    private System.Action _callback;

    public WaitForPanelCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("panel", ref panelName);
        s.SerializeEnum("operation", ref operation);
    }

    public override void Execute(System.Action callback)
    {
        _panel = UIMgr.Instance.FindPanelByName(panelName);

        _callback = callback;

        switch(operation)
        {
            case PanelOperation.Entered:
                if(_panel.Entered)
                {
                    _callback();
                }
                else
                {
                    _panel.OnEntered += OnPanelEntered;
                }
                break;
            case PanelOperation.Exited:
                if(!_panel.Entered)
                {
                    _callback();
                }
                else
                {
                    _panel.OnExited += OnPanelExited;
                }
                break;

        }

    }

    public void OnPanelEntered()
    {
        _panel.OnEntered -= OnPanelEntered;
        _callback();
    }

    public void OnPanelExited()
    {
        _panel.OnExited -= OnPanelExited;
        _callback();
    }
}
