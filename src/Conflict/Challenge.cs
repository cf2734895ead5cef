/*
 * Models one node of a conflict grid, the record of one attempt's outcome, stat bonuses and unlock
 * requirements, all read and written through the same IStreamSerializer pass. After a
 * ConflictProgress loads, each Challenge's ConnectLinks turns its stored child ids into object
 * links in both directions and gives the node its container. Each Lock holds a link back to its
 * Challenge, set on load, so it can reach that container to look up results and nodes by id. The
 * Challenge lock queries walk the locks in list order and return the first non-null description.
 * CalculateRelativeDifficulty compares a crew's skill band against the container's modified
 * difficulty.
 */
using System.Collections;
using System.Collections.Generic;
using static JsonSerializable;

namespace Conflict
{
   public class Challenge : ISerializable
    {
        /// <summary>
        /// Holds all critical reward elements and members surrounding critical info
        /// </summary>
        public sealed class CriticalReward : ISerializable
        {
            public bool claimed;
            public List<Reward> standardLoot;
            public List<Reward> reward;
            /// <summary>
            /// Exposed through Challenge.CriticalThreshold, which reads 0 when a challenge has no
            /// critical block.
            /// </summary>
            public int threshold;

            public void Serialize(IStreamSerializer s)
            {
                s.Serialize("claimed", ref claimed);
                s.SerializeList("standard_loot", ref standardLoot);
                s.SerializeList("reward", ref reward);
                s.Serialize("threshold", ref threshold);
            }
        }

        public Challenge()
        {
        }

        /// <summary>
        /// grid_x and grid_y place the node on the conflict grid; ConflictProgress sizes the grid
        /// as one more than the largest value of each.
        /// </summary>
        public int id, grid_x, grid_y;
        public Skill skill;
        public int difficulty;
        public string name;
        public ImageRef image;
        /// <summary>
        /// Ids of child nodes as stored in the data; they only become Challenge objects in
        /// childChallenges once ConnectLinks runs.
        /// </summary>
        public List<int> children = new List<int>();
        public List<Lock> locks = new List<Lock>();

        /// <summary>
        /// Stays null unless the data carries a critical entry; HasRewards and CriticalThreshold
        /// both test it.
        /// </summary>
        public CriticalReward critical = null;
        public int CriticalThreshold { get { return critical != null ? critical.threshold : 0; } }

        /// <summary>
        /// Not serialized; ConnectLinks sets it. The lock descriptions and
        /// CalculateRelativeDifficulty read it, so links must be connected first.
        /// </summary>
        public ChallengeContainer container;

        /// <summary>
        /// Neither list is serialized. ConnectLinks clears childChallenges and rebuilds it, while
        /// parentChallenges is filled by each parent's ConnectLinks call and is not cleared here.
        /// </summary>
        public List<Challenge> parentChallenges = new List<Challenge>();
        public List<Challenge> childChallenges = new List<Challenge>();

        public void Serialize(IStreamSerializer s)
        {
            s.Serialize("id", ref id);
            s.Serialize("grid_x", ref grid_x);
            s.Serialize("grid_y", ref grid_y);
            s.SerializeEnum("skill", ref skill);
            s.Serialize("difficulty", ref difficulty);
            s.Serialize("name", ref name);
            s.Serialize("image", ref image);
            s.Serialize("critical", ref critical);
            s.SerializeList("children", ref children);
            s.SerializeList("locks", ref locks);
            // The link is set only on load, after the lock list itself has been read, because
            // GetFailureLockDescription and GetLockDescription reach the container through
            // lock.challenge.
            if (s.isLoading)
            {
                // back reference
                for (int i = 0; i < locks.Count; ++i)
                {
                    locks[i].challenge = this;
                }
            }
        }

