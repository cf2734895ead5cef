// Stand-in for Unity's physics (see README): colliders and bodies keep their settings; a ray hits the colliders' boxes
// (a mesh collider's mesh bounds, any other a unit cube on its transform), nearest first. No simulation runs.
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0)
                .Select(c => (c, d: c.Distance(ray))).Where(h => h.d >= 0f && h.d <= maxDistance).OrderBy(h => h.d)
                .Select(h => new RaycastHit { collider = h.c, distance = h.d, point = ray.GetPoint(h.d) }).ToArray();
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.one);

        // How far along the ray it enters the box (in the collider's own space), or -1.
        internal float Distance(Ray ray)
        {
            Vector3 o = transform.InverseTransformPoint(ray.origin), d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            Bounds box = LocalBox;
            float near = 0f, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < box.min[i] || o[i] > box.max[i]) return -1f; continue; }
                float a = (box.min[i] - o[i]) / d[i], b = (box.max[i] - o[i]) / d[i];
                near = Mathf.Max(near, Mathf.Min(a, b));
                far = Mathf.Min(far, Mathf.Max(a, b));
            }
            return near <= far ? near : -1f;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBox => sharedMesh != null && sharedMesh.vertexCount > 0 ? sharedMesh.bounds : base.LocalBox;
    }

    /// <summary>No simulation runs: forces change the velocities kept here, and sleeping is recorded.</summary>
    public class Rigidbody : Component
    {
        bool sleeping;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;

        public void WakeUp() => sleeping = false;
        public void Sleep() => sleeping = true;
        public bool IsSleeping() => sleeping;

        Vector3 Change(Vector3 v, ForceMode mode) => mode switch
        {
            ForceMode.Force => v / mass * Time.deltaTime,
            ForceMode.Acceleration => v * Time.deltaTime,
            ForceMode.Impulse => v / mass,
            _ => v,
        };

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { velocity += Change(force, mode); sleeping = false; }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { angularVelocity += Change(torque, mode); sleeping = false; }

        /// <summary>Force falls off linearly with distance to zero at the radius, pushing away from the centre
        /// (lowered by upwardsModifier).</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 d = transform.position - (explosionPosition - Vector3.up * upwardsModifier);
            float dist = d.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForce((dist > 0f ? d / dist : Vector3.up) * explosionForce * scale, mode);
        }
    }
}
