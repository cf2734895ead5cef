/*
 * Defines a ship battle as sent by the server, plus the stat conversions the battle uses. Battle
 * bundles a UnitSpec for each side with a BattleConfig, and MakeTest builds one locally with fixed
 * numbers. Stats exist in two forms. RawStats hold integer values, many in basis points where
 * 10000 is 100%. CondensedStats hold small indices into BattleConfig's condensedToRaw table, and
 * RawToCondensed and CondensedToRaw convert between the two. ComputeCritChance turns a crit rating
 * into a chance by linear interpolation along a piecewise curve.
 */
using UnityEngine;
using static JsonSerializable;

namespace NewShipBattle
{
    public sealed class Battle : ISerializable
    {
        public UnitSpec player;
        public UnitSpec enemy;
        public string opponentName;
        public ImageRef opponentIcon;
        public int timeLimit; // in seconds
        public ShipBattle.BattleType type;
        public int questId;
        public int contextId;

        public BattleConfig config;

        public ShipBattle.BackgroundBattle[] backgroundBattles;

        /// <summary>
        /// Don't need to serialize this, this is only used to track client state.
        /// </summary>
        public bool preloaded = false;

        public void Serialize(IStreamSerializer s)
        {
            s.Serialize("player", ref player);
            s.Serialize("enemy", ref enemy);
			s.SerializeEnum<ShipBattle.BattleType>("type", ref type);
            s.Serialize("quest_id", ref questId);
            s.Serialize("context_id", ref contextId);
            s.Serialize("opponent_name", ref opponentName);
            s.Serialize("opponent_icon", ref opponentIcon);
            s.Serialize("time_limit", ref timeLimit);
            s.Serialize("config", ref config);
            s.SerializeArray("background_battles", ref backgroundBattles);
        }

        /// <summary>
        /// Builds a battle of type ClientTest with a fixed player, enemy and config, without
        /// reading anything from a stream.
        /// </summary>
        public static Battle MakeTest()
        {
            var ret = new Battle();
            ret.opponentName = "FAKE dude";
            ret.timeLimit = 90;
            ret.type = ShipBattle.BattleType.ClientTest;

            // Crit values are scaled to basis points, so 0.2 becomes 2000 and 0.5 becomes 5000;
            // accuracy and evasion of 1000 stand for 10%.
            ret.player = new UnitSpec
            {
                maxShields = 3000,
                maxHull = 5000,

                stats = new RawStats
                {
                    attack = 150,
                    attacksPerSecond = 1,
                    critRate = (int)(0.2 * 10000), // int basis point
                    critDamage = (int)(0.5 * 10000), // int basis point
					accuracy = 1000, // int basis point
					evasion = 1000, // int basis point
                },

                bonuses = new RawStats
                {
                    attack = 10,
                },

                actions = new UnitAction[]
                {
                    new UnitAction
                    {
                        // bonusType and bonusAmount pair with CondensedStats.WithBonus, which adds
                        // the amount to the matching condensed stat; Mega Punch adds 3 attack
                        // where Punch adds 1.
                        name = "Punch",
                        cooldown = 4,
                        initialCooldown = 3,
                        duration = 5,
                        bonusType = CondensedStatType.Attack,
                        bonusAmount = 1,
                    },
                    new UnitAction
                    {
                        name = "Mega Punch",
                        cooldown = 4,
                        initialCooldown = 3,
                        duration = 5,
                        bonusType = CondensedStatType.Attack,
                        bonusAmount = 3,
                    },
                    new UnitAction
                    {
                        name = "AIM",
                        cooldown = 4,
                        initialCooldown = 3,
                        duration = 5,
                        bonusType = CondensedStatType.Accuracy,
                        bonusAmount = 3,
                    },
                    new UnitAction
                    {
                        name = "Dodge",
                        cooldown = 7,
                        initialCooldown = 3,
                        duration = 12,
                        bonusType = CondensedStatType.Evasion,
                        bonusAmount = 1,
                    },
                }
            };

            // The enemy gets a model and shield regeneration the player lacks, and 170 attack
            // against the player's 150 plus a bonus of 10.
            ret.enemy = new UnitSpec
            {
                model = "model_kdf_birdofprey",

                maxShields = 3000,
                maxHull = 5000,

                stats = new RawStats
                {
                    attack = 170,
                    attacksPerSecond = 1,
                    critRate = (int)(0.2 * 10000), // int basis point
                    critDamage = (int)(0.5 * 10000), // int basis point
					accuracy = 1000, // int basis point
					evasion = 1000, // int basis point
                    shieldRegen = 100
                }
            };
            // The crit curve holds two points, (0, 0) and (10000, 10000), so a crit rating maps
            // straight to the same chance in basis points.
            ret.config = new BattleConfig
            {
               condensedToRaw = new int[]
                {
                    0, 50, 100, 200, 300, 500, 800, 1300, 2100, 3000,
                    4000, 5000, 6000, 7000, 8000, 9000, 10000, 11000, 12000, 13000
                },
                critChanceCurve = new int[]
                {
                    0, 0, 10000, 10000
                },
                sigmoidSteepness = 2.5f,
                sigmoidMidpoint = 0.5f
            };
            return ret;
        }
    }

