// Stands in for UnityEngine.Object: name, null-on-destroy, Instantiate, Destroy, Find*.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public struct EntityId : IEquatable<EntityId>
    {
        internal ulong id;
        public static ulong ToULong(EntityId e) => e.id;
        public bool Equals(EntityId o) => id == o.id;
        public override bool Equals(object o) => o is EntityId e && e.id == id;
        public override int GetHashCode() => id.GetHashCode();
        public override string ToString() => id.ToString();
    }

    public class Object
    {
        static long nextId;
        internal readonly ulong instanceId = (ulong)System.Threading.Interlocked.Increment(ref nextId);
        internal bool destroyed, destroyQueued;
        string m_name = "";

        public string name
        {
            get => this is Component c && c.m_go != null ? c.m_go.m_name : m_name;
            set { if (this is Component c && c.m_go != null) c.m_go.m_name = value; else m_name = value ?? ""; }
        }

        public EntityId GetEntityId() => new EntityId { id = instanceId };
        public int GetInstanceID() => (int)instanceId;

        static bool Alive(Object o) => o is not null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            if (a is null) return !Alive(b);
            if (b is null) return !Alive(a);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object ob ? this == ob : o == null && destroyed;
        public override int GetHashCode() => instanceId.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Instantiate
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
            => (T)Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Clone(original, parent, true, position, rotation);

        // Destroy
        public static void Destroy(Object obj) => PlayerLoopRunner.QueueDestroy(obj);
        public static void DestroyImmediate(Object obj) => PlayerLoopRunner.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.dontDestroy = true;
        }

        // Find
        internal static List<T> FindAll<T>(bool includeInactive, bool firstOnly = false)
        {
            var found = new List<T>();
            var live = PlayerLoopRunner.liveObjects;
            for (int i = 0; i < live.Count; i++)
            {
                var go = live[i];
                if (go.destroyed || go.IsAsset || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T g) found.Add(g);
                foreach (var c in go.components)
                    if (c is T t && !c.destroyed) { found.Add(t); if (firstOnly) return found; }
            }
            return found;
        }
        static T First<T>(bool includeInactive) where T : Object
        {
            var all = FindAll<T>(includeInactive, true);
            return all.Count > 0 ? all[0] : null;
        }
        public static T FindObjectOfType<T>() where T : Object => First<T>(false);
        public static T[] FindObjectsOfType<T>() where T : Object => FindAll<T>(false).ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => First<T>(false);
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => First<T>(inactive == FindObjectsInactive.Include);
        public static T FindAnyObjectByType<T>() where T : Object => First<T>(false);
        /// <summary>
        /// Both overloads ignore the sort mode, unlike Unity, which sorts the results by instance
        /// ID when given InstanceID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindAll<T>(false).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object
            => FindAll<T>(inactive == FindObjectsInactive.Include).ToArray();
    }
}
