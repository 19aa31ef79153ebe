using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Pipe-cutting operation: removes the part of a pipe around the hit point, caps the
/// remaining pieces and settles the obtainium cost.
/// </summary>
public static class PipeSlice
{
    // Upper bound on a chain walk so a malformed chain can't hang; bailing out fails safe.
    private const int MaxRunSegments = 4096;

    /// <summary>
    /// Pure computation of the resulting geometry plus the obtainium delta the cut would
    /// produce on the pipe between <paramref name="a"/> and <paramref name="b"/>.
    /// </summary>
    public static unsafe PipeSliceResult Evaluate(World world, ConnectionPoint* a, ConnectionPoint* b, Vector3 hitPoint)
    {
        // The removed window is one diameter wide, centred on the hit. A kept piece shorter than
        // minGap is dropped instead. For example, radius 0.25 gives minGap 0.51.
        var radius = Constants.pipeTypeRadii[a->pipeType];
        var minGap = radius * 2f + 0.01f;

        var aPos = a->getPosition(world);
        var bPos = b->getPosition(world);
        var dir = bPos - aPos;
        var len = dir.magnitude;
        // A zero-length pipe would divide by zero here, so it falls back to forward.
        var unit = len > 0.0001f ? dir / len : Vector3.forward;
        // The hit is projected onto the pipe axis and clamped to [0, len]. A hit past either end
        // therefore cuts at that end.
        var along = Mathf.Clamp(Vector3.Dot(hitPoint - aPos, unit), 0f, len);

        // Example: len 10, radius 0.25, along 4. Then fromLen = 3.75 and toLen = 5.75; both are at
        // least 0.51, so the kind is Slice.
        var fromLen = along - radius;
        var toLen = len - along - radius;
        var fromSmall = fromLen < minGap;
        var toSmall = toLen < minGap;

        var result = new PipeSliceResult
        {
            s1 = (Vec3f)(aPos + (unit * fromLen)),
            s2 = (Vec3f)(aPos + (unit * (along + radius))),
            kind = fromSmall
                ? toSmall ? PipeSliceKind.RemoveAll : PipeSliceKind.TrimA
                : toSmall ? PipeSliceKind.TrimB : PipeSliceKind.Slice,
        };

        // obtainiumDelta = cost of the original pipe minus the cost of the pieces left behind.
        // Cost is the rounded-up length between the owning props.
        var aOwnerPos = OwnerPosition(world, a);
        var bOwnerPos = OwnerPosition(world, b);
        // Costs use the owning props' positions, not the connection points, so the original and
        // the remaining pieces are measured on the same basis.
        var originalCost = Cost(aOwnerPos, bOwnerPos);

        switch (result.kind)
        {
            case PipeSliceKind.Slice:
                result.removedFrom = (Vector3)result.s1;
                result.removedTo = (Vector3)result.s2;
                // Each piece rounds up separately, so this delta can be negative. For example,
                // owners 10.2 apart cost 11, but pieces of 3.9 and 5.8 cost 4 + 6 = 10.
                result.obtainiumDelta = originalCost - Cost(aOwnerPos, result.s1) - Cost(result.s2, bOwnerPos);
                break;
            case PipeSliceKind.TrimA:
                result.removedFrom = aPos;
                result.removedTo = (Vector3)result.s2;
                result.obtainiumDelta = originalCost - Cost(result.s2, bOwnerPos);
                break;
            case PipeSliceKind.TrimB:
                result.removedFrom = (Vector3)result.s1;
                result.removedTo = bPos;
                result.obtainiumDelta = originalCost - Cost(aOwnerPos, result.s1);
                break;
            default:
                result.removedFrom = aPos;
                result.removedTo = bPos;
                result.obtainiumDelta = originalCost;
                break;
        }

        return result;
    }

    /// <summary>
    /// Applies the cut to the pipe starting at <paramref name="a"/>: evaluates it, checks the
    /// obtainium cost, reconnects the kept pieces and adjusts the inventory.
    /// </summary>
    public static unsafe void ApplySlice(World world, AllocatorContext allocator, ConnectionPoint* a, Vector3 hitPoint)
    {
        // An unconnected point has no pipe to cut.
        var b = world.tryGet(a->connectedTo);
        if (b == null)
        {
            return;
        }

        var result = Evaluate(world, a, b, hitPoint);

        // Too short to leave anything behind - remove the whole pipe.
        if (result.kind == PipeSliceKind.RemoveAll)
        {
            // Returns before the obtainium check and makes no inventory adjustment here.
            PropLogic.disconnect(world, a, new PropHandle());
            world.data.unpackerDirty = true;
            return;
        }

        // Not enough obtainium to pay for the pieces left behind.
        if (world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium) + result.obtainiumDelta < 0)
        {
            return;
        }

        // Captured before the disconnect so that reconnection and garbage collection refer to the
        // original endpoints.
        var aHandle = a->getHandleToSelf();
        var bHandle = b->getHandleToSelf();

        var aOwner = world.get(a->owner)->owner;
        var bOwner = world.get(b->owner)->owner;
        var pipeType = a->pipeType;

