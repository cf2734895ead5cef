/*
 * Lets the player pick one consumable for a slot. The add button opens the shared
 * ItemSelectionPanel with the stored options. The panel calls back onSelected, which records the
 * chosen archetype id and switches the slot from its empty look to its active look. SetItemOptions
 * must run before the button is used, because it supplies the option list.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class ItemSlotControl : MonoBehaviour {
	public CanvasGroup emptyGroup;
	public CanvasGroup activeGroup;
	public Button addItemBtn;
	public GameObject itemPrefab;
	public Image requiredItemImage;
	public TextMeshProUGUI itemName;

	private List<EquipmentArchetype> consumableOptions;
	private int selectedArchteypeId;

	void Start() {
		addItemBtn.onClick.AddListener(delegate {
			var panel = UIMgr.Instance.FindPanel< ItemSelectionPanel >();
			panel.SetOptions(consumableOptions, onSelected);
			panel.Open();
		});
	}

	public void onSelected(int archetypeId) {
		selectedArchteypeId = archetypeId;
		itemName.text = consumableOptions.Find(c => c.id == archetypeId).name;
		activeGroup.SetVisible(true);
		emptyGroup.SetVisible(false);
	}

	public void SetItemOptions(List<EquipmentArchetype> consumables, bool bRequired) {
		consumableOptions = consumables;
		// Reset to 0 until onSelected stores a pick, and GetSelectedItemId returns 0 until then.
		selectedArchteypeId = 0;
		itemName.text = consumables [0].name;

		activeGroup.SetVisible(false);
		emptyGroup.SetVisible(true);
	}

	public int GetSelectedItemId() {
		return selectedArchteypeId;
	}
}
