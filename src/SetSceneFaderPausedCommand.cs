/// <summary>
/// Pauses or resumes the scene fader according to value and continues immediately.
/// </summary>
public class SetSceneFaderPausedCommand : TutorialCommand
{
    public bool value;

    public SetSceneFaderPausedCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("value", ref value);
    }

    public override void Execute(System.Action callback)
    {
        SceneFader.SetPaused(value);
        callback();
    }
}
