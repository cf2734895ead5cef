// Stand-in for Unity's ParticleSystem (see README): no particles; it plays for its duration.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float startedAt = -1f;

        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public float startLifetime { get; set; } = 5f;

        /// <summary>Playing lasts the duration plus the last particles' lifetime, or for ever when looping.</summary>
        public bool isPlaying => startedAt >= 0f && (loop || Time.time - startedAt < duration + startLifetime);
        public bool isStopped => !isPlaying;

        // Like Unity, playing or stopping a system does the same to the systems below it.
        public void Play() { foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.startedAt = Time.time; }
        public void Stop() { foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.startedAt = -1f; }
    }
}
