/*
 * Shows one ActionState as a button. Set picks the crew or action icon, and Update polls the state
 * every frame to size the cooldown bar, toggle whether the button can be clicked, and switch the
 * pulse and overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class NewShipBattleActionButton : MonoBehaviour
{
    public Image frameImg;
    public Button button;
    public BattleStat stat;
    public Image cooldownImage;
    public WebSprite actionImg;
	public WebSprite crewImg;
    public UIPulse activePulse;
    public CanvasGroup outlineGroup;
    public CanvasGroup overlayGroup;

    public Material normalMaterial;
    public Material highlightMaterial;
    public Material selectedMaterial;

    private NewShipBattle.ActionState _action;

    public NewShipBattle.UnitAction Action { get { return _action.Action; } }

    /// <summary>
    /// Exactly one of the two icon images is shown, chosen by the action's isCrew flag.
    /// </summary>
    public void Set(NewShipBattle.ActionState action)
    {
        _action = action;
        actionImg.gameObject.SetActive(!action.Action.isCrew);
        crewImg.gameObject.SetActive(action.Action.isCrew);

        if (action.Action.isCrew)
        {
            crewImg.ImageRef = action.Action.icon;
        }
        else
        {
            actionImg.ImageRef = action.Action.icon;
        }
    }

    public void Update()
    {
        // Until Set has been called there is no state to show.
        if (_action == null)
        {
            return;
        }

        switch (_action.Mode)
        {
        case NewShipBattle.ActionMode.Active:
            // The bar shrinks as the active period runs out, because its x scale equals the
            // fraction of time remaining.
            cooldownImage.transform.localScale = new Vector3(_action.PercentTimeRemaining, 1f);
            button.interactable = false;
            activePulse.StartPulse();
            activePulse.gameObject.SetActive(false);
			overlayGroup.SetVisible(true);
            break;
        case NewShipBattle.ActionMode.Ready:
            cooldownImage.transform.localScale = new Vector3(1f, 1f);
            // Ready is the only mode in which the button can be clicked.
            button.interactable = true;
            activePulse.StopPulse(true);
            activePulse.gameObject.SetActive(true);
		    overlayGroup.SetVisible(false);
			break;
        case NewShipBattle.ActionMode.CoolingDown:
            // The bar fills as the cooldown passes; with 25% of the time remaining the scale is
            // 0.75, and it reaches full width at ready.
            cooldownImage.transform.localScale = new Vector3(1f - _action.PercentTimeRemaining, 1f);
            button.interactable = false;
            activePulse.StopPulse(true);
            activePulse.gameObject.SetActive(false);
		    overlayGroup.SetVisible(true);
			break;
        }
    }
}
