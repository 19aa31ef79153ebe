#nullable enable

using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Splines;

/// <summary>
/// Renders the actual placed pipe in its final form.
/// </summary>
public class PipeSplineBehaviour : MonoBehaviour
{
    // Input
    [NonSerialized]
    public PipeLine pipeLine = null!;

    // Internal
    private List<GameObject> rings = [];
    private Mesh mesh = null!;
    private MaterialPropertyBlock contentsBlock = null!;

    public float radius = 0.25f;
    public int sides = 8;
    public int segmentsPerMetre = 12;

    public GameObject ringPrefab = null!;
    public float ringsPerMetre = 0.5f;
    public GameObject endRingPrefab = null!;

    public float cornerOffset = 0.4f;
    public float cornerCpOffset = 0.1f;

    // Current reveal range passed to the pipe shader.
    private float revealUpTo;
    private float revealFrom;

    // Build-in animation state. Sweeps the pipe's reveal from `revealUpToStart`/
    // `revealFromStart` towards the matching targets over `buildAnimationDuration` seconds
    // when this spline is first set up. See: SetupBuildAnimation/Update.
    [TooltipAttribute("How long the build-in sweep takes to fill a newly-placed section of pipe, in seconds.")]
    public float buildAnimationDuration = 0.5f;

    private float revealUpToStart;
    private float revealFromStart;

    private float revealUpToTarget;
    private float revealFromTarget;

    private float buildElapsed;

    private bool buildAnimating;

    // End rings on open intermediate ends. While the build-in sweep runs, a ring whose end is
    // being revealed follows the matching reveal boundary along `tipSpline`.
    private GameObject? startTipRing;
    private GameObject? endTipRing;
    private bool startTipFollowsRevealFrom;
    private bool endTipFollowsRevealUpTo;
    private NativeSpline tipSpline;
    private bool hasTipSpline;

    /// <summary>
    /// Both reveal values at Far show the whole pipe. That is the state set when there is no sweep
    /// and when a sweep finishes.
    /// </summary>
    private const float Far = 1000000f;

    private void Awake()
    {
        mesh = new Mesh();
        GetComponent<MeshFilter>().mesh = mesh;

        contentsBlock = new MaterialPropertyBlock();
    }

    /// <summary>
    /// A null newPointRange shows the whole pipe immediately, with no build-in sweep.
    /// </summary>
    public void setup(PipeLine pipeLine, NewPointRange? newPointRange)
    {
        this.pipeLine = pipeLine;

        rebuild(
            false,
            newPointRange
        );
    }

    public void rebuild(bool disableRings)
    {
        rebuild(disableRings, null);
    }

