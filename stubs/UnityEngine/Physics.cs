// Stand-in for UnityEngine.Physics, Ray and RaycastHit (Unity engine): no physics; a ray hits the collider the host's touch is on.
namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
        public override string ToString() => "Origin: " + origin + ", Dir: " + direction;
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => collider ? collider.transform : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        // Set by the host to the collider under the current touch (null: the touch is on nothing).
        public static Collider TouchTarget { get; set; }

        static bool Hit(out RaycastHit hit)
        {
            var c = TouchTarget;
            bool ok = c && c.enabled && c.gameObject.activeInHierarchy;
            hit = ok ? new RaycastHit { collider = c, point = c.transform.position, normal = -Vector3.forward } : default(RaycastHit);
            return ok;
        }
        public static bool Raycast(Ray ray) => Hit(out _);
        public static bool Raycast(Ray ray, float maxDistance) => Hit(out _);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => Hit(out _);
        public static bool Raycast(Ray ray, out RaycastHit hit) => Hit(out hit);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) => Hit(out hit);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask) => Hit(out hit);
        public static bool Raycast(Vector3 origin, Vector3 direction) => Hit(out _);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) => Hit(out hit);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) => Hit(out hit);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) => Hit(out hit);
        public static RaycastHit[] RaycastAll(Ray ray) => Hit(out var h) ? new[] { h } : new RaycastHit[0];
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => RaycastAll(ray);
    }
}
