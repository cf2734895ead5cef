using static JsonSerializable;

namespace Pvp {
    /*
     * Serializable type representing the outcome of a PvP match.
     */
    public sealed class Results : ISerializable {
        public bool won;
        public int baseScore;
        public int bonusScore;

        public void Serialize(IStreamSerializer s) {
            s.Serialize("won", ref won);
            s.Serialize("base_score", ref baseScore);
            s.Serialize("bonus_score", ref bonusScore);
        }
    }

    /*
     * A PvP opponent, built on ShipBattle.OpponentInfo with the
     * player's id, league and rank.
     */
    public sealed class Opponent : ShipBattle.OpponentInfo {
        public int id;            // Player's ID
        public string league;
        public int rank;

        public override void Serialize(IStreamSerializer s) {
            base.Serialize(s);
            s.Serialize("id", ref id);
            s.Serialize("league", ref league);
            s.Serialize("rank", ref rank);
        }
    }


  /*
     * Represents one player on a leaderboard listing.
     */
    public class LeaderboardEntry : ISerializable {
        public int id;        // player's ID
        public int rank;      // Player's rank
        public int level;     // Player's character level
        public string name;   // Player's name
        public ImageRef icon; // Player's icon
        public int wins;      // Player's wins
        public int score;     // Player's score

        public virtual void Serialize(IStreamSerializer s) {
            s.Serialize("id", ref id);
            s.Serialize("rank", ref rank);
            s.Serialize("level", ref level);
            s.Serialize("name", ref name);
            s.Serialize("icon", ref icon);
            s.Serialize("wins", ref wins);
            s.Serialize("score", ref score);
        }
    }

    /*
     * Interleague leaderboard entry, essentially just a regular entry
     * with league data as well.
     */
    public sealed class InterleagueLeaderboardEntry : LeaderboardEntry {
        public int leagueId;             // Id  of league that player belongs to
        public string leagueName;        // Name of league that player belongs to

        public override void Serialize(IStreamSerializer s) {
            base.Serialize(s);
            s.Serialize("league_id", ref leagueId);
            s.Serialize("league_name", ref leagueName);
        }
    }

    /*
     * Type defining a player's overall PvP rank.
     */
    public sealed class PlayerRank : ISerializable {
        public int rank;           // The player's rank

        public int leagueId;       // Id of the league that the player
                                   // currently resides in.

        public string leagueName;  // Name of the league that player currently
                                   // resides in.

        public int previousRank;   // The rank that the player had before the
                                   // last time this was serialized.

        public void Serialize(IStreamSerializer s) {
            previousRank = rank;
            s.Serialize("rank", ref rank);
            s.Serialize("league_id", ref leagueId);
            s.Serialize("league_name", ref leagueName);
        }

        public string Description() {
            return rank > 0
                ? string.Format("Rank #{0} ({1})", rank, leagueName)
                : "Unranked";
        }
    }

    /*
     * Convenience class defining an outline of a league.
     */
    public sealed class LeagueRef : ISerializable {
        public int id;           // Id of the league
        public string name;      // Name of the league
        public Reward[] rewards; // The rewards players can achieve from this league

        public void Serialize(IStreamSerializer s) {
            s.Serialize("id", ref id);
            s.Serialize("name", ref name);
            s.SerializeArray("rewards", ref rewards);
        }
    }


    /*
     * Interleague rankings.
     */
    public sealed class InterleagueRankings : ISerializable {
        public InterleagueLeaderboardEntry[] rankings;

        public void Serialize(IStreamSerializer s) {
            s.SerializeArray("rankings", ref rankings);
        }
    }


    /*
     * Object representing a complete leaderboard for a given player.
     */
    public sealed class LeagueLeaderboard : ISerializable {
        public int id;
        public string name;
        public LeagueState state;

        /*
         * Size of the league.
         */
        public int size;

        /*
         * All the rewards attained by the top contenders.
         */ 
        public Reward[] rewards;

        /*
         * The timestamp of the league's relegation.
         */
        public Timestamp relegatesIn;

        /*
         * Reference to previous league, if applicable.
         */
        public LeagueRef prevLeague;

        /*
         * Reference to next league, if applicable.
         */
        public LeagueRef nextLeague;

        /*
         * The player's own entry.
         */
        public LeaderboardEntry player;

        /*
         * The full list of players.
         */
        public LeaderboardEntry[] rankings;

        /*
         * Time of the last Serialize call.
         */
        private float _lastSerializeTime = 0;

        /*
         * Whether the player's current league is in relegation procedure.
         */
        public bool Relegating {
            get {
                return state == LeagueState.Relegating;
            }
        }

        public void Serialize(IStreamSerializer s) {
            s.Serialize("id", ref id);
            s.Serialize("name", ref name);
            s.Serialize("size", ref size);
            s.SerializeEnum("state", ref state);
            s.SerializeArray("rewards", ref rewards);
            s.Serialize("prev_league", ref prevLeague);
            s.Serialize("next_league", ref nextLeague);
            s.SerializeTimestamp("relegates_in", ref relegatesIn);
            s.Serialize("player", ref player);
            s.SerializeArray("rankings", ref rankings);

            _lastSerializeTime = UnityEngine.Time.realtimeSinceStartup;
        }

        public float SecondsSinceSerialize
        {
            get { return (UnityEngine.Time.realtimeSinceStartup - _lastSerializeTime); }
        }

        public bool ReasonablyStale
        {
            get { return SecondsSinceSerialize > 70; }
        }
    }
}
