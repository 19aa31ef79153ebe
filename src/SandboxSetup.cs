/*
 * Builds a SandboxGen.Problem from the prototype catalogue and the settings, and records each
 * candidate prototype with its role for the UI. create first adds source machines for the
 * configured fluid counts. It then turns every purchasable prototype with an input into a machine
 * through tryBuildMachine and files the usable, enabled ones as sinks or converters. Finally it
 * bounds anchored sinks by layout capacity and sets the objective from the strategy. Resources are
 * numbered in first-use order per fluid-and-pipe pair, and resourceFluids keeps that order so
 * computeEfforts can map a wire's resource back to its fluid.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One purchasable prototype considered for the sandbox, with the UI's state for it
/// </summary>
public sealed class SandboxCandidate
{
    public PropPrototypeId id;
    public string name;
    public bool enabled;
    public int nodeCount;
    /// <summary>"sink", "converter" or "unusable"</summary>
    public string role;
    /// <summary>Why an unusable prototype cannot be placed</summary>
    public string reason;
}

/// <summary>
/// Turns the purchasable prototypes into a solver problem: the resource sources, and every
/// prototype with an input as a sink or converter the solver draws from.
/// </summary>
public sealed class SandboxSetup
{
    public SandboxGen.Problem problem;
    public List<SandboxCandidate> candidates = new List<SandboxCandidate>();
    /// <summary>
    /// Indexed by resource id. The same fluid on two pipe types gives two entries holding the same
    /// fluid.
    /// </summary>
    public FluidPrototypeId[] resourceFluids;
    public List<string> warnings = new List<string>();

    static string displayName(PropPrototype proto)
    {
        // Falls back to the enum id when the name is empty or is the literal None.
        return string.IsNullOrEmpty(proto.name) || proto.name == "None" ? proto.id.ToString() : proto.name;
    }

    /// <summary>
    /// Enumerates the prototypes into a solver problem. A resource is a fluid together with the
    /// pipe type it flows through.
    /// </summary>
    public static SandboxSetup create(PropPrototypes protos, SandboxSettings settings)
    {
        var resourceIndex = new Dictionary<(FluidPrototypeId, PipeType), int>();
        var resourceNames = new List<string>();
        var resourceFluids = new List<FluidPrototypeId>();
        // Interns a (fluid, pipe) pair: the first call gives it the next index and a display name,
        // and later calls return that same index. For example, Aether on a normal pipe first gets
        // 0 and is named Aether, while on another pipe type the name carries the pipe in
        // parentheses.
        int resource(FluidPrototypeId fluid, PipeType pipe)
        {
            if (!resourceIndex.TryGetValue((fluid, pipe), out var r))
            {
                r = resourceNames.Count;
                resourceIndex[(fluid, pipe)] = r;
                resourceNames.Add(pipe == PipeType.Normal ? fluid.ToString() : fluid + "(" + pipe + ")");
                resourceFluids.Add(fluid);
            }
            return r;
        }

        // Choosing onlyFirstGoal forces minOneOfEachSink and allowPartialSinks off, whatever the
        // settings say.
        var solverProblem = new SandboxGen.Problem
        {
            minOneOfEachSink = settings.minOneOfEachSink && !settings.onlyFirstGoal,
            allowPartialSinks = settings.allowPartialSinks && !settings.onlyFirstGoal,
            onlyFirstGoal = settings.onlyFirstGoal,
            machineCap = settings.machineCap,
        };
        var setup = new SandboxSetup { problem = solverProblem };

        void source(PropPrototypeId id, FluidPrototypeId fluid, int count)
        {
            // A count of zero or below adds no source at all.
            if (count <= 0) return;
            //A copy of the machine's own nodes with output 0 marked as the fluid being sold
            var proto = protos[id];
            var def = new SandboxGen.MachineDef
            {
                name = displayName(proto) + " (" + fluid + ")",
                tag = (byte)id,
                userData = fluid,
            };
            // Every node is added, even one with no outputs, so positions in def.nodes equal the
            // prototype's node indices.
            for (int n = 0; n < proto.nodes.Count; n++)
            {
                var node = new SandboxGen.NodeDef();
                for (int c = 0; c < proto.nodes[n].connections.Count; c++)
                {
                    var cp = proto.nodes[n].connections[c];
                    if (cp.connectionType != ConnectionPointType.Output) continue;
                    // The sold fluid replaces point 0 of node 0 only when that point is an output.
                    // Other outputs keep their static fluid and are skipped if they have none.
                    var resourceFluid = n == 0 && c == 0 ? fluid : cp.staticItemType;
                    if (resourceFluid == FluidPrototypeId.None) continue;
                    node.outputs.Add(new SandboxGen.Port
                    {
                        node = n, point = c,
                        accepts = new[] { resource(resourceFluid, cp.pipeType) },
                    });
                }
                def.nodes.Add(node);
            }
            solverProblem.sources.Add(new SandboxGen.SourceDef { machine = def, count = count });
        };
        source(PropPrototypeId.SourceSingle, FluidPrototypeId.Aether, settings.aetherSources);
        source(PropPrototypeId.SourceSingle, FluidPrototypeId.Spark, settings.sparkSources);
        source(PropPrototypeId.SourceSmall, FluidPrototypeId.FixFoam, settings.fixFoamSources);

        //Every purchasable prototype with at least one input
        foreach (var proto in protos.prototypes)
        {
            // Prototypes without a positive craft cost are treated as not purchasable and skipped.
            if (proto is null || proto.craftCost <= 0) continue;
            if (!proto.nodes.Any(n => n.connections.Any(c => c.connectionType == ConnectionPointType.Input))) continue;

            var candidate = new SandboxCandidate
            {
                id = proto.id,
                name = displayName(proto),
                enabled = settings.isEnabled(proto.id),
                nodeCount = proto.nodes.Count,
            };
            // Candidates are recorded before the usability check, so disabled and unusable
            // prototypes still appear with a role.
            setup.candidates.Add(candidate);

            if (!tryBuildMachine(proto, resource, out var machine, out var reason))
            {
                candidate.role = "unusable";
                candidate.reason = reason;
                continue;
            }

            // getCap gives 0 when the user set no cap. applyAnchoredLimits may tighten this later
            // for anchored sinks.
            machine.maxCount = settings.getCap(proto.id);

            // Keeps only node 0 and its ports when the prototype is marked first-node-only.
            if (settings.isFirstNodeOnly(proto.id) && machine.nodes.Count > 1)
                machine.nodes.RemoveRange(1, machine.nodes.Count - 1);

            machine.pairPassthroughs();
            // A machine counts as a sink when every output on every node was paired as a
            // passthrough. A machine with no outputs also counts as a sink.
            machine.isSink = machine.nodes.All(n => n.outputs.All(o => o.passthrough));
            candidate.role = machine.isSink ? "sink" : "converter";

            // Disabled machines still get a role for display but are not handed to the solver.
            if (!candidate.enabled) continue;
            (machine.isSink ? solverProblem.sinks : solverProblem.converters).Add(machine);
        }

        solverProblem.resourceNames = resourceNames.ToArray();
        setup.resourceFluids = resourceFluids.ToArray();
        // Both steps read problem.sinks, so they must run after the loop. applyStrategy also sizes
        // its weights from resourceFluids, which is set just above.
        setup.applyAnchoredLimits(protos, settings);
        setup.applyStrategy(settings);
        return setup;
    }

    void applyAnchoredLimits(PropPrototypes protos, SandboxSettings settings)
    {
        foreach (var sink in problem.sinks)
        {
            var id = (PropPrototypeId)sink.tag;
            // The bound comes from SandboxLayout.anchoredCapacity, given the substrate maker's and
            // the sink's bounds, the sink's anchor range and sinkGap.
            if (id == PropPrototypeId.EndGoalSink && settings.spawnSubstrateMaker)
            {
                var bound = SandboxLayout.anchoredCapacity(protos[PropPrototypeId.SubstrateMaker].bounds,
                    protos[id].bounds, anchorRange(id), settings.sinkGap);
                sink.maxCount = combineCaps(sink.maxCount, bound);
            }
            else if (id == PropPrototypeId.Decrypter && settings.accessServers > 0)
            {
                var bound = SandboxLayout.anchoredCapacity(protos[PropPrototypeId.AccessServer].bounds,
                    protos[id].bounds, anchorRange(id), settings.gap);
                // The per-server bound is multiplied by the server count, and countMultiple is set
                // to that count. For example, a bound of 3 with 2 servers allows at most 6.
                sink.maxCount = combineCaps(sink.maxCount, (long)bound * settings.accessServers);
                sink.countMultiple = settings.accessServers;
            }
        }
    }

    public static float anchorRange(PropPrototypeId id)
    {
        // A prototype without a placement entry gets float.MaxValue as its range.
        return Constants.propPlacementSettings.TryGetValue(id, out var s) ? s.anchorMaxDistance : float.MaxValue;
    }

    static long combineCaps(long userCap, long computedCap)
    {
        // The computed cap is raised to at least 1, and a user cap of 0 or less defers to it. For
        // example, user 5 with computed 0 gives min(5, 1) = 1, and user 0 with computed 8 gives 8.
        computedCap = Math.Max(1L, computedCap);
        return userCap <= 0 ? computedCap : Math.Min(userCap, computedCap);
    }

    void applyStrategy(SandboxSettings settings)
    {
        // This strategy sets neither machineValues nor effortWeights, the same state every
        // fallback warning below leaves behind.
        if (settings.strategy == SandboxStrategy.MaximizeSinkProps) return;

        if (settings.strategy == SandboxStrategy.MaxSlotCrafters)
        {
            var crafters = problem.sinks.Where(s => isSlotCrafter(s.tag)).ToList();
            if (crafters.Count == 0)
            {
                warnings.Add(
                    $"{nameof(SandboxStrategy.MaxSlotCrafters)}: no slot crafter is enabled and usable, so the solver falls back to maximising sink props.");
                return;
            }
            // Each enabled, usable slot crafter among the sinks gets an equal value of 1.0.
            problem.machineValues = crafters.ToDictionary(m => m, m => 1.0);
            return;
        }

        var substrateStrategy = settings.strategy == SandboxStrategy.MaxSubstrateEffort;
        if (substrateStrategy && !settings.spawnSubstrateMaker)
        {
            warnings.Add(
                $"{nameof(SandboxStrategy.MaxSubstrateEffort)}: the Substrate Maker isn't spawned, so Overclockers give no effort and the solver falls back to maximising sink props.");
            return;
        }
        // Any strategy other than the substrate one that reaches this line weights the decrypter.
        var weighted = substrateStrategy ? PropPrototypeId.EndGoalSink : PropPrototypeId.Decrypter;

        // The weighted machine is missing when that prototype is disabled, unusable or classed as
        // a converter, since only sinks are searched.
        var machine = problem.sinks.FirstOrDefault(s => s.tag == (byte)weighted);
        if (machine is null)
        {
            warnings.Add(
                $"{settings.strategy}: {weighted} is disabled or unusable, so the solver falls back to maximising sink props.");
            return;
        }

        // This only warns; the decrypter weights are still set below.
        if (!substrateStrategy && settings.accessServers <= 0)
            warnings.Add($"{nameof(SandboxStrategy.MaxAccessServerEffort)}: there are no access servers, so decrypter effort goes nowhere.");

        //One weight per resource, indexed by resource id
        var weights = new double[resourceFluids.Length];
        // Weight i is the effort that resourceFluids[i] yields in the weighted machine, or 0 when
        // the constants table has no entry for it.
        for (int i = 0; i < weights.Length; i++) weights[i] = fluidEffort(weighted, resourceFluids[i]);
        problem.effortWeights = new Dictionary<SandboxGen.MachineDef, double[]> { { machine, weights } };
    }

    public static bool isSlotCrafter(int tag)
    {
        return Constants.slotCrafterRecipes.ContainsKey((PropPrototypeId)tag);
    }

    static int fluidEffort(PropPrototypeId id, FluidPrototypeId fluid)
    {
        if (id == PropPrototypeId.EndGoalSink)
            return Constants.goalSinkNodeValues.TryGetValue(fluid, out var sub) ? sub.value : 0;
        return Constants.decrypterNodeValues.TryGetValue(fluid, out var d) ? d.value : 0;
    }

    /// <summary>
    /// Expected effort from a solved plan: substrate effort from the goal sinks and, per access
    /// server, from the decrypters, which are dealt out to the servers in instance order.
    /// </summary>
    public void computeEfforts(SandboxGen.Plan plan, int serverCount, bool hasSubstrateMaker,
        out long substrate, out long[] perServer)
    {
        substrate = 0;
        perServer = new long[Math.Max(0, serverCount)];

        // Numbers decrypter instances 0, 1, 2 and so on in plan order. The number modulo the
        // server count picks the server, so with two servers the decrypters alternate between
        // server 0 and server 1.
        var serial = new Dictionary<int, int>();
        foreach (var inst in plan.instances)
            if (inst.machine.tag == (byte)PropPrototypeId.Decrypter) serial[inst.id] = serial.Count;

        // Each wire into a goal sink or decrypter adds the effort of the fluid it carries, so a
        // machine with three wired inputs counts three times. Decrypter wires are dropped when
        // there are no servers, which also avoids a modulo by zero.
        foreach (var wire in plan.wires)
        {
            var machine = plan.instances[wire.toInst];
            var fluid = resourceFluids[wire.resource];
            if (machine.machine.tag == (byte)PropPrototypeId.EndGoalSink)
            {
                //Goal sinks only give effort while a substrate maker exists
                if (hasSubstrateMaker) substrate += fluidEffort(PropPrototypeId.EndGoalSink, fluid);
            }
            else if (machine.machine.tag == (byte)PropPrototypeId.Decrypter && perServer.Length > 0)
                perServer[serial[machine.id] % perServer.Length] += fluidEffort(PropPrototypeId.Decrypter, fluid);
        }
    }

    static bool tryBuildMachine(PropPrototype proto, Func<FluidPrototypeId, PipeType, int> resource,
        out SandboxGen.MachineDef machine, out string reason)
    {
        machine = new SandboxGen.MachineDef { name = displayName(proto), tag = (byte)proto.id };
        reason = null;
        // flexible lists the fluids a prototype may take on its flexible input. anywhere says
        // whether that applies on every node or only on node 0.
        var flexible = Constants.getFlexibleInputFluids(proto.id, out var anywhere);
        for (int n = 0; n < proto.nodes.Count; n++)
        {
            var node = new SandboxGen.NodeDef { dependsOnNode0 = proto.nodes[n].dependsOnNode0 };
            var firstInput = true;
            for (int c = 0; c < proto.nodes[n].connections.Count; c++)
            {
                var cp = proto.nodes[n].connections[c];
                switch (cp.connectionType)
                {
                    case ConnectionPointType.Input:
                        int[] accepts;
                        // Only the first input on a node takes the flexible list; any later input
                        // needs a static fluid.
                        if (flexible != null && firstInput && (anywhere || n == 0))
                            accepts = flexible.Select(f => resource(f, cp.pipeType)).ToArray();
                        else if (cp.staticItemType != FluidPrototypeId.None)
                            accepts = new[] { resource(cp.staticItemType, cp.pipeType) };
                        else
                        {
                            // One input with no fixed fluid makes the whole prototype unusable,
                            // and this reason is shown on its candidate.
                            reason = $"node {n} point {c} is an input with no fixed fluid";
                            return false;
                        }
                        firstInput = false;
                        node.inputs.Add(new SandboxGen.Port { node = n, point = c, accepts = accepts });
                        break;
                    case ConnectionPointType.Output:
                        //An output with no fixed fluid can't be wired
                        if (cp.staticItemType == FluidPrototypeId.None) break;
                        node.outputs.Add(new SandboxGen.Port
                        {
                            node = n, point = c,
                            accepts = new[] { resource(cp.staticItemType, cp.pipeType) },
                        });
                        break;
                    // Any point type other than Input or Output rejects the whole prototype.
                    default:
                        reason = $"node {n} point {c} is a {cp.connectionType} point";
                        return false;
                }
            }
            machine.nodes.Add(node);
        }
        return true;
    }
}
