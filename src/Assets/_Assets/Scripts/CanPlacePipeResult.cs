/*
 * Decides whether a pipe segment may be placed between two ends, and why not. Each public Check
 * overload takes either end as a connection point or a raw position and funnels into CheckCore,
 * passing null for a missing point. CheckCore first applies the distance rules in CheckCommon,
 * then rejects too-sharp bends at intermediate joints. Finally it sphere-casts along the segment
 * and asks IsBlocking about each hit.
 */
using System;
using UnityEngine;

/// <summary>
/// Outcome of a placement check; errorMessage is only set when canPlace is false.
/// </summary>
public struct CanPlacePipeResult
{
    public bool canPlace;
    /// <summary>
    /// Set only for bend and obstruction failures, never for range or length failures.
    /// </summary>
    public bool allowAltPath;
    public string errorMessage;
}

public static class CanPlacePipe
{
    public static unsafe CanPlacePipeResult Check(ConnectionPoint* from, Vector3 to, Vector3 playerPos, float interactDistance, float maxLength)
    {
        World world = PiperMain.p.game.world;
        return CheckCore(from, from->getPosition(world), from->pipeType, null, to, playerPos, interactDistance, maxLength);
    }
    
    public static unsafe CanPlacePipeResult Check(ConnectionPoint* from, ConnectionPoint* to, Vector3 playerPos, float interactDistance, float maxLength)
    {
        World world = PiperMain.p.game.world;
        return CheckCore(from, from->getPosition(world), from->pipeType, to, to->getPosition(world), playerPos, interactDistance, maxLength);
    }

    /// <summary>
    /// For previews where the source is a raw world position with no connection
    /// point behind it (rack output, factory highlight).
    /// </summary>
    public static unsafe CanPlacePipeResult Check(Vector3 fromPos, PipeType pipeType, Vector3 to, Vector3 playerPos, float interactDistance, float maxLength)
    {
        return CheckCore(null, fromPos, pipeType, null, to, playerPos, interactDistance, maxLength);
    }

    public static unsafe CanPlacePipeResult Check(Vector3 fromPos, PipeType pipeType, ConnectionPoint* to, Vector3 playerPos, float interactDistance, float maxLength)
    {
        World world = PiperMain.p.game.world;
        return CheckCore(null, fromPos, pipeType, to, to->getPosition(world), playerPos, interactDistance, maxLength);
    }

    /// <summary>
    /// Largest allowed angle in degrees between the pipe arriving at an intermediate joint and the
    /// new segment leaving it.
    /// </summary>
    private const float angleLimit = 120.0f;
    
    /// <summary>
    /// Compares squared distances, so no square roots are needed, and the first failure wins. The
    /// target must be strictly closer to the player than interactDistance. The segment must be at
    /// least minLength long and strictly shorter than maxLength.
    /// </summary>
    private static CanPlacePipeResult CheckCommon(Vector3 from, Vector3 to, Vector3 playerPos, float interactDistance, float maxLength, float minLength)
    {
        if (Vector3.SqrMagnitude(playerPos - to) >= interactDistance * interactDistance)
            return new CanPlacePipeResult { canPlace = false, errorMessage = "Point out of range" };
        
        float sqr = Vector3.SqrMagnitude(from - to);
        if (sqr < minLength * minLength)
            return new CanPlacePipeResult { canPlace = false, errorMessage = "Pipe segment too short" };
        
        if (sqr >= maxLength * maxLength)
            return new CanPlacePipeResult { canPlace = false, errorMessage = "Pipe segment too long" };

        return new CanPlacePipeResult { canPlace = true };
    }
    
