/*
 * Holds configuration sent by the server: realm ids, commerce settings, notification definitions
 * and player environment flags. Config.Serialize turns the notification_defs list into a
 * dictionary keyed by symbol. The static NotificationDef.TryNotify looks a definition up in
 * ConfigFromServer.Instance.platform.notificationDefs, fills in its span when none is given, and
 * schedules a local or in-game notification.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static JsonSerializable;

namespace TalreRia
{
	public sealed class Config : ISerializable
	{
		public Realm realm;
		public CommerceConfig commerce;
		public Dictionary<string, NotificationDef> notificationDefs;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("realm", ref realm);
            s.Serialize("commerce", ref commerce);
            
			// The dictionary is rebuilt on every pass, so it holds only the definitions from the
			// latest pass.
			List<NotificationDef> defs = new List<NotificationDef>();
			notificationDefs = new Dictionary<string, NotificationDef>();
			s.SerializeList("notification_defs", ref defs);
			for (int i = 0; i < defs.Count; ++i) {
				// Dictionary.Add throws on a repeated key, so each definition's symbol must be
				// unique and non-null.
				notificationDefs.Add(defs[i].symbol, defs[i]);
			}
		}
	}

	public sealed class Realm: ISerializable
	{
		public long cid;
        public string pid;
        
        public void Serialize(IStreamSerializer s)
		{
			s.Serialize("cid", ref cid);
            s.Serialize("pid", ref pid);
        }
	}

	public sealed class NotificationDef : ISerializable {
		public string symbol;
		public string noteId;
		public string type;
		public int trackingId;
		public string title;
		public string message;
		public bool enabled;
		public bool restrictTime;
		public int days;
		public int hours;
		public int minutes;
		public int seconds;

		public void Serialize(IStreamSerializer s) {
			s.Serialize("symbol", ref symbol);
			s.Serialize("note_id", ref noteId);
			s.Serialize("type", ref type);
			s.Serialize("tracking_id", ref trackingId);
			s.Serialize("title", ref title);
			s.Serialize("message", ref message);
			s.Serialize("enabled", ref enabled);
			s.Serialize("restrict_time", ref restrictTime);
			s.Serialize("days", ref days);
			s.Serialize("hours", ref hours);
			s.Serialize("minutes", ref minutes);
			s.Serialize("seconds", ref seconds);
		}

		public TimeSpan timeSpan() {
			// Sums only the positive parts: days 1, hours 2 and minutes -5 give one day and two
			// hours.
			TimeSpan span = new TimeSpan(0);
			if (days > 0) { span = span.Add(TimeSpan.FromDays(days)); }
			if (hours > 0) { span = span.Add(TimeSpan.FromHours(hours)); }
			if (minutes > 0) { span = span.Add(TimeSpan.FromMinutes(minutes)); }
			if (seconds > 0) { span = span.Add(TimeSpan.FromSeconds(seconds)); }
			return span;
		}

		public void TryNotify(TimeSpan timeFromNow, Dictionary<string,object> customData = null, Notification.InGameNotificationCB callback = null) {
			if (!enabled) {
				return;
			}

			// A zero span, whether passed in or defaulted, means the span configured through
			// timeSpan() is used.
			if (timeFromNow == default(TimeSpan)) {
				timeFromNow = timeSpan();
			}

			// Only the types local and ingame schedule anything; the in-game path takes the
			// message and callback but not the title or custom data.
			switch (type) {
			case "local" : Notification.ScheduleLocalNotification(noteId, trackingId, title, message, timeFromNow , restrictTime, customData); break;
			case "ingame" : Notification.instance.ScheduleInGameNotification(noteId, message, timeFromNow, callback);break;
			}
		}

		public static void TryNotify(string key, TimeSpan timeFromNow=default(TimeSpan), Dictionary<string, object> customData = null, Notification.InGameNotificationCB callback = null) {
			NotificationDef @notification;
			// An unknown key returns without scheduling anything.
			if (!ConfigFromServer.Instance.platform.notificationDefs.TryGetValue(key, out @notification)) {
				return;
			}
			@notification.TryNotify(timeFromNow, customData, callback);
		}
	}

    public class PlayerEnvironment : ISerializable
    {
        public List<string> tutorials = new List<string>();
        public string current_tutorial;
        public int background_idle_period;
        public int hud_special_offer_poll_frequency;

        /// <summary>
        /// A poll frequency of 0 turns the HUD special offer poll off.
        /// </summary>
        public bool HudSpecialOfferPollDisabled { get { return hud_special_offer_poll_frequency == 0; } }

        
        public void Serialize(IStreamSerializer s)
        {
            s.SerializeList("tutorials", ref tutorials);
            s.Serialize("current_tutorial", ref current_tutorial);
            s.Serialize("background_idle_period", ref background_idle_period);
            s.Serialize("hud_special_offer_poll_frequency", ref hud_special_offer_poll_frequency);
        }
    }

}
