/// <summary>
/// Accepts the dispute of the given symbol on the player's behalf.
/// </summary>
public class AcceptMissionCommand : TutorialCommand
{
    public string symbol;

    public AcceptMissionCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("symbol", ref symbol);
    }

    public override void Execute(System.Action callback)
    {
        // A missing dispute only logs a warning and still calls back, so the tutorial goes on
        // rather than stalling.
        var dispute = Account.Instance.character.FindDisputeBySymbol(symbol);
        if (dispute == null)
        {
            UnityEngine.Debug.LogWarning("Tutorial accept_mission: no dispute " + symbol);
            callback();
            return;
        }
        // The request takes the dispute's id, not the symbol; success and failure both call back,
        // failure after the standard error panel.
        DisputeMessages.Accept(dispute.id, response => callback(), response =>
        {
            ErrorPanel.DoStandardError(response);
            callback();
        });
    }
}
