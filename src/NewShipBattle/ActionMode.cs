namespace NewShipBattle
{
    /// <summary>
    /// The phase of a battle action: ready to use, running, or cooling down.
    /// </summary>
    public enum ActionMode
    {
        Ready,
        Active,
        CoolingDown
    }
}