        /// <summary>
        /// Must run after every challenge in the container is loaded, since each child id is
        /// resolved by lookup. An id with no match yields null, and the parentChallenges.Add that
        /// follows then throws. Example: children [4, 9] fills childChallenges with nodes 4 and 9,
        /// and both nodes gain this one as a parent.
        /// </summary>
        public void ConnectLinks(ChallengeContainer parent)
        {
            container = parent;

            childChallenges.Clear();
            for (int i = 0; i < children.Count; ++i)
            {
                Challenge child = parent.FindChallengeById(children[i]);
                childChallenges.Add(child);
                child.parentChallenges.Add(this);
            }
        }

        /// <summary>
        /// Searches only the linked childChallenges, so it finds nothing before ConnectLinks has
        /// run; returns the first match or null.
        /// </summary>
        public Challenge FindChild(int id)
        {
            for (int i = 0; i < childChallenges.Count; ++i)
            {
                if (childChallenges[i].id == id)
                {
                    return childChallenges[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the member with the highest value in this challenge's skill. The array must hold
        /// at least one entry, since crew[0] is read unguarded. Ties keep the earlier member
        /// because only a strictly greater value replaces the pick, so values 5, 7, 7 pick the
        /// second entry.
        /// </summary>
        public Crew PickCrew(Crew[] crew)
        {
            Crew solo = crew[0];
            for (int i = 1; i < crew.Length; ++i)
            {
                Crew other = crew[i];
                if (other.GetSkillValue(skill) > solo.GetSkillValue(skill))
                {
                    solo = other;
                }
            }
            return solo;
        }

        /// <summary>
        /// Like the other lock queries below, asks each lock in list order and returns the first
        /// non-null description, or null when no lock applies or the list is empty.
        /// </summary>
        public string GetTraitLockDescription(Crew crew)
        {
            for (int i = 0; i < locks.Count; ++i)
            {
                string description = locks[i].GetTraitLockDescription(crew);
                if (description != null)
                {
                    return description;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first faction that resolves, whether or not that lock's reputation
        /// requirement is met.
        /// </summary>
        public Faction GetFactionLock()
        {
            for (int i = 0; i < locks.Count; ++i)
            {
                Faction faction = locks[i].Faction;
                if (faction != null)
                {
                    return faction;
                }
            }

            return null;
        }


        public string GetFactionLockDescription()
        {
            for (int i = 0; i < locks.Count; ++i)
            {
                string description = locks[i].GetFactionLockDescription();
                if (description != null)
                {
                    return description;
                }
            }
            return null;
        }



        /// <summary>
        /// Gives the name of a node that must still be won, taken from the first lock whose
        /// required node has no successful result.
        /// </summary>
        public string GetFailureLockDescription()
        {
            for (int i = 0; i < locks.Count; ++i)
            {
                string description = locks[i].GetFailureLockDescription();
                if (description != null)
                {
                    return description;
                }
            }

            return null;
        }

        /// <summary>
        /// Each lock here checks trait, then faction, then the required node, so the first lock
        /// that blocks in any way decides the text.
        /// </summary>
        public string GetLockDescription(Crew crew)
        {
            for (int i = 0; i < locks.Count; ++i)
            {
                string description = locks[i].GetLockDescription(crew);
                if (description != null)
                {
                    return description;
                }
            }
            return null;
        }

        

        /// <summary>
        /// True exactly when a critical block was loaded; the reward lists inside it may still be
        /// empty.
        /// </summary>
        public bool HasRewards()
        {
            return critical != null;
        }




        /// <summary>
        /// Given the available difficulty margins (calculated through the critical system)
        /// Calculate the relative difficulty of the challenge based on which margins the challenge falls into.
        /// </summary>
        /// <param name="crew">The crew to calculate the relative difficulty of</param>
        public RelativeDifficulty CalculateRelativeDifficulty(Crew crew)
        {
            // Multiplier for an untrained skill; stays 1 when the crew has this challenge's skill.
            float unlockedCoefficient = 1;

            SkillValue skill = crew.GetSkill(this.skill);
            if (skill == null)
            {
                // Without the needed skill, the crew's lowest skill stands in, scaled by the
                // server-configured untrained coefficient.
                skill = crew.GetLowestSkill();
                unlockedCoefficient = ConfigFromServer.Instance.conflict.untrained_skill_coefficient;
            }

            // The crew's possible outcome runs from core+range_min to core+range_max. Example:
            // core 100, range_min 20 and range_max 60 with coefficient 1 give a band of 120 to
            // 160.
            float lowestSum = (skill.core + skill.range_min) * unlockedCoefficient;
            float highestSum = (skill.core + skill.range_max) * unlockedCoefficient;

            // A tired crew has both bounds scaled by the same configured factor.
            if (crew.Tired)
            {
                lowestSum *= ConfigFromServer.Instance.conflict.tired_crew_coefficient;
                highestSum *= ConfigFromServer.Instance.conflict.tired_crew_coefficient;
            }

            // Uses the base difficulty plus any server modifier for this node, so container must
            // already be set by ConnectLinks.
            int difficulty = container.GetTotalDifficulty(this);

            // With the band 120 to 160, difficulty 110 gives Easy, 170 gives Hard and 130 gives
            // Moderate. A lower bound exactly equal to the difficulty still counts as Easy.
            if (lowestSum >= difficulty) // Easy: When the lowest sum of core + range standard deviation is above the threshold
                return RelativeDifficulty.Easy;
            else if (highestSum < difficulty) // Hard: When the highest sum of core + range standard deviation is below the threshold
                return RelativeDifficulty.Hard;
            else // Moderate
                return RelativeDifficulty.Moderate;
        }
    }

    /// <summary>
    /// Outcome of one challenge attempt. ConflictProgress sets parent on load, which links the
    /// result back to its conflict.
    /// </summary>
    public class ChallengeResult : ISerializable
    {
        public int id;
        /// <summary>
        /// Crew id. A value of 0 marks a result whose crew has not been picked yet, which
        /// ConflictProgress uses to find the current step.
        /// </summary>
        public int crew;
        public int competency;
        public int competency_bonus;
        public int min_competency_bonus;
        public int max_competency_bonus;
        public List<Bonus> bonuses_applied = new List<Bonus>();
        public Rewards rewards = new Rewards();
        public bool success;
        public bool criticalSuccess;
        public bool jackpotClaimed;
        public string text;
        public IList updates;
        /// <summary>
        /// Not serialized; GetChallenge and ModifiedDifficulty throw until ConflictProgress sets it
        /// on load.
        /// </summary>
        public ConflictProgress parent;

        public void Serialize(IStreamSerializer s)
        {
            s.Serialize("id", ref id);
            s.Serialize("crew", ref crew);
            s.Serialize("competency", ref competency);
            s.Serialize("competency_bonus", ref competency_bonus);
            s.Serialize("min_competency_bonus", ref min_competency_bonus);
            s.Serialize("max_competency_bonus", ref max_competency_bonus);
            s.SerializeList("bonuses_applied", ref bonuses_applied);
            s.Serialize("success", ref success);
            s.Serialize("critical_success", ref criticalSuccess);
            s.Serialize("jackpot_claimed", ref jackpotClaimed);
            s.Serialize("text", ref text);
            s.Serialize("rewards", ref rewards);
        }

        public Challenge GetChallenge()
        {
            return parent.FindChallengeById(id);
        }

        public Crew GetCrew()
        {
            // Looks the crew id up on the current account's character rather than in the
            // conflict's own crew array.
            return Account.Instance.character.FindCrew(crew);
        }

        /// <summary>
        /// Strips every applied bonus and the flat competency_bonus from the total. Example:
        /// competency 150, bonuses 10 and 5, and competency_bonus 20 give 115.
        /// </summary>
        public int BaseCompetency()
        {
            int value = competency;
            for (int i = 0; i < bonuses_applied.Count; ++i)
            {
                value -= bonuses_applied[i].value;
            }
            value -= competency_bonus;
            return value;
        }

        /// <summary>
        /// The challenge must exist in parent, since its difficulty is read with no null check.
        /// Modifiers are keyed by the id as a string. Example: for id 7, difficulty 100 with an
        /// entry "7": 15 gives 115; with no entry the base difficulty is returned.
        /// </summary>
        public int ModifiedDifficulty()
        {
            int difficulty = GetChallenge().difficulty;
            if (parent.difficulty_modifiers.ContainsKey(id.ToString()))
            {
                difficulty += parent.difficulty_modifiers[id.ToString()];
            }
            return difficulty;
        }
    }

    public class Bonus : ISerializable
    {
        public BonusType type;
        public string name;
        public int value;

        public virtual void Serialize(IStreamSerializer s)
        {
            s.SerializeEnum("type", ref type);
            s.Serialize("name", ref name);
            s.Serialize("value", ref value);
        }
    }

    /// <summary>
    /// One unlock requirement on a challenge: a trait the crew must have, a faction reputation
    /// floor, or success on another node. One lock can carry several of these, and the description
    /// methods report the first one that is unmet.
    /// </summary>
    public class Lock : ISerializable
    {
        public string trait;
        /// <summary>
        /// -1 means no faction requirement; the Faction property maps it to null.
        /// </summary>
        private int _faction = -1;
        public int reputation;
        public bool requires_success_on_node;
        public int success_on_node_id;  // public conflict-id of node

        public Challenge challenge; // back reference

        /// <summary>
        /// Resolved through the account's character on every read, not cached.
        /// </summary>
        public Faction Faction { get { return this._faction == -1 ? null : Account.Instance.character.FindFactionById(this._faction);  } }
        public virtual void Serialize(IStreamSerializer s)
        {
            s.Serialize("trait", ref trait);
            s.Serialize("faction", ref _faction);
            s.Serialize("reputation", ref reputation);
            // The requirement flag comes from the bool that this Serialize call returns, not from
            // a key of its own.
            requires_success_on_node = s.Serialize("success_on_node_id", ref success_on_node_id);
        }

        /// <summary>
        /// A null trait means no trait requirement. A null crew counts as lacking the trait, so the
        /// trait's display name is returned.
        /// </summary>
        public string GetTraitLockDescription(Crew crew)
        {
            if (trait != null)
            {
                if (crew == null || !crew.HasTrait(trait))
                {
                    return ConfigFromServer.Instance.NameForTrait(trait);
                }
            }
            return null;
        }

        public string GetFactionLockDescription()
        {
            Faction faction = Faction;
            // Blocks only while the faction's current reputation is below the required value;
            // equal reputation passes.
            if (faction != null && faction.reputation < reputation)
            {
                return faction.name;
            }
            return null;
        }

        public string GetFailureLockDescription()
        {
            if (requires_success_on_node)
            {
                // The node counts as passed only if a result exists for it and that result
                // succeeded. Otherwise the required node's name is returned, or null if that node
                // is absent.
                ChallengeResult result = challenge.container.FindResultById(success_on_node_id);
                if (result == null || !result.success)
                {
                    Challenge target = challenge.container.FindChallengeById(success_on_node_id);
                    if (target != null)
                    {
                        return target.name;
                    }
                }
            }

            return null;
        }


        public string GetLockDescription(Crew crew)
        {
            if (trait != null)
            {
                if (crew == null || !crew.HasTrait(trait))
                {
                    return ConfigFromServer.Instance.NameForTrait(trait);
                }
            }

            // The faction check follows the trait check, so a lock failing both reports the trait.
            string factionDescription = GetFactionLockDescription();
            if (factionDescription != null)
                return factionDescription;

            if (requires_success_on_node)
            {
                ChallengeResult result = challenge.container.FindResultById(success_on_node_id);
                if (result == null || !result.success)
                {
                    Challenge target = challenge.container.FindChallengeById(success_on_node_id);
                    if (target != null)
                    {
                        return target.name;
                    }
                }
            }
            return null;
        }
    }
}
