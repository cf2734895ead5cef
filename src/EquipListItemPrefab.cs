/*
 * One row in a slot's equipment list. Set chooses a single action for the row (equip, craft or
 * get) from the slot level, the crew level and the owned count. Each handler then moves to the
 * matching part of CrewDetailsPanel: equip sends the request, craft opens the crafting panel over
 * a dimmed list, and get opens the sources panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EquipListItemPrefab : MonoBehaviour
{
    public ItemDisplay itemDisplay;
    public TextMeshProUGUI titleTxt;
    public TextMeshProUGUI descriptionTxt;
    public Button actionBtn;
    public TextMeshProUGUI actionTxt;
    public Button equipBtn;
    public TextMeshProUGUI equipTxt;
    public EquipPanelContext _context;

    /// <summary>
    /// The panels are switched before the request is sent, and the success callback does nothing
    /// further. The owned stack with the fewest items is the one equipped.
    /// </summary>
    private void DoEquip(EquipmentArchetype archetype)
    {
        CrewDetailsPanel cdp = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
        cdp.equipItemPanel.Entered = false;
        cdp.selectCrewPanel.Entered = true;
        Character character = Account.Instance.character;
        Item item = character.FindSmallestStack(archetype.id);
        ItemMessages.Equip(_context.crew.id, item.id, _context.index, delegate (NetMsg.Response request)
        {
        }, ErrorPanel.DoStandardError);
    }

    private void DoGet(EquipmentArchetype archetype)
    {
        CrewDetailsPanel cdp = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
        cdp.equipItemPanel.Entered = false;
        cdp.equipGetPanel.Open(_context, archetype);
    }

    private void DoCraft(EquipmentArchetype archetype)
    {
        CrewDetailsPanel cdp = UIMgr.Instance.FindPanel<CrewDetailsPanel>();
        cdp.equipItemPanel.DimAndDisable(true);
        cdp.craftingPanel.Open(_context, archetype);
    }

    /// <summary>
    /// Equip is offered only when the slot level is at most the crew level and at least one item is
    /// owned. For example, slot 10, crew 12 and count 1 gives equip; count 0 gives craft if the
    /// archetype is craftable, otherwise get.
    /// </summary>
    public void Set(EquipmentArchetype archetype, int count, EquipPanelContext context)
    {
        titleTxt.text = archetype.name;
        descriptionTxt.text = archetype.BuildDescription();
        // The equip button stays non-interactable unless the equip branch enables it.
        equipBtn.interactable = false;

        Color notifColor = UIConfig.UIColor.RedIncomplete;
        _context = context;
        if (_context.slot.level <= _context.crew.level && count > 0)
        {
            // In the equip branch the action button is hidden and the notification color becomes
            // blue; the other branches keep the red incomplete color.
            actionBtn.gameObject.SetActive(false);
            notifColor = UIConfig.UIColor.Blue;
            equipBtn.onClick.AddListener(delegate
            {
                DoEquip(archetype);
            });
            equipBtn.interactable = true;
        }
        else if (archetype.IsCraftable())
        {
            actionTxt.text = LanguageManager.Get("CraftAction");
            actionBtn.onClick.AddListener(delegate
            {
                DoCraft(archetype);
            });
        }
        else
        {
            actionTxt.text = LanguageManager.Get("Get");
            actionBtn.onClick.AddListener(delegate
            {
                DoGet(archetype);
            });
        }
        itemDisplay.Set(archetype, count, notifColor);
    }
}
