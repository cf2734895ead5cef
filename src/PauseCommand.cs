/*
 * Sets Unity's time scale to 0 or 1 from the pause flag and continues.
 */
using UnityEngine;

public class PauseCommand : TutorialCommand
{
    private bool _pause;

    public PauseCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("pause", ref _pause);
    }

    public override void Execute(System.Action callback)
    {
        // Unpausing sets the scale to 1, not to any earlier value.
        Time.timeScale = _pause ? 0 : 1;
        callback();
    }
}
