// Stand-in for Unity's message dispatch (Unity engine): finds Awake/Update/... and SendMessage targets by reflection, cached per type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo> s_Cache = new Dictionary<(Type, string), MethodInfo>();

        // The most derived method of that name (public or private, in the type or a base class), preferring 0 or 1 parameter.
        internal static MethodInfo Find(Type type, string name)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((type, name), out var mi)) return mi;
                for (var t = type; t != null && mi == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var m in t.GetMethods(Flags))
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters) { mi = m; if (m.GetParameters().Length == 0) break; }
                s_Cache[(type, name)] = mi;
                return mi;
            }
        }

        // Calls the method; an exception is logged and the frame goes on, as in Unity. Returns the method's result.
        internal static object Invoke(MonoBehaviour b, string name, object arg = null)
        {
            var mi = Find(b.GetType(), name);
            return mi == null ? null : Call(b, mi, arg);
        }
        internal static object Call(MonoBehaviour b, MethodInfo mi, object arg)
        {
            try
            {
                var ps = mi.GetParameters();
                object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
                return mi.Invoke(b, args);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        // SendMessage: true when the behaviour has such a method. A method returning IEnumerator runs as a coroutine.
        internal static bool Send(MonoBehaviour b, string name, object arg)
        {
            var mi = Find(b.GetType(), name);
            if (mi == null) return false;
            if (Call(b, mi, arg) is IEnumerator r && b.isActiveAndEnabled) b.StartCoroutine(r);
            return true;
        }

        // Lifecycle message: Start (and others) may be coroutines, as in Unity.
        internal static void Lifecycle(MonoBehaviour b, string name)
        {
            var mi = Find(b.GetType(), name);
            // Any name sent here may run as a coroutine; Unity refuses this for Awake and Update
            // and logs an error.
            if (mi != null && mi.GetParameters().Length == 0 && Call(b, mi, null) is IEnumerator r && !b.m_Destroyed && b.gameObject.activeInHierarchy) b.StartCoroutine(r);
        }
        internal static bool Has(MonoBehaviour b, string name) => Find(b.GetType(), name) != null;
    }
}
