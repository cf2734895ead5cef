/*
 * Unity component that gives AppsFlyer its developer key when the scene starts; its Update does
 * nothing.
 */
using UnityEngine;

public class StartUp : MonoBehaviour {

    // Use this for initialization
    void Start () {
        AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY_HERE");   
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
