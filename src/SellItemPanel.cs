/*
 * Popup-layer panel holding references for selling an item: quantity buttons, price, totals and
 * item details. Of these, only the close button gets a listener, which closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class SellItemPanel : UIPanel {
	public Button closeBtn;

	public Button decreaseBtn;
	public Button increaseBtn;
	public Button maxBtn;

	public Button sellBtn;
	public Image currencyIcon;
	public TextMeshProUGUI priceAmount;
	public TextMeshProUGUI currentAmount;
	public TextMeshProUGUI totalAmount;

	public WebSprite itemIcon;
	public Image itemBg;
	public TextMeshProUGUI itemName;
	public TextMeshProUGUI itemDescription;
	public TextMeshProUGUI itemTotalAmount;

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Popup; } }

	void Start () {
		// The null check lets the panel work in layouts without a close button.
		if(closeBtn != null) { closeBtn.onClick.AddListener( () => { Close(); } ); }
	}

	void Update () {
	}
}
