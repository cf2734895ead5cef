/*
 * Virtual-list row for a feature unlocked by character level. Assigning a different feature
 * through Set or the property redraws the row through UpdateUI. UpdateUI compares the account's
 * character level with the feature's unlock level. Unlocked rows show the icon and the granted
 * animation, while locked rows show the lock icon and prefix the title with the required level.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LevelRewardItem : MonoBehaviour, VirtualList.IViewFor<ConfigFromServer.FeaturesUnlockConfig.GameFeature> {
	public WebSprite rewardImage;
	public TextMeshProUGUI rewardTitle;
	public TextMeshProUGUI rewardDescription;
	public SpriteAnimation rewardGrantedAnim;
	public Image lockIcon;

	private ConfigFromServer.FeaturesUnlockConfig.GameFeature _gameFeature;

	public ConfigFromServer.FeaturesUnlockConfig.GameFeature gameFeature {
		get {
			return _gameFeature;
		}
		set {
			// Assigning the same feature again skips the redraw, so a level-up alone does not
			// refresh the row until UpdateUI is called directly.
			if(_gameFeature != value) {
				_gameFeature = value;
				UpdateUI();
			}
		}
	}
	public void Set(ConfigFromServer.FeaturesUnlockConfig.GameFeature feature) {
		gameFeature = feature;
	}

	void Start () {
		if(lockIcon != null && _gameFeature == null) {
			lockIcon.gameObject.SetActive(false);
		}
	}

	public void UpdateUI() {
		if(_gameFeature != null) {

			string name = LanguageManager.instance.GetValue(_gameFeature.name);
			string desc = LanguageManager.instance.GetValue(_gameFeature.unlockText);
			if(desc != null && rewardDescription != null) {
				rewardDescription.text = desc;
			}

			bool unlocked = Account.Instance.character.level >= _gameFeature.characterUnlockLevel;

			if(unlocked) {
				if(name != null && rewardTitle != null) {
					rewardTitle.text = name;
				}
			} else {
				if(name != null && rewardTitle != null) {
					// For example, a feature that needs level 10 and is named Shuttles shows the
					// title "10 : Shuttles".
					rewardTitle.text = _gameFeature.characterUnlockLevel.ToString() + " : " + name;
				}
			}

			if(rewardImage != null) {
				rewardImage.ImageRef = unlocked ? _gameFeature.icon : null;
			}

			if(rewardGrantedAnim != null) {
				rewardGrantedAnim.gameObject.SetActive(unlocked);
			}

			if(lockIcon != null) {
				lockIcon.gameObject.SetActive(!unlocked);
			}
		}
	}
}
