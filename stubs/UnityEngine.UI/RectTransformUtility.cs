// Stand-in for Unity's UnityEngine.RectTransformUtility (see README): screen/world/rect conversions by plain maths.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // Without a camera (overlay canvas) screen space and world space coincide in x and y.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            var s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }

        static Ray ScreenRay(Camera cam, Vector2 screenPoint) =>
            cam != null ? cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f))
                        : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);

        // Where the ray through the screen point meets the rectangle's plane.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            var ray = ScreenRay(cam, screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            if (!plane.Raycast(ray, out float enter)) { worldPoint = Vector3.zero; return false; }
            worldPoint = ray.GetPoint(enter);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
            var p = rect.InverseTransformPoint(world);
            localPoint = new Vector2(p.x, p.y);
            return true;
        }
    }
}
