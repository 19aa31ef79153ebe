using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// Geometry for the generated sandbox: where every spawned prop goes.
/// Pure data plus vector maths; nothing here instantiates a prefab.
public sealed class SandboxLayout {
    /// Safety margin between an anchor's range and its cluster's furthest member.
    private const float RangeMargin = 0.25f;

    public int instanceCount;
    public Vector3[] position;               // one per prop
    public float[] yaw;                      // degrees about Y
    public Bounds[] worldBounds;             // world AABB per prop, for pipe clearance and spacing checks
    public Vector3[][] pipePoints;           // one polyline per plan.wires entry, output->input
    public PipeType[] pipeTypes;             // taken from the output connection's pipeType

    public List<ExtraProp> extras = new List<ExtraProp>(); // props spawned alongside the plan's instances
    public List<string> warnings = new List<string>();
    public float extentRadius;

    /// Inverted bounds fall back to a modest box rather than place on top of nothing.
    private static PropBounds usable(PropBounds b) {
        // Any inverted axis replaces the whole box with a 1 m cube whose footprint is centred on
        // the origin and whose base is at y = 0.
        if (b.xMin > b.xMax || b.zMin > b.zMax || b.yMin > b.yMax)
            return new PropBounds { xMin = -0.5f, xMax = 0.5f, yMin = 0f, yMax = 1f, zMin = -0.5f, zMax = 0.5f };
        return b;
    }
    private static Vector2 footprintCentre(PropBounds b) {
        return new Vector2((b.xMin + b.xMax) * 0.5f, (b.zMin + b.zMax) * 0.5f);
    }
    private static float footprintRadius(PropBounds b) {
        var dx = b.xMax - b.xMin;
        var dz = b.zMax - b.zMin;
        // Half the footprint diagonal, so the circle covers every corner: a 2 m by 2 m footprint
        // gives about 1.41 m.
        return 0.5f * Mathf.Sqrt(dx * dx + dz * dz);
    }

    /// Horizontal reach of an anchor at `range`, for a member whose own base sits `Δy` away from
    /// the anchor's, less RangeMargin.
    private static float planarRange(float range, PropBounds anchor, PropBounds member) {
        float dy = Mathf.Abs(anchor.yMin - member.yMin);
        // Pythagoras on the height difference: range 10 with a 6 m drop leaves 8, less the margin
        // 7.75. A drop larger than the range clamps to 0 and yields -0.25, so no ring fits.
        return Mathf.Sqrt(Mathf.Max(0f, range * range - dy * dy)) - RangeMargin;
    }

    /// How many copies of a prop fit in rings around `anchor` and still all reach it.
    public static int anchoredCapacity(PropBounds anchorBounds, PropBounds memberBounds, float range, float gap) {
        var anchor = usable(anchorBounds);
        var member = usable(memberBounds);
        float radius = footprintRadius(member);
        float near = footprintCentre(member).magnitude;       // own origin to its own centre
        float reach = planarRange(range, anchor, member);

        int count = 0;
        float rMax = footprintCentre(anchor).magnitude + footprintRadius(anchor);
        // Each pass adds one ring; the 1000 cap only bounds the loop when the reach is huge
        // compared with a ring's width.
        for (int k = 0; k < 1000; k++) {
            float r = rMax + gap + radius;
            // r + near bounds how far the member's origin can sit, whichever way the member is
            // turned.
            if (r + near > reach) break;                      // the furthest point is this far out
            // Angle taken by one member plus a gap, from the chord it spans; Min keeps Asin
            // defined when a member is wider than the ring. Radius 1 and gap 0.5 at r = 5 give
            // 2·asin(0.25) ≈ 0.505 rad, so 12 fit.
            float step = 2f * Mathf.Asin(Mathf.Min(1f, (2f * radius + gap) / (2f * r)));
            // The 1e-3 turns an exact whole-number fit into one fewer, so float error never counts
            // a member that would touch the first; a ring always takes at least one.
            count += Mathf.Max(1, Mathf.FloorToInt(2f * Mathf.PI / step - 1e-3f));
            rMax = r + radius;
        }
        return count;
    }

