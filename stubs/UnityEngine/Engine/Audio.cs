// Stand-in for Unity's AudioSource, AudioClip, AudioListener and UnityEngine.Audio's mixer (see README): no sound is made.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip() { }

        public float length => frequency > 0 ? samples / (float)frequency : 0f;
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    /// <summary>A played clip lasts its length at the pitch set (for ever when looping), counted in game time;
    /// a one-shot keeps the source playing for its clip's length too.</summary>
    public class AudioSource : Behaviour
    {
        float startedAt = -1f, oneShotsEnd = -1f;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float maxDistance { get; set; } = 500f;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        float Length(AudioClip c) => c.length / Math.Max(Math.Abs(pitch), 1e-6f);

        public bool isPlaying =>
            Time.time < oneShotsEnd || startedAt >= 0f && clip != null && (loop || Time.time - startedAt < Length(clip));

        /// <summary>
        /// This is read-only here, whereas Unity's time can also be set to seek within the clip.
        /// </summary>
        public float time => startedAt < 0f || clip == null || clip.length <= 0f ? 0f
            : loop ? (Time.time - startedAt) * Math.Abs(pitch) % clip.length : Math.Min((Time.time - startedAt) * Math.Abs(pitch), clip.length);

        public void Play() => startedAt = Time.time;
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) oneShotsEnd = Math.Max(oneShotsEnd, Time.time + Length(clip)); }
        public void Stop() { startedAt = -1f; oneShotsEnd = -1f; }
    }

    public class AudioListener : Behaviour
    {
        static AudioListener() => EngineLoop.Resetting += () => { volume = 1f; pause = false; };

        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Keeps the exposed parameters set on it.</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        /// <summary>
        /// Any name is accepted and reported as set, whereas Unity returns false for a parameter
        /// the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        /// <summary>
        /// Returns false until a name is set, whereas Unity reports an exposed parameter's current
        /// value.
        /// </summary>
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
        public bool ClearFloat(string name) => values.Remove(name);
    }

    public class AudioMixerGroup : Object { }
}
