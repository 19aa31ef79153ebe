// Stands in for UnityEngine.Resources: prefabs and ScriptableObjects from <output>/Resources/<path>.json, blank art placeholders.
// An object where an asset is wanted is that asset written inline, its members set (a mesh's vertices).
// A node with "prefab": "<path>" is a copy of that file's tree (a prefab instance); the node's own keys apply on top of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance;
            bool prefab = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            string key = (prefab ? "" : type.FullName + ":") + path;
            if (!assets.TryGetValue(key, out var asset))
            {
                string file = Path.Combine(Root, path + ".json");
                if (prefab || typeof(ScriptableObject).IsAssignableFrom(type))
                    asset = File.Exists(file) ? Read(file, path, type, prefab) : null;
                else if (!type.IsAbstract)
                {
                    // Unity returns null when no asset exists at the path, but this stub builds a
                    // blank instance of any non-abstract, non-prefab, non-ScriptableObject type,
                    // named after the path. For example, a TextAsset comes back with empty text
                    // and a texture with no pixels, whether or not any file is there.
                    asset = (Object)Cloner.New(type);
                    asset.name = path;
                }
                assets[key] = asset;
            }
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            string dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories))
                {
                    string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                    if (Load(rel.Substring(0, rel.Length - 5), typeof(T)) is T t) found.Add(t);
                }
            return found.ToArray();
        }

        /// <summary>
        /// Unity looks this up among the engine's own built-in resources. This stub reads the same
        /// Resources folder as Load, so most such types come back as a blank placeholder.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => Load<T>(path);

        // ---- reading data files ----
        static Object Read(string file, string path, Type type, bool prefab)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            var e = doc.RootElement;
            if (!prefab)
            {
                var t = e.TryGetProperty("type", out var tn) ? FindType(tn.GetString()) : e.TryGetProperty("components", out _) ? null : type;
                if (t == null || !type.IsAssignableFrom(t)) return null;
                var so = ScriptableObject.CreateInstance(t);
                so.name = Path.GetFileName(path);
                foreach (var p in e.EnumerateObject())
                    if (p.Name != "type" && p.Name != "name") SetMember(so, p.Name, p.Value, null, file);
                return so;
            }
            var pending = new List<(Object, JsonElement)>();
            var root = Build(e, null, Path.GetFileName(path), pending, file);
            foreach (var (c, ce) in pending)
                foreach (var p in ce.EnumerateObject())
                    if (p.Name != "type") SetMember(c, p.Name, p.Value, root, file);
            return root;
        }

        static GameObject Build(JsonElement e, Transform parent, string defaultName, List<(Object, JsonElement)> pending, string file)
        {
            GameObject go;
            if (e.TryGetProperty("prefab", out var pf))
            {
                // the prefab's tree, its own references resolved within it; a component type it has is filled below, not added
                string pfile = Path.Combine(Root, pf.GetString() + ".json");
                using var pdoc = JsonDocument.Parse(File.ReadAllText(pfile), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
                var inner = new List<(Object, JsonElement)>();
                go = Build(pdoc.RootElement, parent, Path.GetFileName(pf.GetString()), inner, pfile);
                foreach (var (c, ce) in inner)
                    foreach (var p2 in ce.EnumerateObject())
                        if (p2.Name != "type") SetMember(c, p2.Name, p2.Value, go, pfile);
                if (e.TryGetProperty("name", out var pn)) go.name = pn.GetString();
            }
            else
            {
                go = new GameObject(e.TryGetProperty("name", out var n) ? n.GetString() : defaultName, true);
                if (parent != null) { go.transform.m_parent = parent; parent.children.Add(go.transform); }
            }
            if (e.TryGetProperty("active", out var a)) go.activeSelfFlag = a.GetBoolean();
            if (e.TryGetProperty("layer", out var l)) go.layer = l.GetInt32();
            if (e.TryGetProperty("tag", out var tg)) go.tag = tg.GetString();
            if (e.TryGetProperty("position", out var p)) go.transform.m_localPosition = (Vector3)Convert(p, typeof(Vector3), null, file);
            if (e.TryGetProperty("rotation", out var r)) go.transform.m_localRotation = (Quaternion)Convert(r, typeof(Quaternion), null, file);
            if (e.TryGetProperty("scale", out var s)) go.transform.m_localScale = (Vector3)Convert(s, typeof(Vector3), null, file);
            if (e.TryGetProperty("components", out var cs))
                foreach (var ce in cs.EnumerateArray())
                {
                    var t = FindType(ce.GetProperty("type").GetString());
                    if (t == null) { Debug.LogWarning(file + ": no component type " + ce.GetProperty("type").GetString()); continue; }
                    // one that a RequireComponent already added is filled, not doubled
                    var have = go.GetComponent(t);
                    bool free = have != null && have.GetType() == t && !pending.Exists(x => x.Item1 == have);
                    pending.Add((free ? have : go.AddComponent(t), ce));
                }
            if (e.TryGetProperty("children", out var ch))
                foreach (var c in ch.EnumerateArray()) Build(c, go.transform, "GameObject", pending, file);
            return go;
        }

        internal static Type FindType(string name)
        {
            if (typesByName.TryGetValue(name, out var t)) return t;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = asm.GetType(name);
                if (t == null)
                    foreach (var ct in SafeTypes(asm))
                        if (ct.Name == name && typeof(Object).IsAssignableFrom(ct)) { t = ct; break; }
                if (t != null) break;
            }
            return typesByName[name] = t;
        }
        static Type[] SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return Array.FindAll(e.Types, x => x != null); }
        }

        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static void SetMember(object target, string name, JsonElement v, GameObject root, string file)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, Any | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, Convert(v, f.FieldType, root, file)); return; }
                var p = t.GetProperty(name, Any | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(v, p.PropertyType, root, file)); return; }
            }
            Debug.LogWarning(file + ": " + target.GetType().Name + " has no member " + name);
        }

        static object Convert(JsonElement v, Type t, GameObject root, string file)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (t == typeof(bool)) return v.GetBoolean();
            if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
            if (t == typeof(float)) return (float)v.GetDouble();
            if (t == typeof(double)) return v.GetDouble();
            if (t.IsPrimitive) return System.Convert.ChangeType(v.GetDecimal(), t, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(t) && v.ValueKind == JsonValueKind.Object)
            {
                var asset = (Object)Cloner.New(t);
                foreach (var p in v.EnumerateObject()) SetMember(asset, p.Name, p.Value, root, file);
                return asset;
            }
            if (typeof(Object).IsAssignableFrom(t)) return Reference(v.GetString(), t, root, file);
            if (t.IsArray)
            {
                var et = t.GetElementType();
                var arr = Array.CreateInstance(et, v.GetArrayLength());
                int i = 0;
                foreach (var e in v.EnumerateArray()) arr.SetValue(Convert(e, et, root, file), i++);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var e in v.EnumerateArray()) list.Add(Convert(e, t.GetGenericArguments()[0], root, file));
                return list;
            }
            if (v.ValueKind == JsonValueKind.Array)
            {
                int n = v.GetArrayLength();
                if (t == typeof(Quaternion) && n == 3)
                    return Quaternion.Euler((float)v[0].GetDouble(), (float)v[1].GetDouble(), (float)v[2].GetDouble());
                foreach (var ctor in t.GetConstructors())
                {
                    var ps = ctor.GetParameters();
                    if (ps.Length != n) continue;
                    var args = new object[n];
                    for (int i = 0; i < n; i++) args[i] = Convert(v[i], ps[i].ParameterType, root, file);
                    return ctor.Invoke(args);
                }
            }
            if (v.ValueKind == JsonValueKind.Object)
            {
                object o = Cloner.New(t);
                foreach (var p in v.EnumerateObject()) SetMember(o, p.Name, p.Value, root, file);
                return o;
            }
            foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                if (m.Name == "op_Implicit" && m.ReturnType == t && m.GetParameters()[0].ParameterType.IsPrimitive)
                    return m.Invoke(null, new[] { Convert(v, m.GetParameters()[0].ParameterType, root, file) });
            throw new FormatException(file + ": can't read " + v.GetRawText() + " as " + t.Name);
        }

        // "A/B" or "A/B:Type": an object in the same file, from its root; else a resource path.
        static Object Reference(string s, Type t, GameObject root, string file)
        {
            if (root != null && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)))
            {
                int colon = s.LastIndexOf(':');
                string path = colon < 0 ? s : s.Substring(0, colon);
                var tr = path.Length == 0 || path == "." ? root.transform : root.transform.Find(path);
                if (tr != null)
                {
                    if (colon >= 0) return tr.gameObject.GetComponent(FindType(s.Substring(colon + 1)));
                    return t == typeof(GameObject) ? tr.gameObject : tr.gameObject.GetComponent(t);
                }
            }
            var o = Load(s, t);
            if (o == null) Debug.LogWarning(file + ": no " + t.Name + " at " + s);
            return o;
        }
    }
}
