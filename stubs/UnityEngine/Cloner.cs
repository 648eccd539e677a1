// Stand-in for Unity's Instantiate (Unity engine): deep copy of a hierarchy; serialized fields copied, references inside it remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos = null, Quaternion? rot = null)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) { var o = original.Copy(); o.name = original.name + "(Clone)"; return o; }
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(srcGo, map);
            foreach (var kv in map)
                if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, kv.Value, map, 0);
            root.name = srcGo.name + "(Clone)";
            var rt = root.transform; var st = srcGo.transform;
            if (pos.HasValue) { rt.localPosition = pos.Value; rt.localRotation = rot.Value; worldStays = true; }
            else if (parent == null || worldStays) { rt.localPosition = st.position; rt.localRotation = st.rotation; }
            root.m_Asset = false;
            if (parent != null) rt.SetParent(parent, worldStays);
            else { EngineLoop.s_Roots.Add(root); EngineLoop.RefreshActive(root); }
            return original is GameObject ? root : map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name, true) { IsOpen = src.IsOpen, tag = src.tag };
            g.m_ActiveSelf = src.m_ActiveSelf;
            var st = src.transform; var t = g.transform;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            map[src] = g; map[st] = t;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = g; g.m_Components.Add(copy); map[c] = copy;
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
            }
            foreach (var ch in st.m_Children.ToArray())
                if (!ch.m_Destroyed) { var cg = CopyTree(ch.gameObject, map); cg.transform.SetParent(t, false); cg.m_Asset = false; }
            return g;
        }

        // Unity's serialization rule: public or [SerializeField] fields, not [NonSerialized]; for the stand-ins' own types also
        // the backing fields of public auto-properties.
        static List<FieldInfo> Fields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var list)) return list;
                list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(Flags))
                    {
                        if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || !Serializable(f.FieldType)) continue;
                        bool backing = f.Name.EndsWith(">k__BackingField") && t.Assembly == typeof(Object).Assembly
                            && t.GetProperty(f.Name.Substring(1, f.Name.IndexOf('>') - 1), Flags)?.GetMethod?.IsPublic == true;
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField)) || backing) list.Add(f);
                    }
                s_Fields[type] = list;
                return list;
            }
        }
        static bool Serializable(Type t)
        {
            // Every value type passes, so structs without [Serializable] are copied too, unlike
            // Unity, which serializes custom structs only when they carry that attribute.
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Jagged arrays and lists of lists pass this check by recursing on the element type,
            // whereas Unity does not serialize nested collections.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsClass && !t.IsAbstract && (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
        }
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }
        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
            // Nested plain objects and collections reached past depth 7 become null, a shallower
            // cut than Unity's serializer, which stops at ten levels.
            if (depth > 7) return null;
            if (v is Array a)
            {
                var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (v is IList l && v.GetType().IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in l) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            var t = v.GetType();
            var copy = t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