    /// Packs items into one or more concentric rings. Each ring is filled to capacity before
    /// the next starts outside it.
    /// `desired` is a world angle per item; each ring starts at the lowest desired angle among
    /// its items and spreads the rest evenly after it.
    private static float placeRings(List<int> items, float[] rad, Vector2[] centre, float[] angle,
                                    float startR, float gap, Dictionary<int, float> desired) {
        // Sorted by desired angle, then by index, so equal angles still give the same order every
        // run. Every item must have a key in desired.
        var pending = items.OrderBy(i => desired[i]).ThenBy(i => i).ToList();
        float rInner = startR;
        while (pending.Count > 0) {
            // The ring radius clears the widest item still pending, not only the ones that end up
            // on this ring.
            float ringR = rInner + gap + pending.Max(i => rad[i]);

            int fit = 1;
            float used = 0f;
            for (int n = 1; n < pending.Count; n++) {
                var gapCost = 2f * Mathf.Asin(Mathf.Min(1f, (rad[pending[n - 1]] + rad[pending[n]] + gap) / (2f * ringR)));
                // An item joins only if the gap back to the first item still closes the circle
                // within 2π.
                if (used + gapCost + 2f * Mathf.Asin(Mathf.Min(1f, (rad[pending[n]] + rad[pending[0]] + gap) / (2f * ringR))) > 2f * Mathf.PI)
                    break;
                used += gapCost; fit = n + 1;
            }
            var closing = fit > 1 ? 2f * Mathf.Asin(Mathf.Min(1f, (rad[pending[fit - 1]] + rad[pending[0]] + gap) / (2f * ringR))) : 1f;
            // Gaps are stretched by one common factor so the ring's items span the full circle; a
            // lone item needs no spacing, so closing and scale go unused.
            var scale = fit > 1 ? 2f * Mathf.PI / (used + closing) : 1f;

            // Only the first item's desired angle is honoured; the rest follow at the scaled
            // spacing.
            float a = desired[pending[0]];
            float worst = 0f;
            for (int n = 0; n < fit; n++) {
                var i = pending[n];
                if (n > 0)
                    a += 2f * Mathf.Asin(Mathf.Min(1f, (rad[pending[n - 1]] + rad[i] + gap) / (2f * ringR))) * scale;
                centre[i] = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * ringR;
                angle[i] = a;
                worst = Mathf.Max(worst, rad[i]);
            }
            // The next ring starts outside this ring's widest item; the last value is the outer
            // radius returned.
            rInner = ringR + worst;
            pending.RemoveRange(0, fit);
        }
        return rInner;
    }

