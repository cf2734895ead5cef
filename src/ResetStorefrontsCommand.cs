using static Rewards;

public class ResetStorefrontsCommand : TutorialCommand
{

    public ResetStorefrontsCommand()
    {
    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
    }

    public override void Execute(System.Action callback)
    {
        // Reload the platform config so that storefronts are restored to their original states.
        NetMsg.Get("config/platform", platformConfigResponse =>
        {
            // Close the storefront and reset now so that the ship page isn't cutoff from over scrolling
            StoreFront panel = UIMgr.Instance.FindPanel<StoreFront>();
            if (panel.isActiveAndEnabled)
            {
                panel.Close();
            }
            callback();
        }, platformConfigResponse =>
        {
            callback();
        });
    }
}
