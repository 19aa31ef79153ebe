// Stand-in for URP (UnityEngine.Rendering.Universal): render passes and per-camera data that keep
// what is set on them; no frame is ever rendered, so passes are never recorded.
using UnityEngine.Rendering.RenderGraphModule;

namespace UnityEngine.Rendering.Universal
{
    public enum RenderPassEvent { BeforeRendering = 0, AfterRendering = 1000 }

    public abstract class ScriptableRenderPass
    {
        public RenderPassEvent renderPassEvent { get; set; }
        public virtual void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData) { }
    }

    public class ScriptableRenderer
    {
        /// <summary>
        /// The pass is dropped, so its RecordRenderGraph is never called; in URP an enqueued pass
        /// is recorded for that camera's frame.
        /// </summary>
        public void EnqueuePass(ScriptableRenderPass pass) { }
    }

    public class UniversalResourceData : ContextItem
    {
        public TextureHandle cameraDepthTexture { get; set; }
        public TextureHandle activeColorTexture { get; set; }
        public TextureHandle activeDepthTexture { get; set; }
    }

    public class UniversalCameraData : ContextItem
    {
        public Camera camera { get; set; }
        public Matrix4x4 GetViewMatrix(int viewIndex = 0) => Matrix4x4.Scale(new Vector3(1, 1, -1)) * camera.transform.worldToLocalMatrix;
        public Matrix4x4 GetProjectionMatrix(int viewIndex = 0) => camera.projectionMatrix;
    }

    // This project's URP carries a per-camera count of shadow requests from light culling.
    public class LightCullingState
    {
        public int lastShadowRequestCount;
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public ScriptableRenderer scriptableRenderer { get; } = new ScriptableRenderer();
        public LightCullingState lightCullingState { get; } = new LightCullingState();
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera) =>
            camera.gameObject.TryGetComponent(out UniversalAdditionalCameraData data) ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }

    public static class RenderingUtils
    {
        public static bool ReAllocateHandleIfNeeded(ref RTHandle handle, in RenderTextureDescriptor descriptor)
        {
            var d = handle?.rt != null ? handle.rt.descriptor : default;
            if (handle?.rt != null && d.width == descriptor.width && d.height == descriptor.height && d.colorFormat == descriptor.colorFormat)
                return false;
            handle?.Release();
            handle = new RTHandle { rt = new RenderTexture(descriptor) };
            return true;
        }
    }
}
