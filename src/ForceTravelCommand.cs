/// <summary>
/// Sends the ship to a place and goes on when it has arrived.
/// </summary>
public class ForceTravelCommand : TutorialCommand
{
    public string place;

    public ForceTravelCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("place", ref place);
    }

    public override void Execute(System.Action callback)
    {
        if (Account.Instance.character.location.place == place)
        {
            callback();
            return;
        }
        HUD.SetActionPendingTravel(callback);
        MissionMessages.NavigateToPlace(place, null, ErrorPanel.DoStandardError);
    }
}
