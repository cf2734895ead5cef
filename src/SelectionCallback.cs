/// <summary>
/// Called with the archetype id of the item picked in the ItemSelectionPanel.
/// </summary>
public delegate void SelectionCallback(int archetypeId);
