namespace NewShipBattle
{
    /// <summary>
    /// The stat an action's bonus raises (see CondensedStats.WithBonus).
    /// </summary>
    public enum CondensedStatType
    {
        Attack,
        Evasion,
        Accuracy
    }
}
