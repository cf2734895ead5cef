/*
 * Binds one inventory cell to an Item, showing its icon and stack size and putting its toggle into
 * the caller's ToggleGroup.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class InventoryItem : MonoBehaviour {
	public WebSprite itemIcon;
	public Image itemBg;
	public Color qualityColor;
	public CanvasGroup amountCounterGroup;
	public CanvasGroup rarityGroup;
	public TextMeshProUGUI stackedAmount;
	public GameObject rarityStars;
	public Toggle toggle;

	[HideInInspector]
	public Item item;

	public void SetItem(ToggleGroup group, Item item) {
		this.item = item;
		
		// If assigning the icon fails, the failure is only logged, so the quantity and toggle
		// group below are still set.
		try {
			this.itemIcon.ImageRef = item.icon;
		} catch {
			Debug.LogWarning("Invalid item icon: " + item.icon.file);
		}

		amountCounterGroup.SetVisible(item.Quantity > 1);
		stackedAmount.text = item.Quantity.ToString();
		this.toggle.group = group;
	}
}
