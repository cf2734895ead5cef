/*
 * Keeps one quest notifier on the HUD for each quest tied to the character's current place. It
 * adds notifiers for new quests, keeps existing ones matched by quest id, and destroys those whose
 * quests no longer apply. Changes to missions or freestanding quests only set a flag, and Update
 * rebuilds once while the object is active. A destination change removes stale notifiers at once
 * and waits for the sector map's one-shot destination-reached event before adding new ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HUDNotifier : MonoBehaviour {
    public RectTransform notificationRoot;
    public QuestNotifier questNotifierPrefab;
    public CanvasGroup group;

	/// <summary>
	/// Set by quest and mission change events and cleared in Update, so several changes in one
	/// frame cause one rebuild.
	/// </summary>
	bool needsUpdate;
    private List<QuestNotifier> _questNotifiers = new List<QuestNotifier>();
	
	void Start () {
        Account.Instance.character.DestinationChanged += OnDestinationChanged;
        Account.Instance.character.FreestandingQuestsChanged += UpdateNotifiers;
        Account.Instance.character.MissionsChanged += UpdateNotifiers;
    }

    void OnDestroy () {
        Account.Instance.character.DestinationChanged -= OnDestinationChanged;
        Account.Instance.character.FreestandingQuestsChanged -= UpdateNotifiers;
        Account.Instance.character.MissionsChanged -= UpdateNotifiers;
    }

    public void Init() {
        AddQuestNotifiers();
    }

    /// <summary>
    /// Subscribes to the sector map's arrival event. The handler unsubscribes itself after one
    /// call.
    /// </summary>
    private void OnDestinationChanged() {
        RemoveOldQuestNotifiers();
        if (SectorMapPanel.instance != null) {
            SectorMapPanel.instance.OnDestinationReached += OnDestinationReached;
        }
    }

    private void UpdateNotifiers() {
        needsUpdate = true;
    }

	void Update () {
        // Rebuilds are deferred while the object is inactive and run on the first active frame.
        if (needsUpdate && this.gameObject.activeInHierarchy) {
            needsUpdate = false;
            AddQuestNotifiers();
        }
    }

    private void OnDestinationReached() {
        AddQuestNotifiers();
        if (SectorMapPanel.instance != null) {
            SectorMapPanel.instance.OnDestinationReached -= OnDestinationReached;
        }
    }

    /// <summary>
    /// Removes stale notifiers first, then creates one for each current quest that has no matching
    /// notifier. Existing notifiers are kept as they are and not re-set.
    /// </summary>
    public void AddQuestNotifiers() {
        RemoveOldQuestNotifiers();

        List<Quest> quests = Account.Instance.character.GetQuestsForPOI(Account.Instance.character.location.place, true);
        for (int i = 0; i < quests.Count; i++) {
            QuestNotifier notifier = null;
            for (int j = 0; j < _questNotifiers.Count; j++) {
                if (_questNotifiers[j].GetQuest().id == quests[i].id) {
                    notifier = _questNotifiers[j];
                }
            }

            if (notifier == null) {
                // New notifiers are parented under the notification root and have their transform
                // reset.
                notifier = Instantiate(questNotifierPrefab);
                notifier.transform.SetParent(notificationRoot);
                notifier.transform.Reset();
                
                notifier.SetQuest(quests[i]);
                _questNotifiers.Add(notifier);
            }
        }
    }

    /// <summary>
    /// Clears the tracking list and destroys every child of the root, including any object not
    /// tracked in the list.
    /// </summary>
    public void WipeNotifers() {
        _questNotifiers.Clear();
        notificationRoot.ClearChildren();
    }

    /// <summary>
    /// Destroys each notifier whose quest id is not among the current place's quests.
    /// </summary>
    public void RemoveOldQuestNotifiers() {
        List<Quest> quests = Account.Instance.character.GetQuestsForPOI(Account.Instance.character.location.place, true);
        for (int i = 0; i < _questNotifiers.Count; i++) {
            bool keep = false;
            for (int j = 0; j < quests.Count; j++) {
                if (quests[j].id == _questNotifiers[i].GetQuest().id) {
                    keep = true;
                }
            }

            if (!keep) {
                Destroy(_questNotifiers[i].gameObject);
                _questNotifiers.RemoveAt(i);
                // Steps the index back after RemoveAt so the element that shifted into this slot
                // is also checked.
                i--;
            }
        }
    }
}