    public unsafe void rebuild(bool disableRings, NewPointRange? newPointRange)
    {
        // Rings and the persistent tip spline are cleared first, so every rebuild starts from an
        // empty state.
        foreach (var ring in rings)
        {
            Destroy(ring);
        }
        rings.Clear();
        startTipRing = null;
        endTipRing = null;
        releaseTipSpline();

        var isClosedLoop = pipeLine.isClosedLoop;

        // Assumes pipeLine.points is not empty.
        var firstPoint = pipeLine.points[0].p;
        var lastPoint = pipeLine.points[pipeLine.points.Count - 1].p;

        // First generate the vector4 positions from the pipe points.
        var allPositions = new List<Vector3>();
        // Two extra slots cover the optional lead-in and lead-out points.
        allPositions.Capacity = pipeLine.points.Count + 2;

        var pipeLinePointsStartIndex = 0;
        // A non-intermediate end gets an extra point half a unit along its forwards direction.
        // This shifts every pipe point by pipeLinePointsStartIndex: with firstIndex 2, the point
        // sits at allPositions[3].
        if (!isClosedLoop && firstPoint->connectionType != ConnectionPointType.IntermediateConnection)
        {
            var position = firstPoint->getPosition(PiperMain.p.game.world);
            var forwards = firstPoint->getForwardsDirection(PiperMain.p.game.world);

            allPositions.Add(position + (forwards * 0.5f));
            pipeLinePointsStartIndex = 1;
        }

        foreach (var item in pipeLine.points)
        {
            allPositions.Add(item.p->getPosition(PiperMain.p.game.world));
        }

        if (!isClosedLoop && lastPoint->connectionType != ConnectionPointType.IntermediateConnection)
        {
            var position = lastPoint->getPosition(PiperMain.p.game.world);
            var forwards = lastPoint->getForwardsDirection(PiperMain.p.game.world);

            allPositions.Add(position + (forwards * 0.5f));
        }

        // Cumulative arc-length at each position in `allPositions`. Mirrors the order of
        // `allPositions` exactly so it can be indexed in parallel for the build-in
        // animation below.
        var cumulativeDistance = new float[allPositions.Count];
        // Index 0 stays 0. These are straight-line distances between positions, not lengths along
        // the smoothed spline. Example: (0,0,0), (3,0,0), (3,4,0) gives 0, 3, 7.
        for (var i = 1; i < allPositions.Count; i++)
        {
            cumulativeDistance[i] = cumulativeDistance[i - 1] + Vector3.Distance(allPositions[i - 1], allPositions[i]);
        }

        // Build-in animation over the newly placed section. See `SetupBuildAnimation`.
        SetupBuildAnimation(newPointRange, pipeLinePointsStartIndex, cumulativeDistance);

        var m_spline = SmoothCornerSplineTool.generate(
            allPositions,
            cornerOffset,
            cornerCpOffset,
            isClosedLoop
        );

        // Only the mesh extrude and the ring placement below use this spline; it's disposed
        // once they're done.
        var spline = new NativeSpline(m_spline, null, isClosedLoop, float4x4.identity, true, Allocator.Temp);

        // Pops a ring onto the pipe at `t` (0-1 along `spline`) using `prefab` and registers
        // it in `rings` so the next `rebuild` destroys it alongside the rest.
        GameObject addRing(float t, GameObject prefab)
        {
            var ring = Instantiate(prefab, transform);
            rings.Add(ring);
            SplineUtility.Evaluate(spline, t, out var tPos, out var tTan, out var tUp);
            ring.transform.position = tPos;
            ring.transform.rotation = Quaternion.LookRotation(tTan, tUp);
            return ring;
        }

        try
        {
            SplineMesh.Extrude(
                new[] { spline },
                mesh,
                radius,
                sides,
                segmentsPerMetre,
                false,
                new Vector2(0f, 1f)
            );

            // A closed loop has no ends, so it gets no end rings.
            if (!isClosedLoop)
            {
                // An intermediate end that isn't connected onwards yet gets an end ring.
                if (firstPoint->connectionType == ConnectionPointType.IntermediateConnection
                    && (firstPoint->connectedTo == null
                        || NodeLogic.intermediateGetOtherSide(
                            PiperMain.p.game.world,
                            firstPoint)->connectedTo == null))
                {
                    startTipRing = addRing(0f, endRingPrefab);
                }

                if (lastPoint->connectionType == ConnectionPointType.IntermediateConnection
                    && (lastPoint->connectedTo == null
                        || NodeLogic.intermediateGetOtherSide(
                            PiperMain.p.game.world,
                            lastPoint)->connectedTo == null))
                {
                    endTipRing = addRing(1f, endRingPrefab);
                }
            }

            // Tip rings that follow a moving reveal boundary are re-placed every frame, so
            // they need a spline that outlives this method.
            if ((startTipRing != null && startTipFollowsRevealFrom)
                || (endTipRing != null && endTipFollowsRevealUpTo))
            {
                tipSpline = new NativeSpline(
                    m_spline,
                    null,
                    isClosedLoop,
                    float4x4.identity,
                    true,
                    Allocator.Persistent
                );
                hasTipSpline = true;
                updateTipRings();
            }

            if (ringPrefab != null && !disableRings)
            {
                var length = spline.GetLength();
                // Spacing is 1 / ringsPerMetre; for example, 0.5 gives one ring every 2 m. No ring
                // is placed within half a spacing of the end. With length 7, rings land at 2 and 4
                // only.
                var ringRepeatDist = 1f / ringsPerMetre;
                for (var d = ringRepeatDist; d < length - (0.5f * ringRepeatDist); d += ringRepeatDist)
                {
                    addRing(d / length, ringPrefab);
                }
            }

            // Runs after the rings exist, so the newly instantiated rings also receive the
            // property block.
            updateMaterial();
        }
        finally
        {
            // The Temp spline is disposed even if extrusion or ring placement throws.
            spline.Dispose();
        }
    }

