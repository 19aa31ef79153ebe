// Stand-in for UnityEngine.Shader, Material and MaterialPropertyBlock: properties kept by id.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                    ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        // No shader files here: a placeholder named after the path, as Resources gives.
        public static Shader Find(string name)
        {
            // Any name gives a shader here; Unity's Shader.Find returns null for a name it cannot
            // find.
            lock (found)
            {
                if (!found.TryGetValue(name, out var s) || s == null)
                    found[name] = s = new Shader { name = name };
                return s;
            }
        }

        public static void SetGlobalFloat(int id, float value) { lock (globals) globals[id] = value; }
        public static void SetGlobalFloat(string name, float value) => SetGlobalFloat(PropertyToID(name), value);
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetFloat(int id, float value) => values[id] = value;
        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public void SetVector(int id, Vector4 value) => values[id] = value;
        public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
        public void SetColor(int id, Color value) => values[id] = value;
        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;

        public float GetFloat(int id) => values.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public Vector4 GetVector(int id) => values.TryGetValue(id, out var v) ? v is Color c ? c : v is Vector4 x ? x : default : default;

        internal void CopyFrom(Dictionary<int, object> from)
        {
            values.Clear();
            if (from != null)
                foreach (var kv in from)
                    values[kv.Key] = kv.Value;
        }
    }

    public class Material : Object
    {
        static readonly int colorId = Shader.PropertyToID("_Color");

        // Replaced, never changed in place, so that copies made by Instantiate keep their own.
        Dictionary<int, object> values = new Dictionary<int, object>();

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            values = source.values;
        }

        public Color color { get => GetColor(colorId); set => SetColor(colorId, value); }

        void Set(int id, object value) => values = new Dictionary<int, object>(values) { [id] = value };
        public void SetFloat(int id, float value) => Set(id, value);
        public void SetColor(int id, Color value) => Set(id, value);
        public void SetColor(string name, Color value) => Set(Shader.PropertyToID(name), value);
        public void SetBuffer(int id, GraphicsBuffer value) => Set(id, value);

        public float GetFloat(int id) => values.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public Color GetColor(int id) => values.TryGetValue(id, out var v) && v is Color c ? c : default;
        /// <summary>
        /// True only for properties set on this material; Unity asks the shader, so its declared
        /// but unset properties count too, and unset ones read the shader's defaults rather than
        /// zero.
        /// </summary>
        public bool HasProperty(string name) => values.ContainsKey(Shader.PropertyToID(name));
    }
}
