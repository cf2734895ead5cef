/*
 * Makes each object registered under ui_target visible, through its CanvasGroup when it has one,
 * or by activating the object otherwise.
 */
using UnityEngine;

public class ShowCommand : UITargetedCommand
{
    public bool alpha_only;

    public ShowCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        base.Serialize(s);
        s.Serialize("alpha_only", ref alpha_only);
    }

    public override void ExecuteFor(GameObject target)
    {
        // If we have a canvas group then use that to show the item
        var group = target.GetComponent<CanvasGroup>();
        if (group != null)
        {
            // alpha_only changes only the opacity; otherwise the group's SetVisible(true) is used.
            if (alpha_only)
            {
                group.alpha = 1;
            }
            else
            {
                group.SetVisible(true);
            }
        }
        else
        {
            target.SetActive(true);
        }
    }
}
