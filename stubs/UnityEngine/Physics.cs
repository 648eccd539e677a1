// Stand-in for UnityEngine.Physics, Ray and RaycastHit (Unity engine): no physics; a ray hits the collider the host's touch is on.
namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
    }

    public static class Physics
    {
        // Set by the host to the collider under the current touch (null: the touch is on nothing).
        public static Collider TouchTarget { get; set; }

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            var c = TouchTarget;
            bool ok = c && c.enabled && c.gameObject.activeInHierarchy;
            hit = ok ? new RaycastHit { collider = c, point = c.transform.position } : default(RaycastHit);
            return ok;
        }
    }
}
