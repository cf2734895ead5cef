// Stand-in for Unity's UnityEngine.RectTransform (see README): a Transform with anchors, pivot and size; rect is computed from them and the parent's rect.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        Vector2 anchorMinValue = new Vector2(0.5f, 0.5f), anchorMaxValue = new Vector2(0.5f, 0.5f), pivotValue = new Vector2(0.5f, 0.5f);

        public RectTransform() { }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        // Anchors and pivot keep anchoredPosition as they change, as Unity does.
        public Vector2 anchorMin { get => anchorMinValue; set { var p = anchoredPosition; anchorMinValue = value; anchoredPosition = p; } }
        public Vector2 anchorMax { get => anchorMaxValue; set { var p = anchoredPosition; anchorMaxValue = value; anchoredPosition = p; } }
        public Vector2 pivot { get => pivotValue; set { var p = anchoredPosition; pivotValue = value; anchoredPosition = p; } }

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        // The point (in the parent's local space) that anchoredPosition is measured from.
        Vector2 AnchorReference
        {
            get
            {
                var r = ParentRect;
                var lo = new Vector2(r.x + r.width * anchorMinValue.x, r.y + r.height * anchorMinValue.y);
                var hi = new Vector2(r.x + r.width * anchorMaxValue.x, r.y + r.height * anchorMaxValue.y);
                return lo + Vector2.Scale(hi - lo, pivotValue);
            }
        }

        public Vector2 anchoredPosition
        {
            get { var lp = localPosition; return new Vector2(lp.x, lp.y) - AnchorReference; }
            set { var r = AnchorReference + value; localPosition = new Vector3(r.x, r.y, localPosition.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { localPosition = new Vector3(localPosition.x, localPosition.y, value.z); anchoredPosition = new Vector2(value.x, value.y); }
        }

        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                float w = pr.width * (anchorMaxValue.x - anchorMinValue.x) + sizeDelta.x;
                float h = pr.height * (anchorMaxValue.y - anchorMinValue.y) + sizeDelta.y;
                return new Rect(-pivotValue.x * w, -pivotValue.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivotValue);
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivotValue);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivotValue);
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivotValue);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var pr = ParentRect;
            float parentSize = i == 0 ? pr.width : pr.height;
            var s = sizeDelta;
            s[i] = size - parentSize * (anchorMaxValue[i] - anchorMinValue[i]);
            sizeDelta = s;
        }

        // Corners in order bottom-left, top-left, top-right, bottom-right.
        public void GetLocalCorners(Vector3[] corners)
        {
            // A null array throws a NullReferenceException here, and an array shorter than four
            // throws an IndexOutOfRangeException after filling its first slots; Unity instead logs
            // an error and returns without writing.
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
    }
}
