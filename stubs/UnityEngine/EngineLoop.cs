// Stand-in for the Unity player loop (Unity engine): the one frame loop the host drives; lifecycle, coroutines, Invoke, Destroy.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameTime = 0.02f;
        public static bool QuitRequested { get; set; }

        internal static readonly List<GameObject> s_Roots = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour b, string m, double at, float repeat)> s_Invokes = new List<(MonoBehaviour, string, double, float)>();
        static readonly List<(Object o, double at)> s_ToDestroy = new List<(Object, double)>();
        static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        static double s_FixedAcc;

        public static IEnumerable<GameObject> Roots => s_Roots.Where(g => !g.m_Destroyed).ToArray();
        public static void Post(Action a) => s_Posted.Enqueue(a);
        // 0.02f as the decimal 0.02, so that game time adds up without float drift
        internal static double Exact(float f) => Math.Abs(f) < 1e9f ? (double)(decimal)f : f;
        const double Eps = 1e-6;

        static IEnumerable<MonoBehaviour> Live(bool started)
        {
            foreach (var b in s_Behaviours.ToArray())
                if (!b.m_Destroyed && b.m_EnableSent && (!started || b.m_Started)) yield return b;
        }
        // each started behaviour still enabled and active when its turn comes
        static void Each(string message) { foreach (var b in Live(true)) if (b.m_EnableSent && !b.m_Destroyed) Messages.Lifecycle(b, message); }

        public static void Frame()
        {
            // Every frame advances game time by exactly 0.02 seconds times the time scale, and
            // unscaled time by 0.02, unlike Unity, which measures the real time between frames; at
            // time scale 1, two frames add exactly 0.04 s.
            float dt = FrameTime * Time.timeScale;
            Time.s_FrameCount++; Time.s_DeltaTime = dt; Time.s_Time += Exact(dt);
            Time.s_Unscaled += Exact(FrameTime);
            Input.BeginFrame();
            while (s_Posted.TryDequeue(out var a))
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            foreach (var b in Live(false))
                if (!b.m_Started && b.m_EnableSent && !b.m_Destroyed) { b.m_Started = true; Messages.Lifecycle(b, "Start"); }
            s_FixedAcc += Exact(dt);
            // There is no cap on catch-up steps like Unity's Time.maximumDeltaTime; with a 0.02
            // fixedDeltaTime and a time scale of 10, each frame adds 0.2 s and so runs ten
            // FixedUpdate calls.
            while (Time.fixedDeltaTime > 0 && s_FixedAcc >= Exact(Time.fixedDeltaTime) - Eps)
            {
                s_FixedAcc -= Exact(Time.fixedDeltaTime); Time.s_FixedTime += Exact(Time.fixedDeltaTime);
                Each("FixedUpdate");
            }
            Each("Update");
            RunInvokes();
            RunCoroutines(false);
            Each("LateUpdate");
            // OnGUI runs once a frame with a Repaint event only, whereas Unity calls it for
            // Layout, Repaint and each input event.
            Event.current = new Event { type = EventType.Repaint };
            Each("OnGUI");
            Event.current = null;
            RunCoroutines(true);
            foreach (var d in s_ToDestroy.Where(d => d.at <= Time.s_Time + Eps).ToArray()) { s_ToDestroy.Remove(d); DestroyNow(d.o); }
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        public static void Quit()
        {
            // Quitting sends only OnApplicationQuit here; unlike Unity, objects are not then
            // disabled or destroyed, so no OnDisable or OnDestroy follows.
            foreach (var b in s_Behaviours.ToArray()) if (!b.m_Destroyed) Messages.Lifecycle(b, "OnApplicationQuit");
            PlayerPrefs.Save();
            QuitRequested = true;
        }
        public static void Pause(bool p)
        {
            foreach (var b in s_Behaviours.ToArray()) if (!b.m_Destroyed && Messages.Has(b, "OnApplicationPause")) Messages.Invoke(b, "OnApplicationPause", p);
        }

        // --- lifecycle ---
        internal static void Attached(Component c)
        {
            if (c is MonoBehaviour b && c.m_GameObject.m_LiveActive) Activate(b);
        }
        static void Activate(MonoBehaviour b)
        {
            if (!b.m_Awoken) { b.m_Awoken = true; s_Behaviours.Add(b); Messages.Lifecycle(b, "Awake"); }
            if (b.enabled && !b.m_EnableSent && !b.m_Destroyed && b.m_GameObject.m_LiveActive) { b.m_EnableSent = true; Messages.Lifecycle(b, "OnEnable"); }
        }
        static void Deactivate(MonoBehaviour b)
        {
            if (b.m_EnableSent) { b.m_EnableSent = false; Messages.Lifecycle(b, "OnDisable"); }
        }
        internal static void EnabledChanged(MonoBehaviour b)
        {
            if (b.m_Destroyed || b.m_GameObject == null || !b.m_GameObject.m_LiveActive) return;
            if (b.enabled) Activate(b); else Deactivate(b);
        }
        // Sends Awake/OnEnable or OnDisable to the behaviours whose "active in the scene" state changed under go.
        internal static void RefreshActive(GameObject go)
        {
            if (go.m_Destroyed) return;
            bool now = go.activeInHierarchy && !go.IsAsset;
            if (now == go.m_LiveActive) return;
            go.m_LiveActive = now;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour b && !b.m_Destroyed)
                {
                    if (now) Activate(b);
                    else { Deactivate(b); StopCoroutines(b, x => true); }
                }
            foreach (var t in go.transform.m_Children.ToArray()) RefreshActive(t.m_GameObject);
        }

        // --- destroy ---
        internal static void MarkForDestroy(Object o, float t) => s_ToDestroy.Add((o, Time.s_Time + Exact(Math.Max(0f, t))));
        internal static void DestroyNow(Object o)
        {
            if (o.m_Destroyed) return;
            if (o is GameObject go)
            {
                foreach (var b in go.GetComponentsInChildren<MonoBehaviour>(true)) Deactivate(b);
                foreach (var b in go.GetComponentsInChildren<MonoBehaviour>(true)) Destroyed(b);
                foreach (var t in go.GetComponentsInChildren<Transform>(true)) { t.m_GameObject.m_Destroyed = true; t.m_Destroyed = true; t.m_GameObject.m_LiveActive = false; }
                var p = go.transform.m_Parent;
                if (p != null) p.m_Children.Remove(go.transform); else s_Roots.Remove(go);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour b) { Deactivate(b); Destroyed(b); }
                c.m_Destroyed = true; c.m_GameObject?.m_Components.Remove(c);
            }
            else o.m_Destroyed = true;
        }
        static void Destroyed(MonoBehaviour b)
        {
            StopCoroutines(b, x => true); CancelInvoke(b, null);
            if (b.m_Awoken && !b.m_Destroyed) Messages.Lifecycle(b, "OnDestroy");
            b.m_Destroyed = true;
        }

        // --- coroutines ---
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }
        // Runs the routine to its next yield and records what it waits for.
        static void Step(Coroutine c)
        {
            while (true)
            {
                bool more;
                try { more = c.m_Routine.MoveNext(); } catch (Exception e) { Debug.LogException(e); more = false; }
                if (c.m_Done) return;   // stopped from inside
                if (!more) { Finish(c); return; }
                object y = c.m_Routine.Current;
                c.m_Wait = y; c.m_WaitFrame = Time.frameCount;
                if (y is IEnumerator nested)
                {
                    var child = new Coroutine(c.m_Owner, nested) { m_Waiter = c };
                    c.m_Wait = child; s_Coroutines.Add(child); Step(child); return;
                }
                if (y is Coroutine other) { if (other.m_Done) continue; other.m_Waiter = c; return; }
                if (y is WaitForSeconds w) c.m_ResumeAt = Time.s_Time + Exact(w.m_Seconds);
                return;
            }
        }
        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            var p = c.m_Waiter; c.m_Waiter = null;
            if (p != null && !p.m_Done && p.m_Wait == c && !p.m_Owner.m_Destroyed) Step(p);
        }
        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c.m_Wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is Coroutine co) return co.m_Done;
            if (w is WaitForSeconds) return Time.s_Time >= c.m_ResumeAt - Eps;
            if (w is AsyncOperation op) return op.isDone;
            return Time.frameCount > c.m_WaitFrame;
        }
        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in s_Coroutines.ToArray())
                if (!c.m_Done && Ready(c, endOfFrame)) Step(c);
        }
        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in s_Coroutines) if (c.m_Owner == (object)owner && !c.m_Done && which(c)) c.m_Done = true;
        }

        // --- Invoke timers ---
        internal static void AddInvoke(MonoBehaviour b, string m, float time, float repeat) => s_Invokes.Add((b, m, Time.s_Time + Exact(time), repeat));
        internal static void CancelInvoke(MonoBehaviour b, string m) => s_Invokes.RemoveAll(i => i.b == (object)b && (m == null || i.m == m));
        static void RunInvokes()
        {
            foreach (var i in s_Invokes.ToArray())
            {
                if (i.at > Time.s_Time + Eps || !s_Invokes.Contains(i)) continue;
                s_Invokes.Remove(i);
                if (i.b.m_Destroyed) continue;
                if (i.repeat > 0f) s_Invokes.Add((i.b, i.m, i.at + Exact(i.repeat), i.repeat));
                Messages.Invoke(i.b, i.m);
            }
        }
    }
}
