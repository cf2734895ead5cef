/*
 * Replaces a storefront in the server-provided commerce config, using this command's name and
 * symbol, then continues at once.
 */
using TalreRia;

public class ReplaceStorefrontCommand : TutorialCommand
{
    public string name;
    public string symbol;

    public ReplaceStorefrontCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("name", ref name);
        s.Serialize("symbol", ref symbol);
    }

    public override void Execute(System.Action callback)
    {
        var config = ConfigFromServer.Instance.platform.commerce;
        config.ReplaceStorefront(name, symbol);
        callback();
    }
}
