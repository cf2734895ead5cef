/*
 * Builds the large card for one VIP level: title, point cost, a highlight when the account is at
 * that level, and a list of benefit sections under featuresRoot. Builder and HeadingBuilder share
 * one StringBuilder, and each new heading clears it. Each section must therefore be created,
 * filled and built before the next heading starts. A heading whose lines are all empty makes no
 * section, and each line is added only when its value differs from the level below.
 */
using UnityEngine;
using System.Text;
using TMPro;

public class VipBenefitsItemLg : MonoBehaviour
{
	public TextMeshProUGUI vipLevel;
	public TextMeshProUGUI vipCost;

	public VipBenefitsItemSm vipFeaturesItem;
	public RectTransform featuresRoot;

	public UnityEngine.UI.Scrollbar scrollBar;
	public UnityEngine.UI.ScrollRect scrollRect;
	public CanvasGroup currentLvlGroup;

	private int _level;

	public void Set(int level = 1, StringBuilder stringBuilder = null)
	{
		// Stored before the listener fires, because VipLevelChanged compares against it.
		_level = level;

		// Removing first keeps a repeated Set on the same item from subscribing twice.
		RemoveListener();
		Account.Instance.OnVipLevelChange += VipLevelChanged;
		// Called at once so the highlight shows the current level without waiting for a change.
		VipLevelChanged();

		var config = ConfigFromServer.Instance.vip;
		var values = config.values;

		vipLevel.text = LanguageManager.Get("Level") + level.ToString();
		vipCost.text = config.pointsForLevel[_level].ToString();

		featuresRoot.ClearChildren();

		// A caller may pass one StringBuilder to reuse across many items; the text is copied out
		// in Build before the next heading clears it.
		if (stringBuilder == null) stringBuilder = new StringBuilder();
		var builder = new Builder(this, level, stringBuilder);
		var heading = builder.Heading("VipHeadingFeatureUnlocks");
		heading.Unlocks();
		heading.Build();

		heading = builder.Heading("VipHeadingDilithiumBonus");
		heading.Value(values.bonusPremiumPurchasable, "VipBonusDilithium");
		heading.Build();

		heading = builder.Heading("VipHeadingDaily");
		heading.Value(values.minimumCrewLevelForAvatar, "VipAvatarLevel");
		heading.Value(values.bonusNonpremium, "VipBonusNonpremium");
		heading.Value(values.energyExchangesPerDay, "VipEnergyExchanges");
		heading.Value(values.scanSpeedupsPerDay, "VipScanSpeedups");
		heading.Value(values.eventTickets, "VipEventTickets");
		heading.Value(values.crewLimitBonus, "VipCrewLimitBonus");
		heading.Build();
	}

	private void OnDisable()
	{
		RemoveListener();
	}

	private void VipLevelChanged()
	{
		currentLvlGroup.SetVisible(Account.Instance.vipLevel == _level);
	}

	public void CleanUp()
	{
		featuresRoot.ClearChildren();

		RemoveListener();
	}

	void RemoveListener()
	{
		Account.Instance.OnVipLevelChange -= VipLevelChanged;
	}

	private struct Builder
	{
		private readonly int _level;
		private readonly VipBenefitsItemLg _item;
		private readonly StringBuilder _stringBuilder;

		public Builder(VipBenefitsItemLg item, int level, StringBuilder builder)
		{
			_level = level;
			_item = item;
			_stringBuilder = builder;
		}

		public HeadingBuilder Heading(string titleKey)
		{
			return new HeadingBuilder(_item, _level, _stringBuilder, titleKey);
		}
	}

	private struct HeadingBuilder
	{
		private readonly string _titleKey;
		private readonly int _level;
		private readonly VipBenefitsItemLg _item;
		private readonly StringBuilder _stringBuilder;

		public HeadingBuilder(VipBenefitsItemLg item, int level, StringBuilder builder, string titleKey)
		{
			_level = level;
			_item = item;
			_stringBuilder = builder;
			_titleKey = titleKey;

			// Clears text left over from the previous heading.
			_stringBuilder.Length = 0;
		}

		/// <summary>
		/// Shows a benefit only where it changes from the level below. For values [0,5,5,10], level
		/// 2 is skipped because 5 equals 5, and level 3 shows 10. This needs level of at least 1
		/// and an array longer than level.
		/// </summary>
		public void Value(int[] values, string key)
		{
			if (values != null && values[_level] != values[_level - 1])
			{
				if (_stringBuilder.Length > 0) _stringBuilder.AppendLine();
				_stringBuilder.Append(LanguageManager.Get(key, values[_level]));
			}
		}

		/// <summary>
		/// Lists the names of config unlocks whose level equals this card's level, one per line, as
		/// stored and without localization.
		/// </summary>
		public void Unlocks()
		{
			var config = ConfigFromServer.Instance.vip;

			foreach (var unlock in config.unlocks)
			{
				if (unlock.Value.level == _level)
				{
					if (_stringBuilder.Length > 0) _stringBuilder.AppendLine();
					_stringBuilder.Append(unlock.Value.name);
				}
			}
		}

		/// <summary>
		/// False keeps the prefab's local layout when it is placed under featuresRoot.
		/// </summary>
		public void Build()
		{
			if (_stringBuilder.Length > 0)
			{
				var featuresItem = Instantiate(_item.vipFeaturesItem);
				featuresItem.transform.SetParent(_item.featuresRoot, false);

				featuresItem.benefitsTitleTxt.text = LanguageManager.Get(_titleKey);
				featuresItem.benefitsDescTxt.text = _stringBuilder.ToString();
			}
		}
	}
}
