// Stand-in for Unity's UnityEngine.UI.ScrollRect (see README): normalized scroll positions move the content across its view.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }

        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(0, value); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(1, value); }

        RectTransform View => viewport != null ? viewport : transform as RectTransform;

        // The content's and the view's extent along an axis, in the view's space.
        bool Extents(int axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)
        {
            contentMin = contentSize = viewMin = viewSize = 0f;
            var view = View;
            if (content == null || view == null) return false;
            var cr = content.rect;
            var vr = view.rect;
            var offset = view.InverseTransformPoint(content.position);
            contentMin = (axis == 0 ? cr.xMin : cr.yMin) + offset[axis];
            // The content's rect size is taken as is and only its pivot is moved into view space,
            // so content scale or rotation is ignored. Unity measures the content's transformed
            // corners in view space instead.
            contentSize = axis == 0 ? cr.width : cr.height;
            viewMin = axis == 0 ? vr.xMin : vr.yMin;
            viewSize = axis == 0 ? vr.width : vr.height;
            return true;
        }

        float GetNormalized(int axis)
        {
            if (!Extents(axis, out var cMin, out var cSize, out var vMin, out var vSize)) return 0f;
            if (cSize <= vSize) return vMin > cMin ? 1f : 0f;
            return (vMin - cMin) / (cSize - vSize);
        }

        void SetNormalized(int axis, float value)
        {
            if (!Extents(axis, out var cMin, out var cSize, out var vMin, out var vSize)) return;
            float shift = vMin - value * (cSize - vSize) - cMin;
            var p = content.anchoredPosition;
            p[axis] += shift;
            content.anchoredPosition = p;
        }
    }
}
