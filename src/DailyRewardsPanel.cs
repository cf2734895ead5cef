/*
 * Shows the character's list of daily reward days and lets the player claim today's reward.
 * OnEnter wires the close and claim buttons, subscribes to the character's
 * DailyRewardsStateChanged event and builds the list. OnExit removes the listeners, the
 * subscription and the spawned rows, so the two must run in pairs. A claim locks the UI and sends
 * a request. On success the claim button is disabled and the first returned loot entry is shown;
 * the state-change event rebuilds the list.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardsPanel : UIPanel
{
	public TMPro.TextMeshProUGUI title;
	public TMPro.TextMeshProUGUI statusText;
	public Button closeBtn;
	public RectTransform dailyRewardItemDisplayRoot;
	public DailyRewardItem dailyRewardItemPrefab;
	public DailyRewardItem todaysRewardItem;	
	public Button claimBtn;

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Panel; } }

	protected override void OnEnter()
	{
		base.OnEnter();

		// Closing toggles this panel off and opens DailyActivityPanel in its place.
		closeBtn.onClick.AddListener(() =>
		{
			UIMgr.Instance.TogglePanel (this.GetType ());
			UIMgr.Instance.FindPanel<DailyActivityPanel> ().Open ();
		});

		Account.Instance.character.DailyRewardsStateChanged += OnDailyRewardStateChanged;

		PopulateRewardList ();


		// The claim listener is added only when a claim is possible; otherwise the button stays
		// visible but inactive.
		if (Account.Instance.character.CanClaimTodaysDailyReward ()) {
			claimBtn.onClick.AddListener (OnClaimClick);
			claimBtn.interactable = true;
		} else
			claimBtn.interactable = false;
	}

	protected override void OnExit()
	{
		dailyRewardItemDisplayRoot.ClearChildren();

		closeBtn.onClick.RemoveAllListeners();
		claimBtn.onClick.RemoveAllListeners ();

		Account.Instance.character.DailyRewardsStateChanged -= OnDailyRewardStateChanged;
	}

	public void OnClaimClick()
	{
		// OnClaimSuccess releases the lock; on failure, releasing it is left to the error callback
		// passed here.
		UIMgr.Instance.IsUILocked = true;
		DailyRewardsMessages.ClaimToday(
			new NetMsg.CallbackDelegate(OnClaimSuccess),
			new NetMsg.CallbackDelegate(ErrorPanel.DoStandardErrorUnlockUI));
	}

	void OnClaimSuccess(NetMsg.Response response)
	{
		UIMgr.Instance.IsUILocked = false;
		claimBtn.interactable = false;
		Rewards.EphemeralResponse r = new Rewards.EphemeralResponse();
		response.DeserializeInto(r);
		
		// Only the first loot entry is shown, so the response is expected to carry at least one.
		ItemInfoPopup.ShowReward (r.rewards.loot [0], false, true);
	}

	void OnDailyRewardStateChanged()
	{
		PopulateRewardList();
	}

	void UpdateStatusText()
	{
		string statusTemplate = LanguageManager.instance.GetValue ("DailyRewardsStatus");
		// The template receives the index of the next reward day as its single argument.
		string newStatus = string.Format(statusTemplate,
			Account.Instance.character.dailyRewardsState.nextRewardDayIndex);
		statusText.text = newStatus;
	}

	/// <summary>
	/// Rebuilds every row from dailyRewardsState. Days before nextRewardDayIndex are marked as
	/// passed. The day equal to it is marked current only while a claim is possible. Example: with
	/// nextRewardDayIndex 2 and a claim available, days 0 and 1 get setToday true, day 2 is built
	/// with the highlight flag and snapped to, and later days are plain. Days with no previews are
	/// skipped entirely.
	/// </summary>
	void PopulateRewardList()
	{
		DailyRewardsState daily_rewards = Account.Instance.character.dailyRewardsState;

		dailyRewardItemDisplayRoot.ClearChildren();

		bool setToday = true;
		DailyRewardItem currentItem = null;

		for (int i = 0; i < daily_rewards.rewardDays.Length; i++) {
			var reward = daily_rewards.rewardDays [i];
			setToday = false;

			if (reward == null || reward.rewardPreviews == null)
				continue;

			// Each earlier day overwrites todaysRewardItem, so it ends up showing the last passed
			// day, unless a current day follows and overwrites it again.
			if (daily_rewards.nextRewardDayIndex > i) { //PREVIOUS REWARD
				setToday = true;
				todaysRewardItem.Set (reward.rewardPreviews [0], setToday);
			}

			UnityEngine.Events.UnityAction claim = null;
			if (Account.Instance.character.dailyRewardsState.nextRewardDayIndex == i && !setToday && Account.Instance.character.CanClaimTodaysDailyReward()) { //CURRENT REWARD
				claim = new UnityEngine.Events.UnityAction (OnClaimClick);
				todaysRewardItem.Set (reward.rewardPreviews [0], setToday);
			}
				
			if (reward == null || reward.rewardPreviews == null)
				continue;
			
			var instance = Instantiate(dailyRewardItemPrefab);
			instance.transform.SetParent(dailyRewardItemDisplayRoot);
			instance.transform.Reset();

			if (claim != null) { //CURRENT REWARD
				instance.Set (reward.rewardPreviews [0], setToday, true);
				currentItem = instance;
			} else
				instance.Set (reward.rewardPreviews [0], setToday);
			// A VIP badge appears only when the day defines a positive VIP level for doubling.
			if (reward.doubleAtVip > 0)
				instance.SetVip (reward.doubleAtVip);
		}

		if (currentItem != null)
			SnapTo (currentItem.GetComponent<RectTransform> ());
	}

	/// <summary>
	/// Forces a layout pass so positions are current, then moves the content so the target sits at
	/// its origin, plus a 100-unit offset. Example: a target at local y -450 gives anchoredPosition
	/// y = 0 - (-450) - 100 = 350.
	/// </summary>
	public void SnapTo(RectTransform target)
	{
		Canvas.ForceUpdateCanvases ();
		var contentCenterPoint = (Vector2)dailyRewardItemDisplayRoot.transform.InverseTransformPoint (dailyRewardItemDisplayRoot.transform.position);
		var targetCenterPoint = (Vector2)dailyRewardItemDisplayRoot.transform.InverseTransformPoint (target.transform.position);
		var counterContentCenter = new Vector2(0, (contentCenterPoint - targetCenterPoint).y - 100);
		dailyRewardItemDisplayRoot.anchoredPosition = counterContentCenter;
	}
}
