using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

// Draws pipe vision's scanner points over the camera's image: uploads what the batch changed this frame, then records
// a pass that draws the settled and the live points from the batch's buffer as squares pointSizeInPx across, hidden
// behind the pipes and machines that pipe vision drew (its depth).
public class ScannerPointsCompute : IDisposable
{
    private class PassData
    {
        public int settledCount;
        public int liveCount;
    }

    private Mesh quad;
    private Material material;

    private GraphicsBuffer bufferWithArgs;
    private GraphicsBuffer.IndirectDrawIndexedArgs[] bufferWithArgsData;

    private readonly int pointsShaderId = Shader.PropertyToID("_Points");
    private readonly int pointSizeInPxShaderId = Shader.PropertyToID("_PointSizeInPx");
    private readonly int screenWidthShaderId = Shader.PropertyToID("_ScreenWidth");
    private readonly int screenHeightShaderId = Shader.PropertyToID("_ScreenHeight");

    public ScannerPointsCompute()
    {
        material = new Material(Shader.Find("Custom/ScannerPoints"));

        // one instance of the quad per point; the shader places it at the point and sizes it in pixels
        quad = new Mesh();
        quad.vertices = new[]
        {
            new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f),
            new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f),
        };
        quad.triangles = new[] { 0, 2, 1, 1, 2, 3 };

        // [0] the settled points, [1] the live ones
        bufferWithArgs = new GraphicsBuffer(GraphicsBuffer.Target.IndirectArguments, 2, GraphicsBuffer.IndirectDrawIndexedArgs.size);
        bufferWithArgsData = new GraphicsBuffer.IndirectDrawIndexedArgs[2];
        bufferWithArgsData[0].indexCountPerInstance = 6;
        bufferWithArgsData[1].indexCountPerInstance = 6;
    }

    public void record(RenderGraph renderGraph, UniversalResourceData resourceData, UniversalCameraData cameraData,
        TextureHandle pipesDepth, Vector2Int size, ScannerPointsBatch batch, ScannerDrawRanges ranges, int pointSizeInPx)
    {
        batch.uploadDirty(ranges);

        material.SetBuffer(pointsShaderId, batch.pointsBuffer);
        material.SetFloat(pointSizeInPxShaderId, pointSizeInPx);
        material.SetFloat(screenWidthShaderId, size.x);
        material.SetFloat(screenHeightShaderId, size.y);

        bufferWithArgsData[0].instanceCount = (uint)ranges.settledCount;
        bufferWithArgsData[0].startInstance = (uint)ranges.settledStart;
        bufferWithArgsData[1].instanceCount = (uint)ranges.liveCount;
        bufferWithArgsData[1].startInstance = (uint)ranges.liveStart;
        bufferWithArgs.SetData(bufferWithArgsData);

        using (var builder = renderGraph.AddRasterRenderPass<PassData>("PipeVision scannerPoints", out var passData))
        {
            passData.settledCount = ranges.settledCount;
            passData.liveCount = ranges.liveCount;
            builder.SetRenderAttachment(resourceData.activeColorTexture, 0, AccessFlags.ReadWrite);
            builder.SetRenderAttachmentDepth(pipesDepth, AccessFlags.Read);
            builder.SetRenderFunc((PassData data, RasterGraphContext context) => draw(data, context));
        }
    }

    private void draw(PassData data, RasterGraphContext context)
    {
        if (data.settledCount > 0)
            context.cmd.DrawMeshInstancedIndirect(quad, 0, material, 0, bufferWithArgs, 0);
        if (data.liveCount > 0)
            context.cmd.DrawMeshInstancedIndirect(quad, 0, material, 0, bufferWithArgs, GraphicsBuffer.IndirectDrawIndexedArgs.size);
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(quad);
        UnityEngine.Object.Destroy(material);
        bufferWithArgs.Dispose();
    }
}
