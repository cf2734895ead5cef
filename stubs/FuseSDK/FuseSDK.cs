// Stand-in for the Fuse ads SDK, FuseSDK and FuseMisc (see README): logs each call; no ad is ever available and no event is raised.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FuseMisc
{
    public enum FuseError { NONE }
    public struct RewardedInfo { }
    public struct IAPOfferInfo { }
    public struct VGOfferInfo { }
}

public class FuseSDK : MonoBehaviour
{
    public string iOSAppID;
    public string AndroidAppID;

#pragma warning disable CS0067 // the ad service is not here, so these never fire
    public static event Action SessionStartReceived;
    public static event Action<FuseMisc.FuseError> SessionLoginError;
    public static event Action<bool, FuseMisc.FuseError> AdAvailabilityResponse;
    public static event Action AdWillClose;
    public static event Action<FuseMisc.RewardedInfo> RewardedAdCompletedWithObject;
    public static event Action<FuseMisc.IAPOfferInfo> IAPOfferAcceptedWithObject;
    public static event Action<FuseMisc.VGOfferInfo> VirtualGoodsOfferAcceptedWithObject;
    public static event Action<int, string, string> PurchaseVerification;
    public static event Action GameConfigurationReceived;
    public static event Action<string> NotificationAction;
    public static event Action NotificationWillClose;
#pragma warning restore CS0067

    static void Log(string call) => Debug.Log("[FuseSDK stand-in] " + call);

    /// <summary>
    /// The Fuse SDK starts a session here and answers with SessionStartReceived or
    /// SessionLoginError, which this stub never raises.
    /// </summary>
    public static void StartSession() => Log("StartSession");
    public static void SetRewardedVideoUserID(string userId) => Log("SetRewardedVideoUserID " + userId);
    public static void PreloadAdForZoneID(string zoneId) => Log("PreloadAdForZoneID " + zoneId);
    public static void ShowAdForZoneID(string zoneId, Dictionary<string, string> options) => Log("ShowAdForZoneID " + zoneId + ": no ad available");
    public static bool IsAdAvailableForZoneID(string zoneId) => false;
    public static bool ZoneHasRewarded(string zoneId) => false;
}
