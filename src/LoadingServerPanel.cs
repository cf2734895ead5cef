/// <summary>
/// Covers the screen while a purchase waits for the server; whoever opened it closes it.
/// </summary>
public class LoadingServerPanel : UIPanel
{
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Confirmations; } }

    // Waiting can't be cancelled
    public override void OnEscapePressed()
    {
    }
}