    // Works out the start and target reveal values for the build-in sweep over the newly
    // placed points. Without a new point range the whole pipe is shown at once.
    private unsafe void SetupBuildAnimation(NewPointRange? newPointRange, int pipeLinePointsStartIndex, float[] cumulativeDistance)
    {
        buildElapsed = 0f;

        // Total arc length of the pipe.
        var totalArcLen = cumulativeDistance[cumulativeDistance.Length - 1];

        // No new points: show everything straight away.
        if (newPointRange == null)
        {
            revealUpTo = revealUpToStart = revealUpToTarget = Far;
            revealFrom = revealFromStart = revealFromTarget = Far;
            buildAnimating = false;
            startTipFollowsRevealFrom = false;
            endTipFollowsRevealUpTo = false;
            return;
        }

        {
            var newFirstPointsI = pipeLinePointsStartIndex + newPointRange.Value.firstIndex;
            var newLastPointsI = pipeLinePointsStartIndex + newPointRange.Value.lastIndex;

            // Growth is tested on pipeLine.points indices. Distances are looked up with the
            // indices shifted into allPositions.
            var grewAtStart = newPointRange.Value.firstIndex == 0;
            var grewAtEnd = newPointRange.Value.lastIndex == pipeLine.points.Count - 1;

            var upToTarget = grewAtStart ? 0f : cumulativeDistance[newFirstPointsI];
            var fromTarget = grewAtEnd ? totalArcLen : cumulativeDistance[newLastPointsI];

            // drawUpTo means old pipe lies before the new section; drawFrom means old pipe lies
            // after it.
            var drawUpTo = upToTarget > 0f;
            var drawFrom = fromTarget < totalArcLen;

            if (drawUpTo && drawFrom)
            {
                // New section in the middle: fill it from both of its ends, meeting in its middle.
                var gapMid = (upToTarget + fromTarget) * 0.5f;
                revealUpToStart = upToTarget;
                revealUpToTarget = gapMid;
                revealFromStart = fromTarget;
                revealFromTarget = gapMid;
            }
            else if (drawUpTo)
            {
                // New section at the end: reveal from its start up to the end of the pipe.
                revealUpToStart = upToTarget;
                revealUpToTarget = totalArcLen;
                revealFromStart = revealFromTarget = Far;
            }
            else if (drawFrom)
            {
                // New section at the start: reveal from its end back to the start of the pipe.
                revealFromStart = fromTarget;
                revealFromTarget = 0f;
                // With the new section at the start, the up-to boundary is parked at -Far for the
                // whole sweep.
                revealUpToStart = revealUpToTarget = -Far;
            }
            else
            {
                // The whole pipe is new: sweep it in from start to end.
                revealUpToStart = 0f;
                revealUpToTarget = totalArcLen;
                revealFromStart = revealFromTarget = Far;
            }
        }

        // Start from the initial values; only animate if there's somewhere to go.
        revealUpTo = revealUpToStart;
        revealFrom = revealFromStart;
        // When every start equals its target there is nothing to sweep, and the tip rings stay
        // where addRing put them.
        buildAnimating = !Mathf.Approximately(revealUpToTarget, revealUpToStart)
            || !Mathf.Approximately(revealFromTarget, revealFromStart);

        // Nail down which tip rings these two targets drive so the sweep can re-place matching
        // tip rings as the reveal boundaries move.
        endTipFollowsRevealUpTo = buildAnimating
            && Mathf.Approximately(revealUpToTarget, totalArcLen) && revealUpToStart < totalArcLen;
        startTipFollowsRevealFrom = buildAnimating && Mathf.Approximately(revealFromTarget, 0f) && revealFromStart > 0f;
    }

    // Parks `ring` flush against the tube at t (0-1 along `tipSpline`)
    private void placeTipRing(GameObject ring, float t)
    {
        SplineUtility.Evaluate(tipSpline, t, out var tPos, out var tTan, out var tUp);
        ring.transform.position = tPos;
        ring.transform.rotation = Quaternion.LookRotation(tTan, tUp);
    }

    private void updateTipRings()
    {
        if (!hasTipSpline)
        {
            return;
        }

        var length = tipSpline.GetLength();
        if (endTipFollowsRevealUpTo && endTipRing != null)
        {
            // The reveal distance is converted to a 0-1 spline parameter and clamped, since the
            // reveal uses straight-line lengths.
            placeTipRing(endTipRing, Mathf.Clamp01(revealUpTo / length));
        }
        if (startTipFollowsRevealFrom && startTipRing != null)
        {
            placeTipRing(startTipRing, Mathf.Clamp01(revealFrom / length));
        }
    }

