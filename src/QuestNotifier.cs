/*
 * Button that shows a quest's notifier image, or a default sprite when the quest has none.
 * Clicking travels to the stored quest and resumes it. A null SetQuest keeps the previous quest.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestNotifier : MonoBehaviour {
	public Button btn;
	public WebSprite characterImg;
	public Sprite defaultSprite;
	public UIPulse highlight;
	private Quest _quest;

	void Start() {
		btn.onClick.AddListener(OpenQuest);
	}

	public void SetQuest(Quest quest) {
		if(quest == null) {
			return;
		}

		_quest = quest;
		
		if(_quest.notifier_icon != null){
			characterImg.ImageRef = _quest.notifier_icon;
		} else {
			characterImg.ImageCom.sprite = defaultSprite;
			characterImg.ImageCom.overrideSprite = defaultSprite;
		}
	}

	void OpenQuest() {
		if(_quest == null) {
			Debug.LogError("Cannot open quest because the quest doesn't exist");
			return;
		}

		_quest.TravelAndResume(null);
	}

	public Quest GetQuest() {
		return _quest;
	}
}
