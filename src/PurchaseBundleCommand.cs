/*
 * Buys an item bundle by symbol. Once the purchase response arrives, it either continues or, with
 * show_ui set, first shows the purchase results panel.
 */
using static Rewards;

public class PurchaseBundleCommand : TutorialCommand
{
    public string bundle_symbol;
    public bool show_ui;

    public PurchaseBundleCommand()
    {

    }

    public override void Serialize(JsonSerializable.IStreamSerializer s)
    {
        s.Serialize("bundle_symbol", ref bundle_symbol);
        s.Serialize("show_ui", ref show_ui);
    }
    
    public override void Execute(System.Action callback)
    {
        CommerceMessages.ExecuteItemBundlePurchase(bundle_symbol, false, "TutorialCommand", response=>
        {
            if(show_ui)
            {
                // The response is read into an EphemeralResponse only to get the reward loot list
                // for the panel.
                var model = new EphemeralResponse();
                response.DeserializeInto(model);
                var panel = UIMgr.Instance.FindPanel<PurchaseResultsPanel>();
                panel.parentLayoutName = "TutorialCommand";
                panel.purchaseResults = model.rewards.loot;
                panel.purchaseSymbol = bundle_symbol;
                // The callback is held back until the panel's continue action, which also closes
                // the panel.
                panel.onContinue = () =>
                {
                    panel.Close();
                    callback();
                };
                // The re-purchase button is hidden on this results panel.
                panel.showRePurchaseButton = false;
                UIMgr.Instance.GotoPanel(typeof(PurchaseResultsPanel));
            }
            else
            {
                callback();
            }
            
        }, null);
    }
}
