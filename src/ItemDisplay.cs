/*
 * Renders one reward, item, crew member or equipment entry as a tile. Each Set overload maps its
 * source to a name, icon, rarity pair and quantity and passes them to SetUI, which fills the
 * label, the amount text and the rarity background. It then hooks a click handler, which defaults
 * to an info popup. The quantity lower bound stored by SetUI is shared with SetQuantity and the
 * amount setter, which hide the amount label at or below it. Tween helpers fade, scale and count
 * up tiles, and AddRewardsToRect builds a row of tiles that pop in one after another.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ItemDisplay : MonoBehaviour
{
	public Button btn;

	public CanvasGroup itemCanvas;

	public TextMeshProUGUI rewardName;

	public TextMeshProUGUI txtAmount;

	public CanvasGroup amountObj;

	public CanvasGroup claimedObj;

	public WebSprite imgReward;

	public Image bgImg;

	public Image sparkleImage;

	public GameObject itemBadgeObject;

	public CanvasGroup itemBadgeGroup;

	public GameObject itemCraftBadgeObject;

	public CanvasGroup itemCraftBadgeGroup;

	public RarityDisplay rarityDisplay;

	public Material[] rarityMaterials;

	public UIPulse outlinePulse;

	public CanvasGroup outlineGroup;

	private int _amount;

	/// <summary>
	/// Quantities at or below this value hide the amount label; SetUI overwrites it on every call,
	/// and only the Item overload passes anything other than 1.
	/// </summary>
	private int _quantityDisplayLowerBound = 1;

	/// <summary>
	/// Holds the maxR last passed to SetRarity, not the current rarity, so store tiles without a
	/// game item report -1.
	/// </summary>
	public int rarity
	{
		get;
		private set;
	}

	public int amount
	{
		get
		{
			return _amount;
		}
		set
		{
			// Equal values are skipped, so the label is only refreshed on a real change; with the
			// default bound of 1, a value of 1 hides the label and 2 shows it.
			if (_amount != value)
			{
				_amount = value;
				if (txtAmount != null)
				{
					txtAmount.text = _amount.ToString();
					amountObj.SetVisible(_amount > _quantityDisplayLowerBound);
				}
			}
		}
	}

	public bool claimed
	{
		set
		{
			if (claimedObj != null)
			{
				claimedObj.SetVisible(value);
			}
		}
	}

	/// <summary>
	/// Prefers the grid entry's own game item and falls back to its offer's. With neither, the
	/// title and image are shown with rarity -1, which selects the first rarity material and hides
	/// the rarity display. Like every Set overload, this adds a listener without clearing earlier
	/// ones, so setting the same tile twice runs both handlers.
	/// </summary>
	public void Set(TalreRia.StoreLayoutGridContent storeGridItem, UnityAction onClick = null)
	{
		if (storeGridItem != null)
		{
			Reward gameItem = storeGridItem.gameItem;
			if (gameItem == null && storeGridItem.offer != null)
			{
				gameItem = storeGridItem.offer.gameItem;
			}
			if (gameItem != null)
			{
				SetUI(gameItem.name, gameItem.icon, gameItem.rarity, gameItem.rarity, storeGridItem.amount, null);
				EnableBadge(gameItem, true);
			}
			else
			{
				SetUI(storeGridItem.title, storeGridItem.image, -1, -1, storeGridItem.amount, null);
			}
			if (onClick != null)
			{
				btn.onClick.AddListener(onClick);
			}
			else if (gameItem != null)
			{
				btn.onClick.AddListener(delegate
				{
					ItemInfoPopup.ShowReward(gameItem, nestedForLoot: false, dailyReward: false, null, false);
				});
			}
		}
	}

	public void Set(Reward r, UnityAction onClick = null)
	{
		if (r != null)
		{
			string quantityOverride = null;
			if (r.type == Reward.Type.dispute)
			{
				// Dispute rewards show a percentage such as "+15%" instead of a count.
				quantityOverride = "+" + r.quantityAsPercentageIncrease + "%";
			}
			switch (r.type)
			{
			case Reward.Type.crew:
				// Crew rewards pass 1 as the current rarity and the reward's rarity as the
				// maximum, and only the maximum picks the background.
				SetUI(r.name, r.icon, 1, r.rarity, r.quantity, quantityOverride);
				break;
			default:
				SetUI(r.name, r.icon, r.rarity, r.rarity, r.quantity, quantityOverride);
				break;
			}
			if (onClick != null)
			{
				btn.onClick.AddListener(onClick);
			}
			else
			{
				btn.onClick.AddListener(delegate
				{
					ItemInfoPopup.ShowReward(r, nestedForLoot: false, dailyReward: false, null, false);
				});
			}
		}
	}

	public void Set(Item i, UnityAction onClick = null, int quantityDisplayLowerBound = 1)
	{
		if (i != null)
		{
			// This is the only overload that forwards a custom lower bound, so a bound of 5 hides
			// quantities 1 through 5.
			SetUI(i.name, i.icon, i.rarity, i.rarity, i.Quantity, null, quantityDisplayLowerBound);
			if (onClick != null)
			{
				btn.onClick.AddListener(onClick);
			}
			else
			{
				btn.onClick.AddListener(delegate
				{
					ItemInfoPopup.ShowItem(i);
				});
			}
		}
	}

	public void Set(CrewInfo i, UnityAction onClick = null)
	{
		if (i != null)
		{
			SetUI(i.name, i.icon, i.rarity, i.maxRarity, 1);
			if (onClick != null)
			{
				btn.onClick.AddListener(onClick);
			}
			else
			{
				btn.onClick.AddListener(delegate
				{
					ItemInfoPopup.ShowCrew(i);
				});
			}
		}
	}

	public void Set(EquipmentArchetype e, UnityAction onClick = null)
	{
		if (e != null)
		{
			SetUI(e.name, e.icon, e.rarity, e.rarity, 1);
			if (onClick != null)
			{
				btn.onClick.AddListener(onClick);
			}
			else
			{
				btn.onClick.AddListener(delegate
				{
					ItemInfoPopup.ShowItem(e);
				});
			}
		}
	}

	public void Set(EquipmentArchetype e, int quantity, Color labelColor, string quantityOverride = null, UnityAction onClick = null)
	{
		if (e != null)
		{
			// The colour is applied after SetUI, so it affects both a numeric count and an
			// override string.
			SetUI(e.name, e.icon, e.rarity, e.rarity, quantity, quantityOverride);
			txtAmount.color = labelColor;
			if (onClick != null)
			{
				btn.onClick.AddListener(onClick);
			}
			else
			{
				btn.onClick.AddListener(delegate
				{
					ItemInfoPopup.ShowItem(e);
				});
			}
		}
	}

	public void SetForCraft(EquipmentArchetype e, int quantity, int required, Color labelColor, UnityAction onClick)
	{
		if (e != null)
		{
			// Shows progress as text such as "3 / 5"; the colour and the listener below are
			// applied even when e is null.
			string quantityOverride = $"{quantity} / {required}";
			SetUI(e.name, e.icon, e.rarity, e.rarity, 1, quantityOverride);
		}
		txtAmount.color = labelColor;
		btn.onClick.AddListener(onClick);
	}

	/// <summary>
	/// Stores the lower bound before calling SetQuantity so that the check uses the new bound. A
	/// non-null override string takes precedence over the numeric quantity.
	/// </summary>
	private void SetUI(string name, ImageRef image, int rarity, int maxRarity, int quantity, string quantityOverride = null, int quantityDisplayLowerBound = 1)
	{
		_quantityDisplayLowerBound = quantityDisplayLowerBound;
		if (rewardName != null)
		{
			rewardName.text = name;
		}
		if (quantityOverride != null)
		{
			SetQuantity(quantityOverride);
		}
		else
		{
			SetQuantity(quantity);
		}
		if (imgReward != null)
		{
			imgReward.ImageRef = image;
		}
		SetRarity(rarity, maxRarity);
	}

	/// <summary>
	/// Visibility follows the bound directly, but amount is only assigned above it, so at or below
	/// the bound the label keeps its previous text while hidden.
	/// </summary>
	public void SetQuantity(int quantity)
	{
		if (amountObj != null)
		{
			amountObj.SetVisible(quantity > _quantityDisplayLowerBound);
		}
		if (quantity > _quantityDisplayLowerBound)
		{
			amount = quantity;
		}
	}

	/// <summary>
	/// Override text is always shown, ignores the lower bound and leaves _amount untouched.
	/// </summary>
	private void SetQuantity(string quantity)
	{
		if (amountObj != null)
		{
			amountObj.SetVisible(true);
		}
		if (txtAmount != null)
		{
			txtAmount.text = quantity;
		}
	}

	/// <summary>
	/// maxR is 1-based: maxR 3 with five materials uses rarityMaterials[2] and RarityColors[2].
	/// Zero, negative or too-large values fall back to index 0, and a maxR of zero or less also
	/// hides the rarity display.
	/// </summary>
	public void SetRarity(int r, int maxR)
	{
		if (maxR <= rarityMaterials.Length && maxR > 0)
		{
			bgImg.material = rarityMaterials[maxR - 1];
			if (sparkleImage != null)
			{
				sparkleImage.color = UIConfig.UIColor.RarityColors[maxR - 1];
			}
		}
		else if (rarityMaterials.Length > 0)
		{
			bgImg.material = rarityMaterials[0];
			if (sparkleImage != null)
			{
				sparkleImage.color = UIConfig.UIColor.RarityColors[0];
			}
		}
		if (rarityDisplay != null)
		{
			if (maxR > 0)
			{
				rarityDisplay.gameObject.SetActive(true);
				rarityDisplay.SetRarity(r, maxR);
			}
			else
			{
				rarityDisplay.gameObject.SetActive(false);
			}
		}
		rarity = maxR;
	}

	public void EnableBadge(Reward r, bool ifAcquired)
	{
		// Badges apply only to item rewards of the Equipment or Component type, and both badge
		// objects must be assigned.
		if (itemBadgeObject == null || itemCraftBadgeObject == null || r.type != Reward.Type.item || (r.itemType != ItemType.Equipment && r.itemType != ItemType.Component))
		{
			return;
		}
		// The Equip and Craft badges are exclusive; any result outside these three cases leaves
		// both badges as they were.
		switch (CrewNotificationManager.instance.ItemUsefulness(r.id, ifAcquired))
		{
		case CrewNotificationManager.ItemUse.None:
			itemBadgeObject.SetActive(false);
			itemCraftBadgeObject.SetActive(false);
			break;
		case CrewNotificationManager.ItemUse.Equip:
			itemBadgeObject.SetActive(true);
			itemCraftBadgeObject.SetActive(false);
			break;
		case CrewNotificationManager.ItemUse.Craft:
			itemBadgeObject.SetActive(false);
			itemCraftBadgeObject.SetActive(true);
			break;
		}
	}

	public void TriggerSelect(bool isOn = false)
	{
		outlineGroup.SetVisible(isOn);
		if (isOn)
		{
			outlinePulse.StartPulse();
		}
		else
		{
			outlinePulse.StopPulse(true);
		}
	}

	public void AnimateAmount(int amount, float delay = 0f)
	{
		// Starting from 0 makes the count run up to the target over 0.5 s after the delay. Because
		// the setter hides the label at or below the bound, with a bound of 1 the label appears
		// once the tween reaches 2.
		this.amount = 0;
		DOTween.To(() => this.amount, delegate(int newQty)
		{
			this.amount = newQty;
		}, amount, 0.5f).SetDelay(delay);
	}

	public void AnimateFade(float delay = 0f, float aniTime = 0.33f)
	{
		if (itemCanvas != null)
		{
			// Alpha is zeroed at once, so the tile stays invisible during the delay.
			itemCanvas.alpha = 0f;
			DOTween.To(() => itemCanvas.alpha, delegate(float x)
			{
				itemCanvas.alpha = x;
			}, 1f, aniTime).SetEase(Ease.InSine).SetDelay(delay);
		}
	}

	public float AnimateIn(float delay = 0f, float aniTime = 0.33f)
	{
		AnimateFade(delay, aniTime);
		// Scale starts near zero and overshoots back to 1. It runs 0.1 s longer than the fade, so
		// the returned time of aniTime + delay comes just before the scale settles.
		base.transform.localScale = new Vector3(0.01f, 0.01f);
		base.transform.DOScale(1f, aniTime + 0.1f).SetEase(Ease.OutBack).SetDelay(delay);
		return aniTime + delay;
	}

	public float AnimatePunchIn(float delay = 0f, float aniTime = 0.33f)
	{
		AnimateFade(delay, aniTime);
		// Unlike AnimateIn, the scale is not reset first, so the punch shakes around the current
		// scale.
		base.transform.DOPunchScale(new Vector3(1.2f, 1.2f, 1f), aniTime, 10, 0.2f).SetEase(Ease.InSine).SetDelay(delay);
		return aniTime + delay;
	}

	public static void AddRewardsToRect(List<Reward> rewards, RectTransform rewardRoot, ItemDisplay rewardItem)
	{
		rewardRoot.ClearChildren();
		for (int i = 0; i < rewards.Count; i++)
		{
			AddAnimatedReward(rewardRoot, rewards[i], rewardItem, i);
		}
	}

	public static void AddRewardsToRect(Reward[] rewards, RectTransform rewardRoot, ItemDisplay rewardItem)
	{
		rewardRoot.ClearChildren();
		for (int i = 0; i < rewards.Length; i++)
		{
			AddAnimatedReward(rewardRoot, rewards[i], rewardItem, i);
		}
	}

	private static void AddAnimatedReward(RectTransform rewardRoot, Reward reward, ItemDisplay rewardItem, int index)
	{
		ItemDisplay itemDisplay = UnityEngine.Object.Instantiate(rewardItem);
		itemDisplay.transform.SetParent(rewardRoot);
		itemDisplay.transform.localScale = Vector3.one;
		// No onClick is passed, so each tile opens the reward info popup.
		itemDisplay.Set(reward);
		itemDisplay.transform.Reset();
		// Tiles start 0.33 s apart: the third reward (index 2) starts at 0.66 s and its fade ends
		// at 0.99 s.
		itemDisplay.AnimateIn((float)index * 0.33f, 0.33f);
	}
}
