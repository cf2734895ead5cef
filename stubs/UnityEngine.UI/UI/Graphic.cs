// Stand-in for Unity's UnityEngine.UI.Graphic, MaskableGraphic, Image, RawImage and Text (see README): what a UI element shows, kept as set.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }

        // A UI object needs a RectTransform and a CanvasRenderer: made when first asked for if the object lacks them.
        public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

        int fadeCount;

        protected override void Awake()
        {
            base.Awake();
            if (GetComponent<CanvasRenderer>() == null) gameObject.AddComponent<CanvasRenderer>();
        }

        // Moves the renderer's alpha to alpha over duration seconds (at once when duration is 0 or the object is inactive);
        // a newer fade replaces a running one.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            int id = ++fadeCount;
            if (duration <= 0f || !isActiveAndEnabled) { canvasRenderer.SetAlpha(alpha); return; }
            StartCoroutine(FadeAlpha(id, canvasRenderer.GetAlpha(), alpha, duration, ignoreTimeScale));
        }

        IEnumerator FadeAlpha(int id, float from, float to, float duration, bool ignoreTimeScale)
        {
            for (float t = 0f; t < duration && id == fadeCount; t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime)
            {
                canvasRenderer.SetAlpha(Mathf.Lerp(from, to, t / duration));
                yield return null;
            }
            if (id == fadeCount) canvasRenderer.SetAlpha(to);
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        Sprite overrideSpriteValue;
        float fillAmountValue = 1f;

        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => overrideSpriteValue ?? sprite; set => overrideSpriteValue = value; }
        public float fillAmount { get => fillAmountValue; set => fillAmountValue = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }
}