        NodeLogic.disconnect(world, aHandle);

        // Cap each kept piece with a new sphere at the cut.
        if (result.kind == PipeSliceKind.Slice || result.kind == PipeSliceKind.TrimB)
        {
            // The sphere at s1 caps the piece still attached to a. The sphere at s2 (below) caps
            // the piece attached to b.
            NodeLogic.connect(world, aHandle, SpawnSphere(world, allocator, result.s1, pipeType));
        }

        if (result.kind == PipeSliceKind.Slice || result.kind == PipeSliceKind.TrimA)
        {
            NodeLogic.connect(world, bHandle, SpawnSphere(world, allocator, result.s2, pipeType));
        }

        // Garbage-collect the (now networkless) intermediate prop the retraction orphaned
        if (result.kind == PipeSliceKind.TrimA)
        {
            PropLogic.garbageCollectUnusedIntermediatePipeNode(world, aOwner);
        }

        if (result.kind == PipeSliceKind.TrimB)
        {
            PropLogic.garbageCollectUnusedIntermediatePipeNode(world, bOwner);
        }

        // Inventory changes only after the geometry is rebuilt. A positive delta is a refund.
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, result.obtainiumDelta);
        world.data.unpackerDirty = true;
    }

    /// <summary>
    /// Removes every pipe of the run that the pipe at <paramref name="point"/> belongs to: outward through
    /// intermediate spheres on both sides, up to the first other points. Each pipe is refunded as by a disconnect,
    /// and the emptied spheres go. A closed loop of spheres is removed whole.
    /// </summary>
    public static unsafe void DeleteRun(World world, ConnectionPoint* point)
    {
        var other = world.tryGet(point->connectedTo);
        if (other == null)
        {
            return;
        }

        // Holds the starting pipe. WalkRun appends the outgoing connection point of each sphere it
        // crosses.
        var segments = new List<ConnectionPointHandle> { point->getHandleToSelf() };
        // A false return means the walk came back to this pipe, so the run is a closed loop. Every
        // segment is already collected, and the second walk is skipped.
        if (WalkRun(world, point, point, other, segments))
        {
            WalkRun(world, other, point, other, segments);
        }

        foreach (var handle in segments)
        {
            // Handles are re-resolved at removal time, and any that no longer resolve are skipped.
            var cp = world.tryGet(handle);
            if (cp != null)
            {
                PropLogic.disconnect(world, cp);
            }
        }

        world.data.unpackerDirty = true;
    }

    /// <summary>
    /// Walks outward from <paramref name="cur"/> along intermediates until reaching a
    /// non-intermediate point. Records each segment's other-side connection point into
    /// <paramref name="segments"/>. Returns false if the walk passes through either stop point.
    /// </summary>
    private static unsafe bool WalkRun(World world, ConnectionPoint* cur, ConnectionPoint* stopA, ConnectionPoint* stopB, List<ConnectionPointHandle> segments)
    {
        for (int guard = 0; guard < MaxRunSegments; guard++)
        {
            // A non-intermediate point ends the run on this side.
            if (cur->connectionType != ConnectionPointType.IntermediateConnection)
            {
                return true;
            }

            // Crosses the sphere to its other connection point, then follows the pipe leaving it.
            var userSide = NodeLogic.intermediateGetOtherSide(world, cur);
            var next = world.tryGet(userSide->connectedTo);
            if (next == null)
            {
                return true;
            }

            if (next == stopA || next == stopB)
            {
                return false;
            }

            // Records the pipe leaving the sphere, not the point the walk arrived on.
            segments.Add(userSide->getHandleToSelf());
            cur = next;
        }

        return true;
    }

    /// <summary>Spawns an intermediate pipe sphere at the given position and returns the handle of its first connection point.</summary>
    private static unsafe ConnectionPointHandle SpawnSphere(World world, AllocatorContext allocator, Vec3f position, PipeType pipeType)
    {
        var propHandle = world.props.allocate(allocator);
        var prop = world.get(propHandle);
        prop->prototypeId = PropPrototypeId.IntermediatePipeSphere;
        prop->position = position;
        PropLogic.setupProp(world, prop, allocator);

        // The sphere's single node has two connection points. Both take the cut pipe's type; point
        // 0 is returned so the kept piece attaches to it.
        var nodeHandle = prop->getNode(0);
        var node = world.get(nodeHandle);
        var connA = world.get(node->getConnectionPoint(0));
        var connB = world.get(node->getConnectionPoint(1));
        connA->pipeType = pipeType;
        connB->pipeType = pipeType;

        return connA->getHandleToSelf();
    }

    private static unsafe Vec3f OwnerPosition(World world, ConnectionPoint* point)
    {
        // Connection point to node, then node to its owning prop.
        return world.get(world.get(point->owner)->owner)->position;
    }

    private static int Cost(Vec3f from, Vec3f to)
    {
        // Rounds partial lengths up: 10.0 costs 10, 10.01 costs 11.
        return (int)Math.Ceiling((from - to).magnitude);
    }
}