    public sealed class BattleConfig : ISerializable
    {
        /// <summary>
        /// RawToCondensed assumes these values rise with the index.
        /// </summary>
        public int[] condensedToRaw;
        public float sigmoidSteepness;
        public float sigmoidMidpoint;
        /// <summary>
        /// Flat list of (x, y) pairs: even indices are crit ratings, and odd indices hold the
        /// chance at that rating.
        /// </summary>
        public int[] critChanceCurve; // int basis point

        public void Serialize(IStreamSerializer s)
        {
            s.Serialize("sigmoid_midpoint", ref sigmoidMidpoint);
            s.Serialize("sigmoid_steepness", ref sigmoidSteepness);
            s.SerializeArray("condensed_to_raw", ref condensedToRaw);
            s.SerializeArray("crit_chance_curve", ref critChanceCurve);
        }

        public int CondensedToRaw(int condensed)
        {
            // Indexes the table directly, so condensed must lie in 0 to Length - 1.
            return condensedToRaw[condensed];
        }

        public int RawToCondensed(int raw)
        {
            // Scans from the top and returns the highest index whose value is at or below raw;
            // with the MakeTest table, raw 250 gives 3 (value 200) and raw 3000 gives 9.
            for (int cond = condensedToRaw.Length - 1; cond >= 0; --cond)
            {
                if (condensedToRaw[cond] <= raw) return cond;
            }

            // Reached only when no entry is at or below raw.
            return 0;
        }

        public int ComputeCritChance(int critRating)
        {
            int seg = 0;
            // Steps over the x values and stops at the first one greater than the rating; seg then
            // points at the right-hand point of the segment.
            for (; seg < critChanceCurve.Length; seg += 2)
            {
                if (critRating < critChanceCurve[seg]) break;
            }

            // A rating at or beyond the last x gets the last y; with the MakeTest curve, 12000
            // gives 10000.
            if (seg == critChanceCurve.Length)
            {
                return critChanceCurve[critChanceCurve.Length - 1];
            }

            // Needs a rating at or above the first x, so that a left-hand point exists two slots
            // back.
            int x0 = critChanceCurve[seg - 2];
            int y0 = critChanceCurve[seg - 1];
            int x1 = critChanceCurve[seg];
            int y1 = critChanceCurve[seg + 1];
            // input is taken as a basis point
            float f = (critRating - x0) / (float)(x1 - x0);
            // Interpolates within the segment: with the MakeTest curve, rating 2000 gives f = 0.2
            // and a chance of 2000.
            return (int)Mathf.Lerp(y0, y1, f);
        }
    }

    public sealed class UnitSpec : ISerializable
    {
        public string model;
        public int maxShields;
        public int maxHull;
        public int seed; // 0 means use system clock to seed RNG

        public RawStats stats;
        public RawStats bonuses;

        public UnitAction[] actions;

        public void Serialize(IStreamSerializer s)
        {
            s.Serialize("model", ref model);
            s.Serialize("max_shields", ref maxShields);
            s.Serialize("max_hull", ref maxHull);
            s.Serialize("seed", ref seed);

            s.SerializeInline("stats", ref stats);
            s.SerializeInline("bonuses", ref bonuses);

            s.SerializeArray("actions", ref actions);
        }
    }

    public struct CondensedStats
    {
        public int attack;
        public int evasion;
        public int accuracy;