    public static SandboxLayout compute(SandboxGen.Plan plan, PropPrototypes protos,
                                        SandboxSettings s, float groundY) {
        var layout = new SandboxLayout();
        int count = layout.instanceCount = plan.instances.Count;
        // Anchor indices follow the extras order: the SubstrateMaker, when spawned, sits at count,
        // and AccessServer n at total + n.
        int total = count + (s.spawnSubstrateMaker ? 1 : 0);

        // The SubstrateMaker anchors the sink cluster.
        if (s.spawnSubstrateMaker)
            layout.extras.Add(new ExtraProp { id = PropPrototypeId.SubstrateMaker, sector = SectorId.None, label = "SubstrateMaker" });
        // AccessServers follow it, round-robined over the sectors.
        for (int i = 0; i < s.accessServers; i++)
            layout.extras.Add(new ExtraProp { id = PropPrototypeId.AccessServer, sector = (SectorId)(i % 8), label = $"AccessServer {i}" });

        // Every per-prop array below holds plan instances first, then extras, in one index space.
        int k = count + layout.extras.Count;
        layout.position = new Vector3[k];
        layout.yaw = new float[k];
        layout.worldBounds = new Bounds[k];

        // Footprint centre and radius per prop.
        var bounds = new PropBounds[k];
        var radius = new float[k];
        var near = new Vector2[k];
        for (int i = 0; i < k; i++) {
            var b = protos[i < count ? (PropPrototypeId)(byte)plan.instances[i].machine.tag : layout.extras[i - count].id].bounds;
            bounds[i] = usable(b);
            // Checked on the raw bounds, since bounds[i] has already been replaced.
            if (b.xMin > b.xMax || b.zMin > b.zMax || b.yMin > b.yMax)
                layout.warnings.Add($"{(i < count ? plan.instances[i].label : layout.extras[i - count].label)} has no bounds; using a 1m box");
            near[i] = footprintCentre(bounds[i]);
            radius[i] = footprintRadius(bounds[i]);
        }

        var centre = new Vector2[k];
        var angle = new float[k];
        var placed = new bool[k];
        var clusterFaces = new bool[k];
        var members = new Vector2[k];

        // ==============================================================
        // Layer 0: the sources
        // ==============================================================
        var sources = Enumerable.Range(0, count)
            .Where(i => plan.instances[i].isSource)
            .OrderBy(i => plan.instances[i].machine.name)
            .ThenBy(i => i).ToList();
        float layoutRadius = 0f;
        if (sources.Count > 0) {
            // The grid cell fits the widest source plus sourceGap and is centred on the origin.
            // Five sources give 3 columns by 2 rows; the fifth lands at (0, 0.5·cell).
            var cell = 2f * sources.Max(i => radius[i]) + s.sourceGap;
            int cols = Mathf.CeilToInt(Mathf.Sqrt(sources.Count));
            int rows = Mathf.CeilToInt((float)sources.Count / cols);
            for (int n = 0; n < sources.Count; n++) {
                var i = sources[n];
                var c = new Vector2(((n % cols) - (cols - 1) * 0.5f) * cell,
                                    ((n / cols) - (rows - 1) * 0.5f) * cell);
                centre[i] = c;
                angle[i] = Mathf.Atan2(c.y, c.x);
                placed[i] = true;
                layoutRadius = Mathf.Max(layoutRadius, c.magnitude + radius[i]);
            }
        }

        // ==============================================================
        // Clusters hang off their anchor instead of rings of their own
        // ==============================================================
        var clusters = new List<Cluster>();

        var consumers = Enumerable.Range(0, count)
            .Where(i => plan.instances[i].machine.tag == (byte)PropPrototypeId.EndGoalSink).ToList();
        // Without a SubstrateMaker the sinks stay unclustered and go into the depth rings like
        // other machines.
        if (s.spawnSubstrateMaker)
            clusters.Add(new Cluster { anchor = count, members = consumers, gap = s.sinkGap,
                                       range = SandboxSetup.anchorRange(PropPrototypeId.EndGoalSink), membersFaceAnchor = true });

        // Decrypters are round-robined across the requested AccessServers.
        var demanded = s.accessServers > 0
            ? Enumerable.Range(0, count).Where(i => plan.instances[i].machine.tag == (byte)PropPrototypeId.Decrypter).ToList()
            : new List<int>();
        var producers = new List<int>[count];
        for (int i = 0; i < count; i++) producers[i] = new List<int>();
        foreach (var w in plan.wires)
            producers[w.toInst].Add(w.fromInst);

        for (int n = 0; n < s.accessServers; n++) {
            var cluster = new Cluster { anchor = total + n, gap = s.gap,
                                        range = SandboxSetup.anchorRange(PropPrototypeId.Decrypter) };
            // Decrypter j goes to server j mod accessServers.
            for (int i = n; i < demanded.Count; i += s.accessServers) cluster.members.Add(demanded[i]);
            clusters.Add(cluster);
        }
        // Indices in clustered are left out of the depth rings and placed only with their anchor.
        var clustered = new HashSet<int>(clusters.SelectMany(c => c.members));

        // ==============================================================
        // Machines: one ring set per depth, ordered outward from the sources
        // ==============================================================
        foreach (var group in Enumerable.Range(0, count).Where(i => !plan.instances[i].isSource && !clustered.Contains(i))
                                        .GroupBy(i => plan.instances[i].depth)
                                        .OrderBy(g => g.Key)) {
            // Depths run in ascending order, so producers at a lower depth are already placed and
            // can pull; producers at the same depth are marked only after the whole group is
            // placed.
            var items = group.ToList();
            var desired = new Dictionary<int, float>();
            for (int n = 0; n < items.Count; n++) {
                // Producers already placed pull a stage toward their mean angle; a stage with
                // none (or whose producers cancel out) is spread evenly by index.
                float sx = 0f, sy = 0f; int seen = 0;
                foreach (var p in producers[items[n]]) {
                    if (!placed[p]) continue;
                    sx += Mathf.Cos(angle[p]); sy += Mathf.Sin(angle[p]); seen++;
                }
                // Mean of unit vectors: producers at 0 and π sum to about zero, and the stage
                // falls back to spacing by index.
                float a = seen > 0 && (Mathf.Abs(sx) >= 1e-4f || Mathf.Abs(sy) >= 1e-4f)
                    ? Mathf.Atan2(sy, sx) : (float)n / items.Count * Mathf.PI * 2f;
                desired.Add(items[n], a);
            }
            // Each depth's rings start outside everything placed so far, so depths nest outward.
            layoutRadius = placeRings(items, radius, centre, angle, layoutRadius, s.gap, desired);
            foreach (var i in items) placed[i] = true;
        }

        // ==============================================================
        // Clusters: members ring their anchor, then the clusters ring the machines.
        // ==============================================================
        var clusterRadius = new float[clusters.Count];
        var clusterCentre = new Vector2[clusters.Count];
        var local = new Vector2[k];
        var localAngle = new float[k];
        for (int c = 0; c < clusters.Count; c++) {
            var cluster = clusters[c];
            // Members start outside the anchor's own footprint.
            float anchorRadius = near[cluster.anchor].magnitude + radius[cluster.anchor];

            var desired = new Dictionary<int, float>();
            for (int n = 0; n < cluster.members.Count; n++)
                desired.Add(cluster.members[n], (float)n / Mathf.Max(1, cluster.members.Count) * Mathf.PI * 2f);
            // Members are placed in coordinates local to the anchor's origin; the cluster ring
            // later moves them as one unit.
            float outer = cluster.members.Count > 0 ? placeRings(cluster.members, radius, local, localAngle, anchorRadius, cluster.gap, desired) : anchorRadius;
            cluster.radius = Mathf.Max(outer, anchorRadius);
            clusterRadius[c] = cluster.radius;
        }
        var desiredCluster = new Dictionary<int, float>();
        for (int c = 0; c < clusters.Count; c++)
            desiredCluster.Add(c, (float)c / clusters.Count * Mathf.PI * 2f);
        // Whole clusters, each a disc of its cluster radius, ring outside the machines; with no
        // clusters extentRadius equals layoutRadius.
        layout.extentRadius = placeRings(Enumerable.Range(0, clusters.Count).ToList(), clusterRadius,
                                         clusterCentre, localAngle, layoutRadius, s.gap, desiredCluster);
        for (int c = 0; c < clusters.Count; c++) {
            var cluster = clusters[c];
            cluster.centre = clusterCentre[c];
            // The cluster centre stands for the anchor's origin, so its footprint centre is offset
            // by near, matching anchorRadius.
            centre[cluster.anchor] = cluster.centre + near[cluster.anchor];
            foreach (var i in cluster.members) {
                centre[i] = cluster.centre + local[i];
                // Members of a facing cluster look back at the anchor.
                clusterFaces[i] = cluster.membersFaceAnchor;
                members[i] = local[i];
            }
        }

        // ==============================================================
        // Output: yaw, position and world bounds per prop
        // ==============================================================
        var q = new Quaternion[k];
        for (int i = 0; i < k; i++) {
            // Faces its anchor when clustered, the sandbox centre when asked to, otherwise none.
            var c = centre[i];
            float yaw;
            // Atan2(-x, -z) turns a prop toward the point it is offset from, with 0° facing +Z: a
            // member at local (0, 5) gets 180°. The centre test skips props within 0.1 m of it,
            // where no direction exists.
            if (clusterFaces[i]) yaw = Mathf.Atan2(-members[i].x, -members[i].y) * Mathf.Rad2Deg;
            else if (s.faceCenter && c.sqrMagnitude > 0.01f) yaw = Mathf.Atan2(-c.x, -c.y) * Mathf.Rad2Deg;
            else yaw = 0f;
            layout.yaw[i] = yaw;
            q[i] = Quaternion.Euler(0f, yaw, 0f);

            // The footprint centre, not the model origin, lands on the circle centre, and the
            // bottom of the bounds sits on the ground.
            var b = bounds[i];
            var rotated = q[i] * new Vector3(near[i].x, 0f, near[i].y);
            // Subtracting the rotated offset puts the footprint centre, not the origin, on the
            // circle centre.
            Vector3 pivot = new Vector3(c.x, 0f, c.y) - rotated;

            // A yMin of -0.5 on ground 0 gives a position y of 0.5.
            var pos = new Vector3(pivot.x, groundY - b.yMin, pivot.z);
            layout.position[i] = pos;

            // World AABB of the *local* bounds under rotation, for clearance tests.
            var bb = new Bounds(pos + q[i] * new Vector3(near[i].x, (b.yMin + b.yMax) * 0.5f, near[i].y), Vector3.zero);
            // The three low bits of cx pick min or max on x, y and z, covering all eight corners.
            for (int cx = 0; cx < 8; cx++) {
                var p = new Vector3((cx & 1) == 0 ? b.xMin : b.xMax,
                                    (cx & 2) == 0 ? b.yMin : b.yMax,
                                    (cx & 4) == 0 ? b.zMin : b.zMax);
                bb.Encapsulate(pos + q[i] * p);
            }
            layout.worldBounds[i] = bb;
        }

        // ==============================================================
        // Range verification: every cluster member must be able to reach its anchor
        // ==============================================================
        layout.verifyRanges(clusters, i => i < count ? plan.instances[i].label : layout.extras[i - count].label);
        layout.verifySpacing(s, i => i < count ? plan.instances[i].label : layout.extras[i - count].label, radius, centre);
        layout.routePipes(plan, protos, s, q, i => i < count ? (PropPrototypeId)(byte)plan.instances[i].machine.tag : layout.extras[i - count].id);
        return layout;
    }

