// Stand-in for Unity's Standard Assets image effects (see README): camera components that keep the settings the game sets; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Bloom : MonoBehaviour
    {
        public enum BloomQuality { Cheap, High }
        public BloomQuality quality = BloomQuality.High;
    }

    public class Fisheye : MonoBehaviour { }

    public class VignetteAndChromaticAberration : MonoBehaviour
    {
        public float intensity = 0.036f;
        public float chromaticAberration = 0.2f;
        public float blur;
    }

    public class ScreenOverlay : MonoBehaviour
    {
        public float intensity = 1f;
    }
}
