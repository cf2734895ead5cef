using System;
using UnityEngine;

public class FuseDelegate : MonoBehaviour
{
    static FuseDelegate _instance;
    public static FuseDelegate Instance { get { return _instance; } }

    private FuseSDK _fuse;

    private string _zoneId;

    public event Action<bool> AdAvailabilityChanged;

    public static void Initialize()
    {
        if (_instance == null)
        {
            GameObject fuseObj = GameObject.Find("FuseSDK");
            if (fuseObj != null)
            {
                FuseSDK fuse = fuseObj.GetComponent<FuseSDK>();
                if (fuse != null)
                {
                    // Fetch app configuration from the server.
                    AdMessages.Config(delegate(NetMsg.Response success)
                    {
                        AdConfig config = new AdConfig();
                        success.DeserializeInto("ad_config", config);

                        // Add manager to the scene.
                        _instance = fuseObj.AddComponent<FuseDelegate>();
                        _instance.InitializeWithConfig(config);

                    }, delegate(NetMsg.Response error)
                    {
                        Debug.LogError("Fuse Initialization Failed: Unable to retrieve config from server.\n");
                    });
                }
            }
        }
    }

    public FuseSDK Fuse
    {
        get
        {
            if (_fuse == null)
            {
                _fuse = gameObject.GetComponent<FuseSDK>();
            }

            return _fuse;
        }
    }

    public string ZoneId
    {
        get
        {
            if (_zoneId == null)
            {
                _zoneId = string.Empty;
            }
            
            return _zoneId;
        }
        set { _zoneId = value; }
    }

	public bool IsZoneRewarded
    {
		get { return FuseSDK.ZoneHasRewarded(ZoneId); }
	}

    public bool IsAdAvailable
    {
        get { return FuseSDK.IsAdAvailableForZoneID(ZoneId); }
    }
    
    public void InitializeWithConfig(AdConfig config) 
    {
        try
        {
            Fuse.iOSAppID = config.iosConfig.appId;
            Fuse.AndroidAppID = config.androidConfig.appId;

            if(Application.platform == RuntimePlatform.IPhonePlayer)
                ZoneId = config.iosConfig.zoneId;
            else if(Application.platform == RuntimePlatform.Android)
                ZoneId = config.androidConfig.zoneId;

            // Register Fuse events
            RegisterEventHandlers();

            // Start the Fuse session
            FuseSDK.StartSession();
        }
        catch
        {
            Debug.Log("[FuseSDK] Unable to Initialize Fuse SDK.");
        }
    }
    
    // OnDestroy() is called when the GameObject containing this object is destroyed.
    private void OnDestroy()
    {
        // Unregister Fuse event handlers
        UnregisterEventHandlers();

        // cleanup
        this.AdAvailabilityChanged = null;
        this.ZoneId = null;
        this._fuse = null;

        _instance = null;
    }
    
    #region Event Handling
    private void RegisterEventHandlers()
    {
        // Session
        FuseSDK.SessionStartReceived += OnSessionStartReceived;
        FuseSDK.SessionLoginError += OnSessionLoginError;
        
        // Ads
        FuseSDK.AdAvailabilityResponse += OnAdAvailabilityResponse;
        FuseSDK.AdWillClose += OnAdWillClose;
        FuseSDK.RewardedAdCompletedWithObject += OnRewardedAdCompletedWithObject;
        
        // IAP Offers
        FuseSDK.IAPOfferAcceptedWithObject += OnIAPOfferAcceptedWithObject;
        
        // Virtual Goods
        FuseSDK.VirtualGoodsOfferAcceptedWithObject += OnVirtualGoodsOfferAcceptedWithObject;
        FuseSDK.PurchaseVerification += OnPurchaseVerification;
        
        // Game Configurations
        FuseSDK.GameConfigurationReceived += OnGameConfigurationReceived;
        
        // In-App Notifications
        FuseSDK.NotificationAction += OnNotificationAction;
        FuseSDK.NotificationWillClose += OnNotificationWillClose;
    }
    
