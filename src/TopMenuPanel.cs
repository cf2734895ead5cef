using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This was created so that the on-call panel can have our consistency in coming in through the UIPanels.
/// </summary>
public class TopMenuPanel : UIPanel
{
    public override UIMgr.LayerNames Layer
    {
        get
        {
            return UIMgr.LayerNames.HudPanel;
        }
    }

}