    private static unsafe CanPlacePipeResult CheckCore(
        ConnectionPoint* from, Vector3 fromPos, PipeType pipeType,
        ConnectionPoint* to, Vector3 toPos,
        Vector3 playerPos, float interactDistance, float maxLength)
    {
        World world = PiperMain.p.game.world;
        
        float radius = Constants.pipeTypeRadii[pipeType];
        // The minimum length is the pipe diameter plus 0.01: a radius of 0.1 gives 0.21.
        float length = radius * 2f + 0.01f;

        CanPlacePipeResult common = CheckCommon(fromPos, toPos, playerPos, interactDistance, maxLength, length);
        if (!common.canPlace) return common;

        // && binds tighter than ||, so each end's bend test runs only when that end has a
        // connection point.
        if (from != null && BendTooSharp(world, from, fromPos, toPos) || to != null && BendTooSharp(world, to, toPos, fromPos))
            return new CanPlacePipeResult { canPlace = false, allowAltPath = true, errorMessage = "Pipe path blocked" };

        float distance = Vector3.Distance(fromPos, toPos);
        Vector3 direction = Vector3.Normalize(toPos - fromPos);

        // The sphere is half the pipe radius, and trigger colliders are ignored; IsBlocking
        // filters out hits that belong to either end.
        RaycastHit[] hits = Physics.SphereCastAll(fromPos, radius * 0.5f, direction, distance, Constants.LAYER_NORMAL_COLLISION, QueryTriggerInteraction.Ignore);

        foreach (var hit in hits)
        {
            if (IsBlocking(hit, from, to))
                return new CanPlacePipeResult { canPlace = false, allowAltPath = true, errorMessage = "Pipe path blocked" };
        }

        return new CanPlacePipeResult { canPlace = true };
    }

    /// <summary>
    /// Only intermediate connections can bend. The point beyond the joint is reached through
    /// intermediateGetOtherSide and its connectedTo link; with nothing connected there, there is no
    /// bend. The angle lies between the incoming direction, from that point to the joint, and the
    /// outgoing one: 0 is straight on, 180 is a full reversal, and anything over 120 fails.
    /// </summary>
    private static unsafe bool BendTooSharp(World world, ConnectionPoint* joint, Vector3 jointPos, Vector3 otherEndPos)
    {
        if (joint->connectionType != ConnectionPointType.IntermediateConnection) return false;
        ConnectionPoint* otherSide = NodeLogic.intermediateGetOtherSide(world, joint)->connectedTo.tryGetPointer();
        if (otherSide == null) return false;
        Vector3 toPrevious = jointPos - otherSide->getPosition(world);
        Vector3 toOther = otherEndPos - jointPos;
        return Vector3.Angle(toPrevious, toOther) > angleLimit;
    }

    /// <summary>
    /// A hit is ignored if it is a pipe touching either end, or an intermediate sphere, rack
    /// connector or connection collider whose node owns either end's point. Every other hit blocks.
    /// </summary>
    private static unsafe bool IsBlocking(RaycastHit hit, ConnectionPoint* from, ConnectionPoint* to)
    {
        PipeBody pipeBody = hit.transform.GetComponentInParent<PipeBody>();
        if (pipeBody != null)
        {
            if (PipeBodyTouches(pipeBody, from) || PipeBodyTouches(pipeBody, to))
                return false;
        }

        IntermediatePipeSphereBehaviour midPipe = hit.transform.GetComponentInParent<IntermediatePipeSphereBehaviour>();
        if (midPipe != null)
        {
            Node* midPipeNode = midPipe.getNode();
            if (OwnsNode(from, midPipeNode) || OwnsNode(to, midPipeNode)) return false;
        }

        RackConnectorCollider rack = hit.transform.GetComponentInParent<RackConnectorCollider>();
        if (rack != null)
        {
            Node* rackNode = rack.getNode();
            if (OwnsNode(from, rackNode) || OwnsNode(to, rackNode)) return false;
        }

        ConnectionInteractionCollider interact = hit.transform.GetComponentInParent<ConnectionInteractionCollider>();
        if (interact != null)
        {
            Node* owner = interact.GetConnectionPoint().owner.getNode();
            if (OwnsNode(from, owner) || OwnsNode(to, owner)) return false;
        }

        return true;
    }

    /// <summary>
    /// A pipe touches a point when it is attached to that point directly, when the point is an
    /// intermediate connection and either pipe end shares its owner, or when both pipe ends share
    /// the point's owner.
    /// </summary>
    private static unsafe bool PipeBodyTouches(PipeBody pipeBody, ConnectionPoint* point)
    {
        if (point == null) return false;
        
        if (pipeBody.connection.a.p == point || pipeBody.connection.b.p == point) return true;
        if (point->connectionType == ConnectionPointType.IntermediateConnection)
        {
            if (pipeBody.connection.a.p->owner == point->owner || pipeBody.connection.b.p->owner == point->owner) return true;
        }
        if (pipeBody.connection.a.p->owner == point->owner && pipeBody.connection.b.p->owner == point->owner) return true;
        
        return false;
    }

    /// <summary>
    /// A null point owns nothing, so raw-position ends never match.
    /// </summary>
    private static unsafe bool OwnsNode(ConnectionPoint* point, Node* node)
    {
        return point != null && point->owner == node->getHandleToSelf();
    }
}
