/*
 * A single crew slot on the selection panel. Clicking opens the shared crew picker, sorted highest
 * first by max rarity, then rarity, then level. The picker's choice and the unequip button both go
 * through SetCrew, which updates the card and groups and then raises OnCrewChanged for the owning
 * panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConflictCrewSlot : MonoBehaviour {
  public Button btn;
  public CrewCard crewCard;
  public Button unequipBtn;
  public CanvasGroup unequipGroup;
  public CanvasGroup addCrewGroup;
  public TextMeshProUGUI minLevelText;
  public SelectCrewPanel selectCrewPanel;

  public Image slotImage;

  public delegate void CrewHandler(Crew crew);
  public CrewHandler OnCrewChanged;

  Conflict.ConflictQuest _quest;

  void Start() {
    btn.onClick.AddListener(OnSlotClick);
    unequipBtn.onClick.AddListener(OnUnequipClick);
  }

  public void Init(Conflict.ConflictQuest quest, Crew crew) {
    _quest = quest;
    SetCrew(crew);
  }

  /// <summary>
  /// Raises OnCrewChanged on every call, including Init and repeated or null values, so the
  /// listener sees each change; null also restores the highlight color.
  /// </summary>
  public void SetCrew(Crew crew) {
    if (addCrewGroup != null) addCrewGroup.alpha = (crew == null) ? 1.0f : 0f;
    if (crewCard != null) {
      crewCard.crew = crew;
      if (_quest != null && _quest.traits_used != null) {
        crewCard.HighlightTraits(_quest.traits_used);
      }
    }
    if (unequipGroup != null) unequipGroup.SetVisible(crew != null);

    if (OnCrewChanged != null) OnCrewChanged(crew);

    selectCrewPanel.Entered = false;
    // ensure crew request icon is displayed if trying to remove a crew
    if (crew == null) {
      slotImage.color = UIConfig.UIColor.BlueHighlight;
    }
  }

  public void OnSlotClick() {
    SelectCrewPanel.Build(selectCrewPanel).
      CurrentCrew(crewCard.crew).
      OnSelected(SetCrew).
      ShowActiveStatus(true).
      CrewSorter(delegate (Crew c1, Crew c2) {
        var b = c2.maxRarity.CompareTo(c1.maxRarity);
        if (b != 0) return b;
        b = c2.rarity.CompareTo(c1.rarity);
        if (b != 0) return b;
        return c2.level.CompareTo(c1.level);
      })
      .Show();
  }

  public void OnUnequipClick() {
    SetCrew(null);
    slotImage.color = UIConfig.UIColor.BlueHighlight;
  }
}
