using TMPro;

/// <summary>
/// The subtitles under a tutorial cutscene; it sits above the letterbox bars' Popup layer.
/// </summary>
public class NPESubtitlesPanel : UIPanel
{
    public TextMeshProUGUI narrativeText;

    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.PopupInner; } }
}
