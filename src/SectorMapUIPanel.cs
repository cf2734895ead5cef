/*
 * The galaxy map panel shows a badge with the number of unvisited calls to action and a label for
 * the next one. On enter it subscribes both refresh methods to character and CallToActionManager
 * events, refreshes them once and switches the HUD to map mode. On exit it restores system mode
 * and unsubscribes, and OnDestroy unsubscribes too.
 */
using UnityEngine;
using UnityEngine.UI;

public class SectorMapUIPanel : UIPanel
{
	public Button closeBtn;

	public Button nextPOIBtn;
	public TMPro.TextMeshProUGUI nextPOILabel;
	public NotificationIcon nextCallToActionNotification;

	public Button shuttleBtn;
	public UIPulse shuttlePulse;

	public NotificationIcon shuttleNotification;

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.GalaxyMap; } }

	void Start()
	{
	}

	protected override void OnEnter()
	{
		base.OnEnter();
		Account.Instance.character.NavMapCallsToActionChanged += RefreshCallToActionNotification;
		CallToActionManager.instance.NotificationCountChanged += RefreshCallToActionNotification;
		CallToActionManager.instance.CurrentIndexChanged += UpdateNextCallToActionLabel;
		// A change in notification count refreshes both the badge and the label.
		CallToActionManager.instance.NotificationCountChanged += UpdateNextCallToActionLabel;
		RefreshCallToActionNotification();
		UpdateNextCallToActionLabel();

		HUD hud = UIMgr.Instance.FindPanel<HUD>();
		if (hud != null)
			hud.ShowMapMode();
	}

	protected override void OnExit()
	{
		base.OnExit ();
		HUD hud = UIMgr.Instance.FindPanel<HUD>();
		if (hud != null)
			hud.ShowSystemMode();
		RemoveHandlers();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Removing these handlers again after OnExit does no harm, because removing a delegate
		// that isn't subscribed does nothing.
		RemoveHandlers();
	}

	private void RemoveHandlers()
	{
		Account.Instance.character.NavMapCallsToActionChanged -= RefreshCallToActionNotification;
		CallToActionManager.instance.NotificationCountChanged -= RefreshCallToActionNotification;
		CallToActionManager.instance.CurrentIndexChanged -= UpdateNextCallToActionLabel;
		CallToActionManager.instance.NotificationCountChanged -= UpdateNextCallToActionLabel;
	}

	public void RefreshCallToActionNotification()
	{
		if (nextCallToActionNotification != null)
		{
			int i = CallToActionManager.instance.NumUnvisited();
			nextCallToActionNotification.SetCount(i);
		}
	}

	void UpdateNextCallToActionLabel()
	{
		if (nextPOILabel != null)
			nextPOILabel.text = CallToActionManager.instance.PositionString();
	}
}
