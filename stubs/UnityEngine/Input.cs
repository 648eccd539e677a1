// Stand-in for UnityEngine.Input (Unity engine): keys and the mouse, set by the host; Down/Up hold for the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_NextDown = new HashSet<KeyCode>(), s_NextUp = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static Vector3 s_Mouse;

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
        }

        public static bool GetKeyDown(KeyCode k) => s_Down.Contains(k);
        public static bool GetKeyUp(KeyCode k) => s_Up.Contains(k);
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => GetKeyUp(KeyCode.Mouse0 + b);
        public static Vector3 mousePosition => s_Mouse;
    }
}
