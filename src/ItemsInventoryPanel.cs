/*
 * Shows the player's items in a virtual scrolling list, optionally filtered by item type through a
 * dropdown, with an item count against the limit and a detail view of one selected item. On entry
 * the panel fills the list from the character's items and subscribes to their change event. Each
 * change, and each dropdown choice, rebuilds the filtered copy in _allItems and re-binds the list,
 * which then pulls rows through Count and SetItem. Every rebuild resets the selection to the first
 * visible item, and OnExit unsubscribes and empties both the copy and the list.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VirtualList;

public class ItemsInventoryPanel : UIPanel, IListSource
{
    [Serializable]
    public class ItemFilter
    {
        public ItemType[] types;
        public Toggle toggle;
    }
    /// <summary>
    /// Serialized references to the panel's widgets, assigned in the inspector and read through ui.
    /// </summary>
    [Serializable]
    public class UIElements
    {
        public Button closeButton;
        public Color excessColor;
        public Color defaultColor;
        public TextMeshProUGUI currentTotalAmount;
        public TextMeshProUGUI maxTotalAmount;
        public ItemDisplay selectedItem;
        public Dropdown filterDropDown;
        public AbstractVirtualList itemList;
    }

    public UIElements ui = null;

    private ItemType _itemType;
    private Item _selectedItem;
    /// <summary>
    /// Filtered copy of the character's items that backs the list; indices passed to SetItem refer
    /// to positions here, not in the character's collection.
    /// </summary>
    private List<Item> _allItems = new List<Item>();
    /// <summary>
    /// Guards InitDropdown so the options are built once per panel instance rather than on every
    /// OnEnter.
    /// </summary>
    private bool _dropdownInitialized = false;

    /// <summary>
    /// Localized in InitDropdown; the order must match the cases in ShowItemsOfType, where index 0
    /// means no filter and 1 to 5 map to the item types in this order.
    /// </summary>
    private static readonly string[] sDropdownKeys =
    {
        "FilterNone",
        "Equipment",
        "CrewExperienceTraining",
        "ShuttleToken",
        "Component",
        "ShipSchematic",
    };

    // Display the panel in a high layer.
    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Fullscreen; } }

    //--------------------------------------------------------------------------
    #region UIPanel

    void Start()
    {
        ui.closeButton.onClick.AddListener(Close);
        // The handler reads the dropdown's current value again and maps it to an item type.
        ui.filterDropDown.onValueChanged.AddListener(delegate
        {
            ShowItemsOfType(ui.filterDropDown.value);
        });
    }

    protected override void OnEnter()
    {
        InitDropdown();

        // When the collection is null only the labels are set; PopulateItems is skipped because it
        // reads the collection directly.
        if (Account.Instance.character.items != null)
        {
            ui.currentTotalAmount.text = Account.Instance.character.items.Count.ToString();
            ui.maxTotalAmount.text = "/" + Account.Instance.character.itemLimit;

            PopulateItems();
        }
        else
        {
            ui.currentTotalAmount.text = "0";
            ui.maxTotalAmount.text = "/" + Account.Instance.character.itemLimit;
        }

        // Paired with the unsubscribe in OnExit, so only a shown panel reacts to item changes.
        Account.Instance.character.ItemsChanged += OnItemsChanged;
    }

    protected override void OnExit()
    {
        Account.Instance.character.ItemsChanged -= OnItemsChanged;
        _allItems.Clear();
        ui.itemList.Clear();
    }

    /// <summary>
    /// Unlike OnEnter, this assumes the character's items collection is non-null.
    /// </summary>
    void OnItemsChanged()
    {
        ui.currentTotalAmount.text = Account.Instance.character.items.Count.ToString();
        ui.maxTotalAmount.text = "/" + Account.Instance.character.itemLimit;

        PopulateItems();
    }

    private void InitDropdown()
    {
        if (_dropdownInitialized)
            return;
        _dropdownInitialized = true;

        var options = new List<Dropdown.OptionData>(sDropdownKeys.Length);
        for (int i = 0; i < sDropdownKeys.Length; i++)
            options.Add(new Dropdown.OptionData(LanguageManager.Get(sDropdownKeys[i])));

        ui.filterDropDown.options = options;
    }
    #endregion

    //--------------------------------------------------------------------------
    #region Implement VirtualList.IListSource

    public int Count { get { return _allItems.Count; } }
    // index is absolute, as though all items are stuck in an array (even though they're not).
    public void SetItem(GameObject view, int index)
    {
        // Called by the virtual list to bind a recycled row view; the click callback captures this
        // binding's item and display.
        Item item = _allItems[index];
        ItemDisplay display = view.GetComponent<ItemDisplay>();
        display.Set(item, () => { SelectItem(item, display); });
    }
    #endregion

    //--------------------------------------------------------------------------
    // Fill items
    private void PopulateItems()
    {
        _selectedItem = null;
        _allItems.Clear();

        if (_itemType == ItemType.None)
        {
            _allItems.AddRange(Account.Instance.character.items);
        }
        else
        {
            for (int i = 0; i < Account.Instance.character.items.Count; ++i)
            {
                Item item = Account.Instance.character.items[i];
                if (_itemType == item.Type)
                {
                    _allItems.Add(item);
                }
            }
        }
        // Bound only after _allItems is filled, so the list reads the new Count.
        ui.itemList.SetSource(this);

        // For example, filtering to ShuttleToken with none owned leaves Count at 0 and hides the
        // detail view; otherwise the first item is preselected.
        if (_allItems.Count > 0)
        {
            _selectedItem = _allItems[0];
            ui.selectedItem.gameObject.SetActive(true);
            ui.selectedItem.Set(_allItems[0]);
        }
        else
        {
            ui.selectedItem.gameObject.SetActive(false);
        }
    }

    // Select item and show it in the selected item display.
    private void SelectItem(Item item, ItemDisplay itemView)
    {
        // Is the selected item the same as the new item? Don't do anything.
        if (_selectedItem == item)
            return;

        // Re-clicking the current item returns early above, so the detail view only refreshes on a
        // real change.
        _selectedItem = item;
        if (_selectedItem == null)
            return;

        ui.selectedItem.Set(_selectedItem);
    }

    // Display items of specific type only
    private void ShowItemsOfType(int index)
    {
        // For example, index 3 selects ShuttleToken; 0 or any index outside 1 to 5 clears the
        // filter.
        switch (index)
        {
            case 1: _itemType = ItemType.Equipment; break;
            case 2: _itemType = ItemType.CrewExperienceTraining; break;
            case 3: _itemType = ItemType.ShuttleToken; break;
            case 4: _itemType = ItemType.Component; break;
            case 5: _itemType = ItemType.ShipSchematic; break;
            default: _itemType = ItemType.None; break;
        }

        PopulateItems();
    }
}