        public CondensedStats WithBonus(CondensedStatType type, int amount)
        {
            // Works on a copy of this struct, so the caller's value is unchanged; a type outside
            // the three cases returns the copy as is.
            var ret = this;
            switch (type)
            {
                case CondensedStatType.Attack: ret.attack += amount; break;
                case CondensedStatType.Evasion: ret.evasion += amount; break;
                case CondensedStatType.Accuracy: ret.accuracy += amount; break;
            }
            return ret;
        }

        public void Merge(CondensedStats other)
        {
            // Keeps the higher value of each stat in place, so merging attack 2 into attack 5
            // leaves 5.
            attack = Mathf.Max(attack, other.attack);
            evasion = Mathf.Max(evasion, other.evasion);
            accuracy = Mathf.Max(accuracy, other.accuracy);
        }

        public RawStats ToRaw(BattleConfig config)
        {
            // Only attack, evasion and accuracy are converted; the other raw fields stay zero.
            return new RawStats
            {
                attack = config.CondensedToRaw(attack),
                evasion = config.CondensedToRaw(evasion),
                accuracy = config.CondensedToRaw(accuracy),
            };
        }
    }

    public struct RawStats : ISerializable
    {
        public int attack;
        public float attacksPerSecond;
        public int shieldRegen;
        public int critRate;
        public int critDamage;
        public int accuracy;
        public int evasion;

        public void Serialize(IStreamSerializer s)
        {
            // critRate and critDamage travel under the keys crit_chance and crit_bonus.
            s.Serialize("attack", ref attack);
            s.Serialize("attacks_per_second", ref attacksPerSecond);
            s.Serialize("shield_regen", ref shieldRegen);
            s.Serialize("crit_chance", ref critRate);
            s.Serialize("crit_bonus", ref critDamage);
            s.Serialize("accuracy", ref accuracy);
            s.Serialize("evasion", ref evasion);
        }

        public CondensedStats ToCondensed(BattleConfig config)
        {
            // Converts only the three condensable stats; with the MakeTest table, attack 150
            // becomes 2 because 100 ≤ 150 < 200.
            return new CondensedStats
            {
                attack = config.RawToCondensed(attack),
                evasion = config.RawToCondensed(evasion),
                accuracy = config.RawToCondensed(accuracy),
            };
        }

        /// <summary>
        /// Adds field by field, so stats plus bonuses gives the combined totals, and the minus
        /// operator below takes them apart again.
        /// </summary>
        public static RawStats operator+(RawStats a, RawStats b)
        {
            return new RawStats
            {
                attack = a.attack + b.attack,
                attacksPerSecond = a.attacksPerSecond + b.attacksPerSecond,
                shieldRegen = a.shieldRegen + b.shieldRegen,
                critRate = a.critRate + b.critRate,
                critDamage = a.critDamage + b.critDamage,
                accuracy = a.accuracy + b.accuracy,
                evasion = a.evasion + b.evasion,
            };
        }

        public static RawStats operator-(RawStats a, RawStats b)
        {
            return new RawStats
            {
                attack = a.attack - b.attack,
                attacksPerSecond = a.attacksPerSecond - b.attacksPerSecond,
                shieldRegen = a.shieldRegen - b.shieldRegen,
                critRate = a.critRate - b.critRate,
                critDamage = a.critDamage - b.critDamage,
                accuracy = a.accuracy - b.accuracy,
                evasion = a.evasion - b.evasion,
            };
        }
    }

    public sealed class UnitAction : ISerializable
    {
        public string name;
        public string symbol;
        public float cooldown;
        public float initialCooldown;
        public float duration;
        public CondensedStatType bonusType;
        public int bonusAmount;
        public ImageRef icon;
        public int crewId;

        /// <summary>
        /// A crew id of zero or less marks an action not tied to a crew member.
        /// </summary>
        public bool isCrew { get { return crewId > 0; } }

        public void Serialize(IStreamSerializer s)
        {
            s.Serialize("name", ref name);
            s.Serialize("symbol", ref symbol);
            s.Serialize("cooldown", ref cooldown);
            s.Serialize("initial_cooldown", ref initialCooldown);
            s.Serialize("duration", ref duration);
            s.SerializeEnum("bonus_type", ref bonusType);
            s.Serialize("bonus_amount", ref bonusAmount);
            s.Serialize("icon", ref icon);
            s.Serialize("crew", ref crewId);
        }
    }
}
