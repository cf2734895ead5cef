/// <summary>
/// Holds the tutorial until the player closes the purchase results.
/// </summary>
public class CueClosePurchaseCommand : TutorialCommand
{
    private PurchaseResultsPanel _panel;

    private System.Action _callback;

    public CueClosePurchaseCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
    }

    public override void Execute(System.Action callback)
    {
        _panel = UIMgr.Instance.FindPanel<PurchaseResultsPanel>();
        // No panel, or one not yet entered, leaves nothing to wait for, so the command finishes at
        // once.
        if (_panel == null || !_panel.Entered)
        {
            callback();
            return;
        }
        _callback = callback;
        _panel.OnExited += OnPanelExited;
    }

    private void OnPanelExited()
    {
        // Unsubscribing before calling back keeps a later exit of the same panel from running the
        // callback again.
        _panel.OnExited -= OnPanelExited;
        _callback();
    }
}
