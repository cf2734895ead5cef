using System;
using System.Collections.Generic;
using static JsonSerializable;

[Serializable]
public class Mission : NetMsg.RootObject, ISerializable {
    public bool valid;

    public int id;
    public string symbol;

    public enum State {
        Unstarted,
        Started,
        Completed,
        Unknown,
    };

    public State state = State.Unstarted;
    public int episode;
    public string episode_title;
    public ImageRef episode_portrait;
    public bool exclude_from_timeline;
    public string description;
    public UnityEngine.Vector2 marker;
    public ImageRef marker_icon;
    public int stars_earned;
    public int total_stars;
    public int characterXpReward;

    public List<Reward> lootRewards;
    public int dispute_id;

    public List<Timeline.ReplayableQuest> quests;
    public Quest current_quest;

    public event Action Changed;

    public void Serialize(IStreamSerializer s) {
        valid = true;
        s.Serialize("id", ref id);
        s.Serialize("symbol", ref symbol);
        s.Serialize("episode", ref episode);
        s.Serialize("episode_title", ref episode_title);
        s.Serialize("episode_portrait", ref episode_portrait);
        s.Serialize("exclude_from_timeline", ref exclude_from_timeline);
        s.Serialize("description", ref description);
        s.Serialize("marker", ref marker);
        s.Serialize("marker_icon", ref marker_icon);
        s.Serialize("stars_earned", ref stars_earned);
        s.Serialize("total_stars", ref total_stars);

        State lastState = state;
        s.SerializeEnum("state", ref state);

        s.Serialize("character_xp_reward", ref characterXpReward);
        s.SerializeList("loot_rewards", ref lootRewards);

        s.Serialize("dispute_id", ref dispute_id);

        if (s.HasKey("quests") && (s.GetValue("quests") == null)) {
            quests = null;
        }

        if (s.SerializeList("quests", ref quests)) {
            if (quests != null) {
                for (int i = 0; i < quests.Count; i++) {
                    quests[i].SetMission(this);
                }
            }
        }

        if (s.SerializePolymorphic("current_quest", ref current_quest, Quest.QuestFactory)) {
            if (current_quest != null) {
                current_quest.mission = this;
            }
            FireAfterCurrentComplete();
            // if we receive an incremental update to the current quest, tell sector map UI to refresh if visible
            Character.DispatchQuestChangedEvent();
        }
        Character.DispatchMissionChangedEvent();

        if (lastState != state && state == State.Completed) {
            Account.Instance.character.DispatchMissionCompleted(this);
        }

        if (Changed != null) Changed();

        AfterLoad();
    }

    public override string GetObjectTypeName() {
        return "mission";
    }

    public override void AfterDelete() {
        var oldState = state;
        base.AfterDelete();
        state = State.Completed;
        if (current_quest != null) {
            current_quest.AfterDelete();
            current_quest = null;
        }
        FireAfterCurrentComplete();
        if (oldState != State.Completed) {
            Account.Instance.character.DispatchMissionCompleted(this);
        }
    }

    // the actual quest is walkon.quest.patch object that comes thru after delete with this data
    private void FireAfterCurrentComplete() {
        if (callCallbacktAfterCurrentQuestComplete) {
            callCallbacktAfterCurrentQuestComplete = false;
            Action action = afterCurrentQuestCompleteCallback;
            afterCurrentQuestCompleteCallback = null;
            NetMsg.AfterDeserialize((r) => { action(); });
        }
    }

    public bool IsActive() {
        return state == State.Started;
    }

    public Dispute GetDispute() {
        if (dispute_id != 0) {
            var disputes = Account.Instance.character.disputes;
            for (int i = 0; i < disputes.Count; ++i) {
                var dispute = disputes[i];
                if (dispute.id == dispute_id) {
                    return dispute;
                }
            }
        }
        return null;
    }

    /*---------------------
     * Mission progression
     *--------------------*/

