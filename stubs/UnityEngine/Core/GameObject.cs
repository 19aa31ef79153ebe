// Stands in for UnityEngine.GameObject: components, activity, layer, tag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true, dontDestroy, asset;
        Transform m_transform;
        public int layer;
        /// <summary>
        /// Any string is accepted as a tag here, while Unity rejects a tag that isn't defined in
        /// the project's tag list.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool asset)
        {
            this.asset = asset;
            this.name = name;
            m_transform = new Transform();
            m_transform.m_go = this;
            components.Add(m_transform);
            if (!asset) PlayerLoopRunner.Register(this);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Resources.GetBuiltinResource<Mesh>(type + ".fbx");
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Capsule: case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                default: go.AddComponent<MeshCollider>(); break;
            }
            return go;
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_transform; t != null; t = t.parent)
                    if (!t.m_go.activeSelfFlag) return false;
                return true;
            }
        }
        // An asset (a Resources prefab, or a copy being built) is never alive in the loop.
        internal bool IsAsset => m_transform.root.m_go.asset;
        internal bool Alive => !destroyed && activeInHierarchy && !IsAsset;
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool wasAlive = Alive;
            activeSelfFlag = value;
            if (wasAlive && !value) PlayerLoopRunner.HierarchyDeactivated(this);
            else if (!wasAlive && Alive) PlayerLoopRunner.HierarchyActivated(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return m_transform;
            var c = (Component)Cloner.New(type);
            c.m_go = this;
            Cloner.FillDefaults(c);
            components.Add(c);
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            if (Alive) PlayerLoopRunner.ComponentAdded(c);
            return c;
        }

        internal static bool Matches(Component c, Type type) => !c.destroyed && type.IsInstanceOfType(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (Matches(c, type)) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
        public T[] GetComponents<T>() => Collect<T>(this, false, false, true).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => First<T>(Collect<T>(this, true, includeInactive, false));
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Collect<T>(this, true, includeInactive, true).ToArray();

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = m_transform; t != null; t = t.parent)
                if ((includeInactive || t.m_go.activeInHierarchy) && t.m_go.GetComponent(typeof(T)) is T c) return c;
            return default;
        }

        static T First<T>(List<T> l) => l.Count > 0 ? l[0] : default;

        // Depth-first over this object and (if deep) its children, as Unity orders them. The object itself is always
        // searched, active or not; below it, includeInactive decides whether an inactive child and what it holds are.
        static List<T> Collect<T>(GameObject go, bool deep, bool includeInactive, bool all)
        {
            var result = new List<T>();
            CollectInto(go, deep, includeInactive, all, result, true);
            return result;
        }
        static bool CollectInto<T>(GameObject go, bool deep, bool includeInactive, bool all, List<T> result, bool top = false)
        {
            if (deep && !top && !includeInactive && !go.activeSelfFlag) return false;
            foreach (var c in go.components)
                if (c is T t && !c.destroyed) { result.Add(t); if (!all) return true; }
            if (deep)
                foreach (var child in go.m_transform.children)
                    if (CollectInto(child.m_go, true, includeInactive, all, result) && !all) return true;
            return false;
        }
    }
}
