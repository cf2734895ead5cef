/*
 * Shows the daily missions list and keeps it current while the panel is open. On enter it
 * subscribes to entitlement and character events, then either requests a mission refresh from the
 * server, with the UI locked, if the reset time has passed, or builds the list at once. Building
 * the list instantiates one monthly-card item plus one item per level-eligible activity, sorts
 * them by SortOrder and then id, and parents them under activitiesRoot. A per-second Notification
 * tick updates the reset countdown and requests a refresh when it expires, while coroutines tick
 * the monthly-card claim countdown and re-request daily rewards when their timer runs out. OnExit
 * removes the subscriptions and stops the coroutines that were started on entry.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using TalreRia;
using UnityEngine.UI;
using System;

/// <summary>
/// Missions panel.
/// </summary>
public class DailyActivityPanel : UIPanel
{
    public Button closeButton;

    public RectTransform activitiesRoot;
    public DailyActivityPrefab activityItemPrefab;

    public TMPro.TextMeshProUGUI refreshMissionsTimerLabel;

    /// <summary>
    /// Gates the MonthlyCardTimeCoroutine loop. UpdateMonthlyCardClaim sets it to true while the
    /// claim window is open and to false once it has closed, which ends the loop after its current
    /// one-second wait.
    /// </summary>
    bool updateMCTimes = false;

    /// <summary>
    /// Items built by PopulateActivities. The monthly-card handlers scan this list to find the
    /// items whose category they must update.
    /// </summary>
    List<DailyActivityPrefab> _activityPrefabs = new List<DailyActivityPrefab>();
    /// <summary>
    /// Handle kept so that PopulateActivities and OnExit can stop a pending daily-rewards request
    /// timer.
    /// </summary>
    Coroutine _dailyRewardsDataRefreshCoroutine;
    /// <summary>
    /// Handle kept so that at most one monthly-card countdown is tracked; each restart cancels the
    /// previous one first.
    /// </summary>
    Coroutine _monthlyCardTimeCoroutine;

    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Panel; } }

    protected override void OnEnter()
    {
        base.OnEnter();
        closeButton.onClick.AddListener(Close);
        Account.Instance.entitlements.OnEntitlementsUpdated += SetupMonthlyCardMissionPrefab;
        Account.Instance.character.DailyRewardsStateChanged += PopulateActivities;
        Account.Instance.character.DailyActivitiesRefreshed += PopulateActivities;
        // When the reset time has already passed, stale items are removed and nothing is populated
        // here. Building the list is left to the character event handlers subscribed above.
        if (Account.Instance.character.nextDailyActivityReset.IsComplete)
        {
            activitiesRoot.ClearChildren();
            RefreshMissions();
        }
        else
        {
            // No request is pending in this branch, so the UI is unlocked before the list is built
            // directly.
            UIMgr.Instance.IsUILocked = false;
            PopulateActivities();
        }
    }

    protected override void OnExit()
    {
        base.OnExit();
        activitiesRoot.ClearChildren();
        _activityPrefabs.Clear();
        closeButton.onClick.RemoveAllListeners();
        Account.Instance.entitlements.OnEntitlementsUpdated -= SetupMonthlyCardMissionPrefab;
        CancelDailyRewardDataRefreshCoroutine();
        CancelMonthlyCardTimeCoroutine();
        if (Notification.instance != null)
        {
            Notification.instance.EverySecond -= UpdateRefreshTimer;
        }
        Account.Instance.character.DailyRewardsStateChanged -= PopulateActivities;
        Account.Instance.character.DailyActivitiesRefreshed -= PopulateActivities;
    }

    /// <summary>
    /// Parameterless overload that matches the EverySecond event, so a tick from that event always
    /// allows a data refresh.
    /// </summary>
    private void UpdateRefreshTimer() { UpdateRefreshTimer(true); }

    /// <summary>
    /// With withDataRefresh false, only the countdown label is set, which lets PopulateActivities
    /// show the time without triggering a refresh.
    /// </summary>
    private void UpdateRefreshTimer(bool withDataRefresh)
    {
        Timestamp timer = Account.Instance.character.nextDailyActivityReset;
        refreshMissionsTimerLabel.text = timer.FormatSecondsFromNow();

        // Fires off actual refresh of activities when missions timer expires
        if(withDataRefresh && timer.IsComplete)
        {
            // Unsubscribing before the request stops later ticks from sending duplicate refreshes
            // while the reset time stays complete.
            Notification.instance.EverySecond -= UpdateRefreshTimer;
            RefreshMissions();
        }
    }

    private void CancelMonthlyCardTimeCoroutine()
    {
        if (_monthlyCardTimeCoroutine != null)
        {
            StopCoroutine(_monthlyCardTimeCoroutine);
            _monthlyCardTimeCoroutine = null;
        }
    }

    private void CancelDailyRewardDataRefreshCoroutine()
    {
        if (_dailyRewardsDataRefreshCoroutine != null)
        {
            StopCoroutine(_dailyRewardsDataRefreshCoroutine);
            _dailyRewardsDataRefreshCoroutine = null;
        }
    }

    void PopulateActivities()
    {
        CancelDailyRewardDataRefreshCoroutine();

        UpdateRefreshTimer(false);
        // Removing the handler before adding it keeps exactly one subscription when this method
        // runs repeatedly; removing a handler that is absent does nothing.
        Notification.instance.EverySecond -= UpdateRefreshTimer;
        Notification.instance.EverySecond += UpdateRefreshTimer;

        _activityPrefabs = new List<DailyActivityPrefab>();

        // for now, I want to force the monthly card to be the first thing you see on the missions page.
        DailyActivityPrefab monthlyCardMission = CreateMonthlyCardPrefab();
        _activityPrefabs.Add(monthlyCardMission);

        var activities = Account.Instance.character.dailyActivities;
        for (int i = 0; i < activities.Count; ++i)
        {
            // Activities above the character's level are skipped. For example, an activity with
            // min_level 10 is hidden for a level 8 character.
            if (activities[i].min_level > Account.Instance.character.level)
            {
                continue;
            }

            DailyActivityPrefab activityItem = Instantiate(activityItemPrefab);
            _activityPrefabs.Add(activityItem);
            DailyActivity data = activities[i];
            activityItem.Set(data);

            if (data.category == DailyActivity.Category.daily_rewards)
            {
                // The cast truncates fractional seconds, so 3599.7 becomes 3599. At zero or below,
                // no timer coroutine starts.
                int rawRewardTimerSecs = (int)Account.Instance.character.dailyRewardsState.timeUntilNextReward.SecondsFromNow;
                if (rawRewardTimerSecs > 0)
                {
                    _dailyRewardsDataRefreshCoroutine = StartCoroutine(RefreshDailyRewardsAfterInterval(rawRewardTimerSecs));
                }
            }
        }

        // SortOrder decides the order and id breaks ties, so equal SortOrders still give a stable
        // order on every rebuild. The monthly-card item is sorted too, so its final position
        // depends on its SortOrder.
        _activityPrefabs.Sort((p1, p2) =>
        {
            int sortResult = p1.SortOrder.CompareTo(p2.SortOrder);
            if( sortResult != 0 )
            {
                return sortResult;
            }
            return p1.activityData.id.CompareTo(p2.activityData.id);
        });

        activitiesRoot.ClearChildren();
        foreach( DailyActivityPrefab activity in _activityPrefabs)
        {
            // Passing false keeps each item's local transform values, so the items use the
            // layout's space rather than their world position.
            activity.transform.SetParent(activitiesRoot, false);
        }
    }

    private DailyActivityPrefab CreateMonthlyCardPrefab()
    {
        DailyActivityPrefab activityItem = Instantiate(activityItemPrefab);

        activityItem.SetupAsMonthlyCard();

        // Only the collect and renewal categories show a claim countdown, so only they start the
        // per-second coroutine.
        if (activityItem.activityData.category == DailyActivity.Category.monthly_card_daily_collect || activityItem.activityData.category == DailyActivity.Category.monthly_card_daily_renewal)
        {
            UpdateMonthlyCardClaim(activityItem);
            CancelMonthlyCardTimeCoroutine();
            _monthlyCardTimeCoroutine = StartCoroutine(MonthlyCardTimeCoroutine());
        }

        return activityItem;
    }

    private void UpdateMonthlyCardClaim(DailyActivityPrefab activityItem)
    {
        // If no owned entitlement is found, the item is left unchanged.
        Entitlements.Entitlement entitlement = Account.Instance.entitlements.FindOwnedDetailed("monthly_card_daily_collect");
        if (entitlement != null)
        {
            // The label key defaults to the available text and switches to the next-claim text
            // when the state is "claimed". The " {0}" suffix is then filled with the time left in
            // the claim window.
            string classification = "monthly_card_available";
            if (entitlement.state == "claimed")
            {
                classification = "monthly_card_nextclaim";
            }
            
            string msg = LanguageManager.instance.GetValue(classification) + " {0}";
            string timer = string.Format(msg, entitlement.cwinTimeTillClose.FormatSecondsFromNow());

            // Once the window has closed, the action button is hidden, ticking stops and
            // refreshing text is shown. After two seconds entitlements are requested again, and
            // their update event runs SetupMonthlyCardMissionPrefab to rebuild the card.
            if (entitlement.cwinTimeTillClose.IsComplete)
            {
                activityItem.actionBtn.gameObject.SetActive(false);
                updateMCTimes = false;
                activityItem.description.text = LanguageManager.instance.GetValue("monthly_card_title");
                timer = LanguageManager.instance.GetValue("monthly_card_refreshing");
                StartCoroutine(MonthlyCardRefresh());
            }
            else
            {
                updateMCTimes = true;
            }
            activityItem.timerText.text = timer;
        }
    }

    /// <summary>
    /// Runs once per second from MonthlyCardTimeCoroutine and re-evaluates only the monthly-card
    /// items.
    /// </summary>
    private void UpdateMonthlyCardRewardTime()
    {
        if (updateMCTimes)
        {
            for (int i = 0; i < _activityPrefabs.Count; ++i)
            {
                DailyActivityPrefab activityItem = _activityPrefabs[i];

                if (activityItem.activityData.category == DailyActivity.Category.monthly_card_daily_collect || activityItem.activityData.category == DailyActivity.Category.monthly_card_daily_renewal)
                {
                    UpdateMonthlyCardClaim(activityItem);
                }
            }
        }
    }



    /// <summary>
    /// Handler for entitlement updates. It re-runs the monthly-card setup for matching items,
    /// including the purchase category, and restarts the countdown only for collect and renewal.
    /// </summary>
    private void SetupMonthlyCardMissionPrefab()
    {
        for (int i = 0; i < _activityPrefabs.Count; ++i)
        {
            DailyActivityPrefab activityItem = _activityPrefabs[i];

            if (activityItem.activityData.category == DailyActivity.Category.monthly_card_daily_collect || activityItem.activityData.category == DailyActivity.Category.monthly_card_daily_renewal || activityItem.activityData.category == DailyActivity.Category.purchase_monthly_card)
            {
                activityItem.SetupAsMonthlyCard();

                if (activityItem.activityData.category == DailyActivity.Category.monthly_card_daily_collect || activityItem.activityData.category == DailyActivity.Category.monthly_card_daily_renewal)
                {
                    UpdateMonthlyCardClaim(activityItem);
                    CancelMonthlyCardTimeCoroutine();
                    _monthlyCardTimeCoroutine = StartCoroutine(MonthlyCardTimeCoroutine());
                }
            }
        }
    }

    /// <summary>
    /// The flag is checked before each wait. UpdateMonthlyCardClaim runs before this coroutine
    /// starts, so the flag already reflects the current claim window.
    /// </summary>
    protected IEnumerator MonthlyCardTimeCoroutine()
    {
        while (updateMCTimes)
        {
            yield return Yielders.Seconds(1);
            UpdateMonthlyCardRewardTime();
        }
    }

    protected IEnumerator MonthlyCardRefresh()
    {
        yield return Yielders.Seconds(2);
        EntitlementMessages.RefreshEntitlements();
    }

    protected IEnumerator RefreshDailyRewardsAfterInterval(int seconds)
    {
        yield return new WaitForSeconds(seconds);
        // The success callback does nothing, and errors go to the standard error panel.
        DailyRewardsMessages.UpdateAll( delegate ( NetMsg.Response response ) { return; }, ErrorPanel.DoStandardError);
    }

    private void RefreshMissions()
    {
        // The UI stays locked until the refresh responds. The success callback unlocks it here,
        // and the error path uses the unlocking variant of the standard error handler.
        UIMgr.Instance.IsUILocked = true;
        DailyActivityMessages.Refresh(delegate (NetMsg.Response r) {
            UIMgr.Instance.IsUILocked = false;
        }, ErrorPanel.DoStandardErrorUnlockUI);
    }
}
