using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;

// Pipe vision's drawing of one mesh at many places (a prop prototype's wireframe, the box of its bounds, the player
// marker): the mesh's triangles filled in one colour and its polygon edges drawn over them as lines lineWidthInPx wide
// in another. Each instance carries its object's id and the batch's object type, which the render pass reads back to
// see what the player looks at.
public class WireframeBatch : IDisposable
{
    // A fill vertex has its position in both; an edge vertex has its own end and the edge's other end, and in pos.w
    // the side of the line (+1/-1) the shader widens it to.
    private struct WireframeVertex
    {
        public Vector4 pos;
        public Vector4 other;
    }

    private struct PerInstanceData
    {
        public Matrix4x4 objectToWorld;
        public Vec4u extra; // x, y: the object's id; z: wire colour, w: fill colour, both 0xRRGGBB00
    }

    private static VertexAttributeDescriptor[] wireframeVertexAttributes =
    {
        new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 4),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord0, VertexAttributeFormat.Float32, 4),
    };

    // PipeVisionRenderPass's PropObjectType: the batches of props don't set one
    private const uint defaultObjectType = 2;

    private const int fillSubMesh = 0;
    private const int wireSubMesh = 1;

    private Mesh mesh;
    private Material material;

    private GraphicsBuffer bufferWithArgs;
    private GraphicsBuffer.IndirectDrawIndexedArgs[] bufferWithArgsData;

    private List<PerInstanceData> perInstanceDataList = new List<PerInstanceData>();
    private int perInstanceBufferCapacity;
    private GraphicsBuffer perInstanceBuffer;

    private readonly int perInstanceDataShaderId = Shader.PropertyToID("_PerInstanceData");
    private readonly int lineWidthInPxShaderId = Shader.PropertyToID("_lineWidthInPx");
    private readonly int objectTypeShaderId = Shader.PropertyToID("_ObjectType");
    private readonly int cullShaderId = Shader.PropertyToID("_Cull");

    private float currentLineWidthInPx = -1f;
    public float lineWidthInPx = 5f;

    public WireframeBatch()
    {
        material = new Material(Shader.Find("Custom/Wireframe"));
        material.SetFloat(objectTypeShaderId, defaultObjectType);
        bufferWithArgs = new GraphicsBuffer(GraphicsBuffer.Target.IndirectArguments, 2, GraphicsBuffer.IndirectDrawIndexedArgs.size);
        bufferWithArgsData = new GraphicsBuffer.IndirectDrawIndexedArgs[2];
    }

    public void setObjectType(uint objectType)
    {
        material.SetFloat(objectTypeShaderId, objectType);
    }

    // Draws back faces too (0 is CullMode.Off), for meshes seen from inside or through walls.
    public void setCullOff()
    {
        material.SetFloat(cullShaderId, 0f);
    }

    // The fill from the triangle mesh, the lines from the polygon mesh's face edges (not the triangles' diagonals).
    public void setMesh(ComplexPolygonMesh complexMesh, Mesh triangleMesh)
    {
        build(triangleMesh.vertices, triangleMesh.triangles, complexMesh);
    }

    // The box of the bounds: its six faces filled and its twelve edges drawn.
    public void setMeshFromPropBounds(PropBounds bounds)
    {
        var box = new ComplexPolygonMesh();
        for (int i = 0; i < 8; i++)
        {
            box.vertices.Add(new Vector3(
                (i & 1) == 0 ? bounds.xMin : bounds.xMax,
                (i & 2) == 0 ? bounds.yMin : bounds.yMax,
                (i & 4) == 0 ? bounds.zMin : bounds.zMax));
        }
        // corner index bits: 1 = x max, 2 = y max, 4 = z max; each face clockwise seen from outside
        short[][] faces =
        {
            new short[] { 0, 2, 3, 1 }, // z min
            new short[] { 5, 7, 6, 4 }, // z max
            new short[] { 4, 6, 2, 0 }, // x min
            new short[] { 1, 3, 7, 5 }, // x max
            new short[] { 4, 0, 1, 5 }, // y min
            new short[] { 2, 6, 7, 3 }, // y max
        };
        var triangles = new List<int>();
        foreach (var face in faces)
        {
            box.faces.Add(new List<short>(face));
            triangles.AddRange(new int[] { face[0], face[1], face[2], face[0], face[2], face[3] });
        }
        build(box.vertices.ToArray(), triangles.ToArray(), box);
    }

    private void build(Vector3[] fillVertices, int[] fillTriangles, ComplexPolygonMesh edgesFrom)
    {
        var vertices = new List<WireframeVertex>();
        var indices = new List<uint>();

        foreach (var v in fillVertices)
        {
            var pos = new Vector4(v.x, v.y, v.z, 0f);
            vertices.Add(new WireframeVertex { pos = pos, other = pos });
        }
        foreach (int index in fillTriangles)
        {
            indices.Add((uint)index);
        }
        int fillIndexCount = indices.Count;

        // each edge once, however many faces share it
        var edges = new HashSet<(int, int)>();
        foreach (var face in edgesFrom.faces)
        {
            for (int i = 0; i < face.Count; i++)
            {
                int a = face[i];
                int b = face[(i + 1) % face.Count];
                if (a == b || !edges.Add(a < b ? (a, b) : (b, a)))
                {
                    continue;
                }

                Vector3 pa = edgesFrom.vertices[a];
                Vector3 pb = edgesFrom.vertices[b];
                uint first = (uint)vertices.Count;
                // seen from b the line's sides swap, so +1 at a and -1 at b lie on the same side
                vertices.Add(new WireframeVertex { pos = new Vector4(pa.x, pa.y, pa.z, 1f), other = pb });
                vertices.Add(new WireframeVertex { pos = new Vector4(pa.x, pa.y, pa.z, -1f), other = pb });
                vertices.Add(new WireframeVertex { pos = new Vector4(pb.x, pb.y, pb.z, -1f), other = pa });
                vertices.Add(new WireframeVertex { pos = new Vector4(pb.x, pb.y, pb.z, 1f), other = pa });
                indices.AddRange(new uint[] { first, first + 2, first + 1, first + 1, first + 2, first + 3 });
            }
        }
        int wireIndexCount = indices.Count - fillIndexCount;

        mesh = new Mesh();
        MeshUpdateFlags flags = MeshUpdateFlags.DontRecalculateBounds;
        mesh.SetVertexBufferParams(vertices.Count, wireframeVertexAttributes);
        mesh.SetIndexBufferParams(indices.Count, IndexFormat.UInt32);
        mesh.SetVertexBufferData(vertices, 0, 0, vertices.Count, 0, flags);
        mesh.SetIndexBufferData(indices, 0, 0, indices.Count, flags);
        mesh.subMeshCount = 2;
        mesh.SetSubMesh(fillSubMesh, new SubMeshDescriptor(0, fillIndexCount, MeshTopology.Triangles), flags);
        mesh.SetSubMesh(wireSubMesh, new SubMeshDescriptor(fillIndexCount, wireIndexCount, MeshTopology.Triangles), flags);

        bufferWithArgsData[fillSubMesh].indexCountPerInstance = (uint)fillIndexCount;
        bufferWithArgsData[fillSubMesh].startIndex = 0;
        bufferWithArgsData[wireSubMesh].indexCountPerInstance = (uint)wireIndexCount;
        bufferWithArgsData[wireSubMesh].startIndex = (uint)fillIndexCount;
    }

    public void start()
    {
        perInstanceDataList.Clear();
    }

    public void add(PropHandle propHandle, Matrix4x4 objectToWorld, Color32 wireColor, Color32 fillColor)
    {
        add((uint)propHandle.real.v, propHandle.real._playerIndexAndGeneration, objectToWorld, wireColor, fillColor);
    }

    public void add(uint id, uint idExtra, Matrix4x4 objectToWorld, Color32 wireColor, Color32 fillColor)
    {
        perInstanceDataList.Add(new PerInstanceData
        {
            objectToWorld = objectToWorld,
            extra = new Vec4u
            {
                x = id,
                y = idExtra,
                z = pack(wireColor),
                w = pack(fillColor),
            },
        });
    }

    private static uint pack(Color32 color) => ((uint)color.r << 24) | ((uint)color.g << 16) | ((uint)color.b << 8);

    public void end(RasterGraphContext context)
    {
        if (perInstanceDataList.Count == 0)
            return;

        if (currentLineWidthInPx != lineWidthInPx)
        {
            material.SetFloat(lineWidthInPxShaderId, lineWidthInPx);
            currentLineWidthInPx = lineWidthInPx;
        }

        if (perInstanceBufferCapacity < perInstanceDataList.Capacity)
        {
            perInstanceBuffer?.Dispose();

            perInstanceBuffer = new GraphicsBuffer(
                GraphicsBuffer.Target.Structured,
                perInstanceDataList.Capacity,
                Marshal.SizeOf(typeof(PerInstanceData)));
            perInstanceBufferCapacity = perInstanceDataList.Capacity;
            material.SetBuffer(perInstanceDataShaderId, perInstanceBuffer);
        }

        perInstanceBuffer.SetData(perInstanceDataList, 0, 0, perInstanceDataList.Count);

        bufferWithArgsData[fillSubMesh].instanceCount = (uint)perInstanceDataList.Count;
        bufferWithArgsData[wireSubMesh].instanceCount = (uint)perInstanceDataList.Count;
        bufferWithArgs.SetData(bufferWithArgsData);

        // pass 0 fills, pass 1 draws the lines over the fill
        context.cmd.DrawMeshInstancedIndirect(mesh, fillSubMesh, material, 0, bufferWithArgs, 0);
        context.cmd.DrawMeshInstancedIndirect(mesh, wireSubMesh, material, 1, bufferWithArgs, GraphicsBuffer.IndirectDrawIndexedArgs.size);
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(mesh);
        UnityEngine.Object.Destroy(material);
        bufferWithArgs.Dispose();
        perInstanceBuffer?.Dispose();
    }
}
