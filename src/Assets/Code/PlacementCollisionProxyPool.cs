using System.Collections.Generic;
using UnityEngine;

/// Per-prop-prototype collision proxy MeshColliders, built lazily on first request and parented to the game's free-list object so they live for the whole session. The proxies are convex triggers so Physics.ComputePenetration can test them.
public static class PlacementCollisionProxyPool
{
    /// <summary>
    /// Also caches null for prototypes without a mesh, so they are not looked up again.
    /// </summary>
    private static readonly Dictionary<PropPrototypeId, MeshCollider> proxies = new Dictionary<PropPrototypeId, MeshCollider>();

    // Returns the proxy for id, or null when the prototype has no wireframe mesh - callers fall back to the conservative shape-agnostic behaviour in that case.
    public static MeshCollider tryGetProxy(PropPrototypeId id)
    {
        MeshCollider cached;
        if (proxies.TryGetValue(id, out cached)) return cached;

        Mesh mesh = PropPrototypes.instance[id].wireframeTriangleMesh;
        if (mesh == null)
        {
            // Cached so that later requests return at the TryGetValue check.
            proxies[id] = null;
            return null;
        }

        GameObject holder = new GameObject(string.Format("PlacementCollisionProxy_{0}", id));
        // The Hologram layer is outside the Terrain/Furniture mask, so proxies never show up in
        // the placement overlap query.
        holder.layer = LayerMask.NameToLayer("Hologram");
        holder.transform.SetParent(PiperMain.p.game.freeListObject.transform);

        MeshCollider mc = holder.AddComponent<MeshCollider>();
        mc.sharedMesh = mesh;
        // Convex is set before isTrigger because a trigger MeshCollider has to be convex.
        mc.convex = true;
        mc.isTrigger = true;

        proxies[id] = mc;
        return mc;
    }
}
