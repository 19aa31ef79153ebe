using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One overlap found while validating a hologram pose.
/// </summary>
public struct PlacementBlock
{
    public Collider collider;

    //Resolved owner of the collider; both are null when the block belongs to level geometry or an unowned collider.
    public PropBehaviour blockingProp;
    public PipeBody blockingPipe;

    // penetration with the proxy at the candidate pose (0 when no proxy exists)
    public float distance;
}

/// <summary>
/// Shared placement-validity check.
/// Centralises the layer mask and the collider-to-owner resolution so all placement paths agree on what blocks them.
/// </summary>
public static class PlacementCollision
{
    private static readonly HashSet<GameObject> EmptyExclusions = new HashSet<GameObject>();

    //Level geometry plus placed props - the only things placement should be blocked by.
    private static readonly int LevelAndPropLayerMask = LayerMask.GetMask("Terrain", "Furniture");

    /// <summary>
    /// Not readonly: it is replaced when a query fills it, and the larger buffer is kept for every
    /// later call.
    /// </summary>
    private static Collider[] overlapBuffer = new Collider[64];

    /// <summary>
    /// One list for all calls. Callers must not keep it across calls or call Check again while
    /// iterating it.
    /// </summary>
    private static readonly List<PlacementBlock> resultBlocks = new List<PlacementBlock>();

    /// <summary>
    /// Returns the blocking colliders found in the candidate pose. Colliders whose owner GameObject is in excludedRoots are ignored, so the ghost prop being moved and its child colliders do not count as blockers. The returned list is reused by the next call - test emptiness within the frame.
    /// </summary>
    public static List<PlacementBlock> Check(PropPrototypeId id, Vector3 position, Quaternion rotation, HashSet<GameObject> excludedRoots = null)
    {
        if (excludedRoots == null) excludedRoots = EmptyExclusions;

        resultBlocks.Clear();
        List<PlacementBlock> results = resultBlocks;

        PropBounds bounds = PropPrototypes.instance[id].bounds;
        Vector3 localCenter = new Vector3(
            (bounds.xMin + bounds.xMax) * 0.5f,
            (bounds.yMin + bounds.yMax) * 0.5f,
            (bounds.zMin + bounds.zMax) * 0.5f);
        // Floors each half extent at 0.001 so a flat bounds axis still gives a valid box. For
        // example, yMin = yMax = 0 gives a half extent of 0.001 instead of 0.
        Vector3 halfExtents = new Vector3(
            Mathf.Max(0.001f, (bounds.xMax - bounds.xMin) * 0.5f),
            Mathf.Max(0.001f, (bounds.yMax - bounds.yMin) * 0.5f),
            Mathf.Max(0.001f, (bounds.zMax - bounds.zMin) * 0.5f));
        // The bounds centre can be offset from the pivot, so the offset is rotated into the
        // candidate pose before being added.
        Vector3 worldCenter = position + rotation * localCenter;

        int n = Physics.OverlapBoxNonAlloc(worldCenter, halfExtents, overlapBuffer, rotation, LevelAndPropLayerMask, QueryTriggerInteraction.Ignore);
        if (n == overlapBuffer.Length)
        {
            // Unlikely but handle buffer saturation by growing once and rerunning
            // before iterating. Keeps the rare-case correctness guarantee.
            overlapBuffer = new Collider[overlapBuffer.Length * 2];
            n = Physics.OverlapBoxNonAlloc(worldCenter, halfExtents, overlapBuffer, rotation, LevelAndPropLayerMask, QueryTriggerInteraction.Ignore);
        }

        // Looked up once per call, outside the loop. It is null for prototypes without a wireframe
        // mesh.
        MeshCollider proxy = PlacementCollisionProxyPool.tryGetProxy(id);
        for (int i = 0; i < n; i++)
        {
            Collider col = overlapBuffer[i];
            PropBehaviour prop;
            PipeBody pipe;
            GameObject owner = Utils.getPropOrPipeOwner(col.transform, out prop, out pipe);
            // A null owner means level geometry or an unowned collider. These can never be
            // excluded.
            if (owner != null && excludedRoots.Contains(owner)) continue;

            // Without a proxy every box overlap counts as a block; with one, only a real penetration of the proxy at the candidate pose does.
            if (proxy == null)
            {
                results.Add(new PlacementBlock
                {
                    collider = col,
                    blockingProp = prop,
                    blockingPipe = pipe
                });
                continue;
            }

            Vector3 penetrationDirection;
            float penetrationDistance;
            // The proxy is tested at the candidate pose passed in, not at its own transform.
            // Blocks added without a proxy keep distance 0.
            if (Physics.ComputePenetration(proxy, position, rotation, col, col.transform.position, col.transform.rotation, out penetrationDirection, out penetrationDistance))
            {
                results.Add(new PlacementBlock
                {
                    collider = col,
                    blockingProp = prop,
                    blockingPipe = pipe,
                    distance = penetrationDistance
                });
            }
        }

        return results;
    }

    /// Describes the worst (deepest-penetrating) block for the mouse-tooltip's blocked-by line. Ties keep list order.
    public static string DescribeBlock(List<PlacementBlock> blocks)
    {
        // An empty list or a null list gives an empty string, not a "Blocked by" line.
        if (blocks == null || blocks.Count == 0) return "";
        // The comparison is strict, so without proxies (all distances 0) the first block is always
        // the one described.
        PlacementBlock worst = blocks[0];
        for (int i = 1; i < blocks.Count; i++)
            if (blocks[i].distance > worst.distance) worst = blocks[i];
        if (worst.blockingProp != null)
            return "Blocked by " + PropPrototypes.instance[worst.blockingProp.PropPrototypeId].name;
        if (worst.blockingPipe != null)
            return "Blocked by a pipe";
        return "Blocked by the level";
    }
}
