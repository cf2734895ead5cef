/*
 * Polls the ship battle panel every frame until the action at index is ready, then continues.
 */
using System.Collections;

public class WaitForShipBattleActionCommand : TutorialCommand
{
    public int index;

    public WaitForShipBattleActionCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("index", ref index);
    }

    public override void Execute(System.Action callback)
    {
        TutorialManager.instance.StartCoroutine(WaitForAction(callback));
    }

    private System.Collections.IEnumerator WaitForAction(System.Action callback)
    {
        var panel = UIMgr.Instance.FindPanel<ShipBattlePanel>();
        // The panel is found once, and there is no timeout, so the step waits for as long as the
        // action is not ready.
        while (!panel.IsActionReady(index))
        {
            yield return null;
        }
        callback();
    }
}
