// Stand-in for the Prime31 Etcetera Android plug-in (see README): local notifications are logged, never shown, and none arrive.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public class AndroidNotificationConfiguration
    {
        public long secondsFromNow;
        public string title, subtitle, tickerText;
        public string extraData;
        public string smallIcon;
        public int requestCode;

        public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
        {
            this.secondsFromNow = secondsFromNow;
            this.title = title;
            this.subtitle = subtitle;
            this.tickerText = tickerText;
        }
    }

    public static class EtceteraAndroid
    {
        public static void scheduleNotification(AndroidNotificationConfiguration config)
        {
            Debug.Log("[Etcetera stand-in] notification " + config.requestCode + " in " + config.secondsFromNow + " s: " + config.subtitle);
        }

        public static void cancelNotification(int requestCode) => Debug.Log("[Etcetera stand-in] cancel notification " + requestCode);

        // On a phone this reports the notification that launched the app; here there is none.
        public static void checkForNotifications() { }
    }

    public static class EtceteraAndroidManager
    {
#pragma warning disable CS0067 // no device notification ever arrives here
        public static event Action<string> notificationReceivedEvent;
#pragma warning restore CS0067
    }

    // The plug-in's JSON object: a dictionary of names to values.
    public class JsonObject : Dictionary<string, object> { }
}
