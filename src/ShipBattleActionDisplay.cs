/*
 * Displays a UnitAction with no timer: its icon, its bonus stat and a frame material. It can also
 * open an ActionPreviewPopup for that action. ShowInfo fills and opens the popup, wires the
 * popup's confirm button to this button's click, and plays a selection animation. HideInfo closes
 * the popup and resets the frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ShipBattleActionDisplay : MonoBehaviour
{
    public Image frameImg;
    public Button button;
    public BattleStat stat;
    public WebSprite actionImg;
	public WebSprite crewImg;
    public CanvasGroup outlineGroup;

    public Material normalMaterial;
    public Material highlightMaterial;
    public Material selectedMaterial;

    private NewShipBattle.UnitAction _action;

    public NewShipBattle.UnitAction Action { get { return _action; } }

    /// <summary>
    /// A null action only clears the binding and leaves the visuals as they were; SetEmpty does the
    /// same.
    /// </summary>
    public void Set(NewShipBattle.UnitAction action, bool showCombinedStat = false, Ship ship = null)
    {
        _action = action;

        if (_action != null)
        {
            stat.Set(_action.bonusType, _action.bonusAmount, showCombinedStat, ship);
            actionImg.gameObject.SetActive(!_action.isCrew);
            crewImg.gameObject.SetActive(_action.isCrew);

            if (_action.isCrew)
            {
                crewImg.ImageRef = _action.icon;
            }
            else
            {
                actionImg.ImageRef = _action.icon;
            }
        }
    }

    public void SetEmpty()
    {
        _action = null;
    }

    /// <summary>
    /// SetSelection and SetHighlight write the same frame material, so the last call wins, and
    /// passing false to either restores the normal material.
    /// </summary>
    public void SetSelection(bool isSelected)
    {
        frameImg.material = isSelected ? selectedMaterial : normalMaterial;
    }

    public void SetHighlight(bool isHighlighted)
    {
        frameImg.material = isHighlighted ? highlightMaterial : normalMaterial;
    }

    public void ShowInfo(Action onEngage = null, bool showClose = true, Skill skill = Skill.none)
    {
        var actionPeak = UIMgr.Instance.FindPanel<ActionPreviewPopup>();
        if (actionPeak != null)
        {
            actionPeak.Set(_action, transform.position, onEngage, showClose, skill);
            actionPeak.Open();
            // Confirming in the popup invokes this button's onClick, so it acts like pressing the
            // button itself.
            actionPeak.confirmBtn.onClick.AddListener(button.onClick.Invoke);
        }
        TriggerSelect();
    }

    public void TriggerSelect()
    {
        outlineGroup.SetVisible(true);
        // The outline is reset to normal size, then grows to 1.75 over 1 second while fading out
        // after a 0.2 second delay, and is hidden once the fade completes.
        outlineGroup.transform.localScale = Vector3.one;
        outlineGroup.transform.DOScale(1.75f, 1f);
        outlineGroup.DOFade(0f, 0.8f).OnComplete(() => outlineGroup.SetVisible(false)).SetDelay(0.2f);

        // The scale is reset first so that a punch started during another punch begins from 1.
        transform.localScale = Vector3.one;
        transform.DOPunchScale(new Vector3(0.15f, 0.15f), 0.33f, 10);
    }

    public void HideInfo()
    {
        UIMgr.Instance.FindPanel<ActionPreviewPopup>().Close();
        frameImg.material = normalMaterial;
    }
}
