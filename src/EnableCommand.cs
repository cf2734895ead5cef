using UnityEngine;
using UnityEngine.UI;

public class EnableCommand : UITargetedCommand
{
    public EnableCommand()
    {
    }

    public override void ExecuteFor(GameObject target)
    {
        SetInteractable(target, true);
    }

    // A canvas group takes input for everything under it; otherwise the target's own button or toggle
    public static void SetInteractable(GameObject target, bool interactable)
    {
        var group = target.GetComponent<CanvasGroup>();
        if (group != null)
        {
            group.interactable = interactable;
            group.blocksRaycasts = interactable;
            return;
        }
        var selectable = target.GetComponent<Selectable>();
        if (selectable != null)
        {
            selectable.interactable = interactable;
        }
    }
}
