/*
 * A store-layer panel that shows a named store layout with the top currency bar, and can run a
 * callback once when the player closes it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class StoreFront : UIPanel
{
    #region gui binding

    public Button storeCloseButton;
    public TextMeshProUGUI headerText;

    public LayoutInsert storeLayout;
    public Vector2 gridSize;
    public int gutterSize;

    public TopHudBar topHudBar;

    #endregion

    public string layoutName = "main";

    private Action _onClose;

    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Store; }
    }

    /// <summary>
    /// Closing first reruns OnExit and OnEnter with the new layout. The callback is replaced, and a
    /// close done here does not invoke the old one.
    /// </summary>
    public static void OpenLayout(string layout, Action onClose = null)
    {
        StoreFront panel = UIMgr.Instance.FindPanel<StoreFront>();
        if (panel.isActiveAndEnabled)
            panel.Close();

        panel.layoutName = layout;
        panel._onClose = onClose;

        panel.Open();
    }

    protected override void OnEnter()
    {
        base.OnEnter();

        this.topHudBar.Open();

        this.storeCloseButton.onClick.AddListener(OnClose);

        this.storeLayout.Set(layoutName, gridSize, gutterSize, null, ReOpen);
        this.storeLayout.Open();
    }

    /// <summary>
    /// Reopens on the same layout and keeps the pending close callback.
    /// </summary>
    public void ReOpen()
    {
        OpenLayout(layoutName, _onClose);
    }

    protected override void OnExit()
    {
        base.OnExit();
        
        this.topHudBar.Close();

        this.storeCloseButton.onClick.RemoveAllListeners();

        this.storeLayout.Close();
    }

    private void OnClose()
    {
        Close();

        if(_onClose != null)
        {
            // The callback is cleared before it runs, so it fires at most once even if it reopens
            // the store.
            var action = _onClose;
            _onClose = null;
            action();
        }
    }
}
