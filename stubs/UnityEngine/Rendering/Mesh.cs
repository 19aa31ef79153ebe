// Stand-in for UnityEngine.Mesh and the UnityEngine.Rendering mesh-data types: a mesh keeps its
// vertices, sub-mesh indices and raw vertex/index buffers; bounds and normals are computed.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        List<int[]> _indices = new List<int[]> { new int[0] };
        List<MeshTopology> _topology = new List<MeshTopology> { MeshTopology.Triangles };
        VertexAttributeDescriptor[] _layout = new VertexAttributeDescriptor[0];
        Dictionary<int, byte[]> _streams = new Dictionary<int, byte[]>();
        int[] _indexBuffer = new int[0];

        public Bounds bounds { get; set; }
        public int vertexCount => _vertices.Length;

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set => _vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }

        public Vector3[] normals
        {
            get => (Vector3[])_normals.Clone();
            set => _normals = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }

        public Vector2[] uv
        {
            get => (Vector2[])_uv.Clone();
            set => _uv = value == null ? new Vector2[0] : (Vector2[])value.Clone();
        }

        public int subMeshCount
        {
            get => _indices.Count;
            set
            {
                while (_indices.Count > Math.Max(value, 0)) { _indices.RemoveAt(_indices.Count - 1); _topology.RemoveAt(_topology.Count - 1); }
                while (_indices.Count < value) { _indices.Add(new int[0]); _topology.Add(MeshTopology.Triangles); }
            }
        }

        // Every triangle sub-mesh's indices, in sub-mesh order.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < _indices.Count; i++)
                    if (_topology[i] == MeshTopology.Triangles) all.AddRange(_indices[i]);
                return all.ToArray();
            }
            set
            {
                subMeshCount = 1;
                SetTriangles(value, 0);
            }
        }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _uv = new Vector2[0];
            _streams = new Dictionary<int, byte[]>();
            _indexBuffer = new int[0];
            subMeshCount = 1;
            _indices[0] = new int[0];
            bounds = default;
        }

        public int[] GetTriangles(int submesh) => GetIndices(submesh);
        public int[] GetIndices(int submesh) => (int[])_indices[submesh].Clone();

        public void SetTriangles(int[] indices, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            // Unity rejects a sub-mesh index at or past subMeshCount with an error; here the count
            // grows to take it, as it also does in SetSubMesh.
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            var copy = new int[indices.Length];
            for (int i = 0; i < copy.Length; i++)
            {
                copy[i] = indices[i] + baseVertex;
                if ((uint)copy[i] >= (uint)_vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + _vertices.Length);
                    return;
                }
            }
            _indices[submesh] = copy;
            _topology[submesh] = MeshTopology.Triangles;
            if (calculateBounds) RecalculateBounds();
        }

        public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes)
        {
            _layout = (VertexAttributeDescriptor[])attributes.Clone();
            Array.Resize(ref _vertices, vertexCount);
            _streams = new Dictionary<int, byte[]>();
            foreach (var a in _layout)
                if (!_streams.ContainsKey(a.stream))
                    _streams[a.stream] = new byte[vertexCount * Stride(a.stream)];
        }

        int Stride(int stream)
        {
            int s = 0;
            foreach (var a in _layout)
                if (a.stream == stream) s += a.dimension * a.Size;
            return s;
        }

        public void SetVertexBufferData<T>(List<T> data, int dataStart, int meshBufferStart, int count, int stream = 0,
            MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct =>
            SetVertexBufferData(CollectionsMarshal.AsSpan(data).Slice(dataStart, count), meshBufferStart, stream, flags);

        void SetVertexBufferData<T>(ReadOnlySpan<T> data, int meshBufferStart, int stream, MeshUpdateFlags flags) where T : struct
        {
            if (!_streams.TryGetValue(stream, out var buffer))
                throw new ArgumentException("Mesh.SetVertexBufferData: stream " + stream + " is not in the vertex layout.");
            var bytes = MemoryMarshal.AsBytes(data);
            bytes.CopyTo(buffer.AsSpan(meshBufferStart * Marshal.SizeOf<T>()));

            // Positions written as floats are read back into vertices, as the GPU layout holds them.
            int offset = 0, stride = Stride(stream);
            foreach (var a in _layout)
            {
                if (a.stream != stream) continue;
                // Only Float32 positions are read back; other formats, and normals or UVs written
                // to the buffer, leave vertices, normals and uv as they were, where Unity's
                // getters read them from the vertex data.
                if (a.attribute == VertexAttribute.Position && a.format == VertexAttributeFormat.Float32 && stride > 0)
                {
                    var floats = MemoryMarshal.Cast<byte, float>(buffer);
                    for (int v = 0; v < _vertices.Length; v++)
                    {
                        int f = (v * stride + offset) / 4;
                        _vertices[v] = new Vector3(floats[f], a.dimension > 1 ? floats[f + 1] : 0f, a.dimension > 2 ? floats[f + 2] : 0f);
                    }
                }
                offset += a.dimension * a.Size;
            }
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) RecalculateBounds();
        }

        /// <summary>
        /// format is ignored, indices being kept as ints either way, and earlier index data is
        /// dropped.
        /// </summary>
        public void SetIndexBufferParams(int indexCount, IndexFormat format) => _indexBuffer = new int[indexCount];

        public void SetIndexBufferData<T>(List<T> data, int dataStart, int meshBufferStart, int count,
            MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct
        {
            for (int i = 0; i < count; i++)
                _indexBuffer[meshBufferStart + i] = Convert.ToInt32(data[dataStart + i]);
        }

        public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            if (index >= subMeshCount) subMeshCount = index + 1;
            var copy = new int[desc.indexCount];
            for (int i = 0; i < copy.Length; i++)
                copy[i] = _indexBuffer[desc.indexStart + i] + desc.baseVertex;
            _indices[index] = copy;
            _topology[index] = desc.topology;
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (var v in _vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            var b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }

        // Area-weighted face normals summed per vertex, as Unity does (split vertices stay split).
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            for (int s = 0; s < _indices.Count; s++)
            {
                if (_topology[s] != MeshTopology.Triangles) continue;
                var t = _indices[s];
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    var face = Vector3.Cross(_vertices[t[i + 1]] - _vertices[t[i]], _vertices[t[i + 2]] - _vertices[t[i]]);
                    n[t[i]] += face; n[t[i + 1]] += face; n[t[i + 2]] += face;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }

        internal Mesh Copy()
        {
            var m = new Mesh { name = name, bounds = bounds, _vertices = vertices, _normals = normals, _uv = uv,
                _layout = _layout, _indexBuffer = (int[])_indexBuffer.Clone() };
            m.subMeshCount = subMeshCount;
            for (int i = 0; i < _indices.Count; i++) { m._indices[i] = _indices[i]; m._topology[i] = _topology[i]; }
            foreach (var kv in _streams) m._streams[kv.Key] = (byte[])kv.Value.Clone();
            return m;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    [Flags]
    public enum MeshUpdateFlags
    {
        Default = 0,
        DontValidateIndices = 1,
        DontResetBoneBounds = 2,
        DontNotifyMeshUsers = 4,
        DontRecalculateBounds = 8
    }

    public enum VertexAttribute { Position, Normal, Tangent, Color, TexCoord0, TexCoord1, TexCoord2, TexCoord3 }

    public enum VertexAttributeFormat { Float32, Float16, UNorm8, SNorm8, UNorm16, SNorm16, UInt8, SInt8, UInt16, SInt16, UInt32, SInt32 }

    public struct VertexAttributeDescriptor
    {
        public VertexAttribute attribute;
        public VertexAttributeFormat format;
        public int dimension;
        public int stream;

        public VertexAttributeDescriptor(VertexAttribute attribute = VertexAttribute.Position,
            VertexAttributeFormat format = VertexAttributeFormat.Float32, int dimension = 3, int stream = 0)
        {
            this.attribute = attribute;
            this.format = format;
            this.dimension = dimension;
            this.stream = stream;
        }

        internal int Size => format switch
        {
            VertexAttributeFormat.Float32 or VertexAttributeFormat.UInt32 or VertexAttributeFormat.SInt32 => 4,
            VertexAttributeFormat.UNorm8 or VertexAttributeFormat.SNorm8 or VertexAttributeFormat.UInt8 or VertexAttributeFormat.SInt8 => 1,
            _ => 2,
        };
    }

    public struct SubMeshDescriptor
    {
        public int indexStart;
        public int indexCount;
        public MeshTopology topology;
        public int baseVertex;

        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology = MeshTopology.Triangles)
        {
            this.indexStart = indexStart;
            this.indexCount = indexCount;
            this.topology = topology;
            baseVertex = 0;
        }
    }
}
