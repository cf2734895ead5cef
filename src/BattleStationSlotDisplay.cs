/*
 * One battle-station slot button with three exclusive looks: an assigned action, a level lock, or
 * an empty slot showing its skill. Set, SetSlot and SetLocked each store their piece of state and
 * then call UpdateVisibility. That call, checking action first, then lock, then empty, decides
 * which CanvasGroup is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleStationSlotDisplay : MonoBehaviour {
    public Button button;
    public ShipBattleActionDisplay actionDisplay;
    public CanvasGroup actionGroup;
    public CanvasGroup lockGroup;
    public CanvasGroup skillGroup;
    public TMPro.TextMeshProUGUI lockLvlTxt;
    public SkillDisplay skillDisplay;

    public NewShipBattle.UnitAction Action
    {
        get { return actionDisplay.Action; }
    }

    public void Set(NewShipBattle.UnitAction action, Ship ship)
    {
        this.actionDisplay.Set(action, true, ship);
        UpdateVisibility();
    }

    public void Cleanup()
    {
        actionDisplay.SetEmpty();
        _locked = false;
        lockLvlTxt.text = null;
    }

    public void ShowInfo(System.Action onEngage = null)
    {
        // Passes this slot's skill so the info view is about the skill the slot uses.
        actionDisplay.ShowInfo(onEngage, false, skillDisplay.skill);
    }

    public void SetSlot(BattleStations.Slot slot)
    {
        if (skillGroup != null)
        {
            // This can be hidden again at once by the UpdateVisibility call below when the slot
            // has an action or is locked.
            UIExtensions.SetVisible(skillGroup, true);
        }

        if (skillDisplay != null)
        {
            skillDisplay.Set(slot.skill);
        }

        UpdateVisibility();
    }

    bool _locked;
    public void SetLocked(bool locked, int level)
    {
        _locked = locked;
        // The level text is only written when locking. Unlocking keeps the old text until Cleanup
        // clears it.
        if (lockLvlTxt != null && locked)
        {
            lockLvlTxt.text = string.Format("LVL {0}", level);
        }
        UpdateVisibility();
    }

    void UpdateVisibility()
    {
        // An assigned action takes precedence over the lock state.
        if (Action != null)
        {
            UIExtensions.SetVisible(actionGroup, true);
            UIExtensions.SetVisible(lockGroup, false);
            UIExtensions.SetVisible(skillGroup, false);
        }
        else if (_locked)
        {
            UIExtensions.SetVisible(actionGroup, false);
            UIExtensions.SetVisible(lockGroup, true);
            UIExtensions.SetVisible(skillGroup, false);
        }
        else
        {
            UIExtensions.SetVisible(actionGroup, false);
            UIExtensions.SetVisible(lockGroup, false);
            UIExtensions.SetVisible(skillGroup, true);
        }
    }

    public void SetSelection(bool isSelected)
    {
        actionDisplay.SetSelection(isSelected);
    }

    public void SetHighlight(bool isHighlighted)
    {
        actionDisplay.SetHighlight(isHighlighted);
    }
}
