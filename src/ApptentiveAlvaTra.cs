/*
 * Forwards game events to the Apptentive Android SDK through Unity's Java interop. The first
 * instance to run Start becomes the static singleton, survives scene loads and subscribes to
 * level, dispute and purchase events; later instances destroy their GameObject. Each handler turns
 * its event into Apptentive engage calls or custom person data. The static helpers reach the Java
 * class and current activity through the singleton, which looks both up lazily and caches them
 * once found.
 */
using System;
using UnityEngine;

public class ApptentiveAlvaTra : MonoBehaviour {
    private static ApptentiveAlvaTra instance = null;

    private AndroidJavaClass _apptentiveClass;
    private AndroidJavaObject _currentActivity;

    /// <summary>
    /// Looks up the Java class on first access and caches it; if the lookup fails the field stays
    /// null, so the next access tries the lookup again.
    /// </summary>
    private AndroidJavaClass ApptentiveClass {
        get {
            if (_apptentiveClass == null) {
                try { // we're in-game without a Java plugin, dudes!
                    AndroidJavaClass apptentiveClass = new AndroidJavaClass("com.apptentive.android.sdk.Apptentive");
                    if (apptentiveClass != null) {
                        _apptentiveClass = apptentiveClass;
                    } else {
                        Debug.Log("Apptentive: Could not find Apptentive Class!");
                    }

                } catch(System.Exception ex) {
                    Debug.Log("Apptentive: Could not find Apptentive Class, an error occurred => " + ex.Message);

                    _apptentiveClass = null;
                }
            }

            return _apptentiveClass;
        }
    }

    /// <summary>
    /// Reads UnityPlayer.currentActivity once and caches it; a null result or an exception leaves
    /// the cache empty, so a later access tries again.
    /// </summary>
    private AndroidJavaObject CurrentActivity {
        get {
            if (_currentActivity == null) {
                try {
                    AndroidJavaClass unityActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    AndroidJavaObject currentActivity = unityActivity.GetStatic<AndroidJavaObject>("currentActivity");
                    if (currentActivity != null) {
                        _currentActivity = currentActivity;
                    } else {
                        Debug.Log("Apptentive: Could not find Current Activity!");
                    }
                } catch (System.Exception ex) {
                    Debug.Log("Apptentive: Could not find Current Activity, an error occurred => " + ex.Message);
                    _currentActivity = null;
                }
            }

            return _currentActivity;
        }
    }

    private void Start() {
        if (instance == null) {
            instance = this;
            
			// Keeps this object alive across scene loads, so the singleton and its event
			// subscriptions persist.
			DontDestroyOnLoad(this);
            
			string apiKey = Config.GetString("apptentive_api_key");
			Initialize(apiKey);
			
			Account.Instance.character.LevelChanged += OnLevelChanged;
			Account.Instance.character.DisputeCompleted += OnDisputeCompleted;
			
			PurchaseDelegate.PurchaseSuccessful += OnPurchaseSuccessful;
        } else if (instance != this) {
            Destroy(gameObject);
        }
    } // Start

	void OnDestroy() {
		Account.Instance.character.LevelChanged -= OnLevelChanged;
		Account.Instance.character.DisputeCompleted -= OnDisputeCompleted;
        PurchaseDelegate.PurchaseSuccessful -= OnPurchaseSuccessful;
	}

	/// <summary>
	/// Stores the new level as person data before engaging, then sends a generic event and a
	/// level-specific one; for example, level 5 sends "level_up" and "level_up_5".
	/// </summary>
	void OnLevelChanged() {
        AddPersonData("level", Account.Instance.character.level.ToString());
		Engage("level_up");
		Engage("level_up_" + Account.Instance.character.level.ToString());
	}
	
	void OnDisputeCompleted(Dispute dispute) {
		Engage("dispute_complete_" + dispute.symbol);
	}
	
	void OnPurchaseSuccessful(Unibill.PurchaseEvent purchase) {
		Engage("purchase_successful_" + purchase.PurchasedItem.Id);
	}

    public void Initialize(string iosKey) {
        Debug.Log("Apptentive AlvaTra: " + (IsApptentiveInitialized() ? "Initialization Complete" : "Not Initialized"));
    }

    /// <summary>
    /// True only when the singleton exists and both lazy lookups succeed; because each call may
    /// retry the Java lookups, a false result can become true later.
    /// </summary>
    public static bool IsApptentiveInitialized() {
        if (instance != null && instance.ApptentiveClass != null && instance.CurrentActivity != null) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns silently when Apptentive is not reachable; the boolean returned by the Java engage
    /// call is discarded.
    /// </summary>
    public static void Engage(string eventName) {
        if (!IsApptentiveInitialized()) {
            return;
        }
        instance.ApptentiveClass.CallStatic<bool>("engage", new object[] { instance.CurrentActivity, eventName });
    }

    public static void SetPersonName(string name) {
        instance.ApptentiveClass.CallStatic("setPersonName", new object[] { instance.CurrentActivity, name });
    }

    public static void SetPersonEmail(string email) {
        instance.ApptentiveClass.CallStatic("setPersonEmail", new object[] { instance.CurrentActivity, email });
    }

    public static void AddPersonData(string key, string data) {
        if (!IsApptentiveInitialized()) {
            return;
        }
        instance.ApptentiveClass.CallStatic("addCustomPersonData", new object[] { instance.CurrentActivity, key, data });
    }

    public static void AddDeviceData(string key, string data) {
        instance.ApptentiveClass.CallStatic("addCustomDeviceData", new object[] { instance.CurrentActivity, key, data });
    }

    public static bool ShowMessageCenter() {
        return instance.ApptentiveClass.CallStatic<bool>("showMessageCenter", new object[] { instance.CurrentActivity });
    }
}
