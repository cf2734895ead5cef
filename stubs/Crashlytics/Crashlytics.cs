// Stand-in for the Crashlytics crash report SDK (see README): logs each call and does nothing else.
using UnityEngine;

public static class Crashlytics
{
    public static void SetUserIdentifier(string identifier) => Debug.Log("[Crashlytics stand-in] user " + identifier);
    public static void SetKeyValue(string key, string value) => Debug.Log("[Crashlytics stand-in] " + key + "=" + value);
}
