/*
 * Draws a pipe-vision overlay of pipes, connected props, connection-point spheres and player
 * markers into an offscreen float buffer, then blends it over the camera image and reads back a
 * small square around the screen centre to find what is being looked at. Each buffer texel carries
 * handle fields in x and y, and in w an object type plus a quantized distance. RecordRenderGraph
 * queues four raster passes in order: renderPipesAndMachines clears and fills the buffer,
 * renderOnTop draws the always-visible batches and issues the readback, markOnTopDepth draws into
 * the pipe depth, and composite resolves colours onto the camera target. Scanner-point compute
 * work is recorded last with that pipe depth. Batches are filled on the CPU and shared across
 * passes, so on-top batches started in the first pass are only ended in the second, and
 * onReadbackComplete later decodes the texels into the lookingAt properties.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using DG.Tweening;
using Steamworks;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// Owns an RTHandle, two materials and every batch, so Dispose must be called to release them.
/// </summary>
public class PipeVisionRenderPass : ScriptableRenderPass, IDisposable
{
    private Camera camera;
    /// <summary>
    /// Makes the point-overflow warning log once; it is cleared again whenever a new prebake
    /// starts.
    /// </summary>
    private bool warnedAboutPointOverflow;

    double selectionTotalMs;
    double selectionMaxMs;
    int selectionCalls;
    float selectionLastLogTime;
    
    /// <summary>
    /// Stays null until setPlayerMarkerMesh is called, and until then no markers are drawn and the
    /// readback can never report a player.
    /// </summary>
    WireframeBatch? playerMarkerBatch;

    /// <summary>
    /// Call once per frame: F9 starts a prebake only when none is running, while bakeStep runs on
    /// every call so a running bake keeps advancing.
    /// </summary>
    public void updateScannerPointsBake()
    {
        if (Input.GetKeyDown(KeyCode.F9))
            if (!scannerPointsPrebake.baking)
            {
                Debug.Log("starting scanner Points Prebake");
                scannerPointsPrebake.startBake();
                // A fresh bake may fit in the buffer, so a later overflow should be reported
                // again.
                warnedAboutPointOverflow = false;
            }

        scannerPointsPrebake.bakeStep();
    }

    public void setPlayerMarkerMesh(Mesh mesh)
    {
        // Converts a Unity mesh into the polygon form WireframeBatch takes, keeping the original
        // mesh alongside it.
        ComplexPolygonMesh cpm = new ComplexPolygonMesh();
        cpm.vertices.AddRange(mesh.vertices);
        var indices = mesh.GetIndices(0);
        // Assumes submesh 0 is a triangle list whose indices fit in a short; each triangle becomes
        // one three-vertex face.
        for (int i = 0; i < indices.Length; i += 3) 
            cpm.faces.Add(new List<short> { (short)indices[i], (short)indices[i + 1], (short)indices[i + 2], });
        playerMarkerBatch = new WireframeBatch();
        // The player type tag is what lets onReadbackComplete recognise these texels and take the
        // player slot from their x channel.
        playerMarkerBatch.setObjectType(PlayerObjectType);
        playerMarkerBatch.setCullOff();
        playerMarkerBatch.setMesh(cpm, mesh);
    }

    /// <summary>
    /// Like the other lookingAt properties, this is written only by onReadbackComplete, so it
    /// reflects the last finished readback rather than the current frame.
    /// </summary>
    public Vector3 lookingAtWorldPos { get; private set; }
    
    /// <summary>
    /// Reused by every live ray; one ray reports at most 64 hits and any further hits are dropped.
    /// </summary>
    private RaycastHit[] hits = new RaycastHit[64];
    
    ScannerPointsPrebake scannerPointsPrebake = new ScannerPointsPrebake();
    ScannerPointsBatch scannerPointsBatch = new ScannerPointsBatch();
    ScannerPointsCompute scannerPointsCompute = new ScannerPointsCompute();
    LinesBatch pipeLinesBatch = new LinesBatch();
    /// <summary>
    /// Created lazily per prototype and kept until Dispose: detailed-mesh batches for props near
    /// the camera, bounding-box batches otherwise, and separate on-top copies with culling off for
    /// Shift mode.
    /// </summary>
    Dictionary<PropPrototypeId, WireframeBatch> wireframeBatches = new Dictionary<PropPrototypeId, WireframeBatch>();
    Dictionary<PropPrototypeId, WireframeBatch> wireframeBoxBatches = new Dictionary<PropPrototypeId, WireframeBatch>();
    Dictionary<PropPrototypeId, WireframeBatch> onTopWireframeBatches = new Dictionary<PropPrototypeId, WireframeBatch>();
    Dictionary<PropPrototypeId, WireframeBatch> onTopWireframeBoxBatches = new Dictionary<PropPrototypeId, WireframeBatch>();
    ConnectionPointSphereBatch connectionPointSphereBatch = new ConnectionPointSphereBatch();
    
    public ConnectionPair lookingAtPipe { get; private set; } = ConnectionPair.Null;
    public PropHandle lookingAtProp { get; private set; } = PropHandle.Null;
    public ConnectionPointHandle lookingAtConnectionPoint { get; private set; } = ConnectionPointHandle.Null;
    /// <summary>
    /// Set from outside; when either refers to something that still exists, renderPipesAndMachines
    /// dims everything outside the selection derived from it.
    /// </summary>
    public PropHandle selectedProp = PropHandle.Null;
    public ConnectionPair selectedPipe = ConnectionPair.Null;
    PipeVisionSelection selection = new PipeVisionSelection();
    readonly int dimShaderId = Shader.PropertyToID("_PipeVisionDim");
    public int lookingAtPlayerIndex { get; private set; } = -1;
    Material resolveColorsMaterial;
    Material onTopDepthMarkMaterial;
    Matrix4x4 onTopViewMatrix;
    Matrix4x4 onTopProjectionMatrix;
    RTHandle? renderBufferRTHandle;
    AsyncGPUReadbackRequest currentReadbackRequest;
    bool disposed;

    /// <summary>
    /// The w channel packs the object type in its low 8 bits and the distance in the upper 24 bits;
    /// TypeMask is 0xFF.
    /// </summary>
    const int TypeBits = 8;
    const uint TypeMask = (1u << TypeBits) - 1;

    const uint PipeObjectType = 1;
    const uint PropObjectType = 2;
    const uint ConnectionPointObjectType = 3;
    const uint PlayerObjectType = 4;

    /// <summary>
    /// 2^24 / 1024 = 16384 steps per metre, so one step is about 0.06 mm and the largest distance
    /// that fits is just under 1024 m.
    /// </summary>
    const float DepthStepsPerMetre = (1 << (32 - TypeBits)) / 1024f; // enough for a 1000m range
    
    public PipeVisionRenderPass()
    {
        // Both materials come from shaders found by name, so those shaders have to be present in
        // the build for these lookups to succeed.
        renderPassEvent = RenderPassEvent.AfterRendering;

        resolveColorsMaterial = new Material(Shader.Find("Custom/PipeVisionResolveColours"));
        onTopDepthMarkMaterial = new Material(Shader.Find("Custom/PipeVisionOnTopDepthMark"));
    }

    /// <summary>
    /// Taken from the camera depth texture each frame; scaledPixels, the readback square and
    /// pixelToWorld all depend on it.
    /// </summary>
    int currentWidth, currentHeight;
    bool dimming;
    /// <summary>
    /// Snapshot taken when the readback is issued, so pixelToWorld maps texels using that frame's
    /// camera and region rather than the state current when the callback fires.
    /// </summary>
    int readbackLeft;
    int readbackTop;
    Matrix4x4 readbackProjection;
    Matrix4x4 readbackCameraToWorld;

    /// <summary>
    /// Recomputed each frame from the current width so line widths and hit radii keep the same
    /// share of the screen at any resolution.
    /// </summary>
    int lineWidthInPx;
    int mediumConnectionPointMinRadiusInPx;
    float mediumConnectionPointRadiusInMetres;
    int smallConnectionPointMinRadiusInPx;
    float smallConnectionPointRadiusInMetres;
    int scannerPointSizeInPx;
    int tooltipSelectRadiusPx;

    /// <summary>
    /// Only markOnTopDepth and composite read these fields; the other passes reach their targets
    /// through attachments.
    /// </summary>
    class PassData {
        public TextureHandle renderBuffer;
        public TextureHandle onTopDepth;
    }

    /// <summary>
    /// Builds this frame's pass chain. The render functions run later when the graph executes, so
    /// the matrices and sizes they need are stored in fields here first.
    /// </summary>
    public override void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData)
    {
        var resourceData = frameData.Get<UniversalResourceData>();
        var cameraData = frameData.Get<UniversalCameraData>();
        camera = cameraData.camera;
        
        // Stored for renderOnTop, which sets view and projection itself instead of using the
        // current camera state.
        onTopViewMatrix = cameraData.GetViewMatrix(0);
        onTopProjectionMatrix = cameraData.GetProjectionMatrix(0);

        // The previous frame's readback reads renderBufferRTHandle and its callback uses the
        // readback fields, so it must finish before the handle can be reallocated or those fields
        // overwritten.
        currentReadbackRequest.WaitForCompletion();

        var descriptor = resourceData.cameraDepthTexture.GetDescriptor(renderGraph);
        this.currentWidth = descriptor.width;
        this.currentHeight = descriptor.height;
        // A 32-bit float target with no MSAA and no sRGB, so the encoded values are neither
        // averaged by a resolve nor altered by gamma conversion.
        var colorTextureDesc = new RenderTextureDescriptor(currentWidth, currentHeight, RenderTextureFormat.ARGBFloat);
        colorTextureDesc.depthBufferBits = 0;
        colorTextureDesc.msaaSamples = 1;
        colorTextureDesc.sRGB = false;
        colorTextureDesc.useMipMap = false;
        colorTextureDesc.autoGenerateMips = false;
        colorTextureDesc.enableRandomWrite = false;
        
        // Reallocates only when the description changes. The handle persists outside the graph
        // because AsyncGPUReadback reads it after the graph has run.
        RenderingUtils.ReAllocateHandleIfNeeded(ref renderBufferRTHandle, colorTextureDesc);

        var renderBuffer = renderGraph.ImportTexture(renderBufferRTHandle);
        // Transient per-frame depth for the pipe pass, later also passed to the scanner-point
        // compute.
        var pipesDepth = renderGraph.CreateTexture(new TextureDesc(currentWidth, currentHeight, false, false)
        {
            format = GraphicsFormat.D32_SFloat,
            clearBuffer = true,
            name = "PipeVisionDepth",
        });
        var onTopDepth = renderGraph.CreateTexture(new TextureDesc(currentWidth, currentHeight, false, false)
        {
            format = GraphicsFormat.D32_SFloat,
            clearBuffer = true,
            name = "PipeVisionOnTopDepth",
        });
        
        // scaledPixels depends on currentWidth, so these values must be computed after it is set
        // above.
        lineWidthInPx = scaledPixels(5);
        mediumConnectionPointRadiusInMetres = 0.2f;
        mediumConnectionPointMinRadiusInPx = scaledPixels(15);
        smallConnectionPointRadiusInMetres = 0.1f;
        smallConnectionPointMinRadiusInPx = scaledPixels(7);
        scannerPointSizeInPx = scaledPixels(3);
        // At 1920 wide this gives ceil(64/3840*1920) = 32 px; at 480 wide it gives 8, raised to
        // the minimum of 10.
        tooltipSelectRadiusPx = scaledPixels(64, 10);

        using (var builder = renderGraph.AddRasterRenderPass<PassData>("PipeVision renderPipesAndMachines", out var passData))
        {
            builder.SetRenderAttachment(renderBuffer, 0);
            builder.SetRenderAttachmentDepth(pipesDepth, AccessFlags.ReadWrite);
            builder.SetRenderFunc((PassData data, RasterGraphContext context) => renderPipesAndMachines(data, context));
        }

        using (var builder = renderGraph.AddRasterRenderPass<PassData>("PipeVision renderOnTop", out var passData))
        {
            // ReadWrite keeps the pipes and props already in the buffer so the on-top geometry is
            // drawn over them.
            builder.SetRenderAttachment(renderBuffer, 0, AccessFlags.ReadWrite);
            builder.SetRenderAttachmentDepth(onTopDepth, AccessFlags.ReadWrite);
            builder.SetRenderFunc((PassData data, RasterGraphContext context) => renderOnTop(data, context));
        }

        using (var builder = renderGraph.AddRasterRenderPass<PassData>("PipeVision markOnTopDepth", out var passData))
        {
            // Sampled as a texture while pipesDepth is the only attachment, so this pass's output
            // is written into pipesDepth.
            passData.onTopDepth = onTopDepth; 
            builder.UseTexture(ref onTopDepth);
            builder.SetRenderAttachmentDepth(pipesDepth, AccessFlags.ReadWrite);
            builder.SetRenderFunc((PassData data, RasterGraphContext context) => markOnTopDepth(data, context));
        }

        using (var builder = renderGraph.AddRasterRenderPass<PassData>("PipeVision compositeWithScannerPoints", out var passData))
        {
            passData.renderBuffer = renderBuffer;
            // Read as a texture and resolved through resolveColorsMaterial onto the camera's
            // colour target.
            builder.UseTexture(ref renderBuffer);
            builder.SetRenderAttachment(resourceData.activeColorTexture, 0);
            
            // for correct depth test
            builder.SetRenderAttachmentDepth(resourceData.activeDepthTexture, AccessFlags.ReadWrite); 
            
            builder.SetRenderFunc((PassData data, RasterGraphContext context) => composite(data, context));
        }

        // Recorded after the passes above because the compute reads pipesDepth as they leave it.
        recordScannerPoints(renderGraph, resourceData, cameraData, pipesDepth);

    }

    /// <summary>
    /// Runs when the GPU data arrives. It scans every texel of the readback square and keeps the
    /// hit nearest the square's centre, within tooltipSelectRadiusPx, then publishes that hit.
    /// </summary>
    unsafe void onReadbackComplete(AsyncGPUReadbackRequest request)
    {
        // Dispose may have released the batches and buffer by the time this fires, so the result
        // is dropped.
        if (disposed)
            return;
        if (request.hasError)
        {
            // On error the previous lookingAt values are kept unchanged.
            return;
        }
        
        var data = request.GetData<Vec4u>();
        // The square is centred on the screen centre (clamped at the edges), so its own centre
        // approximates the crosshair.
        Vector2 center = new Vector2(request.width / 2f, request.height / 2f);

        ConnectionPair looking = ConnectionPair.Null;
        PropHandle hit = PropHandle.Null;
        int playerIndex = -1;
        Vector3 pos = Vector3.zero;
        ConnectionPointHandle point = ConnectionPointHandle.Null;

        // Starts at MaxValue so the first qualifying texel always wins; if none qualifies, every
        // published value is the Null or -1 default.
        float bestDistSqr = float.MaxValue;

        for (int y = 0; y < request.height; y++)
        for (int x = 0; x < request.width; x++)
        {
            var i = request.width * y + x;
            var c = data[i];
            var type = c.w & TypeMask;
            // For pipes, x and y hold the raw index and generation of a connection point. Only
            // connected points count, and the pair is built from that point and its partner.
            if (type == PipeObjectType)
            {
                ConnectionPointHandle h = ConnectionPointHandle.Null;
                h.real.v = (int)c.x;
                h.real._playerIndexAndGeneration = c.y;
                if (h != null && h.p->connectedTo != null)
                {
                    var distSqr = (new Vector2(x, y) - center).sqrMagnitude;
                    // The strict comparison keeps the earliest texel in row-major order among
                    // equally distant ones.
                    if (distSqr < bestDistSqr && distSqr <= tooltipSelectRadiusPx * tooltipSelectRadiusPx)
                    {
                        bestDistSqr = distSqr;
                        // Each branch clears the other kinds, so at most one of pipe, prop,
                        // connection point or player is reported.
                        playerIndex = -1;
                        looking = new ConnectionPair(PiperMain.p.game.world, h, h.p->connectedTo);
                        pos = pixelToWorld(x, y, c.w);
                        hit = PropHandle.Null;
                        point = ConnectionPointHandle.Null;
                    }
                }
            }
            else if (type == PropObjectType)
            {
                PropHandle h = PropHandle.Null;
                h.real.v = (int)c.x;
                h.real._playerIndexAndGeneration = c.y;
                if (h != null)
                {
                    var distSqr = (new Vector2(x, y) - center).sqrMagnitude;
                    if (distSqr < bestDistSqr && distSqr <= tooltipSelectRadiusPx * tooltipSelectRadiusPx)
                    {
                        bestDistSqr = distSqr;
                        playerIndex = -1;
                        hit = h;
                        looking = ConnectionPair.Null;
                        point = ConnectionPointHandle.Null;
                        pos = pixelToWorld(x, y, c.w);
                    }
                }
            }
            else if (type == PlayerObjectType)
            {
                var distSqr = (new Vector2(x, y) - center).sqrMagnitude;
                if (distSqr < bestDistSqr && distSqr <= tooltipSelectRadiusPx * tooltipSelectRadiusPx)
                {
                    bestDistSqr = distSqr;
                    // Player texels carry the player slot index in x, as written by
                    // addPlayerMarkers.
                    playerIndex = (int)c.x;
                    looking = ConnectionPair.Null;
                    hit = PropHandle.Null;
                    point = ConnectionPointHandle.Null;
                    pos = pixelToWorld(x, y, c.w);
                }
            }
            else if (type == ConnectionPointObjectType)
            {
                ConnectionPointHandle h = ConnectionPointHandle.Null;
                h.real.v = (int)c.x;
                h.real._playerIndexAndGeneration = c.y;
                if (h != null)
                {
                    var distSqr = (new Vector2(x, y) - center).sqrMagnitude;
                    if (distSqr < bestDistSqr && distSqr <= tooltipSelectRadiusPx * tooltipSelectRadiusPx)
                    {
                        bestDistSqr = distSqr;
                        playerIndex = -1;
                        hit = PropHandle.Null;
                        looking = ConnectionPair.Null;
                        point = h;
                        pos = pixelToWorld(x, y, c.w);
                    }
                }
            }
        }

        // All five results are written together so they always describe the same texel.
        lookingAtPipe = looking;
        lookingAtProp = hit;
        lookingAtPlayerIndex = playerIndex;
        lookingAtWorldPos = pos;
        lookingAtConnectionPoint = point;
    }

    /// <summary>
    /// Rebuilds a world position from a readback texel. The distance is measured along the camera's
    /// forward axis, because the view ray is scaled to z = 1 before multiplying.
    /// </summary>
    Vector3 pixelToWorld(int x, int y, uint typeAndDepth)
    {
        // Drops the type bits and converts depth steps to metres, e.g. 163840 steps / 16384 = 10
        // m.
        float dist = (typeAndDepth >> TypeBits) / DepthStepsPerMetre;
        // Adds readbackLeft to turn the square-local x into full-screen x, samples the pixel
        // centre and maps it to -1..1; at 1920 wide, left 944 and x 16, this gives
        // (960.5/1920)*2-1 ≈ 0.0005.
        float ndcX = ((readbackLeft + x + 0.5f) / currentWidth) * 2f - 1f;
        float ndcY = ((readbackTop + y + 0.5f) / currentHeight) * 2f - 1f;
        // Dividing NDC by the projection's x and y scale gives the view-ray slope for each axis at
        // unit depth.
        Vector3 v = new Vector3(ndcX / readbackProjection.m00,  ndcY / readbackProjection.m11,  1f);
        // Uses the camera transform captured with the readback, so a camera that has moved since
        // does not skew the result.
        Vector3 pos = readbackCameraToWorld.MultiplyPoint3x4(v * dist);
        return pos;
    }

    void composite(PassData data, RasterGraphContext context)
    {
        
        // Draws the whole buffer through the resolve material as a full-screen blit with unit
        // scale and zero offset.
        Blitter.BlitTexture(context.cmd, data.renderBuffer, new Vector4(1, 1, 0, 0), resolveColorsMaterial, 0);
    }

    unsafe void recordScannerPoints(RenderGraph renderGraph, UniversalResourceData resourceData, UniversalCameraData cameraData, TextureHandle pipesDepth)
    {
        // Fills at most 300000 points around the camera from the prebaked data and reports how
        // many it wanted, e.g. 450000 wanted means some are left out.
        var ranges = scannerPointsPrebake.stepFill(camera.transform.position, scannerPointsBatch.points, 300000,
            out var wanted);
        if (wanted > 300000 && !warnedAboutPointOverflow)
        {
            warnedAboutPointOverflow = true;
            Debug.LogWarning(
                $"Scanner points: wanted {wanted} but buffer holds {300000}, scaling down");
        }
        // Live hits are added after the prebaked fill and merged into the ranges before the
        // compute is recorded, so both are drawn this frame.
        castLiveRays();
        ranges = scannerPointsBatch.withLiveRange(ranges);

        scannerPointsCompute.record(renderGraph, resourceData, cameraData, pipesDepth,
            new Vector2Int(currentWidth, currentHeight), scannerPointsBatch, ranges,
            scannerPointSizeInPx);
    }

    /// <summary>
    /// Casts 200 rays in random directions from the camera, each up to 100 m and against terrain
    /// only, so the live points change every frame. Each hit is marked as floor or not from its
    /// surface normal.
    /// </summary>
    void castLiveRays()
    {
        Vector3 pos = camera.transform.position;
        for (int rayIndex = 0; rayIndex < 200; rayIndex++)
        {
            var hitCount = Physics.RaycastNonAlloc(new Ray(pos, Random.onUnitSphere), hits, 100, Constants.LAYER_TERRAIN);
            for (int i = 0; i < hitCount; i++)
                scannerPointsBatch.addLivePoint(hits[i].point, ScannerPointsBatch.isFloorNormal(hits[i].normal));
        }
    }

    /// <summary>
    /// Decides whether a prop is drawn normally or pulses red. Splitters always count as satisfied,
    /// research nodes use their own rule, and consolidators need any one satisfied node.
    /// </summary>
    static unsafe bool isPropSatisfied(Prop* prop)
    {
        if (prop->prototypeId == PropPrototypeId.BigPipeSplitter)
            return true;
        if (prop->prototypeId == PropPrototypeId.ResearchNode)
            return PropLogic.researchNodeSatisfied(prop);
        if (prop->prototypeId == PropPrototypeId.Consolidator)
        {
            // any satisfied input node counts
            for (int i = 0; i < prop->nodeCount; i++)
                if (prop->getNode(i).p->satisfied) return true;
            return false;
        }
        // A prop with no nodes has nothing to supply, so it counts as satisfied.
        if (prop->nodeCount == 0)
            return true;
        // All other props are judged by their first node only.
        return prop->getNode(0).p->satisfied;
    }

    /// <summary>
    /// For cauldrons and bio vats every node after the first depends on an upgrade.
    /// </summary>
    static unsafe bool isUpgradeGatedNode(Prop* prop, int nodeIndex)
    {
        return (prop->prototypeId == PropPrototypeId.Cauldron ||
                prop->prototypeId == PropPrototypeId.BioVat) && nodeIndex > 0;
    }

    /// <summary>
    /// Hidden points get no sphere and do not make a prop count as connected. Inner intermediate
    /// points are always hidden, upgrade-gated nodes stay hidden until upgrade 0 is applied, and
    /// research-node points without a static fluid are hidden.
    /// </summary>
    static unsafe bool isConnectionPointHidden(Prop* prop, int nodeIndex, ConnectionPoint* connectionPoint)
    {
        if (connectionPoint->connectionType == ConnectionPointType.HiddenIntermediateInner)
            return true;
        switch (prop->prototypeId)
        {
            case PropPrototypeId.Cauldron:
            case PropPrototypeId.BioVat:
                return isUpgradeGatedNode(prop, nodeIndex) && !prop->getUpgraded(0);
            case PropPrototypeId.ResearchNode:
                return connectionPoint->staticItemType == FluidPrototypeId.None;
        }
        return false;
    }

    /// <summary>
    /// Adds one marker per occupied player slot, using the slot index as the id so the readback can
    /// return it as lookingAtPlayerIndex. Only yaw is applied, so markers stay upright.
    /// </summary>
    void addPlayerMarkers()
    {
        Color32 black = new Color32(0, 0, 0, 255);
        Color32 white = Color.white;
        Color32 yellow = Color.yellow;
        var localPlayer = PiperMain.p.game.playerObject;
        
        for (int i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
        {
            var player = PiperMain.p.game.world.data.players.get(i);
            // Empty slots have the empty id and are skipped.
            if (player.id.Equals(NetUid.Empty))
                continue;
            if (player.id.Equals(PiperMain.p.game.playerId))
            {
                // The local player uses its real position and the character camera's yaw, and gets
                // a white fill; other online players are yellow.
                Quaternion rotation = Quaternion.Euler(0f, localPlayer.characterCamera.transform.eulerAngles.y, 0f);
                playerMarkerBatch.add((uint) i, 0, Matrix4x4.TRS(localPlayer.realPosition, rotation, Vector3.one),
                    black, white);
            }
            else if (PiperMain.p.game.networkManager.isPlayerOnline(player.id))
            {
                // Remote players use their synchronised position and rotation; offline players get
                // no marker.
                var position = (Vector3)player.position;
                var eulerRotation = (Vector3)player.rotation;
                Quaternion rotation = Quaternion.Euler(0f, eulerRotation.y, 0f);
                playerMarkerBatch.add((uint) i, 0, Matrix4x4.TRS(position, rotation, Vector3.one),
                    black, yellow);
            }
        }
    }

    /// <summary>
    /// Clears colour to transparent and depth to 1, picks the dimming selection, then fills every
    /// batch. Pipes, connection-point spheres and normal wireframes are drawn here, while on-top
    /// wireframes are only filled for renderOnTop to draw.
    /// </summary>
    unsafe void renderPipesAndMachines(PassData data, RasterGraphContext context)
    {
        context.cmd.ClearRenderTarget(RTClearFlags.All, Color.clear, 1, 0);

        World world = PiperMain.p.game.world;
        // Holding Shift highlights teleport pads and cryopods and also moves them to the on-top
        // batches further down; a selected prop takes priority over a selected pipe.
        bool R = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        if (R)
        {
            dimming = true;
            selection.computeFromPropTypes(world, new[] { PropPrototypeId.TeleportPad, PropPrototypeId.Cryopod });
        }
        else if (world.tryGet(selectedProp) != null)
        {
            dimming = true;
            selection.computeFromProp(world, selectedProp);
        }
        else if (selectedPipe.a != null && selectedPipe.b != null)
        {
            dimming = true;
            selection.computeFromPipe(world, selectedPipe);
        }
        else 
            dimming = false;
        // Published as a global shader value so every material in the pass can read the dimming
        // state.
        Shader.SetGlobalFloat(dimShaderId, dimming ? 1f : 0f);

        pipeLinesBatch.lineWidthInPx = lineWidthInPx;
        pipeLinesBatch.start();
        foreach (var connection in PiperMain.p.game.world.directedConnections)
        {
            var ap = connection.a;
            var bp = connection.b;
            // A line is skipped when either end is an inner intermediate point; lines outside the
            // selection are drawn dimmed while dimming is on.
            if (ap.p->connectionType != ConnectionPointType.HiddenIntermediateInner &&
                bp.p->connectionType != ConnectionPointType.HiddenIntermediateInner)
                pipeLinesBatch.strokeLineWorld(connection.a, connection.b,
                    dimming && !selection.pipes.Contains(connection));
        }
        pipeLinesBatch.end(context);


        // Each batch is reset and given this frame's line width before any prop is added to it.
        foreach (var wireframeBatch in wireframeBoxBatches)
        {
            wireframeBatch.Value.lineWidthInPx = lineWidthInPx;
            wireframeBatch.Value.start();
        }

        foreach (var wireframeBatch in wireframeBatches)
        {
            wireframeBatch.Value.lineWidthInPx = lineWidthInPx;
            wireframeBatch.Value.start();
        }

        foreach (var wireframeBatch in onTopWireframeBoxBatches)
        {
            wireframeBatch.Value.lineWidthInPx = lineWidthInPx;
            wireframeBatch.Value.start();
        }

        foreach (var wireframeBatch in onTopWireframeBatches)
        {
            wireframeBatch.Value.lineWidthInPx = lineWidthInPx;
            wireframeBatch.Value.start();
        }

        var onTop = R;
        connectionPointSphereBatch.start();

        if (playerMarkerBatch != null)
        {
            playerMarkerBatch.lineWidthInPx = lineWidthInPx;
            playerMarkerBatch.start();
            addPlayerMarkers();
        }
        
        // A sawtooth from 0 to 1 every half second; at 10.2 s, fmod gives 0.2 and pulse is 0.4, so
        // brightness Lerp(0.3, 1, 0.6) = 0.72.
        float pulse = (float)Utils.fmod(Time.realtimeSinceStartupAsDouble, 0.5)/0.5f;

        for (int i = 0; i < PiperMain.p.game.world.props.slabs.size; i++)
        {
            var prop = PiperMain.p.game.world.props.slabs.get(i);
            // Free slab entries and intermediate pipe spheres are never drawn as props.
            if (!prop->slabHeader.allocated || prop->prototypeId == PropPrototypeId.IntermediatePipeSphere)
                continue;
            // Player-owned props and cryopods always show; other props show only when at least one
            // visible connection point is connected.
            bool hasConnected = prop->getHandleToSelf().real.playerIndex != Constants.SPECTATOR_PLAYER_INDEX || prop->prototypeId == PropPrototypeId.Cryopod;
            if (!hasConnected)
            {
                for (int n = 0; n < prop->nodeCount; n++)
                {
                    var node = prop->getNode(n).p;
                    for (int j = 0; j < node->connectionPointCount; j++)
                    {
                        var cp = node->getConnectionPoint(j).p;
                        if (cp->connectedTo != null && !isConnectionPointHidden(prop, n, cp))
                        {
                            hasConnected = true;
                            break;
                        }
                    }
                    
                    if (hasConnected)
                        break;
                }
            }

            if (!hasConnected)
                continue;

            var position = (Vector3)prop->position;
            var rotation = Quaternion.Euler(prop->eulerRotation);
            var prototype = PropPrototypes.instance[prop->prototypeId];

            WireframeBatch? batch = null;
            // Only pads and cryopods move to the on-top batches, and only while Shift is held.
            var on = onTop && (prop->prototypeId == PropPrototypeId.TeleportPad || prop->prototypeId == PropPrototypeId.Cryopod);
            var baked = on ? onTopWireframeBatches : wireframeBatches;
            var boxed = on ? onTopWireframeBoxBatches : wireframeBoxBatches;
            
            // A detailed mesh is used only within 100 m of the camera (squared distance under
            // 10000); further props, or props without a wireframe mesh, get a bounding box.
            if (prototype.wireframeTriangleMesh != null &&
                (position - camera.transform.position).sqrMagnitude < 100 * 100)
            {
                baked.TryGetValue(prop->prototypeId, out batch);
                if (batch == null)
                {
                    batch = new WireframeBatch();
                    batch.setMesh(prototype.wireframeComplexMesh, prototype.wireframeTriangleMesh);
                    // Culling is turned off on on-top batches so their back faces also draw.
                    if (on)
                        batch.setCullOff();
                    baked[prop->prototypeId] = batch;
                }
            }
            else
            {
                boxed.TryGetValue(prop->prototypeId, out batch);
                if (batch == null)
                {
                    batch = new WireframeBatch();
                    batch.setMeshFromPropBounds(prototype.bounds);
                    if (on)
                        batch.setCullOff();
                    boxed[prop->prototypeId] = batch;
                }
            }

            Color32 baseWireColor = new Color32(0, 0, 0, 255);
            Color32 fillColor = Color.cyan;
            // Unsatisfied props get a red wire and fill that fade from full intensity to 0.3 with
            // each pulse.
            if (!isPropSatisfied(prop))
            {
                baseWireColor = new Color(Mathf.Lerp(0.3f, 1f, 1f - pulse), 0, 0, 255);
                fillColor = new Color(Mathf.Lerp(0.3f, 1f, 1f - pulse), 0.2f, 0.2f, 255);
            }

            if (dimming && !selection.props.Contains(prop->getHandleToSelf()))
            {
                baseWireColor = PipeVisionSelection.dim(baseWireColor);
                fillColor = PipeVisionSelection.dim(fillColor);
            }

            // The prop's own handle is passed with its transform, which is what the readback later
            // decodes as a prop hit.
            batch.add(prop->getHandleToSelf(), Matrix4x4.Translate(position) * Matrix4x4.Rotate(rotation), baseWireColor, fillColor);
            for (int n = 0; n < prop->nodeCount; n++)
            {
                var node = prop->getNode(n).p;
                for (int j = 0; j < node->connectionPointCount; j++)
                {
                    var cp = node->getConnectionPoint(j);
                    var connectionPoint = cp.p;
                    if (isConnectionPointHidden(prop, n, connectionPoint))
                        continue;
                    {
                        // Each sphere has a size in metres and a minimum size in pixels; Normal
                        // and Big points share the medium size.
                        float sphereRadius = 0;
                        int sphereMinRadiusInPx = 0;
                        switch (connectionPoint->pipeType)
                        {
                            case PipeType.Normal:
                            case PipeType.Big:
                                sphereRadius = mediumConnectionPointRadiusInMetres;
                                sphereMinRadiusInPx = mediumConnectionPointMinRadiusInPx;
                                break;
                            case PipeType.Small:
                                sphereRadius = smallConnectionPointRadiusInMetres;
                                sphereMinRadiusInPx = smallConnectionPointMinRadiusInPx;
                                break;
                            default:
                                // Any other pipe type is a hard failure rather than a sphere with
                                // zero radius.
                                SUtil.ReleaseAssert(false, "");
                                break;
                        }
                        
                        var baseColor = (Vector3)FluidPrototypes.instance[connectionPoint->staticItemType].color;
                        Vector3 pos = connectionPoint->getPosition(PiperMain.p.game.world);
                        Color clr = new Color(baseColor.x, baseColor.y, baseColor.z, 1);

                        // Big pipes are always green, and outer intermediate points show the fluid
                        // they currently carry, or white when the fluid type byte is 0.
                        if (connectionPoint->pipeType == PipeType.Big)
                        {
                            clr = Color.green;
                        }
                        else if (connectionPoint->connectionType == ConnectionPointType.HiddenIntermediateOuter)
                        {
                            var itemType = connectionPoint->currentItemType;
                            if ((byte)itemType == 0)
                                clr = Color.white;
                            else
                            {
                                var col = (Vector3)FluidPrototypes.instance[itemType].color;
                                clr = new Color(col.x, col.y, col.z, 1);
                            }
                        }

                        // An unsatisfied upgrade-gated node pulses its static fluid colour,
                        // overriding the choices above.
                        if (isUpgradeGatedNode(prop, n) && !node->satisfied)
                        {
                            float brightness = Mathf.Lerp(0.3f, 1f, 1f - pulse);
                            clr = new Color(baseColor.x * brightness, baseColor.y * brightness,
                                baseColor.z * brightness, 1);
                        }

                        Color32 color = clr;

                        if (dimming && !selection.props.Contains(prop->getHandleToSelf()))
                            color = PipeVisionSelection.dim(color);
                        connectionPointSphereBatch.add(cp, pos, color, sphereRadius, sphereMinRadiusInPx);
                    }
                }
            }
        }

        // The on-top batches are left open here; renderOnTop ends them.
        connectionPointSphereBatch.end(context);

        foreach (var kvp in wireframeBatches)
        {
            kvp.Value.end(context);
        }

        foreach (var kvp in wireframeBoxBatches)
        {
            kvp.Value.end(context);
        }
    }

    /// <summary>
    /// Draws the on-top batches and player markers over the buffer, then reads back a square of
    /// side tooltipSelectRadiusPx centred on the screen.
    /// </summary>
    void renderOnTop(PassData data, RasterGraphContext context)
    {
        // The projection is mirrored in Y before use, and the matrices stored during recording are
        // applied.
        context.cmd.SetViewProjectionMatrices(onTopViewMatrix, Matrix4x4.Scale(new Vector3(1, -1, 1)) * onTopProjectionMatrix);
        // Only depth is cleared, so these objects draw over everything from the previous pass
        // while its colours stay in place.
        context.cmd.ClearRenderTarget(RTClearFlags.Depth, Color.clear, 1, 0);
        foreach (var kvp in onTopWireframeBatches)
        {
            kvp.Value.end(context);
        }

        foreach (var kvp in onTopWireframeBoxBatches)
        {
            kvp.Value.end(context);
        }
        
        playerMarkerBatch?.end(context);
        
        // At 1920 x 1080 with radius 32, the centre is (960, 540), giving left 944, right 976, top
        // 524 and bottom 556, a 32 x 32 region clamped to the screen.
        Vector2Int center = new Vector2Int(currentWidth, currentHeight) / 2;
        int radius = tooltipSelectRadiusPx;
        readbackLeft = Math.Max(center.x - radius / 2, 0);
        var readbackRight = Math.Min(center.x + radius / 2, currentWidth);
        readbackTop = Math.Max(center.y - radius / 2, 0);
        var readbackBottom = Math.Min(center.y + radius / 2, currentHeight);
        readbackProjection = camera.projectionMatrix;
        readbackCameraToWorld = camera.transform.localToWorldMatrix;

        // Reads mip 0, layer 0 of the persistent handle; the result arrives in onReadbackComplete,
        // and the next RecordRenderGraph or Dispose waits for it.
        currentReadbackRequest = AsyncGPUReadback.Request(renderBufferRTHandle, 0, readbackLeft, readbackRight - readbackLeft, readbackTop, readbackBottom - readbackTop, 0, 1, onReadbackComplete);
    }

    void markOnTopDepth(PassData data, RasterGraphContext context)
    {
        // Draws the on-top depth through the mark material into pipesDepth, the only attachment of
        // this pass, before the scanner compute reads it.
        Blitter.BlitTexture(context.cmd, data.onTopDepth, new Vector4(1, 1, 0, 0), onTopDepthMarkMaterial, 0);
    }

    /// <summary>
    /// Releases the buffer handle and disposes every batch and scanner component.
    /// </summary>
    public void Dispose()
    {
        // Set before waiting so a readback callback that fires during the wait returns without
        // touching state that is about to be released.
        disposed = true;
        currentReadbackRequest.WaitForCompletion();
        renderBufferRTHandle?.Release();
        connectionPointSphereBatch.Dispose();
        playerMarkerBatch?.Dispose();
        foreach (var kvp in onTopWireframeBatches)
            kvp.Value.Dispose();
        foreach (var kvp in onTopWireframeBoxBatches)
            kvp.Value.Dispose();
        pipeLinesBatch.Dispose();
        scannerPointsBatch.Dispose();
        scannerPointsCompute.Dispose();
        scannerPointsPrebake.Dispose();

        foreach (var batch in wireframeBatches)
            batch.Value.Dispose();
        foreach (var batch in wireframeBoxBatches)
            batch.Value.Dispose();
    }

    /// <summary>
    /// Scales a size given for a 3840-wide screen to the current width, rounding up and clamping to
    /// a minimum; for example 5 px at 1920 wide gives ceil(2.5) = 3.
    /// </summary>
    int scaledPixels(int refValueAt4k, int min = 1) =>
        Math.Max(min, (int)Mathf.Ceil((refValueAt4k / (3840f)) * currentWidth));
}
