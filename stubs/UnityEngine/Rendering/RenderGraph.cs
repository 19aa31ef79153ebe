// Stand-in for the render-graph API (UnityEngine.Rendering, .RenderGraphModule,
// UnityEngine.Experimental.Rendering): passes are recorded but never run; command buffers draw
// nothing; a GPU readback reports an error, so no data is read back.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, D32_SFloat = 93 }
}

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        /// <summary>
        /// Nothing in this stub ever raises this event, while URP raises it before it renders each
        /// camera.
        /// </summary>
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
    }

    [Flags]
    public enum RTClearFlags { None = 0, Color = 1, Depth = 2, Stencil = 4, All = 7 }

    public class RTHandle
    {
        public RenderTexture rt { get; internal set; }
        public void Release() { rt?.Release(); rt = null; }
        public static implicit operator Texture(RTHandle handle) => handle?.rt;
    }

    public abstract class ContextItem { }

    public class ContextContainer
    {
        readonly Dictionary<Type, ContextItem> items = new Dictionary<Type, ContextItem>();

        public T Get<T>() where T : ContextItem, new()
        {
            if (!items.TryGetValue(typeof(T), out var item))
                items[typeof(T)] = item = new T();
            return (T)item;
        }
    }

    public class RasterCommandBuffer
    {
        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) { }
        public void ClearRenderTarget(RTClearFlags clearFlags, Color backgroundColor, float depth, uint stencil) { }
        public void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, int shaderPass, GraphicsBuffer bufferWithArgs, int argsOffset) { }
        public void DrawProceduralIndirect(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, GraphicsBuffer bufferWithArgs, int argsOffset) { }
    }

    public static class Blitter
    {
        public static void BlitTexture(RasterCommandBuffer cmd, RenderGraphModule.TextureHandle source, Vector4 scaleBias, Material material, int pass) { }
    }

    public struct AsyncGPUReadbackRequest
    {
        public bool done { get; private set; }
        public bool hasError { get; private set; }
        public int width { get; private set; }
        public int height { get; private set; }

        internal static AsyncGPUReadbackRequest Failed(int width, int height) =>
            new AsyncGPUReadbackRequest { done = true, hasError = true, width = width, height = height };

        public void WaitForCompletion() { }

        public NativeArray<T> GetData<T>(int layer = 0) where T : unmanaged =>
            throw new InvalidOperationException("Cannot access the data as it is not available");
    }

    // There is no GPU: every readback completes at once with an error.
    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, int x, int width, int y, int height, int z, int depth,
            Action<AsyncGPUReadbackRequest> callback = null)
        {
            var request = AsyncGPUReadbackRequest.Failed(width, height);
            callback?.Invoke(request);
            return request;
        }
    }
}

namespace UnityEngine.Rendering.RenderGraphModule
{
    using UnityEngine.Experimental.Rendering;

    [Flags]
    public enum AccessFlags { None = 0, Read = 1, Write = 2, ReadWrite = 3 }

    public struct TextureDesc
    {
        public int width;
        public int height;
        public GraphicsFormat format;
        public bool clearBuffer;
        public string name;

        public TextureDesc(int width, int height, bool dynamicResolution = false, bool xrReady = false)
        {
            // The dynamicResolution and xrReady arguments are ignored here, while Unity keeps them
            // on the descriptor.
            this = default;
            this.width = width;
            this.height = height;
        }
    }

    public struct TextureHandle
    {
        internal int index;
        public TextureDesc GetDescriptor(RenderGraph renderGraph) => index > 0 ? renderGraph.textures[index - 1] : default;
    }

    public struct RasterGraphContext
    {
        public RasterCommandBuffer cmd;
    }

    public delegate void BaseRenderFunc<PassData, ContextType>(PassData data, ContextType renderGraphContext) where PassData : class, new();

    public interface IRasterRenderGraphBuilder : IDisposable
    {
        void SetRenderAttachment(TextureHandle tex, int index, AccessFlags flags = AccessFlags.Write);
        void SetRenderAttachmentDepth(TextureHandle tex, AccessFlags flags = AccessFlags.Write);
        void UseTexture(in TextureHandle input, AccessFlags flags = AccessFlags.Read);
        void SetRenderFunc<PassData>(BaseRenderFunc<PassData, RasterGraphContext> renderFunc) where PassData : class, new();
    }

    // Keeps the textures it is given; passes are set up but not executed, since nothing is drawn.
    public class RenderGraph
    {
        internal readonly List<TextureDesc> textures = new List<TextureDesc>();

        class Builder : IRasterRenderGraphBuilder
        {
            public void SetRenderAttachment(TextureHandle tex, int index, AccessFlags flags = AccessFlags.Write) { }
            public void SetRenderAttachmentDepth(TextureHandle tex, AccessFlags flags = AccessFlags.Write) { }
            public void UseTexture(in TextureHandle input, AccessFlags flags = AccessFlags.Read) { }
            public void SetRenderFunc<PassData>(BaseRenderFunc<PassData, RasterGraphContext> renderFunc) where PassData : class, new() { }
            public void Dispose() { }
        }

        public TextureHandle CreateTexture(in TextureDesc desc)
        {
            textures.Add(desc);
            return new TextureHandle { index = textures.Count };
        }

        public TextureHandle ImportTexture(RTHandle rt)
        {
            // Only the width, height and name of the RTHandle's texture are copied into a new
            // texture entry; in Unity the returned handle refers to the imported texture itself.
            var d = rt?.rt != null ? rt.rt.descriptor : default;
            return CreateTexture(new TextureDesc(d.width, d.height) { name = rt?.rt?.name });
        }

        public IRasterRenderGraphBuilder AddRasterRenderPass<PassData>(string passName, out PassData passData) where PassData : class, new()
        {
            // The pass name is ignored, and the builder it returns drops every attachment, input
            // and render function given to it.
            passData = new PassData();
            return new Builder();
        }
    }
}
