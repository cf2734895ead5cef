/// <summary>
/// Requests removal of all NPE crew and continues on success; failures go to the standard error
/// handler.
/// </summary>
public class RemoveAllNPECrewCommand : TutorialCommand
{
    public RemoveAllNPECrewCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
    }

    public override void Execute(System.Action callback)
    {
        CrewMessages.RemoveAllNPECrew(response =>
        {
            callback();
        }, ErrorPanel.DoStandardError);
    }
}
