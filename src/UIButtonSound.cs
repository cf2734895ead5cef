/*
 * Plays a click sound whenever the attached Button is clicked. If an inspector override clip is
 * set it is used; otherwise a clip comes from one of three size pools held in static fields that
 * every instance shares. The first instance to start launches the single load coroutine, which
 * waits for the asset bundle manager, loads three bundles and fills both the fixed clip arrays and
 * the working jukebox lists. Until that finishes, clicks with no override are silent. Reset clears
 * all shared state so that the next button to start loads the sounds again.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Button))]
public class UIButtonSound : MonoBehaviour {

    public enum SoundType {
        Small,
        Medium,
        Large,
    }

    /// <summary>
    /// Full clip sets per size, null until loading completes; smallSounds being non-null is the
    /// signal that the other five fields are ready too.
    /// </summary>
    private static AudioClip[] smallSounds = null;
    private static AudioClip[] mediumSounds = null;
    private static AudioClip[] largeSounds = null;
    /// <summary>
    /// Working lists passed, together with the full arrays, to the Jukebox extension on each click;
    /// they are built as copies so the full arrays stay intact.
    /// </summary>
    private static List<AudioClip> jukeboxSmall;
    private static List<AudioClip> jukeboxMedium;
    private static List<AudioClip> jukeboxLarge;

    public SoundType soundType = SoundType.Small;
    public AudioClip overrideClip;
    /// <summary>
    /// Set while a load is under way so buttons started during it don't launch a second coroutine;
    /// a finished load leaves it true, and Start then skips anyway because smallSounds is non-null.
    /// </summary>
    private static bool loading;
    private Coroutine loadRoutine;

    private IEnumerator LoadSounds() {

        loading = true;

        while (!SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.isReady) {
            yield return null;
        }

        SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.LoadAssetBundle("ui_sound_button_small", false );
        SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.LoadAssetBundle("ui_sound_button_medium", false);
        SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.LoadAssetBundle("ui_sound_button_large", false);

        string err = null;
        LoadedAssetBundle small = null;
        LoadedAssetBundle med = null;
        LoadedAssetBundle large = null;

        // Polls every frame until all three bundles are available; a bundle already found is not
        // asked for again.
        while (small == null || med == null || large == null) {
            if (small == null) {
                small = SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.GetLoadedAssetBundle("ui_sound_button_small", out err, false);
                if (err != null) { Debug.LogError(err); loading = false; yield break; }
            }
            if (med == null) {
                med = SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.GetLoadedAssetBundle("ui_sound_button_medium", out err, false);
                if (err != null) { Debug.LogError(err); loading = false; yield break; }
            }
            if (large == null) {
                large = SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance.GetLoadedAssetBundle("ui_sound_button_large", out err, false);
                if (err != null) { Debug.LogError(err); loading = false; yield break; }
            }
            yield return null;
        }

        AssetBundleRequest reqSmall = small.m_AssetBundle.LoadAllAssetsAsync<AudioClip>();
        AssetBundleRequest reqMed = med.m_AssetBundle.LoadAllAssetsAsync<AudioClip>();
        AssetBundleRequest reqLarge = large.m_AssetBundle.LoadAllAssetsAsync<AudioClip>();

        while (!reqSmall.isDone || !reqMed.isDone || !reqLarge.isDone)
            yield return null;

        UnityEngine.Object[] smallObj = reqSmall.allAssets;
        UnityEngine.Object[] medObj = reqMed.allAssets;
        UnityEngine.Object[] largeObj = reqLarge.allAssets;

        // The arrays and lists are filled within one frame with no yield in between, so Play never
        // sees smallSounds set while the jukebox lists are still null.
        smallSounds = new AudioClip[smallObj.Length];
        mediumSounds = new AudioClip[medObj.Length];
        largeSounds = new AudioClip[largeObj.Length];

        for (int i = 0; i < smallObj.Length; i++) {
            smallSounds[i] = smallObj[i] as AudioClip;
        }
        for (int i = 0; i < medObj.Length; i++) {
            mediumSounds[i] = medObj[i] as AudioClip;
        }
        for (int i = 0; i < largeObj.Length; i++) {
            largeSounds[i] = largeObj[i] as AudioClip;
        }

        jukeboxSmall = new List<AudioClip>(smallSounds);
        jukeboxMedium = new List<AudioClip>(mediumSounds);
        jukeboxLarge = new List<AudioClip>(largeSounds);
    }

    private void Start() {
        // Checking both fields means only the first button to start runs LoadSounds, and it runs
        // on that button's own component.
        if (smallSounds == null && !loading) {
            loadRoutine = StartCoroutine(LoadSounds());
        }
    }

    /// <summary>
    /// The listener is added on enable and removed on disable, so toggling the object never
    /// registers Play twice.
    /// </summary>
    private void OnEnable() {
        GetComponent<Button>().onClick.AddListener(Play);
        if (smallSounds == null && !loading) {
            loadRoutine = StartCoroutine(LoadSounds());
        }
    }

    private void OnDisable() {
        GetComponent<Button>().onClick.RemoveListener(Play);
        if (loadRoutine != null && loading && smallSounds == null) {
            StopCoroutine(loadRoutine);
            loading = false;
        }
        loadRoutine = null;
    }

    private void Play() {

        if ( overrideClip != null ) {
            UISoundMgr.PlayClip( overrideClip );
            return;
        }

        if ( smallSounds != null ) {
            AudioClip sound = null;
            // Any sound type other than Large or Medium uses the small pool.
            if (soundType == SoundType.Large) {
                sound = jukeboxLarge.Jukebox( largeSounds );
            }
            else if ( soundType == SoundType.Medium) {
                sound = jukeboxMedium.Jukebox( mediumSounds );
            }
            else {
                sound = jukeboxSmall.Jukebox(smallSounds);
            }

            if (sound != null) {
                UISoundMgr.PlayClip(sound);
            }

        }
    }

    public static void Reset() {
        smallSounds = null;
        largeSounds = null;
        mediumSounds = null;
        if( jukeboxSmall != null ) { jukeboxSmall.Clear(); jukeboxSmall = null; }
        if( jukeboxMedium != null ) { jukeboxMedium.Clear(); jukeboxMedium = null; }
        if( jukeboxLarge != null ) { jukeboxLarge.Clear(); jukeboxLarge = null; }
        loading = false;
    }
}
