/*
 * Shows the player's VIP level and progress toward the next level, plus one benefits item per
 * level from 1 up. OnEnter fills the list from the server VIP config and subscribes to level
 * changes. OnExit unsubscribes and clears the list, so the two must stay paired.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VipPanel : UIPanel
{
	public Button closeBtn;

	public TextMeshProUGUI vipLevelText;

	public Slider vipProgressSlider;

	public TextMeshProUGUI pointsTxt;

	public CanvasGroup levelProgressGroup;

	public CanvasGroup levelZeroGroup;

	public RectTransform itemRoot;

	public Button storeBtn;

	public VipBenefitsItemLg vipLevelItem;

	public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Panel;

	protected override void OnEnter()
	{
		base.OnEnter();
		UpdateLevelDisplay();
		Account.Instance.OnVipLevelChange += UpdateLevelDisplay;
		itemRoot.ClearChildren();
		ConfigFromServer.VipConfig vip = ConfigFromServer.Instance.vip;
		int levelCount = vip.pointsForLevel.Length;
		// Index 0 is skipped: a pointsForLevel of length 5 gives items for levels 1 to 4.
		for (int i = 1; i < levelCount; i++)
		{
			VipBenefitsItemLg vipBenefitsItemLg = Object.Instantiate(vipLevelItem);
			vipBenefitsItemLg.transform.SetParent(itemRoot, worldPositionStays: false);
			vipBenefitsItemLg.Set(i);
		}
	}

	protected override void OnExit()
	{
		base.OnExit();
		Account.Instance.OnVipLevelChange -= UpdateLevelDisplay;
		itemRoot.ClearChildren();
	}

	private void UpdateLevelDisplay()
	{
		int vipLevel = Account.Instance.vipLevel;
		vipLevelText.text = LanguageManager.Get("CrewLevelLabel") + vipLevel;
		// Level 0 swaps in its own group, and no points or slider are set.
		if (vipLevel == 0)
		{
			levelProgressGroup.SetVisible(false);
			levelZeroGroup.SetVisible(true);
			return;
		}
		levelProgressGroup.SetVisible(true);
		levelZeroGroup.SetVisible(false);
		ConfigFromServer.VipConfig vip = ConfigFromServer.Instance.vip;
		int vipPoints = Account.Instance.vipPoints;
		// With pointsForLevel [0,100,300,600], maxLevel is 3. At level 1 with 150 points the text
		// formats 150 and 300, and the slider runs 100..300 at 150.
		int maxLevel = vip.pointsForLevel.Length - 1;
		if (vipLevel < maxLevel)
		{
			int nextLevelPoints = vip.pointsForLevel[vipLevel + 1];
			pointsTxt.text = string.Format(LanguageManager.Get("OutOfAmount"), vipPoints, nextLevelPoints);
			vipProgressSlider.maxValue = nextLevelPoints;
			vipProgressSlider.minValue = vip.pointsForLevel[vipLevel];
			vipProgressSlider.value = vipPoints;
		}
		else
		{
			pointsTxt.text = vipPoints.ToString();
			vipProgressSlider.minValue = 0f;
			vipProgressSlider.maxValue = 1f;
			vipProgressSlider.value = 1f;
		}
	}

	private void Start()
	{
		closeBtn.onClick.AddListener(Close);
		// The store button is shown only when RmtEnabled is true; clicking it opens the currency
		// store and closes this panel.
		if (Account.Instance.RmtEnabled())
		{
			storeBtn.onClick.AddListener(delegate
			{
				CurrencyStorePanel.OpenCurrency();
				Close();
			});
		}
		else
		{
			storeBtn.gameObject.SetActive(false);
		}
	}
}
