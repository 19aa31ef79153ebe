/*
 * Keeps pooled PropBehaviour objects matching the world props near the player. Live objects are
 * keyed by prototype id, position and rotation rather than by handle. The tryGet overloads resolve
 * prop, node and connection point handles to their view objects through this map and the index of
 * each in its owner. sync first returns to their pools any objects whose prop is gone, has changed
 * or is more than 150 units away. It then spawns objects for allocated props within 140 units that
 * have none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PropSyncer
{
    /// <summary>
    /// Two props with the same id, position and rotation share a key, so the second is treated as
    /// already live.
    /// </summary>
    public struct LiveKey : IEquatable<LiveKey>
    {
        public PropPrototypeId id;
        public Vec3f position;
        public Vec3f eulerRotation;

        public bool Equals(LiveKey other) =>
            id == other.id && position.Equals(other.position) && eulerRotation.Equals(other.eulerRotation);

        public override int GetHashCode() => HashCode.Combine(id, position, eulerRotation);
    }

    private readonly World world;
    Dictionary<PropPrototypeId, GameObjectPool<PropBehaviour>> objectPools = new Dictionary<PropPrototypeId, GameObjectPool<PropBehaviour>>();
    /// <summary>
    /// Every entry's value comes from the pool of its PropPrototypeId; sync relies on this when it
    /// releases the entry.
    /// </summary>
    public Dictionary<LiveKey, PropBehaviour> liveObjects = new Dictionary<LiveKey, PropBehaviour>();


    public PropSyncer(World world)
    {
        this.world = world;
    }

    public unsafe PropBehaviour tryGet(PropHandle propHandle)
    {
        Prop* prop = world.tryGet(propHandle);
        if (prop == null) return null;
        liveObjects.TryGetValue(getLiveKey(prop), out var behaviour);
        return behaviour;
    }

    public unsafe NodeBody tryGet(NodeHandle nodeHandle)
    {
        Node* node = world.tryGet(nodeHandle);
        if (node == null) return null;

        PropBehaviour propBehaviour = tryGet(node->owner);
        if (propBehaviour == null) return null;

        // Node bodies are reached through the owning prop's behaviour, indexed by the node's
        // indexInOwner; the result is null if that prop has no live object.
        return propBehaviour.myNodeBodies[node->indexInOwner];
    }

    public unsafe ConnectionPointBody tryGet(ConnectionPointHandle connectionPointHandle)
    {
        ConnectionPoint* connectionPoint = world.tryGet(connectionPointHandle);
        if (connectionPoint == null) return null;

        NodeBody nodeBody = tryGet(connectionPoint->owner);
        if (nodeBody == null) return null;

        return nodeBody.myConnectionPointBodies[connectionPoint->indexInOwner];
    }

    private unsafe LiveKey getLiveKey(Prop* prop) => new LiveKey
    {
        id = prop->prototypeId,
        position = prop->position,
        eulerRotation = prop->eulerRotation,
    };

    private unsafe bool isStillAlive(LiveKey key, PropBehaviour liveObject)
    {
        Prop* prop = world.tryGet(liveObject.propHandle);
        // The threshold 22500 is 150 squared, while spawning uses 19600, which is 140 squared; the
        // gap keeps a prop near the edge from being spawned and released on alternate syncs.
        if (prop == null
            || prop->prototypeId != liveObject.PropPrototypeId
            || prop->position != liveObject.transform.position
            || !getLiveKey(prop).Equals(key)
            || ((Vector3)prop->position - PiperMain.p.game.playerObject.realPosition).sqrMagnitude > 22500f)
        {
            return false;
        }
        return true;
    }

    public unsafe void sync(bool isInitialSync)
    {
        List<LiveKey>? keysToRemove = null;
        // There's probably a better way of doing this than iterating
        foreach (var pair in liveObjects)
        {
            if (!isStillAlive(pair.Key, pair.Value))
            {
                PropBehaviour b = pair.Value;
                b.PrepareForPool();
                objectPools[b.PropPrototypeId].destroy(b);
                (keysToRemove ??= new List<LiveKey>()).Add(pair.Key);
            }
        }

        // Keys are removed after the loop because changing a Dictionary while enumerating it
        // throws.
        if (keysToRemove != null)
        {
            foreach (var key in keysToRemove) liveObjects.Remove(key);
        }

        // Every slab slot is scanned, and unallocated slots are skipped.
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop* prop = world.props.slabs.get(i);

            if (!prop->slabHeader.allocated) continue;

            var distance = ((Vector3)prop->position - PiperMain.p.game.playerObject.realPosition).sqrMagnitude;
            if (distance > 19600f) continue;

            LiveKey key = getLiveKey(prop);
            PropBehaviour existing = null;
            if (liveObjects.TryGetValue(key, out existing))
            {
                continue;
            }

            GameObjectPool<PropBehaviour> pool;
            // A pool is created on first use for each prototype id.
            objectPools.TryGetValue(prop->prototypeId, out pool);
            if (pool == null)
            {
                pool = new GameObjectPool<PropBehaviour>();
                objectPools.Add(prop->prototypeId, pool);
            }

            PropBehaviour prototype = PropPrototypes.instance[prop->prototypeId].prefab;
            existing = pool.instantiate(prototype);
            liveObjects[key] = existing;

            existing.transform.SetParent(PiperMain.p.game.liveListObject.transform);

            // 2500 is 50 squared: after the initial sync, props spawned within 50 units get true
            // passed as isNewlyPlacedByPlayer, while the initial sync always passes false.
            bool instantVisualisation = !isInitialSync && distance < 2500f;
            // Teleport and set parts to resting pose.
            existing.transform.position = prop->position;
            existing.transform.eulerAngles = prop->eulerRotation;
            // The handle is assigned before resetVisualisation because the behaviours read
            // propHandle.p inside it.
            existing.propHandle = prop->getHandleToSelf();
            existing.resetVisualisation(instantVisualisation);
        }
    }
}
