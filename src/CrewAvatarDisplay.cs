/*
 * Crew portrait tile. Assigning crewAvatar refreshes the portrait, short name and rarity, and each
 * part is updated only if its reference is set. A null avatar clears only the portrait. Available
 * and Unavailable switch between a white and a grey tint and turn the button on or off.
 */
using UnityEngine;
using TMPro;

public class CrewAvatarDisplay : MonoBehaviour {

  public TextMeshProUGUI crewName;
  public WebSprite portrait;
  public UnityEngine.UI.Image colorBar;
  public CanvasGroup[] rankBorders;
  public RarityDisplay rarityDisplay;
  public UnityEngine.UI.Image[] tintableObjects;
  public UnityEngine.UI.Button button;

  private CrewAvatar _crewAvatar;
  public CrewAvatar crewAvatar {
    get {
      return _crewAvatar;
    }
    set {
      _crewAvatar = value;
      UpdateUI();
    }
  }


  public void Unavailable() {
    if (portrait) {
      portrait.ImageCom.color = Color.grey;
    }
    if (button) {
      button.interactable = false;
    }
  }

  public void Available() {
    if (portrait) {
      portrait.ImageCom.color = Color.white;
    }
    if (button) {
      button.interactable = true;
    }
  }

  public void UpdateUI() {
    if (crewAvatar == null) {
      if (portrait != null) {
        portrait.ImageRef = null;
      }
      return;
    }

    // An avatar without an icon leaves the previous image showing.
    if (portrait != null)
      if (crewAvatar.icon != null) {
        portrait.ImageRef = crewAvatar.icon;
      }

    if (crewName != null) {
      crewName.text = crewAvatar.shortName;
    }

    if (rarityDisplay != null) {
      // The maximum rarity is passed for both arguments, so the display shows full rarity.
      rarityDisplay.SetRarity(crewAvatar.maxRarity, crewAvatar.maxRarity);
    }
  }
}
