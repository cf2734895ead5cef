using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A seat on a shuttle: pressing it picks a crew member who meets the seat's needs; the shuttle's
/// odds add up each seat's skill value for its crew member.
/// </summary>
public class ShuttleCrewSlot : MonoBehaviour
{
    public Button btn;
    public CrewCard crewCard;
    public SelectCrewPanel selectCrewPanel;

    public event System.Action<Crew> OnCrewChanged;

    private Shuttle.Slot _slot;

    private void Start()
    {
        btn.onClick.AddListener(OnSlotClick);
    }

    public void Set(Shuttle.Slot slot)
    {
        _slot = slot;
        crewCard.crew = null;
        selectCrewPanel.Entered = false;
    }

    public void SetCrew(Crew crew)
    {
        crewCard.crew = crew;
        selectCrewPanel.Entered = false;
        if (OnCrewChanged != null)
        {
            OnCrewChanged(crew);
        }
    }

    public bool HasValidCrewForSendingShuttle()
    {
        string error;
        return crewCard.crew != null && _slot.ValidateCrew(crewCard.crew, out error);
    }

    public float SkillValue()
    {
        return _slot.SkillValue(crewCard.crew);
    }

    private void OnSlotClick()
    {
        SelectCrewPanel.Build(selectCrewPanel)
            .CurrentCrew(crewCard.crew)
            .CrewValidator(_slot.ValidateCrew)
            .UseDeselect()
            .OnSelected(SetCrew)
            .Show();
    }
}
