using UnityEngine;

/// <summary>
/// The world the experiment starts from: substrates already claimed and access servers already
/// levelled and cracked.
/// </summary>
public class SandboxStartState : MonoBehaviour
{
    /// <summary>-1 leaves the claimed count alone</summary>
    public int substratesClaimed = -1;
    /// <summary>
    /// Each access server's own sector starts at this level, clamped to 0..7; -1 leaves the level alone.
    /// </summary>
    public int accessServerStartLevel = -1;
    public bool crackAccessServers;

    public void apply(World world)
    {
        if (substratesClaimed >= 0) world.data.goalData.substratesClaimed = substratesClaimed;

        unsafe
        {
            for (int i = 0; i < world.props.slabs.size; i++)
            {
                var p = world.props.slabs.get(i);
                // Free slab slots can still hold stale data, so the allocated check comes before
                // the prototype test.
                if (!p->slabHeader.allocated || p->prototypeId != PropPrototypeId.AccessServer) continue;
                var sector = p->data.accessServer.sector;
                // A server with no sector gets no level. Two servers in one sector set that sector
                // to the same clamped value twice.
                if (accessServerStartLevel >= 0 && sector != SectorId.None)
                    world.setSectorAccessLevel(sector, Mathf.Clamp(accessServerStartLevel, 0, 7));
                if (crackAccessServers) p->setUpgraded(0, true);
            }
        }

        // Levels and upgrades were written directly above, so both flags are raised here.
        world.data.decrypterDirty = true;
        world.data.dirty = true;
    }
}
