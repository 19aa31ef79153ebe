/*
 * Draws all connection point spheres of a frame in one indirect instanced call. The constructor
 * loads the sphere material, makes a one-entry indirect argument buffer and copies Unity's
 * built-in sphere into a mesh with float4 positions. Each frame, start clears the instance list,
 * add appends one record per point, and end uploads the records to a structured buffer bound to
 * the material and issues the draw, so the calls must come in that order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using Vector4 = UnityEngine.Vector4;

public class ConnectionPointSphereBatch : IDisposable
{
    /// <summary>
    /// Matches the single float4 Position attribute declared below.
    /// </summary>
    private struct ConnectionPointVertex
    {
        public Vector4 pos;
    }

    /// <summary>
    /// The GPU buffer stride is taken from Marshal.SizeOf of this struct.
    /// </summary>
    private struct PerInstanceData
    {
        public Vector4 objectPos;    // xyz = world position
        public Vec4u extra;
        public float radiusInMetres;
        public float minRadiusInPixels;
    }

    private static VertexAttributeDescriptor[] connectionPointVertexAttributes =
    {
        new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 4)
    };

    private Mesh mesh;
    private Material material;

    private GraphicsBuffer bufferWithArgs;
    private GraphicsBuffer.IndirectDrawIndexedArgs[] bufferWithArgsData;

    private List<PerInstanceData> perInstanceDataList = new List<PerInstanceData>();

    private int perInstanceBufferCapacity;
    private GraphicsBuffer perInstanceBuffer;

    private readonly int perInstanceDataShaderId = Shader.PropertyToID("_PerInstanceData");

    public ConnectionPointSphereBatch()
    {
        var shader = Shader.Find("Custom/ConnectionPointSphere");
        material = new Material(shader);
        // Twenty bytes hold the five uint fields of one IndirectDrawIndexedArgs entry.
        bufferWithArgs = new GraphicsBuffer(GraphicsBuffer.Target.IndirectArguments, 1, 5 * 4);
        bufferWithArgsData = new GraphicsBuffer.IndirectDrawIndexedArgs[1];

        setupMesh();
    }

    void setupMesh()
    {
        List<ConnectionPointVertex> vertices = new List<ConnectionPointVertex>();
        List<ushort> indices = new List<ushort>();

        //Get the builtin sphere as a source
        Mesh sphereMesh = Resources.GetBuiltinResource<Mesh>("Sphere.fbx");

        foreach (Vector3 pos in sphereMesh.vertices)
            vertices.Add(new ConnectionPointVertex(){pos = new Vector4(pos.x, pos.y, pos.z, 1f)});

        // Indices are narrowed to ushort to fit the UInt16 index format set below.
        foreach (int index in sphereMesh.triangles)
            indices.Add((ushort)index);

        //Transfer it to a custom mesh
        mesh = new Mesh();
        mesh.SetVertexBufferParams(vertices.Count, connectionPointVertexAttributes);
        mesh.SetIndexBufferParams(indices.Count, IndexFormat.UInt16);

        MeshUpdateFlags flags = MeshUpdateFlags.DontRecalculateBounds;
        mesh.SetVertexBufferData(vertices, 0, 0, vertices.Count, 0, flags);
        mesh.SetIndexBufferData(indices, 0, 0, indices.Count, flags);
        mesh.subMeshCount = 1;
        mesh.SetSubMesh(0, new SubMeshDescriptor(0, indices.Count, MeshTopology.Triangles), flags);

        // The index count is fixed here; end changes only instanceCount.
        bufferWithArgsData[0].indexCountPerInstance = (uint)indices.Count;
    }

    public void start()
    {
        perInstanceDataList.Clear();
    }

    public void add(
        ConnectionPointHandle connectionPointHandle,
        Vector3 pos,
        Color32 fillColor,
        float radiusInMetres,
        int minRadiusInPixels)
    {
        // Packs RGB into the top three bytes and leaves the low byte zero: r 255, g 128, b 0 gives
        // 0xFF800000. Alpha is not stored.
        uint flags = ((uint)fillColor.r << 24)
                     | ((uint)fillColor.g << 16)
                     | ((uint)fillColor.b << 8);

        // x and y carry the point's handle fields, z the packed colour, and w is left at zero.
        Vec4u ex = new Vec4u
        {
            x = (uint)connectionPointHandle.real.v,
            y = connectionPointHandle.real._playerIndexAndGeneration,
            z = flags,
        };

        perInstanceDataList.Add(new PerInstanceData
        {
            objectPos       = new Vector4(pos.x, pos.y, pos.z, 1f),
            extra           = ex,
            radiusInMetres  = radiusInMetres,
            minRadiusInPixels = minRadiusInPixels,
        });
    }

    public void end(RasterGraphContext context)
    {
        if (perInstanceDataList.Count <= 0)
            return;

        // Sizing follows the list's capacity rather than its count, so the GPU buffer is rebuilt
        // only when the list has grown its backing store. Rebinding is needed because the material
        // still holds the old buffer.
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

        // Only the filled entries are uploaded; instanceCount below excludes any slots past Count.
        perInstanceBuffer.SetData(perInstanceDataList, 0, 0, perInstanceDataList.Count);

        bufferWithArgsData[0].instanceCount = (uint)perInstanceDataList.Count;
        bufferWithArgs.SetData(bufferWithArgsData);

        context.cmd.DrawMeshInstancedIndirect(mesh, 0, material, 0, bufferWithArgs, 0);
    }

    public void Dispose()
    {
        // Unity objects are destroyed and graphics buffers are disposed; perInstanceBuffer is
        // absent if end never drew anything.
        UnityEngine.Object.Destroy(mesh);
        UnityEngine.Object.Destroy(material);
        bufferWithArgs.Dispose();
        perInstanceBuffer?.Dispose();
    }
}
