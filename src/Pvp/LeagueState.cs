namespace Pvp {
    /// <summary>
    /// The state of a league season: running, or relegating its lowest ranks.
    /// </summary>
    public enum LeagueState {
        Active,
        Relegating
    }
}
