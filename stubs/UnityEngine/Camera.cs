// Stand-in for UnityEngine.Camera (Unity engine): no rendering; one plain linear mapping between world and screen points.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public static Camera main => AllActive().FirstOrDefault(c => c.CompareTag("MainCamera"));
        public static Camera current => main;
        public static Camera[] allCameras => AllActive().ToArray();
        public static int allCamerasCount => allCameras.Length;
        static System.Collections.Generic.IEnumerable<Camera> AllActive() =>
            EngineLoop.Roots.SelectMany(r => r.GetComponentsInChildren<Camera>(false)).Where(c => c.enabled);

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public bool useOcclusionCulling { get; set; } = true;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        public float aspect { get { return (float)Screen.width / Screen.height; } set { } }
        public void Render() { }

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
        public Vector3 WorldToViewportPoint(Vector3 p) => ScreenToViewportPoint(WorldToScreenPoint(p));
        public Vector3 ViewportToWorldPoint(Vector3 v) => ScreenToWorldPoint(ViewportToScreenPoint(v));
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        public Ray ViewportPointToRay(Vector3 v) => ScreenPointToRay(ViewportToScreenPoint(v));
    }
}
