/*
 * Starts AppsFlyer launch tracking only when the configured environment is "production", and later
 * event tracking runs only after that setup succeeds; exceptions in setup or tracking are logged
 * as warnings and not rethrown.
 */
using System;
using UnityEngine;

public static class AppsFlyerDelegate {
	public static bool initComplete = false;
	
	public static void Initialize()
	{
		try {
			// Initialize AppsFlyer SDK
			string environment = Config.GetString("env");
			if(environment == "production") {
				string devKey = Config.GetString("appsflyer_dev_key");
				AppsFlyer.setAppsFlyerKey(devKey);
				AppsFlyer.setAppID(Application.bundleIdentifier);
				AppsFlyer.setIsDebug( false );
				AppsFlyer.trackAppLaunch();
				// Set only after every setup call above returns without throwing.
				initComplete = true;
			} else {
				Debug.Log("[AppsFlyer] Initialization Aborted. Environment must be production to use AppsFlyer.");
			}
		}
		catch {
			Debug.LogWarning ("[AppsFlyer] Unable to initialize AppsFlyer.");
		}
	}
	
	public static void TrackNPEComplete () {
		if(initComplete)
		{
			try {
				AppsFlyer.trackEvent("npe", "complete");
			}
			catch {
				Debug.LogWarning ("[AppsFlyer] Unable to track npe complete");
			}
		}
	}

} // class AppsFlyerDelegate
