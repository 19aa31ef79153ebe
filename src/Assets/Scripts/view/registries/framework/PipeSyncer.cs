using System.Collections.Generic;
using UnityEngine;

// The pipes' half of SystemSync (PropSyncer is the props'): mirrors the world's connections near the player into the
// scene. Each pipe (two connected points) gets a PipeBody, which carries its collider, tooltip and placing sound; each
// run of pipes through intermediate joints gets a PipeSplineBehaviour that draws it as one tube, sweeping in the points
// that are new. Both come from pools and go back to them when their pipes go, change or leave the range.
public class PipeSyncer
{
    private class LivePipe
    {
        public PipeBody body;
        public Vector3 aPos;
        public Vector3 bPos;
    }

    private class LiveLine
    {
        public PipeSplineBehaviour behaviour;
        public PipeLine line;
        public List<Vector3> positions;
    }

    private readonly World world;
    private readonly PipeBody pipePrefab;
    private readonly PipeSplineBehaviour linePrefab;
    private readonly GameObjectPool<PipeBody> pipePool = new GameObjectPool<PipeBody>();
    private readonly GameObjectPool<PipeSplineBehaviour> linePool = new GameObjectPool<PipeSplineBehaviour>();
    private readonly Dictionary<ConnectionPair, LivePipe> livePipes = new Dictionary<ConnectionPair, LivePipe>();
    // keyed by the line's first point
    private Dictionary<ConnectionPointHandle, LiveLine> liveLines = new Dictionary<ConnectionPointHandle, LiveLine>();
    private readonly HashSet<ConnectionPointHandle> visited = new HashSet<ConnectionPointHandle>();

    private const float fadeOutSqr = SystemSync.FADEOUT_DISTANCE * SystemSync.FADEOUT_DISTANCE;
    private const float fadeInSqr = SystemSync.FADEIN_DISTANCE * SystemSync.FADEIN_DISTANCE;
    private const float newPlacementSqr = SystemSync.COUNT_AS_NEW_PLACEMENT_DISTANCE * SystemSync.COUNT_AS_NEW_PLACEMENT_DISTANCE;

    public PipeSyncer(World world)
    {
        this.world = world;
        pipePrefab = Resources.Load<PipeBody>("PipeBody");
        linePrefab = Resources.Load<PipeSplineBehaviour>("PipeSpline");
        SUtil.ReleaseAssert(pipePrefab != null && linePrefab != null);
    }

    public PipeBody tryGet(ConnectionPair key)
    {
        return livePipes.TryGetValue(key, out var live) ? live.body : null;
    }

    public void sync(bool isInitialSync)
    {
        Vector3 player = PiperMain.p.game.playerObject.realPosition;
        syncPipes(isInitialSync, player);
        syncLines(isInitialSync, player);
    }

    private unsafe void syncPipes(bool isInitialSync, Vector3 player)
    {
        List<ConnectionPair> keysToRemove = null;
        foreach (var pair in livePipes)
        {
            ConnectionPoint* a = world.tryGet(pair.Key.a);
            ConnectionPoint* b = world.tryGet(pair.Key.b);
            LivePipe live = pair.Value;
            bool connected = a != null && b != null && a->connectedTo == pair.Key.b;
            Vector3 aPos = connected ? a->getPosition(world) : default;
            Vector3 bPos = connected ? b->getPosition(world) : default;
            if (!connected || sqrDistanceToSegment(player, aPos, bPos) > fadeOutSqr)
            {
                pipePool.destroy(live.body);
                (keysToRemove ??= new List<ConnectionPair>()).Add(pair.Key);
                continue;
            }

            // an end's prop moved: lay the pipe again
            if (aPos != live.aPos || bPos != live.bPos)
            {
                live.body.setup(live.body.connection, false);
                live.aPos = aPos;
                live.bPos = bPos;
            }
        }

        if (keysToRemove != null)
        {
            foreach (var key in keysToRemove) livePipes.Remove(key);
        }

        var points = world.connectionPoints.slabs;
        for (int i = 0; i < points.size; i++)
        {
            ConnectionPoint* a = points.get(i);
            if (!a->slabHeader.allocated) continue;
            ConnectionPoint* b = pipeEnd(a);
            // each pipe once, from its end in the lower slot
            if (b == null || b->slabHeader.index < a->slabHeader.index) continue;

            var key = new ConnectionPair(world, a->getHandleToSelf(), b->getHandleToSelf());
            if (livePipes.ContainsKey(key)) continue;

            // the pair may name the ends the other way round
            Vector3 aPos = world.get(key.a)->getPosition(world);
            Vector3 bPos = world.get(key.b)->getPosition(world);
            float distance = sqrDistanceToSegment(player, aPos, bPos);
            if (distance > fadeInSqr) continue;

            PipeBody body = pipePool.instantiate(pipePrefab, PiperMain.p.game.liveListObject.transform);
            // the pipe mesh is one metre across
            float diameter = Constants.pipeTypeRadii[a->pipeType] * 2f;
            body.pipeMesh.localScale = new Vector3(diameter, diameter, 1f);
            body.setup(key, !isInitialSync && distance < newPlacementSqr);
            livePipes[key] = new LivePipe { body = body, aPos = aPos, bPos = bPos };
        }
    }

