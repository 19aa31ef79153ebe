/*
 * Reads the running world back and checks it against the expected figures set on the component. It
 * logs one summary line, which becomes an error listing each problem when any check fails. One
 * pass over every allocated prop gathers decrypter effort and sector levels from access servers,
 * and counts input points on the prototypes listed in sinkPrototypeIds. The totals are then
 * compared for sink inputs, substrate effort, sorted access server efforts, claimed substrates and
 * sector levels. FixedUpdate runs the check once, when its tick counter reaches waitFixedUpdates,
 * and the context menu can run it at any time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Read-back of a solved layout from the running world. Attach to any GameObject in the
/// experiment scene and either use the context menu or wait for it to verify itself once
/// waitFixedUpdates FixedUpdate ticks have run.
/// </summary>
public class SandboxVerifier : MonoBehaviour
{
    /// <summary>Prototype ids whose inputs are counted as sink inputs</summary>
    public int[] sinkPrototypeIds = new int[0];

    /// <summary>
    /// The counter starts at 1 and is compared with ==, so 0 or a negative value never fires the
    /// automatic check and only the context menu runs it.
    /// </summary>
    public int waitFixedUpdates = 300;
    public long expectedSubstrateEffort = -1;
    /// <summary>
    /// Compared as a sorted list, so the order given here need not match slab order. An empty array
    /// skips the check.
    /// </summary>
    public long[] expectedAccessServerEfforts = new long[0];
    public int expectedSubstratesClaimed = -1;
    /// <summary>-1 skips the check</summary>
    public int expectedSectorLevel = -1;

    /// <summary>
    /// Unlike the other expectations this one has no skip value and is always checked, so the
    /// default of 0 expects no satisfied sink inputs.
    /// </summary>
    public long expectedSatisfiedSinkInputs;

    int fixedUpdates;

    void FixedUpdate()
    {
        if (++fixedUpdates == waitFixedUpdates) verify();
    }

    [ContextMenu("Verify now")]
    public unsafe void verify()
    {
        var world = PiperMain.p != null && PiperMain.p.game != null ? PiperMain.p.game.world : null;
        if (world is null)
        {
            Debug.LogWarning("[SandboxVerifier] no world to verify");
            return;
        }

        var countedPrototypes = new HashSet<int>(sinkPrototypeIds);
        long satisfiedSinkInputs = 0, sinkInputs = 0;
        var unsatisfiedInputs = new List<string>();
        var accessEfforts = new List<long>();
        var sectorLevelMismatch = new List<string>();
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var p = world.props.slabs.get(i);
            if (!p->slabHeader.allocated) continue;

            if (p->prototypeId == PropPrototypeId.AccessServer)
            {
                // Effort is collected for every allocated access server, including one whose
                // sector is None, so the count of efforts equals the count of servers.
                accessEfforts.Add(PropLogic.calculateDecrypterEffort(world, p));
                var sector = p->data.accessServer.sector;
                if (expectedSectorLevel >= 0 && world.getSectorAccessLevel(sector) != expectedSectorLevel)
                    sectorLevelMismatch.Add($"{sector}={world.getSectorAccessLevel(sector)}");
            }

            // Only prototypes listed in sinkPrototypeIds reach the input count. An access server
            // that is not listed stops here after its own checks.
            if (!countedPrototypes.Contains((int)p->prototypeId)) continue;
            for (int n = 0; n < p->nodeCount; n++)
            {
                var node = world.get(p->getNode(n));
                for (int c = 0; c < node->connectionPointCount; c++)
                {
                    var cp = world.get(node->getConnectionPoint(c));
                    if (cp->connectionType != ConnectionPointType.Input) continue;
                    sinkInputs++;
                    // Only the list of unsatisfied inputs stops at ten entries. sinkInputs and
                    // satisfiedSinkInputs keep counting every input.
                    if (cp->satisfied) satisfiedSinkInputs++;
                    //Only a wired input can be wrongly unsatisfied; an unwired one was never required
                    else if (world.tryGet(cp->connectedTo) != null && unsatisfiedInputs.Count < 10)
                        unsatisfiedInputs.Add($"{p->prototypeId} at {(Vector3)p->position} node {n} point {c} wants {cp->staticItemType}");
                }
            }
        }

        var problems = new List<string>();
        if (satisfiedSinkInputs != expectedSatisfiedSinkInputs)
            problems.Add($"satisfied sink inputs {satisfiedSinkInputs}, expected {expectedSatisfiedSinkInputs}\n" +
                         "Wired but unsatisfied:\n" + string.Join("\n", unsatisfiedInputs));

        var substrateEffort = PropLogic.calculateSubstrateEffort(world);
        if (expectedSubstrateEffort >= 0 && substrateEffort != expectedSubstrateEffort)
            problems.Add($"substrate effort {substrateEffort}, expected {expectedSubstrateEffort}");

        // Sorting both sides makes the comparison independent of slab order. For example, found
        // [5, 3] and expected [3, 5] both become [3, 5] and match.
        accessEfforts.Sort();
        var expectedSorted = expectedAccessServerEfforts.OrderBy(e => e).ToList();
        if (expectedSorted.Count > 0 && !accessEfforts.SequenceEqual(expectedSorted))
            problems.Add($"access server efforts [{string.Join(", ", accessEfforts)}], expected [{string.Join(", ", expectedSorted)}]");

        if (expectedSubstratesClaimed >= 0 && world.data.goalData.substratesClaimed != expectedSubstratesClaimed)
            problems.Add($"substrates claimed {world.data.goalData.substratesClaimed}, expected {expectedSubstratesClaimed}");

        if (sectorLevelMismatch.Count > 0)
            problems.Add($"sector levels not {expectedSectorLevel}: {string.Join(", ", sectorLevelMismatch)}");

        var summary = $"[SandboxVerifier] satisfied sink inputs {satisfiedSinkInputs}/{expectedSatisfiedSinkInputs} " +
                      $"(sink inputs in world: {sinkInputs}), substrate effort {substrateEffort}, " +
                      $"access server efforts [{string.Join(", ", accessEfforts)}], substrates claimed {world.data.goalData.substratesClaimed}";
        // The summary is printed either way. Any mismatches turn it into an error, with one
        // problem per line after it.
        if (problems.Count == 0) Debug.Log(summary);
        else Debug.LogError(summary + "\nMISMATCH:\n" + string.Join("\n", problems));
    }
}
