/// <summary>
/// Reopens crew details with the equip panel restored from the saved equip context, and clears the
/// Entered flag on four sub-panels; cancelling does the same as resuming.
/// </summary>
public sealed class EquipConflictContext : ConflictContext
{
    private readonly EquipPanelContext _equipContext;

    public EquipConflictContext(EquipPanelContext equipContext)
    {
        _equipContext = equipContext;
    }
    
    public void Resume()
    {
        var panel = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
        CrewDetailsPanel.Open(_equipContext.crew);
        panel.equipItemPanel.Open(_equipContext);
        
        // Just to be safe.
        panel.craftingPanel.Entered        = false;
        panel.equipGetPanel.Entered        = false;
        panel.selectCrewPanel.Entered      = false;
        panel.applyExpTrainingsPanel.Entered = false;
    }

    public void OnCancel()
    {
        Resume();
    }   
}
