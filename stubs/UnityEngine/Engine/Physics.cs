// Stand-in for Unity's physics (see README): colliders and bodies keep their settings; rays hit nothing.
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
        { hitInfo = default; return false; }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => new RaycastHit[0];
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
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