    /// Warns when a member's position sits beyond its anchor's range.
    private void verifyRanges(List<Cluster> clusters, Func<int, string> labelOf) {
        foreach (var cluster in clusters) {
            // Distance is measured between prop origins in 3D, so height differences count.
            int outOfRange = cluster.members.Count(m => Vector3.Distance(position[m], position[cluster.anchor]) > cluster.range);
            if (outOfRange > 0)
                warnings.Add($"{outOfRange} of {cluster.members.Count} machines around {labelOf(cluster.anchor)} " +
                             $"are beyond its {cluster.range}m range");
        }
    }

    /// Squared gap between two axis-aligned boxes; zero when they touch or overlap.
    private static float boxSeparationSqr(Bounds a, Bounds b) {
        var d = a.center - b.center;
        // Per-axis gap clamped at zero: centres 5 m apart on x with extents 1 and 1.5 leave 2.5 m.
        float dx = Mathf.Max(0f, Mathf.Abs(d.x) - a.extents.x - b.extents.x);
        float dy = Mathf.Max(0f, Mathf.Abs(d.y) - a.extents.y - b.extents.y);
        float dz = Mathf.Max(0f, Mathf.Abs(d.z) - a.extents.z - b.extents.z);
        return dx * dx + dy * dy + dz * dz;
    }

