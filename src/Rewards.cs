/*
 * Groups the xp and loot granted by one result, with helpers to look up one crew's xp and to tell
 * whether anything was granted. EphemeralResponse wraps a Rewards object for responses, and
 * EphemeralQuestResponse adds level-up rewards and mastery progress.
 */
using System.Collections.Generic;
using UnityEngine;
using static JsonSerializable;

/*
 * The rewards that a player, crew, and inventory
 * receive for completing succh and such.
 */
public class Rewards : ISerializable {
    public int          character_xp;
    public List<CrewXPReward> crew_xp;
    public List<Reward> loot;

    public string       text;

    public void Serialize(IStreamSerializer s) {
        s.Serialize("character_xp", ref character_xp);
        s.SerializeList("crew_xp", ref crew_xp);
        s.SerializeList("loot", ref loot);
        s.Serialize("text", ref text);
    }

    /// <summary>
    /// A linear scan that returns the xp of the first matching entry; a null list or no match gives
    /// 0. For crew_xp [{7, 40}, {9, 15}], crew 9 gets 15.
    /// </summary>
    public int XpForCrew(int crewId) {
        if (crew_xp != null) {
            for (int i = 0; i < crew_xp.Count; ++i) {
                if (crew_xp[i].crew_id == crewId) {
                    return crew_xp[i].xp;
                }
            }
        }
        return 0;
    }

    public bool Empty() {
        // text is ignored, so a reward with only text counts as empty.
        return (character_xp == 0) && (crew_xp == null || crew_xp.Count == 0) && (loot == null || loot.Count == 0);
    }

    public class CrewXPReward : ISerializable {
        public int crew_id;
        public int xp;
        public void Serialize(IStreamSerializer s) {
            s.Serialize("crew_id", ref crew_id);
            s.Serialize("xp", ref xp);
        }
    }

    /*
     * Our generic response type with rewards, intended to make it easier to present rewards.
     */
    public class EphemeralResponse : ISerializable {
        public Rewards rewards;

        public virtual void Serialize(IStreamSerializer s)
        {
            s.Serialize("rewards", ref rewards);
        }

        public virtual bool HasRewards() {
            return rewards != null && !rewards.Empty();
        }
    }

    /*
     * A quest response, with an optional set of rewards.
     */
    public class EphemeralQuestResponse : EphemeralResponse {
        public Rewards levelUpRewards;

        public Quest.MasteryProgress masteryProgress = new Quest.MasteryProgress();

        public override void Serialize(IStreamSerializer s) {
            base.Serialize(s);
            s.Serialize("level_rewards", ref levelUpRewards);
            // masteryProgress reads its progress and mastery_unlocked keys from this same object
            // rather than a nested one. It is created at construction, so it is not null here
            // unless it has been replaced.
            masteryProgress.Serialize(s);
        }

        /// <summary>
        /// True when either the main rewards or the level-up rewards hold anything.
        /// </summary>
        public override bool HasRewards() {
            if (base.HasRewards()) {
                return true;
            }
            return levelUpRewards != null && !levelUpRewards.Empty();
        }
    }
}