    // Snaps the following tip rings onto the pipe's ends once the build-in sweep completes
    // and disposes the tip spline.
    private void finishTipRings()
    {
        if (hasTipSpline)
        {
            if (endTipFollowsRevealUpTo && endTipRing != null)
            {
                placeTipRing(endTipRing, 1f);
            }
            if (startTipFollowsRevealFrom && startTipRing != null)
            {
                placeTipRing(startTipRing, 0f);
            }
        }

        // Releases the spline even when no tip ring followed.
        releaseTipSpline();
    }

    private void releaseTipSpline()
    {
        if (hasTipSpline)
        {
            tipSpline.Dispose();
        }
        // Resetting the flag ensures a second release never disposes the spline twice.
        hasTipSpline = false;
    }

    private void OnDestroy()
    {
        releaseTipSpline();
    }

    private void Update()
    {
        if (buildAnimating)
        {
            buildElapsed += Time.deltaTime;
            // A non-positive duration is used as an opt-out: play the build-in instantly.
            var t = buildAnimationDuration > 0f
                ? Mathf.Clamp01(buildElapsed / buildAnimationDuration)
                : 1f;
            if (t >= 1f)
            {
                // On completion, both values go to Far, showing the whole pipe whatever the
                // targets were.
                buildAnimating = false;
                revealUpTo = Far;
                revealFrom = Far;
                finishTipRings();
            }
            else
            {
                revealUpTo = Mathf.Lerp(revealUpToStart, revealUpToTarget, t);
                revealFrom = Mathf.Lerp(revealFromStart, revealFromTarget, t);
                updateTipRings();
            }
            // While sweeping, the material refreshes every frame; otherwise it uses the staggered
            // schedule below.
            updateMaterial();
        }
        else
        {
            // Same stagger as PipeBody: the material refreshes only when entity id and tick agree
            // mod 6.
            var healingDatum = 6ul;
            if (EntityId.ToULong(gameObject.GetEntityId()) % healingDatum
                != PiperMain.p.game.world.data.currentTick % healingDatum)
            {
                return;
            }

            updateMaterial();
        }
    }

    private unsafe void updateMaterial()
    {
        var firstPoint = pipeLine.points[0].p;
        var lastPoint = pipeLine.points[pipeLine.points.Count - 1].p;

        // Scroll is ±0.5 while the first point is consuming. It is -0.5 when the first point is
        // nearer the producer than the last, and 0 when not consuming.
        float t = firstPoint->consuming ? firstPoint->distanceFromProducer < lastPoint->distanceFromProducer ? -1 : 1 : 0;
        t *= 0.5f;

        var currentItemType = firstPoint->currentItemType;
        FluidPrototype prototype = FluidPrototypes.instance[currentItemType];
        var emissive = (Vector4)prototype.color * 2f;
        // Alpha 0 marks an empty pipe (None).
        emissive.w = currentItemType == FluidPrototypeId.None ? 0f : 1f;

        // Update overlay shaders
        {
            // GetComponentsInChildren includes this object's own renderer. The root block below
            // must be written after this loop to override _ForceGlass.
            foreach (var renderer in GetComponentsInChildren<MeshRenderer>())
            {
                renderer.GetPropertyBlock(contentsBlock);
                contentsBlock.SetFloat("_ScrollSpeed", t);
                contentsBlock.SetVector("_EmissionColor", emissive);
                contentsBlock.SetFloat("_ForceGlass", 1f);
                contentsBlock.SetTexture("_FluidTexture", prototype.fluidTexture);
                contentsBlock.SetFloat("_GlassWidth", prototype.glassWidth);
                contentsBlock.SetFloat("_EmissionMod", prototype.emissionMod);
                renderer.SetPropertyBlock(contentsBlock);
            }
        }

        // Update the root element (with shader as its main)
        {
            var renderer = GetComponent<MeshRenderer>();

            // Re-reading the root's block keeps the fluid properties set in the loop above.
            renderer.GetPropertyBlock(contentsBlock);
            contentsBlock.SetFloat("_ForceGlass", 0f);
            contentsBlock.SetFloat("_RevealUpTo", revealUpTo);
            contentsBlock.SetFloat("_RevealFrom", revealFrom);
            renderer.SetPropertyBlock(contentsBlock);
        }
    }

    public readonly struct NewPointRange
    {
        /// <summary>
        /// Both indices are inclusive positions in pipeLine.points. lastIndex equal to Count - 1
        /// means the pipe grew at its end.
        /// </summary>
        public readonly int firstIndex;
        public readonly int lastIndex;

        public NewPointRange(int firstIndex, int lastIndex)
        {
            this.firstIndex = firstIndex;
            this.lastIndex = lastIndex;
        }
    }
}
