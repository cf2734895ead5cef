// Stand-in for the AppsFlyer analytics SDK (see README): logs each call and does nothing else.
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
    static void Log(string call, object value) => Debug.Log("[AppsFlyer stand-in] " + call + ": " + value);

    public static void setAppsFlyerKey(string key) => Log("setAppsFlyerKey", key);
    public static void setAppID(string appId) => Log("setAppID", appId);
    public static void setIsDebug(bool isDebug) => Log("setIsDebug", isDebug);
    public static void trackAppLaunch() => Log("trackAppLaunch", "");
    public static void trackEvent(string eventName, string eventValue) => Log("trackEvent", eventName + "=" + eventValue);
    /// <summary>
    /// Logs only the event name and drops eventValues, whereas the AppsFlyer SDK sends those values
    /// with the event.
    /// </summary>
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) => Log("trackRichEvent", eventName);
    public static void setCurrencyCode(string currencyCode) => Log("setCurrencyCode", currencyCode);
    public static void setCustomerUserID(string customerUserId) => Log("setCustomerUserID", customerUserId);
}
