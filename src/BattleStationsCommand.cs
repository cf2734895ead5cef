/// <summary>
/// Puts the crew member of the given symbol on a battle station.
/// </summary>
public class BattleStationsCommand : TutorialCommand
{
    public string crew;
    public int index;

    public BattleStationsCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("crew", ref crew);
        s.Serialize("index", ref index);
    }

    public override void Execute(System.Action callback)
    {
        // With several crew of this symbol, the first match is placed; with none, a warning is
        // logged and the callback still runs so the tutorial goes on.
        var member = Account.Instance.character.FindFirstCrewWithSymbol(crew);
        if (member == null)
        {
            UnityEngine.Debug.LogWarning("Tutorial battle_stations: no crew " + crew);
            callback();
            return;
        }
        // Sent with the member's id and index as the slot; both outcomes call back, failure after
        // the standard error panel.
        BattleStationsMessages.AddCrew(member.id, index, response => callback(), response =>
        {
            ErrorPanel.DoStandardError(response);
            callback();
        });
    }
}
