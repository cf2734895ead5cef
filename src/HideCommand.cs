/*
 * Hides the UI target the command runs for. When the target has a CanvasGroup, it sets the group's
 * alpha to 0 if alpha_only is set, or else calls SetVisible(false). Without a CanvasGroup, it
 * deactivates the whole GameObject.
 */
using UnityEngine;

public class HideCommand : UITargetedCommand
{
    public bool alpha_only;

    public HideCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        base.Serialize(s);
        s.Serialize("alpha_only", ref alpha_only);
    }

    public override void ExecuteFor(GameObject target)
    {
        // If we have a canvas group then use that to hide the item
        var group = target.GetComponent<CanvasGroup>();
        if (group != null)
        {
            if (alpha_only)
            {
                group.alpha = 0;
            }
            else
            {
                group.SetVisible(false);
            }
        }
        else
        {
            target.SetActive(false);
        }
    }
}
