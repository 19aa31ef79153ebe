/*
 * Draws the pipe-vision overlay on the camera this component sits on. While enabled, it hooks
 * URP's per-camera begin-render event to enqueue a `PipeVisionRenderPass`, and it blanks the
 * camera (empty culling mask, solid black clear) so the pass draws over an empty frame. Disabling
 * it unhooks the event and puts back the saved camera settings. The pass is built once, on first
 * enable, and is disposed only on destroy.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
public class PipeVision : MonoBehaviour
{
    public Mesh playerMarkerMesh;

    private Camera thisCamera;

    public PipeVisionRenderPass renderPass { get; private set; }
    private int savedCullingMask;
    private CameraClearFlags savedClearFlags;
    private Color savedBackgroundColor;


    public void OnEnable()
    {
        // The pass outlives disable/enable cycles, so it and its marker mesh are set up only on
        // the first enable.
        if (renderPass == null)
        {
            renderPass = new PipeVisionRenderPass();
            if (playerMarkerMesh != null)
            {
                renderPass.setPlayerMarkerMesh(playerMarkerMesh);
            }
        }

        thisCamera = GetComponent<Camera>();

        // Inject our pass on every camera's render — filtered to thisCamera below.
        RenderPipelineManager.beginCameraRendering += InjectRenderPass;

        // Suppress ALL main-camera scene content so only the overlay shows.
        savedCullingMask = thisCamera.cullingMask;
        savedClearFlags = thisCamera.clearFlags;
        savedBackgroundColor = thisCamera.backgroundColor;
        // The saves above must run before these writes, because OnDisable restores from them; in
        // the other order it would restore the blank state.
        thisCamera.cullingMask = 0;
        thisCamera.clearFlags = CameraClearFlags.SolidColor;
        thisCamera.backgroundColor = Color.black;
    }
    private void Update()
    {
        // Runs every frame while enabled, and relies on OnEnable having already created
        // `renderPass`.
        renderPass.updateScannerPointsBake();
    }
    private void OnDisable()
    {
        RenderPipelineManager.beginCameraRendering -= InjectRenderPass;

        // Restore main camera's visual state.
        thisCamera.cullingMask = savedCullingMask;
        thisCamera.clearFlags = savedClearFlags;
        thisCamera.backgroundColor = savedBackgroundColor;
    }

    private void OnDestroy()
    {
        renderPass?.Dispose();
    }

    private void InjectRenderPass(ScriptableRenderContext context, Camera camera)
    {
        if (camera != thisCamera)
            return;

        camera.GetUniversalAdditionalCameraData().scriptableRenderer.EnqueuePass(renderPass);
    }
}
