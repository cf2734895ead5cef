/*
 * Screen for assigning crew to the current ship's battle stations. Init reads the ship and roster
 * from the account, lays out the slot displays and subscribes to roster Changed, and Cleanup
 * undoes all of that, so the two calls must be paired. Clicking an unlocked slot selects it,
 * previews its occupant's action and opens the crew picker for that slot's skill. Picks change the
 * roster first, then send a server request, and restore the earlier assignment if the request
 * fails. Each roster change redraws the slots and preview and raises onRosterChanged.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BattleStationsDisplay : MonoBehaviour {
    public TMPro.TextMeshProUGUI battleStationsCount;

    public BattleStationSlotDisplay[] actionSlots = new BattleStationSlotDisplay[5];
    public SelectCrewPanel crewPanel;
    public UnityEvent onRosterChanged;

    BattleStations.Roster _roster;
    Ship _ship;
    int _currSlot = -1;
    int _unlockedCount = 0;

    void Start()
    {
        for(int x = 0; x < actionSlots.Length; x++)
        {
            // Copies the index so each click listener captures its own value instead of the shared
            // loop variable.
            var index = x;
            var slot = actionSlots[x];
            slot.button.onClick.AddListener(() =>
            {
                OnSlotClick(index);
            });
        }
    }

    public void Init()
    {
        var account = Account.Instance;
        var character = account.character;
        _ship = character.CurrentShip;
        _roster = character.battleStations;

        crewPanel.Entered = false;
        crewPanel.Cleanup(false);
        _currSlot = -1;
        InitSlots();
        UpdateSlots();

        // Subscribes only after the first draw. Cleanup removes this handler.
        _roster.Changed += OnRosterChanged;
    }

    public void Cleanup()
    {
        _roster.Changed -= OnRosterChanged;

        _ship = null;
        _roster = null;
        _currSlot = -1;
        _unlockedCount = 0;

        crewPanel.Entered = false;
        crewPanel.Cleanup(false);

        for (int i = 0; i < actionSlots.Length; i++)
        {
            actionSlots[i].Cleanup();
        }

        // Close action preview
        UIMgr.Instance.ClosePanel<ActionPreviewPopup>();
    }

    void InitSlots()
    {
        var character = Account.Instance.character;
        var shipConfig = ConfigFromServer.Instance.ship;

        BattleStations.Slot[] slots = _ship.battleStations;
        // Uses the smaller of the display count and the ship's station count. Extra displays are
        // hidden below.
        int slotCount = Mathf.Min(actionSlots.Length, slots.Length);
        for (int i = 0; i < slotCount; i++)
        {
            var display = actionSlots[i];

            display.gameObject.SetActive(true);

            display.SetSlot(slots[i]);

            int requiredLevel = shipConfig.LevelForBattleStation(i);
            // For example, a level 10 captain with a required level of 12 sees the slot locked
            // with "LVL 12".
            bool isLocked = character.level < requiredLevel;
            display.SetLocked(isLocked, requiredLevel);

            if (!isLocked)
            {
                // Init adds to this count without resetting it, so Cleanup's reset must come
                // before another Init. OnSlotClick treats any index at or above the count as
                // locked, which relies on unlocked slots coming first.
                _unlockedCount++;
            }
        }

        // Hide remaining slots
        for (int i = slotCount; i < actionSlots.Length; i++)
        {
            var display = actionSlots[i];
            display.gameObject.SetActive(false);
        }
    }

    void UpdateSlots()
    {
        for (int i = 0; i < actionSlots.Length; i++)
        {
            var crew = _roster.GetCrew(i);
            NewShipBattle.UnitAction action = crew != null ? crew.action : null;

            actionSlots[i].Set(action, _ship);
        }

        // Shows assigned crew over unlocked slots, for example "2/3".
        battleStationsCount.text = string.Format("{0}/{1}", _roster.CrewCount, _unlockedCount);
    }

    void OnRosterChanged()
    {
        UpdateSlots();
        UpdateSelectedAction();

        onRosterChanged.Invoke();
    }

    void UpdateSelectedAction()
    {
        // Runs after every roster change and selection change. It previews the selected slot's
        // occupant labeled "Current", or closes the preview.
        var crewInSlot = _roster.GetCrew(_currSlot);
        if (crewInSlot != null)
        {
            var slot = actionSlots[_currSlot];
            slot.ShowInfo();
            var preview = UIMgr.Instance.FindPanel<ActionPreviewPopup>();
            preview.SetCallout("Current", UIConfig.UIColor.Blue);
        }
        else
        {
            UIMgr.Instance.ClosePanel<ActionPreviewPopup>();
        }
    }

    void ToggleSlotSelection(int index)
    {
        var charCount = actionSlots.Length;
        for (int i = 0; i < charCount; i++)
        {
            var actionSlot = actionSlots[i];
            actionSlot.SetSelection(i == index);
        }
    }

    void OnSlotClick(int index)
    {
        // Clicking the slot that is already selected does nothing, and the picker stays open.
        if (_currSlot == index) return;

        // A locked slot only shows the required-level popup and leaves the selection unchanged.
        if (index >= _unlockedCount)
        {
            ConfirmationPopupPanel.Build()
                .UseBigConfirm(true)
                .Title("Captain Level Not Met")
                .TMessage("BattleStationLockedError", ConfigFromServer.Instance.ship.LevelForBattleStation(index))
                .Show();
            return;
        }

        _currSlot = index;
        ToggleSlotSelection(index);
        UpdateSelectedAction();

        var slot = _ship.battleStations[index];
        var filterSkills = new Skill[] { slot.skill };
        var crewInSlot = _roster.GetCrew(_currSlot);
        // The picker hides crew that fail ValidateCrew and preselects the current occupant. It
        // sorts crew by the slot skill from highest to lowest, since c2 is compared to c1. A null
        // pick is treated as removing the occupant.
        SelectCrewPanel.Build(crewPanel)
            .CrewValidator(ValidateCrew)
            .FilterInvalidCrew()
            .CurrentCrew(crewInSlot)
            .CurrentCrewIsSelected()
            .CrewSorter((c1, c2) => c2.GetSkillValue(slot.skill).CompareTo(c1.GetSkillValue(slot.skill)))
			.OnSelected((c) => OnCrewSelected(c))
            .ShowCloseButton()
            .OnClose(OnCrewSelectClosed)
            .UseDeselect()
            .ForceSkillDisplay(filterSkills)
            .Show();
        crewPanel.UpdateCardDecoration();
    }

    static bool ValidateCrew(Crew crew, out string error)
    {
        // Only idle crew, or crew already sitting at a battle station, may be picked. Any other
        // status is rejected, with its name as the error text.
        if (crew.PassiveStatus != CrewPassiveStatus.Idle
            && crew.PassiveStatus != CrewPassiveStatus.InBattleStation)
        {
            error = crew.PassiveStatus.ToString();
            return false;
        }
        error = string.Empty;
        return true;
    }

    void OnCrewSelectClosed()
    {
        _currSlot = -1;
        ToggleSlotSelection(_currSlot);
        UpdateSelectedAction();
    }

    void OnCrewSelected(Crew crew)
    {
        if (crew == null)
        {
            OnRemoveClick(_currSlot);
            return;
        }

        // If targeted crew is in a passive location, remove from that location first
        var previousIndex = -1;
        // A crew member moved from another station is taken out of the old slot first so it never
        // sits in two slots. previousIndex is kept so a failure can put it back.
        if (crew.PassiveStatus == CrewPassiveStatus.InBattleStation)
        {
            previousIndex = crew.passiveLocation.index;
            _roster.RemoveCrew(crew, previousIndex);

            // Update now to make it feel responsive, even though the server hasn't acked yet
            actionSlots[_currSlot].Set(crew.action, _ship);
            crewPanel.UpdateCardDecoration();
        }

        var slotIndex = _currSlot;
        // Captured before AddCrew replaces the occupant, so a failed request can restore it.
        var displacedCrew = _roster.GetCrew(slotIndex);

        // Update now to make it feel responsive, even though the server hasn't acked yet
        _roster.AddCrew(crew, slotIndex);

        // On failure the rollback removes the new crew, re-adds any displaced occupant, and
        // returns a moved crew member to its old slot, in that order, before showing the error.
        BattleStationsMessages.AddCrew(crew.id, slotIndex,
            response =>
            {
                crewPanel.UpdateCardDecoration();
            },
            response =>
            {
                // Revert optimistic update
                _roster.RemoveCrew(crew, slotIndex);
                if (displacedCrew != null)
                {
                    _roster.AddCrew(displacedCrew, slotIndex);
                }
                if (previousIndex >= 0)
                {
                    _roster.AddCrew(crew, previousIndex);
                }
                ErrorPanel.DoStandardError(response);
            });
    }



    void OnRemoveClick(int index)
    {
        // Expects an occupied slot, since the crew's id is sent to the server. A failed request
        // re-adds that crew to the same index.
        var crewInSlot = _roster.GetCrew(index);
        // Update now to make it feel responsive, even though the server hasn't acked yet
        _roster.RemoveCrew(crewInSlot, index);

        BattleStationsMessages.RemoveCrew(crewInSlot.id,
            response =>
            {
                crewPanel.UpdateCardDecoration();
            },
            response =>
            {
                // Revert optimistic update
                _roster.AddCrew(crewInSlot, index);
                ErrorPanel.DoStandardError(response);
            });
    }
}
