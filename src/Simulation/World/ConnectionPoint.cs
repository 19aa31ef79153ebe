/*
 * Stores one pipe endpoint and works out where it sits in the world. Its position and forward
 * direction are kept relative to the owning prop, reached through the owning node. They are turned
 * into world space by that prop's transform. Connector racks and the far port of a pass-through
 * take their values from the prop's data instead.
 */
using UnityEngine;

// One end a pipe can attach to, owned by a Node. NodeLogic.updateIfNeeded fills satisfied, currentItemType, consuming
// and distanceFromProducer (-1 when no producer reaches it). Lives in world.connectionPoints.
public unsafe struct ConnectionPoint {
    public SlabHeader slabHeader;
    public NodeHandle owner;
    public int indexInOwner;
    public ConnectionPointHandle connectedTo;
    public ConnectionPointType connectionType;
    public PipeType pipeType;
    public FluidPrototypeId staticItemType;
    public FluidPrototypeId currentItemType;
    public bool satisfied;
    public bool consuming;
    public int distanceFromProducer;
    public Vec3f positionRelativeToProp;
    public Vec3f directionRelativeToProp;

    /// <summary>
    /// Rebuilds the handle from the slab index and generation in the header, so it equals the
    /// handle the allocator returned.
    /// </summary>
    public ConnectionPointHandle getHandleToSelf() => new ConnectionPointHandle { real = new RealHandle { v = slabHeader.index, _playerIndexAndGeneration = slabHeader._playerIndexAndGeneration } };

    public void setStaticItemType(World world, FluidPrototypeId type) {
        staticItemType = type;
    }

    /// <summary>
    /// The owner node is fetched with get, so it must still exist. With no prop, the stored offset
    /// is returned as it is.
    /// </summary>
    public Vector3 getPosition(World world) {
        Node* node = world.get(owner);
        Prop* prop = world.tryGet(node->owner);
        if (prop == null) return (Vector3)positionRelativeToProp;
        if (ConnectorRacks.isRack(prop->prototypeId)) return ConnectorRacks.connectorPosition(prop, node->indexInOwner);
        if (prop->prototypeId == PropPrototypeId.PipePassThrough && node->indexInOwner == 1) return (Vector3)prop->data.passthrough.farPos;
        // For example, offset (1,0,0) on a prop at (5,0,0) turned 90° about y gives (5,0,-1).
        return (Vector3)prop->position + Quaternion.Euler((Vector3)prop->eulerRotation) * (Vector3)positionRelativeToProp;
    }

    /// <summary>
    /// Racks are not special-cased here, so their direction rotates like any prop's.
    /// </summary>
    public Vector3 getForwardsDirection(World world) {
        Node* node = world.get(owner);
        Prop* prop = world.tryGet(node->owner);
        if (prop == null) return (Vector3)directionRelativeToProp;
        if (prop->prototypeId == PropPrototypeId.PipePassThrough && node->indexInOwner == 1) return (Vector3)prop->data.passthrough.farForward;
        return Quaternion.Euler((Vector3)prop->eulerRotation) * (Vector3)directionRelativeToProp;
    }

    /// <summary>
    /// Null when there is no syncer or prop syncer, or when it has no body for this handle.
    /// </summary>
    public ConnectionPointBody body() => PiperMain.p.game.syncer?.propSyncer?.tryGet(getHandleToSelf());
}
