// Stand-in for Unity's serializer as Instantiate uses it: copies a hierarchy with its components' serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly stubs = typeof(Object).Assembly;
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static bool IsCore(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(GameObject);

        // ---- which fields are copied ----
        static readonly Dictionary<Type, (FieldInfo f, bool all)[]> fieldCache = new Dictionary<Type, (FieldInfo, bool)[]>();

        // Fields of an Object's type: all of the stand-ins' own fields, Unity-serialized ones of the game's.
        static (FieldInfo f, bool all)[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var r)) return r;
            var list = new List<(FieldInfo, bool)>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (IsCore(t)) continue;
                bool stub = t.Assembly == stubs;
                foreach (var f in t.GetFields(Declared))
                    if (stub ? !f.IsInitOnly : IsSerialized(f)) list.Add((f, stub));
            }
            return fieldCache[type] = list.ToArray();
        }

        static readonly Dictionary<Type, FieldInfo[]> valueFieldCache = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] ValueFields(Type type)
        {
            if (valueFieldCache.TryGetValue(type, out var r)) return r;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (var f in t.GetFields(Declared)) if (IsSerialized(f)) list.Add(f);
            return valueFieldCache[type] = list.ToArray();
        }

        /// <summary>
        /// SerializeReference is not looked at here, so such a field is copied only by these value
        /// rules. Unity keeps such a field by reference, with null and subtype kept.
        /// </summary>
        internal static bool IsSerialized(FieldInfo f)
            => !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
               && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && SerializableType(f.FieldType, true);

        static bool SerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (allowCollection && t.IsArray && t.GetArrayRank() == 1) return SerializableType(t.GetElementType(), false);
            if (allowCollection && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0], false);
            if (t.IsAbstract || t.IsInterface || t.IsArray || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Assembly == stubs) return true;
            return !(t.Namespace ?? "").StartsWith("System") && t.IsDefined(typeof(SerializableAttribute), false);
        }

        // ---- copying values ----
        static object Remap(object v, Dictionary<Object, Object> map)
            => v is Object o && map != null && map.TryGetValue(o, out var m) ? m : v;

        // A serialized value as Unity's serializer gives it back: by value, never null (but Object references).
        internal static object CopySerialized(object v, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type)) return Remap(v, map);
            if (type == typeof(string)) return v ?? "";
            if (type.IsPrimitive || type.IsEnum) return v;
            if (type.IsArray)
            {
                var et = type.GetElementType();
                var src = (Array)v;
                var arr = Array.CreateInstance(et, src?.Length ?? 0);
                for (int i = 0; i < arr.Length; i++) arr.SetValue(CopySerialized(src.GetValue(i), et, map, depth + 1), i);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                if (v != null) foreach (var e in (IList)v) list.Add(CopySerialized(e, et, map, depth + 1));
                return list;
            }
            if (type.Assembly == stubs) return CopyStub(v, map);
            if (depth > 10) return v;
            object copy = v == null ? New(type) : type.IsValueType ? v : New(type);
            if (copy == null) return null;
            foreach (var f in ValueFields(type))
                f.SetValue(copy, CopySerialized(v == null ? f.GetValue(copy) : f.GetValue(v), f.FieldType, map, depth + 1));
            return copy;
        }

        internal static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // Stand-ins keep what is set: arrays and lists get a copy of their own, Object references are remapped.
        static object CopyStub(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object: return Remap(v, map);
                case Array src:
                    var arr = (Array)src.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map), i);
                    return arr;
                case IList src when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in src) list.Add(Remap(e, map));
                    return list;
                default: return v;
            }
        }

        internal static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            foreach (var (f, all) in Fields(src.GetType()))
            {
                var v = f.GetValue(src);
                f.SetValue(dst, all ? CopyStub(v, map) : CopySerialized(v, f.FieldType, map, 0));
            }
        }

        // Unity's serializer fills a new script's serialized fields: no null string, array, list or serializable class.
        internal static void FillDefaults(Object o)
        {
            foreach (var (f, all) in Fields(o.GetType()))
                if (!all && !typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(o) == null)
                    f.SetValue(o, CopySerialized(null, f.FieldType, null, 0));
        }

        internal static Object NewLike(Object src)
        {
            var t = src.GetType();
            return (Object)New(t);
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = NewLike(original);
                CopyFields(original, copy, null);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var made = new List<GameObject>();
            var root = CopyTree(srcGo, map, made);
            root.name = srcGo.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component sc && sc is not Transform) CopyFields(sc, pair.Value, map);

            var t = root.transform;
            var st = srcGo.transform;
            if (parent != null)
            {
                t.m_parent = parent;
                parent.children.Add(t);
            }
            if (pos.HasValue) t.SetPositionAndRotation(pos.Value, rot.Value);
            else if (parent == null || worldSpace)
            {
                t.SetPositionAndRotation(st.position, st.rotation);
                if (parent != null)
                {
                    Vector3 s = st.lossyScale, ps = parent.lossyScale;
                    t.m_localScale = new Vector3(ps.x == 0 ? 0 : s.x / ps.x, ps.y == 0 ? 0 : s.y / ps.y, ps.z == 0 ? 0 : s.z / ps.z);
                }
            }

            foreach (var go in made) { go.asset = false; PlayerLoopRunner.Register(go); }
            if (root.Alive) PlayerLoopRunner.HierarchyActivated(root);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<GameObject> made)
        {
            var dst = new GameObject(src.name, true) { layer = src.layer, tag = src.tag };
            dst.activeSelfFlag = src.activeSelfFlag;
            made.Add(dst);
            map[src] = dst;
            var st = src.transform;
            var dt = dst.transform;
            map[st] = dt;
            dt.m_localPosition = st.m_localPosition;
            dt.m_localRotation = st.m_localRotation;
            dt.m_localScale = st.m_localScale;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)NewLike(c);
                nc.m_go = dst;
                dst.components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in st.children)
            {
                var cc = CopyTree(child.m_go, map, made);
                cc.transform.m_parent = dt;
                dt.children.Add(cc.transform);
            }
            return dst;
        }
    }
}
