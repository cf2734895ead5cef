/*
 * Plays the UI's sounds: one-shot clips, one music track (optionally faded in and out), one
 * pitched loop that slides between two pitches (sliders filling), and one clip per exclusive
 * channel loaded by bundle name (a new voice-over stops the previous one). Every call works through
 * the one instance, created on first use, with an AudioSource per purpose.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UISoundMgr : SingletonMonoBehaviour<UISoundMgr, CreateOnRequest> {

	/// <summary>
	/// Each channel holds at most one source and one loaded bundle, and only Music loops.
	/// </summary>
	public enum ExclusiveChannel {
		Music,
		VoiceOver
	}

	/// <summary>
	/// Length in seconds of every music fade, in or out.
	/// </summary>
	private const float kFadeSeconds = 0.5f;

	private AudioSource _oneShots;
	private AudioSource _music;
	private AudioSource _pitched;
	private readonly Dictionary<ExclusiveChannel, AudioSource> _exclusive = new Dictionary<ExclusiveChannel, AudioSource>();
	/// <summary>
	/// Holds the bundle each channel last asked for: LoadAndPlay checks it to drop loads that were
	/// overtaken, and StopExclusive unloads it.
	/// </summary>
	private readonly Dictionary<ExclusiveChannel, string> _exclusiveBundles = new Dictionary<ExclusiveChannel, string>();
	private Coroutine _musicFade;
	private Coroutine _pitchSlide;

	/// <summary>
	/// Adds the AudioSource on first use and stores it through the ref, so each slot gets one
	/// source on the manager's object.
	/// </summary>
	private AudioSource Source(ref AudioSource source) {
		if (source == null) {
			source = gameObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
		}
		return source;
	}

	public static void PlayClip(AudioClip clip) {
		if (clip != null) {
			instance.Source(ref instance._oneShots).PlayOneShot(clip);
		}
	}

	public static bool IsMusicPlaying() {
		// Tests exists before reaching instance, so a query with no manager returns false without
		// going through instance.
		return exists && instance._music != null && instance._music.isPlaying;
	}

	public static void PlayMusic(AudioClip clip, bool loop, bool fade) {
		var mgr = instance;
		var music = mgr.Source(ref mgr._music);
		// A fade still running would keep writing the volume over the new track, so it is stopped
		// first.
		if (mgr._musicFade != null) {
			mgr.StopCoroutine(mgr._musicFade);
			mgr._musicFade = null;
		}
		music.clip = clip;
		music.loop = loop;
		// With fade the track starts silent and FadeMusic raises it to 1 over kFadeSeconds.
		music.volume = fade ? 0f : 1f;
		music.Play();
		if (fade) {
			mgr._musicFade = mgr.StartCoroutine(mgr.FadeMusic(1f, false));
		}
	}

	public static void StopMusic(bool fade) {
		var mgr = instance;
		if (mgr._music == null) {
			return;
		}
		if (mgr._musicFade != null) {
			mgr.StopCoroutine(mgr._musicFade);
			mgr._musicFade = null;
		}
		// A track that is not playing is stopped at once instead of faded.
		if (fade && mgr._music.isPlaying) {
			mgr._musicFade = mgr.StartCoroutine(mgr.FadeMusic(0f, true));
		}
		else {
			mgr._music.Stop();
		}
	}

	/// <summary>
	/// Lerps from the volume at the call toward target: from 0.4 toward 0, a frame at t = 0.25 sets
	/// 0.2. The loop can end short of t = kFadeSeconds, so target is set again after it.
	/// </summary>
	private IEnumerator FadeMusic(float target, bool stopAfter) {
		float start = _music.volume;
		for (float t = 0f; t < kFadeSeconds; t += Time.deltaTime) {
			_music.volume = Mathf.Lerp(start, target, t / kFadeSeconds);
			yield return null;
		}
		_music.volume = target;
		if (stopAfter) {
			_music.Stop();
		}
		_musicFade = null;
	}

	public static void PlayClipPitchedLooped(AudioClip clip, float fromPitch, float toPitch, float seconds) {
		var mgr = instance;
		var pitched = mgr.Source(ref mgr._pitched);
		if (mgr._pitchSlide != null) {
			mgr.StopCoroutine(mgr._pitchSlide);
		}
		pitched.clip = clip;
		pitched.loop = true;
		pitched.pitch = fromPitch;
		pitched.Play();
		mgr._pitchSlide = mgr.StartCoroutine(mgr.SlidePitch(fromPitch, toPitch, seconds));
	}

	/// <summary>
	/// From 1 to 2 over 4 s, t = 1 gives a pitch of 1.25. With seconds at 0 the loop is skipped.
	/// _pitchSlide is cleared before StopPitchedLoop so that call does not stop this coroutine from
	/// inside it, and the loop ends once the slide is done.
	/// </summary>
	private IEnumerator SlidePitch(float from, float to, float seconds) {
		for (float t = 0f; t < seconds; t += Time.deltaTime) {
			_pitched.pitch = Mathf.Lerp(from, to, t / seconds);
			yield return null;
		}
		_pitched.pitch = to;
		_pitchSlide = null;
		StopPitchedLoop();
	}

	public static void StopPitchedLoop() {
		if (!exists || instance._pitched == null) {
			return;
		}
		var mgr = instance;
		if (mgr._pitchSlide != null) {
			mgr.StopCoroutine(mgr._pitchSlide);
			mgr._pitchSlide = null;
		}
		mgr._pitched.Stop();
	}

	/// <summary>
	/// Loads the bundle's first clip and plays it on the channel, replacing what the channel was
	/// playing; the bundle is unloaded again when the channel moves on.
	/// </summary>
	public static void PlayExclusive(string bundle, ExclusiveChannel channel) {
		// Stopping first unloads the channel's previous bundle and clears its entry before the new
		// load records its own.
		StopExclusive(channel);
		instance.StartCoroutine(instance.LoadAndPlay(bundle, channel));
	}

	public static void StopExclusive(ExclusiveChannel channel) {
		if (!exists) {
			return;
		}
		var mgr = instance;
		AudioSource source;
		if (mgr._exclusive.TryGetValue(channel, out source)) {
			source.Stop();
			source.clip = null;
		}
		string bundle;
		if (mgr._exclusiveBundles.TryGetValue(channel, out bundle)) {
			mgr._exclusiveBundles.Remove(channel);
			AssetBundleManager.instance.UnloadAssetBundle(bundle);
		}
	}

	private IEnumerator LoadAndPlay(string bundle, ExclusiveChannel channel) {
		// Recorded before the load yields, so a StopExclusive or newer PlayExclusive during the
		// load removes or changes the entry, and this run then ends without playing.
		_exclusiveBundles[channel] = bundle;
		var clips = new List<AudioClip>();
		yield return AssetBundleManager.instance.LoadAllFromAssetBundle(bundle, clips);
		string current;
		// An empty bundle also ends here. Its name stays recorded until the channel is stopped or
		// replaced, which then unloads it.
		if (clips.Count == 0 || !_exclusiveBundles.TryGetValue(channel, out current) || current != bundle) {
			yield break;
		}
		AudioSource source;
		// A channel's source is made on its first play and kept for later clips.
		if (!_exclusive.TryGetValue(channel, out source)) {
			source = gameObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
			_exclusive[channel] = source;
		}
		source.clip = clips[0];
		source.loop = channel == ExclusiveChannel.Music;
		source.Play();
	}
}
