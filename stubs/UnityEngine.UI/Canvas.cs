// Stand-in for Unity's UnityEngine.Canvas, CanvasGroup, CanvasRenderer and RenderMode (see README).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;

        // Nothing is drawn here, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases() { }
    }

    // Fades and blocks the UI below it. Groups multiply down the hierarchy until one ignores its parents.
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        // Alpha, interactable and blocksRaycasts as the groups from t up to the root (or a group ignoring its parents) combine them.
        internal static void Combined(Transform t, out float alpha, out bool interactable, out bool blocksRaycasts)
        {
            alpha = 1f; interactable = true; blocksRaycasts = true;
            for (; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    alpha *= g.alpha;
                    interactable &= g.interactable;
                    blocksRaycasts &= g.blocksRaycasts;
                    stop |= g.ignoreParentGroups;
                }
                if (stop) break;
            }
        }
    }

    // Holds the alpha a Graphic is drawn with (CrossFadeAlpha moves it).
    public sealed class CanvasRenderer : Component
    {
        float alphaValue = 1f;
        public void SetAlpha(float alpha) => alphaValue = alpha;
        public float GetAlpha() => alphaValue;
    }
}