    private void UnregisterEventHandlers()
    {
        // Session
        FuseSDK.SessionStartReceived -= OnSessionStartReceived;
        FuseSDK.SessionLoginError -= OnSessionLoginError;
        
        // Ads
        FuseSDK.AdAvailabilityResponse -= OnAdAvailabilityResponse;
        FuseSDK.AdWillClose -= OnAdWillClose;
        FuseSDK.RewardedAdCompletedWithObject -= OnRewardedAdCompletedWithObject;
        
        // IAP Offers
        FuseSDK.IAPOfferAcceptedWithObject -= OnIAPOfferAcceptedWithObject;
        
        // Virtual Goods
        FuseSDK.VirtualGoodsOfferAcceptedWithObject -= OnVirtualGoodsOfferAcceptedWithObject;
        FuseSDK.PurchaseVerification -= OnPurchaseVerification;
        
        // Game Configurations
        FuseSDK.GameConfigurationReceived -= OnGameConfigurationReceived;
        
        // In-App Notifications
        FuseSDK.NotificationAction -= OnNotificationAction;
        FuseSDK.NotificationWillClose -= OnNotificationWillClose;
    }
    #endregion
    
    public void SetUser(string id) 
    {
        FuseSDK.SetRewardedVideoUserID(id.ToString());
    }
    
    public void PreloadAd()
    {
        FuseSDK.PreloadAdForZoneID(this.ZoneId);
    }
    
    public void ShowAd()
    {
        FuseSDK.ShowAdForZoneID(this.ZoneId, null);
    }
    
    #region Event Handling
    // Session

    // This method is called when start call is successful.
    private void OnSessionStartReceived()
    {
        SetUser(Account.Instance.dbid.ToString());

        PreloadAd();
    }
    
    // This method is called when start call throws Fuse Error in the result
    private void OnSessionLoginError(FuseMisc.FuseError error)
    {
    }
    
    // Ads
    // This method is called when the availability of an ad changes (Ad response) or when checkAdAvailability 
    // request finishes.
    private void OnAdAvailabilityResponse(bool adAvailable, FuseMisc.FuseError error)
    {
        if(adAvailable)
        {
        }
        else
        {
            print(error.ToString());
        }
        
        if(AdAvailabilityChanged != null)
            AdAvailabilityChanged(adAvailable);

    }
    
    // This method is called when the ad view will be closed.
    private void OnAdWillClose()
    {
        PreloadAd();

        if(AdAvailabilityChanged != null)
            AdAvailabilityChanged(IsAdAvailable);
    }
    
    // This method is called when an ad completes with a RewardedInfo object
    private void OnRewardedAdCompletedWithObject(FuseMisc.RewardedInfo info)
    {
        if(AdAvailabilityChanged != null)
            AdAvailabilityChanged(IsAdAvailable);
    }
    
    // IAP Offers
    
    // This method is called when an ad accepts with a IAP Object
    private void OnIAPOfferAcceptedWithObject(FuseMisc.IAPOfferInfo info)
    {
    }
    
    // Virtual Goods
    
    // This method is called when a virtual goods offer is accepted with a VGOfferInfo object.
    private void OnVirtualGoodsOfferAcceptedWithObject(FuseMisc.VGOfferInfo info)
    {
    }
    
    // This method is called when a virtual goods offer comes with purchase verification.
    private void OnPurchaseVerification(int verified, string transactionId, string originalTransactionId)
    {
    }
    
    // Game Configuration
    
    // This method is called when game configuration is received from the server. 
    // This is triggered only if the game calls retrieveGameConfiguration method.
    private void OnGameConfigurationReceived()
    {
    }
    
    // In-App Notification
    // This method is called when a user acts on the In-App Notification.
    private void OnNotificationAction(string action)
    {
    }
    
    // This method is called when In-App Notification will be closed.
    private void OnNotificationWillClose()
    {
    }
    #endregion    
}