    private unsafe void syncLines(bool isInitialSync, Vector3 player)
    {
        var previousLines = liveLines;
        liveLines = new Dictionary<ConnectionPointHandle, LiveLine>();
        HashSet<ConnectionPointHandle> shownBefore = null;
        visited.Clear();

        var points = world.connectionPoints.slabs;
        for (int i = 0; i < points.size; i++)
        {
            ConnectionPoint* p = points.get(i);
            if (!p->slabHeader.allocated || pipeEnd(p) == null || visited.Contains(p->getHandleToSelf())) continue;

            PipeLine line = walkLine(p);
            var positions = new List<Vector3>(line.points.Count);
            float distance = float.PositiveInfinity;
            foreach (var point in line.points)
            {
                Vector3 position = world.get(point)->getPosition(world);
                if (positions.Count > 0)
                {
                    distance = Mathf.Min(distance, sqrDistanceToSegment(player, positions[positions.Count - 1], position));
                }
                positions.Add(position);
            }

            ConnectionPointHandle first = line.points[0];
            if (previousLines.TryGetValue(first, out var previous) && isSame(previous, line, positions) && distance <= fadeOutSqr)
            {
                liveLines[first] = previous;
                continue;
            }
            if (distance > fadeInSqr) continue;

            // sweep in the points that weren't shown before, when they are near (a run that comes into range isn't new)
            PipeSplineBehaviour.NewPointRange? newPointRange = null;
            if (!isInitialSync)
            {
                if (shownBefore == null)
                {
                    shownBefore = new HashSet<ConnectionPointHandle>();
                    foreach (var old in previousLines.Values) shownBefore.UnionWith(old.line.points);
                }
                int firstNew = -1, lastNew = -1;
                float nearestNew = float.PositiveInfinity;
                for (int k = 0; k < line.points.Count; k++)
                {
                    if (shownBefore.Contains(line.points[k])) continue;
                    if (firstNew < 0) firstNew = k;
                    lastNew = k;
                    nearestNew = Mathf.Min(nearestNew, (positions[k] - player).sqrMagnitude);
                }
                if (firstNew >= 0 && nearestNew < newPlacementSqr)
                {
                    newPointRange = new PipeSplineBehaviour.NewPointRange(firstNew, lastNew);
                }
            }

            // the tube is built in world space
            PipeSplineBehaviour behaviour = linePool.instantiate(linePrefab, PiperMain.p.game.liveListObject.transform);
            behaviour.transform.position = Vector3.zero;
            behaviour.transform.rotation = Quaternion.identity;
            behaviour.radius = Constants.pipeTypeRadii[world.get(first)->pipeType];
            behaviour.setup(line, newPointRange);
            liveLines[first] = new LiveLine { behaviour = behaviour, line = line, positions = positions };
        }

        foreach (var pair in previousLines)
        {
            if (!liveLines.TryGetValue(pair.Key, out var kept) || kept != pair.Value)
            {
                linePool.destroy(pair.Value.behaviour);
            }
        }
    }

    // The run that the pipe at p belongs to: back from p through the joints to the run's first point (or round to p
    // again: a closed loop), then forward to its end. Marks the run's points visited.
    private unsafe PipeLine walkLine(ConnectionPoint* p)
    {
        var line = new PipeLine();
        ConnectionPoint* start = p;
        while (true)
        {
            ConnectionPoint* behind = jointPartner(start);
            if (behind == null) break;
            start = pipeEnd(behind);
            if (start == p)
            {
                line.isClosedLoop = true;
                break;
            }
        }

        ConnectionPoint* cur = start;
        while (true)
        {
            add(line, cur);
            ConnectionPoint* next = pipeEnd(cur);
            ConnectionPoint* onwards = jointPartner(next);
            if (line.isClosedLoop && onwards == start)
            {
                visited.Add(next->getHandleToSelf());
                break;
            }
            add(line, next);
            if (onwards == null) break;
            cur = onwards;
        }
        return line;
    }

    private unsafe void add(PipeLine line, ConnectionPoint* point)
    {
        var handle = point->getHandleToSelf();
        line.points.Add(handle);
        visited.Add(handle);
    }

    // The far end of the pipe at point, or null: not connected, or a pass-through's hidden link.
    private unsafe ConnectionPoint* pipeEnd(ConnectionPoint* point)
    {
        ConnectionPoint* other = world.tryGet(point->connectedTo);
        if (other == null
            || point->connectionType == ConnectionPointType.HiddenIntermediateInner
            || other->connectionType == ConnectionPointType.HiddenIntermediateInner)
        {
            return null;
        }
        return other;
    }

    // The other point of an intermediate joint, where a pipe leads on from it; else null.
    private unsafe ConnectionPoint* jointPartner(ConnectionPoint* point)
    {
        if (point->connectionType != ConnectionPointType.IntermediateConnection) return null;
        ConnectionPoint* other = NodeLogic.intermediateGetOtherSide(world, point);
        return other != point && pipeEnd(other) != null ? other : null;
    }

    private static bool isSame(LiveLine live, PipeLine line, List<Vector3> positions)
    {
        if (live.line.isClosedLoop != line.isClosedLoop || live.line.points.Count != line.points.Count) return false;
        for (int i = 0; i < line.points.Count; i++)
        {
            if (live.line.points[i] != line.points[i] || live.positions[i] != positions[i]) return false;
        }
        return true;
    }

    private static float sqrDistanceToSegment(Vector3 point, Vector3 a, Vector3 b)
    {
        Vector3 ab = b - a;
        float lengthSqr = ab.sqrMagnitude;
        float t = lengthSqr > 0f ? Mathf.Clamp01(Vector3.Dot(point - a, ab) / lengthSqr) : 0f;
        return (a + ab * t - point).sqrMagnitude;
    }
}
