/*
 * Base for commands that act on each object registered under ui_target. Execute hands the action
 * to TutorialManager and then calls the callback straight away, so the tutorial moves on without
 * waiting for the targets.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class UITargetedCommand : TutorialCommand
{
    public string ui_target;

    protected UITargetedCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("ui_target", ref ui_target);
    }

    public override void Execute(System.Action callback)
    {
        TutorialManager.instance.ExecuteCommandOnRegister(ui_target, DoExecute);
        callback();
    }

    /// <summary>
    /// Applies ExecuteFor to each object in the list it receives.
    /// </summary>
    private void DoExecute(List<GameObject> targets)
    {
        for(int i = 0; i < targets.Count; i++)
        {
            ExecuteFor(targets[i]);
        }
    }

    public override string Info()
    {
        return string.Format("{0} ui_target={1}", StepId + GetType().Name, ui_target);
    }

    public abstract void ExecuteFor(GameObject target);
}
