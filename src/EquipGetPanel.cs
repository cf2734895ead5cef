/*
 * Lists the ways to obtain one equipment archetype for a crew slot. Open stores the slot context
 * and the archetype, then Populate shows the featured item with the owned count, an admin-only
 * cheat row and one EquipQuestListItem per archetype source. All source rows share a single
 * EquipSourceContext, which can close the whole crew-details flow. Going back closes this panel
 * and refreshes the equip item list in CrewDetailsPanel, dimming it again if the panel was reached
 * from crafting.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipGetPanel : UIReactionRoot
{
    public Button btnBack;
    public RectTransform listRoot;
    public EquipQuestListItem questListItemPrefab;
    public EquipListItemPrefab equipListItem;
    public ItemDisplay featuredItem;

    private EquipPanelContext _context;
    private EquipmentArchetype _archetype;
    private bool _fromCrafting;

    public void Open(EquipPanelContext context, EquipmentArchetype archetype, bool fromCrafting = false)
    {
        _context = context;
        _archetype = archetype;
        _fromCrafting = fromCrafting;
        // Entered is set before Populate, so the panel counts as open while its rows are built.
        Entered = true;
        Populate();
    }

    private void Start()
    {
        btnBack.onClick.AddListener(OnBack);
    }

    private void OnBack()
    {
        Close();
        CrewDetailsPanel cdp = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
        if (_fromCrafting)
        {
            // When the panel came from crafting, the item panel is dimmed and disabled again
            // before its list is rebuilt.
            cdp.equipItemPanel.DimAndDisable(true);
        }
        cdp.equipItemPanel.PopulateEquipItems();
        gameObject.SetActive(false);
    }

    private void Close()
    {
        Entered = false;
        Cleanup();
    }

    public void Populate()
    {
        featuredItem.Set(_archetype, -1, UIConfig.UIColor.RedIncomplete);
        UpdateAvailable();
        // Old rows are cleared first, so calling Populate again does not stack duplicates.
        listRoot.ClearChildren();
        // The cheat row is added only for accounts with admin rights, and it sits above the source
        // rows.
        if (Account.Instance.HasAdmin())
        {
            EquipQuestListItem div = Instantiate(questListItemPrefab);
            div.transform.SetParent(listRoot, false);
            div.questNameTxt.text = "Cheat It To Me";
            div.questDescriptionTxt.text = "Give item via a cheat";
            div.actionTxt.text = "Cheat!";
            div.lockedTxt.text = string.Empty;
            div.actionBtn.onClick.AddListener(GiveItemCheat);
        }
        ItemSource[] sources = _archetype.sources;
        EquipSourceContext sourceContext = new EquipSourceContext(_context);
        for (int i = 0; i < sources.Length; i++)
        {
            AddSource(sources[i], sourceContext);
        }
    }

    /// <summary>
    /// Populate must not run after Cleanup until Open sets the context and archetype again, because
    /// both are nulled here.
    /// </summary>
    public void Cleanup()
    {
        listRoot.ClearChildren();
        _context = null;
        _archetype = null;
    }

    private void AddSource(ItemSource source, ItemSourceContext sourceContext)
    {
        EquipQuestListItem div = Instantiate(questListItemPrefab);
        div.transform.SetParent(listRoot, false);
        div.SetSource(source, sourceContext);
    }

    private void UpdateAvailable()
    {
        Character character = Account.Instance.character;
        int count = character.GetItemCount(_archetype.id);
        equipListItem.itemDisplay.amount = count;
    }

    private void GiveItemCheat()
    {
        AdminMessages.GiveItemById(_archetype.id, delegate
        {
            // The delegate reads _context to reopen the item panel before Close nulls it, so these
            // two calls must stay in this order.
            UIMgr.Instance.FindPanel<CrewDetailsPanel>().equipItemPanel.Open(_context);
            Close();
        }, ErrorPanel.DoStandardError);
    }

    /// <summary>
    /// Lets each source row close the get panel, the item panel and the crew details panel
    /// together, and build an EquipConflictContext from the saved slot context.
    /// </summary>
    private class EquipSourceContext : ItemSourceContext
    {
        private readonly EquipPanelContext _context;

        public EquipSourceContext(EquipPanelContext context)
        {
            _context = context;
        }

        public void Close()
        {
            CrewDetailsPanel cdp = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
            cdp.equipGetPanel.Close();
            cdp.equipItemPanel.Entered = false;
            cdp.Close();
        }

        public ConflictContext CreateConflictContext()
        {
            return new EquipConflictContext(_context);
        }
    }
}