    private sealed class BoxHash {
        readonly float cell;
        readonly Bounds[] boxes;
        readonly Dictionary<(int, int, int), List<int>> map = new Dictionary<(int, int, int), List<int>>();
        public BoxHash(float cell, Bounds[] boxes) {
            this.cell = cell; this.boxes = boxes;
            for (int i = 0; i < boxes.Length; i++)
                foreach (var c in cellsOf(boxes[i])) {
                    // A box is listed in every cell it touches, so contains only needs to look in
                    // the point's own cell.
                    if (!map.TryGetValue(c, out var l)) map[c] = l = new List<int>();
                    l.Add(i);
                }
        }
        IEnumerable<(int, int, int)> cellsOf(Bounds b) {
            for (int x = Mathf.FloorToInt(b.min.x / cell); x <= Mathf.FloorToInt(b.max.x / cell); x++)
                for (int y = Mathf.FloorToInt(b.min.y / cell); y <= Mathf.FloorToInt(b.max.y / cell); y++)
                    for (int z = Mathf.FloorToInt(b.min.z / cell); z <= Mathf.FloorToInt(b.max.z / cell); z++)
                        yield return (x, y, z);
        }
        public bool contains(Vector3 p) {
            var c = (Mathf.FloorToInt(p.x / cell), Mathf.FloorToInt(p.y / cell), Mathf.FloorToInt(p.z / cell));
            if (!map.TryGetValue(c, out var l)) return false;
            foreach (var i in l) if (boxes[i].Contains(p)) return true;
            return false;
        }
        public IEnumerable<int> overlapping(int self) {
            var seen = new HashSet<int>();
            foreach (var c in cellsOf(boxes[self])) {
                if (!map.TryGetValue(c, out var l)) continue;
                // seen stops a box shared across several cells from being tested or returned
                // twice.
                foreach (var i in l)
                    if (i != self && seen.Add(i) && boxes[self].Intersects(boxes[i])) yield return i;
            }
        }
    }