    /// <summary>
    /// Clicking or tapping anywhere on the mission line item.
    /// </summary>
    /// <param name="after">The quest for which the line item appears after (and it's the current active quest--related to 
    /// ZSC-1480 when first quest is not active and client must movement to second quest)</param>
    public void Continue(Quest after) {
        if (current_quest == after) {
            CallAfterQuestComplete(() => Continue(after));
            return;
        }
        
        if (current_quest != null) {
            if (current_quest.CanOpenUI()) {
                if (current_quest.isReplayableType()) {
                    // If current quest is SectorMapQuest type, show it on the galaxy
                    ShowSectorMapUI();
                }
                else {
                    // Otherwise, move to the server-defined location and run it.
                    if (current_quest.AllowOpenAnywhere() || Account.Instance.character.location.place.CompareTo(current_quest.placeSymbol) == 0) {
                        current_quest.Resume(null);
                    } else {
                        current_quest.TravelAndResumeNoConfirm();
                    }
                }
            }
        }
        else {
            ShowSectorMapUI();
        }
    }

    void ShowSectorMapUI() {
        Dispute dispute = GetDispute();
        var showWholeGalaxy = (dispute == null && state == State.Completed);
        if (showWholeGalaxy) {
            SectorMapPanel.Open().ToPoint(ConfigFromServer.Instance.default_galaxy_map_position).ToZoom(ConfigFromServer.Instance.default_galaxy_map_zoom).Show();
        } else if (dispute != null) {
            SectorMapPanel.Open().ToPoint(dispute.marker).Show();
        } else {
            SectorMapPanel.Open().ToPoint(marker).Show();
        }
    }

    void DispatchEvent(Action action) {
        if (action != null) action();
    }

    bool callCallbacktAfterCurrentQuestComplete;
    Action afterCurrentQuestCompleteCallback;
    void CallAfterQuestComplete(Action action) {
        callCallbacktAfterCurrentQuestComplete = true;
        afterCurrentQuestCompleteCallback = action;
    }

    /// <summary>
    /// Given a currently completed quest, get the exact completion.
    /// </summary>
    /// <param name="completed">Holder for how many completed quests exist.</param>
    /// <param name="total">Holde for how many quests exist total.</param>
    public void GetCompletion(ref int completed, ref int total) {
        // counts completed quests (not % of progress) and the total number of quests
        if (quests == null) return;

        for(int i = 0; i < quests.Count; i++) {
            Timeline.ReplayableQuest rq = quests[i];
            if (rq.isReplayableType()) {
                total++;
                if (rq.Progress.progress > 0) {
                    completed++;
                }
            }
        }
    }

    public void GetStarsForMastery(Quest.MasteryLevel mastery, ref int awarded, ref int total) {
        const int minStarsPerQuest = 3;
        if (quests == null) return;
        for (int i = 0; i < quests.Count; i++) {
            Timeline.ReplayableQuest q = quests[i];
            if (q.isReplayableType()) {

                var maxStars = minStarsPerQuest;
                total += maxStars;
                awarded += q.Stars(mastery, minStarsPerQuest);
            }
        }
    }

    /// <summary>
    /// Takes the quest Id and returns whether the quest is complete.
    /// </summary>
    /// <param name="questId">The quest Id we are asking for.</param>
    /// <returns>1 if the quest is complete, 0 if not, -1 if the quest is not in this mission.</returns>
    public int QuestCompleted(int questId) {
        if (quests == null) return -1;
        for (int i = 0; i < quests.Count; i++) {
            Timeline.ReplayableQuest q = quests[i];
            if (q.id == questId) {
                return q.Progress.progress > 0 ? 1 : 0;
            }
        }
        return -1;
    }
    /// <summary>
    /// How far in the mission the Player is.  Returns a number between 0 and 100
    /// </summary>
    public float PercentComplete() {
        // zsc-1442 if there's no quests, return 0, would be a div by zero 
        if (quests == null || quests.Count == 0) return 0;
        int total = 0;
        int completed = 0;
        for (int i = 0; i < quests.Count; i++) {
            if (quests[i].isReplayableType()) {
                if (quests[i].PercentComplete > 0) {
                    completed++;
                }
                total++;
            }
        }
        if (total == 0) return 0;
        return 100 * completed / total;
    }
}
