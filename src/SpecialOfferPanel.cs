/*
 * A store-layer panel that shows a named store layout as a special offer and asks the HUD to check
 * offers again on exit.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SpecialOfferPanel : UIPanel
{
    public Button storeCloseButton;
    public TextMeshProUGUI headerText;

    public LayoutInsert storeLayout;
    public Vector2 gridSize;
    public int gutterSize;

    public string layoutName = "special_offer";
    

    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Store; }
    }

    public static void OpenLayout(string layout)
    {
        // Closing first makes OnExit and OnEnter run again, so the new layout name takes effect.
        SpecialOfferPanel panel = UIMgr.Instance.FindPanel<SpecialOfferPanel>();
        if (panel.isActiveAndEnabled)
            panel.Close();

        panel.layoutName = layout;

        panel.Open();
    }


    protected override void OnEnter()
    {
        base.OnEnter();

        this.storeCloseButton.onClick.AddListener(Close);


        // ReOpen is passed to the layout as a callback; it reopens this panel on the same layout.
        this.storeLayout.Set(layoutName, gridSize, gutterSize, null, ReOpen);
        this.storeLayout.Open();

        
        
    }

    public void ReOpen()
    {
        OpenLayout(layoutName);
    }

    protected override void OnExit()
    {
        UIMgr.Instance.FindPanel<HUD>().CheckOffers(true);

        // Listeners are removed on exit so that each entry adds only one close handler.
        this.storeCloseButton.onClick.RemoveAllListeners();

        this.storeLayout.Close();

        base.OnExit();
    }
}
