/// <summary>
/// Sends the crew member of the given symbol at a challenge of the open conflict.
/// </summary>
public class ConflictCrewCommand : TutorialCommand
{
    public string crew;
    public int challenge;

    public ConflictCrewCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("crew", ref crew);
        s.Serialize("challenge", ref challenge);
    }

    public override void Execute(System.Action callback)
    {
        var panel = UIMgr.Instance.FindPanel<ConflictPanel>();
        var member = Account.Instance.character.FindFirstCrewWithSymbol(crew);
        if (panel != null && member != null)
        {
            panel.SelectCrewForChallenge(member, panel.conflict.FindChallengeById(challenge));
        }
        callback();
    }
}
