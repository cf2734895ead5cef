/*
 * Makes the tutorial's target UI element non-interactive, the reverse of EnableCommand.
 */
using UnityEngine;

public class DisableCommand : UITargetedCommand
{
    public DisableCommand()
    {
    }

    public override void ExecuteFor(GameObject target)
    {
        EnableCommand.SetInteractable(target, false);
    }
}
