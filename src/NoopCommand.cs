/// <summary>
/// Does nothing and calls the callback immediately, so the step finishes at once.
/// </summary>
public class NoopCommand : TutorialCommand
{
    public NoopCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
    }

    public override void Execute(System.Action callback)
    {
        callback();
    }
}
