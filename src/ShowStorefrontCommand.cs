/// <summary>
/// Opens the special offer panel with the named layout and continues without waiting for the panel
/// to close.
/// </summary>
public class ShowStorefrontCommand : TutorialCommand
{
    public string name;

    public ShowStorefrontCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("name", ref name);
    }

    public override void Execute(System.Action callback)
    {
        SpecialOfferPanel.OpenLayout(name);
        callback();
    }
}
