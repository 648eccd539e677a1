// Stand-in for HOTween (Holoville.HOTween, imported by CookyMapUI): HOTween.To moves a float, Vector3 or Color field or
// property of an object to an end value over a duration of game time, driven by the Update of a behaviour on a root object of its own.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
    public class Tweener
    {
        readonly object m_target;
        readonly MemberInfo m_member;
        readonly object m_from, m_to;
        readonly float m_duration;
        float m_elapsed;

        public bool isComplete { get; private set; }

        internal Tweener(object target, MemberInfo member, object to, float duration)
        {
            m_target = target; m_member = member; m_duration = duration;
            m_from = Get();
            m_to = m_from is float ? Convert.ToSingle(to) : to;
        }

        public void Kill() { isComplete = true; }

        internal void Advance(float dt)
        {
            m_elapsed += dt;
            float t = m_duration <= 0 ? 1 : Mathf.Clamp01(m_elapsed / m_duration);
            if (m_from is float f) Set(f + ((float)m_to - f) * t);
            else if (m_from is Vector3 v) Set(Vector3.Lerp(v, (Vector3)m_to, t));
            else if (m_from is Color c) Set(Color.Lerp(c, (Color)m_to, t));
            else if (t >= 1) Set(m_to);
            if (t >= 1) isComplete = true;
        }

        object Get() { return m_member is PropertyInfo p ? p.GetValue(m_target) : ((FieldInfo)m_member).GetValue(m_target); }

        void Set(object value)
        {
            if (m_member is PropertyInfo p) p.SetValue(m_target, value);
            else ((FieldInfo)m_member).SetValue(m_target, value);
        }
    }

    public static class HOTween
    {
        static readonly List<Tweener> s_tweens = new List<Tweener>();
        static HOTweenDriver s_driver;

        public static Tweener To(object target, float duration, string property, object endValue)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            MemberInfo member = (MemberInfo)target.GetType().GetProperty(property, flags) ?? target.GetType().GetField(property, flags);
            if (member == null) throw new ArgumentException("HOTween: no member " + property + " on " + target.GetType().Name);
            var tweener = new Tweener(target, member, endValue, duration);
            s_tweens.Add(tweener);
            if (s_driver == null)
            {
                var go = new GameObject("HOTween");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_driver = go.AddComponent<HOTweenDriver>();
            }
            return tweener;
        }

        internal static void Update(float dt)
        {
            foreach (var t in s_tweens.ToArray()) if (!t.isComplete) t.Advance(dt);
            s_tweens.RemoveAll(t => t.isComplete);
        }
    }

    public class HOTweenDriver : MonoBehaviour
    {
        void Update() { HOTween.Update(Time.deltaTime); }
    }
}
