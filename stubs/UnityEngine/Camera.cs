// Stand-in for UnityEngine.Camera (Unity engine): no rendering; one plain linear mapping between world and screen points.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => AllActive().FirstOrDefault(c => c.gameObject.tag == "MainCamera");
        static System.Collections.Generic.IEnumerable<Camera> AllActive() =>
            EngineLoop.Roots.SelectMany(r => r.GetComponentsInChildren<Camera>(false)).Where(c => c.enabled);

        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;

        // Screen pixels per world unit: the screen's half height shows orthographicSize world units (for every camera).
        float PixelsPerUnit => orthographicSize > 0f ? Screen.height * 0.5f / orthographicSize : 1f;
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var t = transform; var l = Quaternion.Inverse(t.rotation) * (p - t.position); float k = PixelsPerUnit;
            return new Vector3(Screen.width * 0.5f + l.x * k, Screen.height * 0.5f + l.y * k, l.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            var t = transform; float k = PixelsPerUnit;
            return t.position + t.rotation * new Vector3((s.x - Screen.width * 0.5f) / k, (s.y - Screen.height * 0.5f) / k, s.z);
        }
        public Ray ScreenPointToRay(Vector3 s) => new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane)), transform.rotation * Vector3.forward);
    }
}
