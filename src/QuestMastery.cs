using static JsonSerializable;
using UnityEngine;
using UnityEngine.UI;
using TelveVia;

/*
 * Networking representation of one mastery level of a quest.
 */
public class QuestMastery : ISerializable {
    public int id;                // Unique ID of the mastery level
    public int energy_cost;
    public bool locked;           // Whether this mastery level is locked
    public Reward[] rewards;      // Rewards of this mastery level
    public Timeline.Completion progress;

    public virtual void Serialize(IStreamSerializer s) {
        s.Serialize("id", ref id);
        s.Serialize("energy_cost", ref energy_cost);
        s.Serialize("locked", ref locked);
        s.SerializeArray("rewards", ref rewards);
        s.Serialize("progress", ref progress);
    }
}