    /// Spatial hash of points, answering whether any lies within `distance` of a query point.
    private sealed class PointHash {
        readonly float cell;
        readonly Dictionary<(int, int, int), List<Vector3>> map = new Dictionary<(int, int, int), List<Vector3>>();
        public PointHash(float cell) { this.cell = cell; }

        (int, int, int) key(Vector3 p) =>
            (Mathf.FloorToInt(p.x / cell), Mathf.FloorToInt(p.y / cell), Mathf.FloorToInt(p.z / cell));

        public void add(Vector3 p) {
            if (!map.TryGetValue(key(p), out var l)) map[key(p)] = l = new List<Vector3>();
            l.Add(p);
        }
        public bool anyWithin(Vector3 p, float distance) {
            var (cx, cy, cz) = key(p);
            // Enough neighbouring cells to cover the distance: 3 m with 2 m cells scans 2 each
            // way, 5 by 5 by 5 cells.
            int span = Mathf.CeilToInt(distance / cell);
            float limit = distance * distance;
            for (int x = cx - span; x <= cx + span; x++)
                for (int y = cy - span; y <= cy + span; y++)
                    for (int z = cz - span; z <= cz + span; z++) {
                        if (!map.TryGetValue((x, y, z), out var l)) continue;
                        // Strict comparison: a point exactly at the distance does not count.
                        foreach (var v in l) if ((v - p).sqrMagnitude < limit) return true;
                    }
            return false;
        }
    }

    /// Warns about machine pairs that sit closer than the configured gap; nothing is moved.
    void verifySpacing(SandboxSettings s, Func<int, string> labelOf, float[] radius, Vector2[] circleCenter) {
        // Boxes are grown by the required gap so the coarse overlap test finds every candidate pair.
        float required = Mathf.Min(s.gap, s.sinkGap) - 0.02f;
        // Bounds.Expand adds its amount to the full size, so each box grows by half the gap on
        // every side and two boxes intersect only when closer than required. A negative value
        // expands by nothing.
        var expanded = worldBounds.Select(b => { b.Expand(Mathf.Max(0f, required)); return b; }).ToArray();
        var boxes = new BoxHash(4f, expanded);
        int pairs = 0;
        for (int i = 0; i < expanded.Length; i++)
            foreach (var j in boxes.overlapping(i)) if (j >= i) {
                // Slack below is center-to-center of the two circles minus both radii:
                // negative means the circles overlap.
                float slack = (circleCenter[i] - circleCenter[j]).magnitude - radius[i] - radius[j];
                // Unrotated pairs use the exact box gap; a rotated pair keeps its slack figure.
                float gap = yaw[i] == 0f && yaw[j] == 0f ? Mathf.Sqrt(boxSeparationSqr(worldBounds[i], worldBounds[j])) : slack;
                // Each pair is counted once, since overlapping never returns i itself and j < i is
                // skipped.
                if (gap >= required) continue;
                pairs++;
                // Only the first 12 pairs are listed; the total follows in one summary warning.
                if (pairs <= 12) warnings.Add($"spacing: {labelOf(i)} and {labelOf(j)} are {gap:F2}m apart (circle gap {slack:F2}m)");
            }
        if (pairs > 0) warnings.Add($"{pairs} machine pairs are closer than the {Mathf.Min(s.gap, s.sinkGap)}m gap");
    }

