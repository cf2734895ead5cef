/*
 * Drives a crafting screen that walks down a recipe tree for one piece of equipment, using a stack
 * of archetypes as breadcrumbs whose top is the item currently shown. Each populate pass rebuilds
 * the breadcrumb row, then either lists the recipe's components with owned/needed counts and a
 * status colour, or lists the places the item can be obtained from. Clicking a component pushes it
 * and repopulates, while clicking a breadcrumb or finishing a craft pops back up the stack.
 * Leaving the root after a craft offers to equip the built item into the slot described by the
 * stored context. Inventory changes on the account trigger a repopulate while the panel is
 * entered.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class CraftingPanel : UIReactionRoot 
{
    public Button closeBtn;
    public BuyButton craftBtn;

    public ItemDisplay selectedItem;
    public ItemDisplay itemWithEmphasis;

    public CanvasGroup getListGroup;
    public RectTransform getListRoot;
    public EquipQuestListItem getListPrefab;
    public RectTransform tiersCanvas;
    public RectTransform componentsRoot;
    public ItemDisplay itemComponentPrefab;
    public ItemDisplay breadCrumbPrefab;

    public Sprite currencySprite;

    public EquipPanelContext _context;

    [Header("Particles")]
    public ParticleSystem craftingParticle;

    Stack<EquipmentArchetype> _breadcrumbs = new Stack<EquipmentArchetype>();
    /// <summary>
    /// Reading peeks the top of the breadcrumb stack and assigning pushes onto it, so setting this
    /// property descends one level rather than replacing the current target.
    /// </summary>
    EquipmentArchetype TargetArchetype
    {
        get { return _breadcrumbs.Peek(); }
        set { _breadcrumbs.Push(value); }
    }
    int _itemCost;
    string _costCurrency;

    RectTransform _panelRect;
    Camera _panelCamera;

    // Re-usable dictionaries for storing craft component/inventory counts.
    // (Format of <archetypeId, count>)
    Dictionary<int, int> _craftabilityInventoryOffsetWorkBuffer = new Dictionary<int, int>();
    /// <summary>
    /// Per archetype id, whether the inventory covers the total amount the whole recipe demands;
    /// filled in DisplayRecipe and read by SetComponent, which expects every recipe id to be
    /// present.
    /// </summary>
    Dictionary<int, bool> _craftabilityInventorySufficientWorkBuffer = new Dictionary<int, bool>();

    void Start()
    {
        // Caches the enclosing crew panel's rect and particle camera, which OnCraftComplete uses
        // to convert the selected item's position into a target point for the component animation.
        _panelRect = transform.parent.GetComponentInParent<CrewDetailsPanel>().gameObject.transform as RectTransform;
        var panel = transform.parent.GetComponentInParent<CrewDetailsPanel>();
        if (panel)
            _panelCamera = panel.ParticleCamera;
    }

    public void Open(EquipPanelContext context, EquipmentArchetype equipment)
    {
        _context = context;

        // The archetype is pushed before Entered is set because Populate, run from OnEnter, peeks
        // the stack, and Peek on an empty Stack throws.
        TargetArchetype = equipment;

        Entered = true;
    }

    protected override void OnEnter()
    {
        base.OnEnter();

        if (closeBtn != null)
            closeBtn.onClick.AddListener(OnClose);

        craftBtn.button.onClick.AddListener(CraftItem);

        // The handler is the parameterless Populate overload, so inventory-driven refreshes
        // rebuild the lists without re-emphasising the leaf breadcrumb.
        Account.Instance.character.ItemCountChanged += Populate;

        Populate(true);
    }

    protected override void OnExit()
    {
        if (closeBtn != null)
            closeBtn.onClick.RemoveAllListeners();

        craftBtn.button.onClick.RemoveAllListeners();

        Account.Instance.character.ItemCountChanged -= Populate;

        tiersCanvas.ClearChildren();
        componentsRoot.ClearChildren();
        _craftabilityInventoryOffsetWorkBuffer.Clear();
        _craftabilityInventorySufficientWorkBuffer.Clear();

        // Emptying the stack and dropping the emphasised display keeps a later Open from starting
        // under an old tree or toggling a destroyed breadcrumb.
        _breadcrumbs.Clear();
        itemWithEmphasis = null;

        base.OnExit();
    }

    void OnClose()
    {
        Entered = false;
        CrewDetailsPanel crewDetailsPanel = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
        crewDetailsPanel.equipItemPanel.PopulateEquipItems();
        gameObject.SetActive(false);
    }

    void CraftItem()
    {
        // When components are missing, an admin account gets a confirm option that grants the item
        // directly; other accounts only see the notice, and no purchase is started in either case.
        if (!TargetArchetype.CanCraft(true))
        {
            if (Account.Instance.HasAdmin())
            {
                ConfirmationPopupPanel.Build()
                    .TTitle("MissingComponents")
                    .TMessage("MissingComponentsMessage")
                    .UseBigConfirm(true)
                    .ConfirmText("Cheat?")
                    .OnConfirm(() => { GiveItemCheat(TargetArchetype); })
                    .Show();
            }
            else
            {
                ConfirmationPopupPanel.Build()
                    .TTitle("MissingComponents")
                    .TMessage("MissingComponentsMessage")
                    .UseBigConfirm(true)
                    .Show();
            }

            return;
        }

        // The purchase popup shows the craft cost and only sends the craft request once it
        // completes; OnCraftComplete handles the reply.
        PurchasePopupPanel.Build()
            .Cost(TargetArchetype.CraftCost)
            .OnCompletion(()=>
                {
                    ItemMessages.Craft(TargetArchetype.id, OnCraftComplete, ErrorPanel.DoStandardError);
                })
            .Show();
    }

    void OnCraftComplete(NetMsg.Response response)
    {
        Vector3 targetPosition = new Vector3();
        // Projects the selected item to screen space through the panel camera, then back into a
        // world point on the panel rect, so components fly toward where the item appears.
        Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(_panelCamera, selectedItem.transform.position);
        RectTransformUtility.ScreenPointToWorldPointInRectangle(_panelRect, screenPoint, _panelCamera, out targetPosition);

        float duration = .5f; //0.5 seconds
        Sequence mySequence = DOTween.Sequence();
        float time = 0;
        // Each component moves to the target and shrinks to zero over half a second, with starts
        // staggered half a second apart; three components start at 0, 0.5 and 1.0 and the sequence
        // ends at 1.5 seconds.
        foreach (Transform child in componentsRoot)
        {
            Sequence crt = DOTween.Sequence();
            crt.Append(child.DOMove(targetPosition, duration));
            crt.Join(child.DOScale(0f, duration));

            mySequence.Insert(time, crt);
            time += 0.5f;
        }

        mySequence.OnComplete(() => {

            if (craftingParticle != null)
            {
                craftingParticle.Play();
            }

            // After the animation, the crafted item is popped so the parent recipe is shown again,
            // or at the root the equip prompt appears.
            GoBackRecipeTree();

        });
    }

    void SetSelected(EquipmentArchetype archetype, ItemDisplay itemToEmphasize)
    {
        selectedItem.Set(archetype);
        if (itemWithEmphasis != null)
            itemWithEmphasis.TriggerSelect(false);
        itemWithEmphasis = itemToEmphasize;
        itemToEmphasize.TriggerSelect(true);
    }

    void Populate() { Populate(false); }

    /// <summary>
    /// When emphasizeLeaf is true, the deepest breadcrumb becomes the selected item; a craftable
    /// target shows its recipe and the craft button price, anything else shows its sources.
    /// </summary>
    void Populate(bool emphasizeLeaf)
    {
        ClearSources();

        DisplayBreadcrumbs(emphasizeLeaf);

        ClearSources();

        if (TargetArchetype.IsCraftable())
        {
            DisplayRecipe();
            craftBtn.Set(LanguageManager.Get("CraftAction"), TargetArchetype.CraftCost);
        }
        else
        {
            DisplaySources();
        }
    }

    void DisplayBreadcrumbs(bool emphasizeLeaf = false)
    {
        tiersCanvas.ClearChildren();

        int level = 0;
        // Stack.ToArray lists the top first, and building a new Stack from that array reverses it,
        // so iterating the clone runs from the root (level 0) down to the current target.
        Stack<EquipmentArchetype> myClone = new Stack<EquipmentArchetype>(_breadcrumbs.ToArray());
        foreach (EquipmentArchetype equip in myClone)
        {
            var newBreadcrumb = Instantiate(breadCrumbPrefab);
            newBreadcrumb.transform.SetParent(tiersCanvas);
            newBreadcrumb.transform.localScale = Vector3.one;
            AttatchBackCallback(newBreadcrumb, equip, level);
            newBreadcrumb.transform.Reset();
            level++;

            // Level has already been incremented, so it equals the count only on the last
            // breadcrumb, which is the current target.
            if (level == myClone.Count && emphasizeLeaf)
            {
                SetSelected(equip, newBreadcrumb);
            }
        }
    }

    void DisplayRecipe()
    {
        // Clean slate into the buffers
        componentsRoot.ClearChildren();
        _craftabilityInventoryOffsetWorkBuffer.Clear();
        _craftabilityInventorySufficientWorkBuffer.Clear();

        // Identify all components, gather archetype IDs
        var recipe = TargetArchetype.CraftRecipe();
        // Ids are kept in recipe order so the archetypes returned by the cache can be matched to
        // recipe entries by index; the buffer meanwhile sums demand per id, so repeated entries of
        // one archetype add up.
        var archetypeIds = new int[recipe.recipe.Length];
        for (int i = 0; i < recipe.recipe.Length; ++i)
        {
            archetypeIds[i] = recipe.recipe[i].archetypeId;

            int currentCount;
            _craftabilityInventoryOffsetWorkBuffer.TryGetValue(archetypeIds[i], out currentCount);
            _craftabilityInventoryOffsetWorkBuffer[archetypeIds[i]] = currentCount + recipe.recipe[i].count;
        }

        // Find which components we have the inventory to craft generically
        var character = Account.Instance.character;
        foreach (var inventoryOffsetEntry in _craftabilityInventoryOffsetWorkBuffer)
        {
            // Compares each id's owned count with its summed demand across the recipe, not per
            // entry.
            var sufficientInventory = character.GetItemCount(inventoryOffsetEntry.Key) >= inventoryOffsetEntry.Value;
            _craftabilityInventorySufficientWorkBuffer[inventoryOffsetEntry.Key] = sufficientInventory;
        }

        // We no longer need this reference
        _craftabilityInventoryOffsetWorkBuffer.Clear();

        // Then load the associated archetypes and construct the crafting tree
        ItemArchetypeCache.Instance.WithArchetypes(archetypeIds, archetypes =>
        {
            // Entries are paired positionally with the loaded archetypes, so archetypes[i] stands
            // for recipe.recipe[i].
            for (int i = 0; i < recipe.recipe.Length; ++i)
                SetComponent(recipe.recipe[i], archetypes[i]);
        });
    }

    void SetComponent(RecipeDemand demand, EquipmentArchetype archetype)
    {
        var component = Instantiate(itemComponentPrefab);

        // Gather current inventory of this specific archetype if we have multiple crafting trees,
        // then handle counting logic
        int currentOffset;
        _craftabilityInventoryOffsetWorkBuffer.TryGetValue(archetype.id, out currentOffset);
        var numInventory = Account.Instance.character.GetItemCount(archetype.id);
        // When inventory is short overall, earlier entries claim units first: with 4 owned and
        // entries needing 2 and 3, the first shows min(4,2)=2 and the tally becomes 2, the second
        // shows min(4-2,3)=2 and stays short. With enough inventory each entry shows the full
        // owned count.
        if (_craftabilityInventorySufficientWorkBuffer[archetype.id] == false)
        {
            numInventory = Mathf.Min(numInventory - currentOffset, demand.count);
            _craftabilityInventoryOffsetWorkBuffer[archetype.id] = currentOffset + numInventory;
        }

        // Calculate the relevant color status
        var statusColor = UIConfig.UIColor.RedIncomplete;
        // Green means the entry is covered, orange means the server recipe tree says it can be
        // crafted from other items, and red is the fallback.
        if (numInventory >= demand.count)
            statusColor = UIConfig.UIColor.Green;
        else if (ConfigFromServer.Instance.craftConfig.recipeTree.CanCraftIndirectly(archetype.id))
            statusColor = UIConfig.UIColor.Orange;

        component.SetForCraft(archetype, numInventory, demand.count, statusColor, () =>
        {
            OnClickComponent(component, archetype);
        });
        component.transform.SetParent(componentsRoot, false);
    }

    void OnClickComponent(ItemDisplay component, EquipmentArchetype archetype)
    {
        PushComponent(archetype);
    }

    void PushComponent(EquipmentArchetype archetype)
    {
        TargetArchetype = archetype;
        Populate(true);
    }

    /// <summary>
    /// The click handler reads the stack size at click time: with three breadcrumbs, clicking level
    /// 0 pops 3-1=2 entries back to the root, and clicking the last one gives 0.
    /// </summary>
    void AttatchBackCallback(ItemDisplay newBreadcrumb, EquipmentArchetype ea, int level)
    {
        newBreadcrumb.Set(ea, () =>
        {
            GoBackRecipeTree(_breadcrumbs.Count - (level + 1));
        });
    }

    void GoBackRecipeTree(int levels = 1)
    {
        // Zero levels pops nothing and only re-selects the last breadcrumb display as the current
        // target.
        if (levels == 0)
        {
            //Do a breadcrumb reset so the back button state kinda makes sense
            ItemDisplay[] breadCrumbs = tiersCanvas.GetComponentsInChildren<ItemDisplay>();
            if (breadCrumbs != null && breadCrumbs.Length > 0)
            {
                SetSelected(TargetArchetype, breadCrumbs[breadCrumbs.Length - 1]);
            }
            return;
        }
        if (_breadcrumbs.Count > 1)
        {
            // The pop count is capped at the stack size; the branch only runs when more than one
            // breadcrumb exists, and the view is rebuilt with the new top emphasised.
            levels = Mathf.Min(levels, _breadcrumbs.Count);
            for (int i = 0; i < levels; i++)
            {
                _breadcrumbs.Pop();
            }
            Populate(true);
        }
        else
        {
            // At the root, the equip prompt is offered only when the slot's level does not exceed
            // the crew member's level; otherwise the equip item panel is reopened directly.
            if (_context.slot.level <= _context.crew.level)
            {
                ConfirmationPopupPanel.Build()
                    .ConfirmText(LanguageManager.Get("EquipItem"))
                    .CancelText(LanguageManager.Get("NotNow"))
                    .TTitle("ItemBuilt")
                    .TMessage("ItemBuiltMessage", TargetArchetype.name)
                    .OnConfirm(() =>
                    {
                        // Perform the equip
                        var crewPanel = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
                        crewPanel.equipItemPanel.Entered = false;
                        crewPanel.selectCrewPanel.Entered = true;
                        var account = Account.Instance;
                        var character = account.character;
                        // Equips the smallest stack of the built archetype into the context's slot
                        // index, then closes this panel without waiting for the equip reply.
                        var item = character.FindSmallestStack(TargetArchetype.id);
                        ItemMessages.Equip(_context.crew.id, item.id, _context.index, (request) =>
                        {
                        }, ErrorPanel.DoStandardError);
                        OnClose();
                    })
                    .OnCancel(() =>
                    {
                        UIMgr.Instance.FindPanel<CrewDetailsPanel>().equipItemPanel.Open(_context);
                        OnClose();
                    })
                    .Show();

            }
            else
            {
                UIMgr.Instance.FindPanel<CrewDetailsPanel>().equipItemPanel.Open(_context);
                OnClose();
            }

        }
    }

    /// <summary>
    /// Hides and empties the sources list; Populate calls it before either view is built so sources
    /// never linger beside a recipe.
    /// </summary>
    private void ClearSources()
    {
        UIExtensions.SetVisible(getListGroup, false);
        getListRoot.ClearChildren();
    }

    private void DisplaySources()
    {
        UIExtensions.SetVisible(getListGroup, true);
        // Admin accounts get an extra first row that grants the target item and then goes back one
        // level, the same path used after a craft.
        if (Account.Instance.HasAdmin())
        {
            var questListItem = Instantiate(getListPrefab); //It says quest because it was a quick copy + paste, but this gets used for crafting component sources
            questListItem.transform.SetParent(getListRoot, false);
            questListItem.questNameTxt.text = "Cheat It To Me";
            questListItem.questDescriptionTxt.text = "Give item via a cheat";
            questListItem.actionTxt.text = "Cheat!";
            questListItem.lockedTxt.text = string.Empty;
            questListItem.actionBtn.onClick.AddListener(() => { GiveItemCheat(TargetArchetype); });
        }

        var sources = TargetArchetype.sources;
        // One context object is shared by every source row so each can close the crafting flow and
        // build an equip conflict context from the same slot data.
        var sourceContext = new EquipSourceContext(_context);
        for (int i = 0; i < sources.Length; ++i)
            AddSource(sources[i], sourceContext);
    }

    private void AddSource(ItemSource source, ItemSourceContext sourceContext)
    {
        var questListItem = Instantiate(getListPrefab);//It says quest because it was a quick copy + paste, but this gets used for crafting component sources
        questListItem.transform.SetParent(getListRoot, false);
        questListItem.SetSource(source, sourceContext);
    }

    void GiveItemCheat(EquipmentArchetype archetype)
    {
        AdminMessages.GiveItemById(archetype.id, request =>
        {
            GoBackRecipeTree();
        }, ErrorPanel.DoStandardError);
    }

    class EquipSourceContext : ItemSourceContext
    {
        private readonly EquipPanelContext _context;

        public EquipSourceContext(EquipPanelContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Closes this crafting panel first, then the whole crew details panel that contains it.
        /// </summary>
        public void Close()
        {
            var crewDetailsPanel = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
            crewDetailsPanel.craftingPanel.OnClose();
            crewDetailsPanel.Close();
        }

        public ConflictContext CreateConflictContext()
        {
            return new EquipConflictContext(_context);
        }
    }
}
