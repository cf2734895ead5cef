/*
 * Converts integer time values to DateTime and formats durations and elapsed times as short
 * English strings. Both epoch helpers treat their argument as an offset from the Unix epoch in
 * UTC, one in seconds and one in milliseconds. The DateTime overload of FormatTimeAgo reduces its
 * input to whole seconds and delegates to the long overload.
 */
using System;
using DateTime = System.DateTime;
using Random = UnityEngine.Random;

namespace TalreRia
{
    public static class TimeUtil
    {
        /// <summary>
        /// Uses HH:MM:SS from one hour up, so 3725 gives "01:02:05", and MM:SS below one hour, so
        /// 125 gives "02:05".
        /// </summary>
        public static string SecsToString(int seconds)
        {
            return seconds >= 3600
                ? string.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, (seconds / 60) % 60, seconds % 60)
                : string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
        }
		
        public static DateTime TimeSinceHeartbeat(long heartbeat) {
            DateTime epoch = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);
            return epoch.AddSeconds(heartbeat);
        }
		
        public static DateTime TimeSinceEpoch(long milliseconds) {
            DateTime epoch = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);
            return epoch.AddMilliseconds(milliseconds);
        }
		
		public static string FormatTimeAgo(DateTime timeAgo)
		{
			// Math.Abs makes a future time read the same as a past time at the same distance.
			return FormatTimeAgo(Convert.ToInt64(Math.Abs((DateTime.UtcNow -timeAgo).TotalSeconds)));
		}
		
        /// <summary>
        /// Sorts elapsed seconds into phrases. For example, 100000 seconds is past the 24-hour
        /// bucket but under 48 hours, which gives "yesterday". Forty days gives "one month ago"
        /// because months count whole 30-day periods.
        /// </summary>
        public static string FormatTimeAgo(long secondsAgo)
        {
            DateTime timeAgo = DateTime.UtcNow.AddSeconds(secondsAgo * -1L);
            TimeSpan diff = new TimeSpan(DateTime.UtcNow.Ticks - timeAgo.Ticks);
			double totalSeconds = Math.Abs(diff.TotalSeconds);
			
            if (totalSeconds < 1 * 60)
            {
                return diff.Seconds == 1 ? "one second ago" : diff.Seconds + " seconds ago";
            }

            if (totalSeconds < 2 * 60)
            {
                return "a minute ago";
            }

            if (totalSeconds < 45 * 60)
            {
                return diff.Minutes + " minutes ago";
            }

            if (totalSeconds < 90 *60)
            {
                return "an hour ago";
            }

            if (totalSeconds < 24 * 60 * 60)
            {
                return diff.Hours + " hours ago";
            }

            if (totalSeconds < 48 * 60 * 60)
            {
                return "yesterday";
            }

            if (totalSeconds < 30 * 24 * 60 * 60)
            {
                return diff.Days + " days ago";
            }

            if (totalSeconds < 12 * 30 * 24 * 60 * 60) {
                int months = Convert.ToInt32(Math.Floor(diff.Days/30.0D));
                return months <= 1 ? "one month ago" : months + " months ago";
            }

            int years = Convert.ToInt32(Math.Floor(diff.Days / 365.0D));
            return years <= 1 ? "one year ago" : years + " years ago";
        }
    }
}