    void routePipes(SandboxGen.Plan plan, PropPrototypes protos, SandboxSettings s, Quaternion[] rotation,
                    Func<int, PropPrototypeId> protoOf) {
        pipePoints = new Vector3[plan.wires.Count][];
        pipeTypes = new PipeType[plan.wires.Count];

        // Port positions of every props instance, for the avoidance tests.
        var ports = new PointHash(2f);
        // Every connection point of every prop is recorded, including this wire's own two ends, so
        // intermediates close to either end get lifted or counted as unclearable.
        for (int i = 0; i < position.Length; i++) {
            var p = protos[protoOf(i)];
            for (int n = 0; n < p.nodes.Count; n++)
                for (int c = 0; c < p.nodes[n].connections.Count; c++)
                    ports.add(Port(i, n, c));
        }
        // Bodies are axis-aligned world boxes grown by the prop clearance.
        var machineBoxes = new BoxHash(4f, worldBounds.Select(b => { b.Expand(s.propClearance * 2f); return b; }).ToArray());

        // Holds the intermediates of every wire routed so far, so later wires avoid earlier ones
        // and wire order changes the result.
        var geometryHash = new PointHash(2f);
        // Seeded from the settings, so one seed gives the same routing; draws follow wire order.
        var rng = new System.Random(s.seed);
        int clamped = 0, unclearable = 0;
        for (int w = 0; w < plan.wires.Count; w++) {
            var wire = plan.wires[w];
            var start = Port(wire.fromInst, wire.fromNode, wire.fromPoint);
            var end = Port(wire.toInst, wire.toNode, wire.toPoint);

            var pt = protos[protoOf(wire.fromInst)].nodes[wire.fromNode].connections[wire.fromPoint].pipeType;
            pipeTypes[w] = pt;
            float radius = Constants.pipeTypeRadii[pt];

            // Intermediates keep a pipe width plus margin from each other.
            float spacing = 2f * radius + s.pipeMargin;
            // Never closer than the pipe radius plus 0.3 m, whatever portClearance is set to.
            float portClearance = Mathf.Max(s.portClearance, radius + 0.3f);

            // Next's upper bound is exclusive, hence the +1; Min and Max tolerate swapped
            // settings.
            int wanted = rng.Next(Mathf.Min(s.intermediateMin, s.intermediateMax), Mathf.Max(s.intermediateMin, s.intermediateMax) + 1);
            // Leaves a spacing at each end: a 10 m pipe with 2.5 m spacing fits 3.
            int fits = Mathf.Max(0, Mathf.FloorToInt((end - start).magnitude / spacing) - 1);
            int count = Mathf.Min(wanted, fits);
            if (count < wanted) clamped++;

            var pipePointList = new List<Vector3> { start };

            for (int k = 1; k <= count; k++) {
                var even = Vector3.Lerp(start, end, (float)k / (count + 1));
                var chosen = even;
                bool found = false;
                // Lifts are tried in 0.25 m steps up to maxLift, keeping the lowest clear point.
                for (float lift = 0f; lift <= s.maxLift; lift += 0.25f) {
                    var c = even + Vector3.up * lift;
                    // Each machineBoxes face sits propClearance out from the prop's box, because
                    // Expand adds its amount to the full size.
                    if (!machineBoxes.contains(c) && !ports.anyWithin(c, portClearance)
                        && !geometryHash.anyWithin(c, spacing)) { chosen = c; found = true; break; }
                }
                // With no clear point the even, unlifted point is kept and counted.
                if (!found) unclearable++;

                // Added even when not clear, so later intermediates still keep their distance from
                // it.
                geometryHash.add(chosen);
                pipePointList.Add(chosen);
            }

            pipePointList.Add(end);
            pipePoints[w] = pipePointList.ToArray();
        }

        if (clamped > 0) warnings.Add($"{clamped} pipes are too short for the requested intermediate count and got fewer");
        if (unclearable > 0) warnings.Add($"{unclearable} intermediates could not find a spot clear of machines/ports/other pipes within the lift limit");

        Vector3 Port(int inst, int node, int point) {
            var p = protos[protoOf(inst)];
            return position[inst] + rotation[inst] * (Vector3)p.nodes[node].connections[point].positionRelativeToProp;
        }
    }

    public sealed class ExtraProp {
        public PropPrototypeId id;
        public SectorId sector;
        public string label;
    }

    private sealed class Cluster {
        public int anchor;
        public float gap;
        public float range;
        public bool membersFaceAnchor;
        public float radius;
        public Vector2 centre;
        public List<int> members = new List<int>();
    }
}
