/*
 * A popup lists equipment archetypes as cards for the player to pick one. SetOptions destroys the
 * old cards and builds new ones, then stores the callback. A card's equip button is enabled only
 * when the character owns at least one of that archetype; a click reports the archetype id to the
 * callback and closes the panel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemSelectionPanel : UIPanel
{
	public Button sortBtn;
	public Button closeBtn;
	public TextMeshProUGUI sortTxt;
	public RectTransform itemListRoot;
	public EquipListItemPrefab itemCardPrefab;

	SelectionCallback onSelected;
	private List<EquipListItemPrefab> itemCards = new List<EquipListItemPrefab>();

	public override UIMgr.LayerNames Layer
	{
		get { return UIMgr.LayerNames.Popup;  }
	}

	private void Start()
	{
		if (closeBtn != null)
		{
			closeBtn.onClick.AddListener(() => {
				Close();
			});
		}

	}

	/// <summary>
	/// The callback is read only when a button is clicked, so it may be stored after the cards are
	/// built.
	/// </summary>
	public void SetOptions(List<EquipmentArchetype> options, SelectionCallback onSelectedCallback)
	{
		TransformExtensions.DestroyAllChildren(itemListRoot);
		itemCards.Clear();
		for (int i=0; i<options.Count; i++)
		{
			CreateOption(options[i]);
		}

		this.onSelected = onSelectedCallback;
	}

	private void CreateOption(EquipmentArchetype item)
	{
		int count = Account.Instance.character.GetItemCount(item.id);
		EquipListItemPrefab card = Instantiate(itemCardPrefab);
		card.transform.SetParent(itemListRoot, false);
		card.titleTxt.text = item.name;
		card.descriptionTxt.text = item.BuildDescription();
		card.itemDisplay.Set(item, count, UIConfig.UIColor.Blue);
		// With a count of 0 the card is shown but can't be chosen.
		card.equipBtn.interactable = count > 0;
		card.equipBtn.onClick.AddListener(() => {
			onSelected(item.id);
			Close();
		});
		itemCards.Add(card);
	}
}
