/*
 * Draws a pass-through pipe whose body stays put while its far end follows the position and facing
 * stored on the prop. On reset it places that end and picks a mesh variant. On each visual update
 * it toggles the upgrade objects and, for each of its two ports, works out whether fluid leaves,
 * enters or nothing is attached. It then sets the input cover, hologram arrow, emission colours
 * and particles to match, reusing one lazily made property block for every emission write.
 */
using UnityEngine;

/// <summary>
/// Pipe cannot change the position or forward. Only the "end" can change
/// </summary>
public class PipePassThroughBehaviour : PropBehaviour {

    /// <summary>
    /// Arrow rotations for a port that outputs, and for one that takes input or is idle.
    /// </summary>
    static readonly Quaternion outputArrowRotation = Quaternion.Euler(0,90,90);
    static readonly Quaternion inputArrowRotation  = Quaternion.Euler(0,-90,90);
    static readonly int EmissionColorID = Shader.PropertyToID("_EmissionColor");

    public GameObject end;

    public ConnectionPointBody startPoint;
    public MeshRenderer startHull;
    public GameObject startInputCover;
    public MeshRenderer startInputCoverRenderer;

    public ConnectionPointBody endPoint;
    public MeshRenderer endHull;
    public GameObject endInputCover;
    public MeshRenderer endInputCoverRenderer;

    public GameObject[] upgradeObjects;

    public Mesh[] meshVariants;
    public MeshFilter[] meshFilters;
    public MeshCollider[] meshColliders;

    MaterialPropertyBlock _block;

    public PipePassThroughBehaviour() : base(PropPrototypeId.PipePassThrough) { }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer) {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        // pipe rotation stays fixed; only the "end" tracks the farPos/farForward stored on the prop.
        end.transform.position = propHandle.p->data.passthrough.farPos;
        end.transform.rotation = Quaternion.LookRotation(propHandle.p->data.passthrough.farForward);
        applyRandomMesh();
    }

    unsafe void applyRandomMesh() {
        if(meshVariants == null || meshVariants.Length == 0) {
            return;
        }
        // The index comes from the prop's position with 0 and Length-1 as bounds. The same mesh
        // goes to every filter and collider, so the collision shape matches what is drawn.
        Mesh mesh = meshVariants[StableRandom.GetStableRange(propHandle.p->position, 0, meshVariants.Length - 1)];
        foreach(MeshFilter mf in meshFilters) {
            if(mf != null) {
                mf.sharedMesh = mesh;
            }
        }
        foreach(MeshCollider mc in meshColliders) {
            if(mc != null) {
                mc.sharedMesh = mesh;
            }
        }
    }

    public unsafe override void updateVisualisation() {
        base.updateVisualisation();

        // Upgrade bit 0 hides the upgrade objects; they are shown only while that bit is clear.
        bool upgraded = propHandle.p->getUpgraded(0);
        for(int i=0;i<upgradeObjects.Length;i++) {
            upgradeObjects[i].SetActive(!upgraded);
        }
        World world = PiperMain.p.game.world;
        updatePortVisuals(world, startPoint, startHull, startInputCover, startInputCoverRenderer);
        updatePortVisuals(world, endPoint, endHull, endInputCover, endInputCoverRenderer);
    }

    unsafe void updatePortVisuals(World world, ConnectionPointBody body, MeshRenderer hull, GameObject inputCover, MeshRenderer inputCoverRenderer) {
        ConnectionPoint* point = body.getConnectionPoint();
        ConnectionPoint* other = NodeLogic.passThroughOtherSide(world, point);
        ConnectionPoint* connectedTo = world.tryGet(point->connectedTo);
        bool hasConnectedTo = connectedTo != null;
        // Output means both sides are satisfied and this port is one step further from the
        // producer than its other side, e.g. other side at 3 and this port at 4, so fluid passes
        // through the pipe and leaves here.
        bool justOutput = point->satisfied && other->satisfied && point->distanceFromProducer == (other->distanceFromProducer + 1);
        // Input means the point linked from outside is one step nearer the producer, e.g. linked
        // point at 2 and this port at 3.
        bool justInput  = !justOutput && point->satisfied && hasConnectedTo && connectedTo->satisfied && point->distanceFromProducer == (connectedTo->distanceFromProducer + 1);
        bool nothing    = !justOutput && !justInput && !hasConnectedTo;
        // An unconnected port is drawn as an input. A connected port that is neither input nor
        // output gets a hidden cover, the input arrow, empty glass and both particle systems
        // stopped.
        bool isInput    = justInput || nothing;

        inputCover.SetActive(isInput);

        if(body.hologramArrow != null) {
            body.hologramArrow.localRotation = justOutput ? outputArrowRotation : inputArrowRotation;
        }

        if(justInput) {
            setFluidColor(inputCoverRenderer, 0, point->currentItemType);
        } else if(nothing) {
            setFluidColor(inputCoverRenderer, 0, FluidPrototypeId.None);
        }

        // fluid shown in glass = your own fluid if you're output, else none
        FluidPrototypeId displayed = justOutput ? point->currentItemType : FluidPrototypeId.None;
        setFluidColor(hull, 1, displayed);

        if(justOutput) {
            body.SetParticleColor(point->currentItemType);
        } else if(isInput) {
            body.SetParticleColor(justInput ? point->currentItemType : FluidPrototypeId.None);
        }
        setParticlePlaying(body.outputParticles, justOutput);
        setParticlePlaying(body.inputParticles,  isInput);
    }

    static void setParticlePlaying(ParticleSystem ps, bool shouldPlay) {
        if(ps == null) {
            return;
        }
        // Play and Stop are called only when the state has to change, because this runs on every
        // visual update.
        if(shouldPlay) {
            if(!ps.isPlaying) {
                ps.Play();
            }
        } else {
            if(!ps.isStopped) {
                ps.Stop();
            }
        }
    }

    void setFluidColor(MeshRenderer renderer, int matIndex, FluidPrototypeId fluid) {
        if(renderer == null) {
            return;
        }
        _block ??= new MaterialPropertyBlock();
        // RGB is doubled and alpha marks whether any fluid is set, e.g. (0.3, 0.1, 0.2) becomes
        // (0.6, 0.2, 0.4, 1), while None gets w = 0.
        Vector4 originalColor = (Vector3)FluidPrototypes.instance[fluid].color;
        originalColor.x *= 2;
        originalColor.y *= 2;
        originalColor.z *= 2;
        originalColor.w = fluid == FluidPrototypeId.None ? 0 : 1;
        // Reading the renderer's current block for this material first keeps its other overrides;
        // only the emission colour is then replaced.
        renderer.GetPropertyBlock(_block, matIndex);
        _block.SetVector(EmissionColorID, originalColor);
        renderer.SetPropertyBlock(_block, matIndex);
    }

    public PropHandle GetHandle() {
        return propHandle;
    }
}
