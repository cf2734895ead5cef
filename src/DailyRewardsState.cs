/*
 * Holds the daily reward calendar read from the server and keeps the related device and in-game
 * notifications in step with the time until the next reward. Only a change to that timer during
 * serialization reschedules notifications.
 */
using System;
using System.Collections.Generic;

using TalreRia;


public class DailyRewardsState : JsonSerializable.ISerializable {
    public Timestamp timeUntilNextReward;
    public int nextRewardDayIndex;

    public RewardDay[] rewardDays;

    public class RewardDay : JsonSerializable.ISerializable {
        public string symbol;
        public int id;
        public int doubleAtVip;
        public List<Reward> rewardPreviews;

        public void Serialize(JsonSerializable.IStreamSerializer s) {
            s.Serialize("id", ref id);
            s.Serialize("symbol", ref symbol);
            s.Serialize("double_at_vip", ref doubleAtVip);
            s.SerializeList("rewards", ref rewardPreviews);
        }
    }

    public void Serialize(JsonSerializable.IStreamSerializer s) {
        var dirty = false;
        // Only the timestamp reports a change here, so edits to the day index or reward days alone
        // do not reschedule notifications.
        dirty |= s.SerializeTimestamp("seconds_until_next_reward", ref timeUntilNextReward);
        s.Serialize("today_reward_day_index", ref nextRewardDayIndex);

        s.SerializeArray("reward_days", ref rewardDays);

        if (dirty) {
            UpdateNotifications();
        }
    }

    public Reward RewardForToday() {
        // Uses the first preview of the current day; assumes the index is inside rewardDays and
        // that day has at least one preview.
        return rewardDays[nextRewardDayIndex].rewardPreviews[0];
    }

    /// <summary>
    /// Both pending notifications with the key are cancelled first, so repeated calls never leave
    /// duplicates. New ones are scheduled only if the next reward is still in the future.
    /// </summary>
    public void UpdateNotifications() {
        // Remove any existing notifications
        Notification.RemoveScheduledLocalNotification("STT.DAILY.AVAIL");
        Notification.instance.CancelInGameNotification("STT.DAILY.AVAIL");

        // Now reschedule if needed.
        if (timeUntilNextReward.SecondsFromNow > 0) {
            var timerElapsedDaily = TimeSpan.FromSeconds(timeUntilNextReward.SecondsFromNow);

            NotificationDef.TryNotify("daily_avail_1", timerElapsedDaily, null, null);

            // The second definition also supplies a callback that opens a popup titled with the
            // notification message.
            NotificationDef.TryNotify(
                "daily_avail_2", timerElapsedDaily, null,
                delegate(string key, string message) {
                    NotificationPopupPanel.Build().Title(message).Show();
                }
            );
        }
    }
}
