/// <summary>
/// Waits in a coroutine for the character's quest with the symbol, then travels to it and resumes
/// it, continuing whatever the success value.
/// </summary>
public class StartQuestCommand : TutorialCommand
{
    public string symbol;

    public StartQuestCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("symbol", ref symbol);
    }

    public override void Execute(System.Action callback)
    {
        TutorialManager.instance.StartCoroutine(
            Account.Instance.character.WaitForQuest(symbol, false, quest => {
            quest.TravelAndResume(success =>
            {
                callback();
            });
        }));
    }
}
