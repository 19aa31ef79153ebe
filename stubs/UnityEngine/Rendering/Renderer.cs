// Stand-in for UnityEngine.Renderer and its kinds (MeshRenderer, SpriteRenderer, LineRenderer) and
// MeshFilter: components that keep their materials, property blocks and settings; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] _materials = new Material[0];
        int _materialsOwner; // instance id of the renderer whose own copies _materials are
        Dictionary<int, MaterialPropertyBlock> _blocks = new Dictionary<int, MaterialPropertyBlock>();

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                var m = _materials.Length > 0 ? (Material[])_materials.Clone() : new Material[1];
                m[0] = value;
                _materials = m;
                _materialsOwner = 0;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); _materialsOwner = 0; }
        }

        // As in Unity, reading material(s) gives this renderer its own copies of the shared ones.
        public Material material
        {
            get => materials.Length > 0 ? _materials[0] : null;
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                if (_materialsOwner != GetInstanceID())
                {
                    var m = new Material[_materials.Length];
                    for (int i = 0; i < m.Length; i++)
                        m[i] = _materials[i] == null ? null : new Material(_materials[i]) { name = _materials[i].name + " (Instance)" };
                    _materials = m;
                    _materialsOwner = GetInstanceID();
                }
                return (Material[])_materials.Clone();
            }
            set => sharedMaterials = value;
        }

        public void GetMaterials(List<Material> m) { m.Clear(); m.AddRange(materials); }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(_materials); }
        public void SetSharedMaterials(List<Material> m) => sharedMaterials = m.ToArray();
        public void SetMaterials(List<Material> m) => sharedMaterials = m.ToArray();

        public void SetPropertyBlock(MaterialPropertyBlock properties) => SetPropertyBlock(properties, -1);
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            var b = new Dictionary<int, MaterialPropertyBlock>(_blocks);
            if (properties == null) b.Remove(materialIndex);
            else
            {
                var copy = new MaterialPropertyBlock();
                copy.CopyFrom(properties.values);
                b[materialIndex] = copy;
            }
            _blocks = b;
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest) => GetPropertyBlock(dest, -1);
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) =>
            dest.CopyFrom(_blocks.TryGetValue(materialIndex, out var b) ? b.values : null);
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get => _positions.Length;
            set
            {
                var p = new Vector3[value];
                System.Array.Copy(_positions, p, System.Math.Min(value, _positions.Length));
                _positions = p;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            var p = (Vector3[])_positions.Clone();
            p[index] = position;
            _positions = p;
        }

        public int GetPositions(Vector3[] positions)
        {
            int n = System.Math.Min(positions.Length, _positions.Length);
            System.Array.Copy(_positions, positions, n);
            return n;
        }
    }

    public class MeshFilter : Component
    {
        Mesh _mesh;
        int _meshOwner; // instance id of the filter whose own copy _mesh is

        public Mesh sharedMesh
        {
            get => _mesh;
            set { _mesh = value; _meshOwner = 0; }
        }

        // As in Unity, reading mesh gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                // With no mesh assigned, this stub returns null, unlike Unity, which creates a new
                // empty mesh, assigns it and returns it.
                if (_mesh != null && _meshOwner != GetInstanceID())
                {
                    _mesh = _mesh.Copy();
                    _mesh.name += " Instance";
                    _meshOwner = GetInstanceID();
                }
                return _mesh;
            }
            set { _mesh = value; _meshOwner = GetInstanceID(); }
        }
    }
}
