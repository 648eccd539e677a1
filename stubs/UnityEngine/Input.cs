// Stand-in for UnityEngine.Input (Unity engine): keys, mouse and one touch, set by the host; Down/Up hold for the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_NextDown = new HashSet<KeyCode>(), s_NextUp = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static Vector3 s_Mouse, s_FramePos, s_Delta;

        // host side
        public static void SetKey(KeyCode k, bool down)
        {
            if (down && s_Held.Add(k)) s_NextDown.Add(k);
            else if (!down && s_Held.Remove(k)) s_NextUp.Add(k);
        }
        public static void SetMouse(Vector3 screenPos, bool down) { s_Mouse = screenPos; SetKey(KeyCode.Mouse0, down); }
        internal static void BeginFrame()
        {
            s_Down = s_NextDown; s_Up = s_NextUp; s_NextDown = new HashSet<KeyCode>(); s_NextUp = new HashSet<KeyCode>();
            s_Delta = s_Mouse - s_FramePos; s_FramePos = s_Mouse;
        }

        public static bool GetKey(KeyCode k) => s_Held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => s_Down.Contains(k);
        public static bool GetKeyUp(KeyCode k) => s_Up.Contains(k);
        public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => GetKeyUp(KeyCode.Mouse0 + b);
        public static Vector3 mousePosition => s_Mouse;

        // the mouse is the one finger
        public static int touchCount => GetMouseButton(0) || GetMouseButtonUp(0) ? 1 : 0;
        public static Touch GetTouch(int index)
        {
            var phase = GetMouseButtonDown(0) ? TouchPhase.Began : GetMouseButtonUp(0) ? TouchPhase.Ended
                : s_Delta.sqrMagnitude > 0f ? TouchPhase.Moved : TouchPhase.Stationary;
            return new Touch { fingerId = 0, position = s_Mouse, deltaPosition = s_Delta, deltaTime = Time.deltaTime, tapCount = 1, phase = phase };
        }
    }
}
