// Stand-in for UnityEngine.GameObject (Unity engine): a named node holding components; open placeholders fill themselves in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_LiveActive;   // what the lifecycle last saw: active in the scene (OnEnable sent)
        internal bool m_Asset;        // a loaded prefab (root of an asset hierarchy): no lifecycle, not in the scene
        readonly Transform m_Transform;

        // Open objects (placeholder prefabs and their copies): Find creates missing children, GetComponent adds missing components.
        public bool IsOpen { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool asset)
        {
            this.name = name; m_Asset = asset;
            m_Transform = new Transform(); m_Transform.m_GameObject = this; m_Components.Add(m_Transform);
            if (!asset) { m_LiveActive = true; EngineLoop.s_Roots.Add(this); }
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.m_Parent == null ? !m_Asset : m_Transform.m_Parent.m_GameObject.activeInHierarchy);
        internal bool IsAsset { get { var t = m_Transform; while (t.m_Parent != null) t = t.m_Parent; return t.m_GameObject.m_Asset; } }
        public void SetActive(bool value) { if (m_ActiveSelf == value) return; m_ActiveSelf = value; EngineLoop.RefreshActive(this); }

        // --- components ---
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return m_Transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this; m_Components.Add(c);
            EngineLoop.Attached(c);
            return c;
        }
        bool CanOpenAdd(Type t) => IsOpen && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters;
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            // On an open object a missing component is added and returned, where Unity's
            // GetComponent gives null.
            return CanOpenAdd(type) ? AddComponent(type) : null;
        }
        public bool TryGetComponent<T>(out T component) { component = (T)(object)Existing(typeof(T)); return component != null; }
        Component Existing(Type type) { foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c; return null; }

        // depth first over this object and its children; inactive ones only when asked
        internal void Collect(Type type, bool includeInactive, List<Component> into, bool firstOnly)
        {
            if (!includeInactive && !(IsAsset ? m_ActiveSelf : activeInHierarchy)) return;
            foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) { into.Add(c); if (firstOnly) return; }
            foreach (var ch in m_Transform.m_Children.ToArray()) { ch.m_GameObject.Collect(type, includeInactive, into, firstOnly); if (firstOnly && into.Count > 0) return; }
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var l = new List<Component>(); Collect(type, includeInactive, l, true);
            // Here too, when nothing is found under an open object, the component is added to this
            // object itself, whereas Unity returns null.
            return l.Count > 0 ? l[0] : CanOpenAdd(type) ? AddComponent(type) : null;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var l = new List<Component>(); Collect(type, includeInactive, l, false); return l.ToArray();
        }

        // --- messages ---
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        // Messages go to every MonoBehaviour (enabled or not) of an active object, as in Unity.
        internal bool Deliver(string methodName, object value)
        {
            bool any = false;
            if (!activeInHierarchy) return false;
            foreach (var c in m_Components.ToArray())
                if (c is MonoBehaviour b && !b.m_Destroyed && Messages.Send(b, methodName, value)) any = true;
            return any;
        }

        // --- scene search (active objects only; a path matches its last parts, "/a/b" starts at a root) ---
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            var parts = name.TrimStart('/').Split('/');
            foreach (var root in EngineLoop.Roots)
                foreach (var t in root.GetComponentsInChildren<Transform>(false))
                {
                    var cur = t; int i = parts.Length - 1;
                    while (i >= 0 && cur != null && cur.name == parts[i]) { cur = cur.m_Parent; i--; }
                    if (i < 0 && (!rooted || cur == null)) return t.m_GameObject;
                }
            // an active open object (placeholder copy) named by the first part gets the rest of the path made, as its Find does
            if (parts.Length > 1)
                foreach (var root in EngineLoop.Roots)
                    foreach (var t in root.GetComponentsInChildren<Transform>(false))
                        if (t.name == parts[0] && t.m_GameObject.IsOpen && (!rooted || t.m_Parent == null))
                        {
                            // Unity's Find would return null at this point; for
                            // "Menu/Panel/Button" with an active open "Menu", the rest
                            // "Panel/Button" is looked up under Menu, and its object is returned
                            // if active.
                            var r = t.Find(string.Join("/", parts, 1, parts.Length - 1));
                            if (r.m_GameObject.activeInHierarchy) return r.m_GameObject;
                        }
            return null;
        }
    }
}
