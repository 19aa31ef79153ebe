/*
 * Turns a solved production problem into a concrete wiring plan. build creates one Instance per
 * counted copy of each source, converter and sink. It splits each used node into a Unit listing
 * three things: the inputs it draws from a shared per-resource pool, the passthrough pairs it
 * threads through, and the outputs it adds back. wire then resolves resources in dependency order,
 * and addPartialSinks can spend leftover outputs on extra sinks. assignDepths derives instance
 * depths from the finished wires, and findPointLoops reports point-level cycles. Every point
 * identity is packed into one long by portKey, and the loop search decodes it the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SandboxGen
{
    public static class Planner
    {
        /// <summary>
        /// Packs instance, node and point into one key, which assumes node is below 8 and point
        /// below 16; describe in findPointLoops reverses it. Example: instance 2, node 1, point 3
        /// gives (2*8+1)*16+3 = 275. That decodes back as point 275%16 = 3, node (275/16)%8 = 1 and
        /// instance 275/128 = 2.
        /// </summary>
        public static long portKey(int inst, int node, int point)
        {
            return ((inst * 8L + node) * 16L) + point;
        }

        public static Plan build(Problem problem, Analysis analysis, Solution solution)
        {
            Plan plan = new Plan();
            int R = problem.resourceNames.Length;

            // Instance ids equal their index in plan.instances, which describe and
            // filledSinkPoints rely on when they index the list by id.
            Instance addInstance(MachineDef machine, bool isSource)
            {
                Instance i = new Instance
                {
                    id = plan.instances.Count,
                    machine = machine,
                    isSource = isSource,
                    nodeUsed = new bool[machine.nodes.Count]
                };
                plan.instances.Add(i);
                return i;
            }

            List<Unit> units = new List<Unit>();

            // Sources run once per unit of their count.
            foreach (var src in problem.sources)
            {
                // Each unit of count becomes its own instance, so a source with count 3 yields
                // three instances and three sets of output points in the pool.
                for (long c = 0; c < src.count; c++)
                {
                    Instance inst = addInstance(src.machine, true);
                    for (int i = 0; i < src.machine.nodes.Count; i++)
                    {
                        // Source nodes with no outputs do nothing and are skipped.
                        if (src.machine.nodes[i].outputs.Count == 0) continue;
                        inst.nodeUsed[i] = true;
                        Unit unit = new Unit { inst = inst, node = i };
                        foreach (Port o in src.machine.nodes[i].outputs)
                            unit.realOuts.Add((o, o.fixedResource));
                        units.Add(unit);
                    }
                }
            }

            // Converters, skipping nodes beyond the units the solution asks for.
            foreach (MachineDef m in analysis.converters)
            {
                // Machines absent from solution.count get no instances.
                long count = solution.count.TryGetValue(m, out long c) ? c : 0;
                bool[] ok = analysis.unitOk[m];
                for (long k = 0; k < count; k++)
                {
                    Instance inst = addInstance(m, false);
                    for (int i = 0; i < m.nodes.Count; i++)
                    {
                        // A node that analysis.unitOk rejects is never used on any copy of the
                        // machine.
                        if (!ok[i]) continue;
                        // Node 0 is used on every copy, but an extra node i only on the first
                        // nodeUnits[(m, i)] copies. Example: count 4 with nodeUnits 2 for node 1
                        // uses node 1 on copies 0 and 1 only.
                        if (i > 0 && k >= (solution.nodeUnits.TryGetValue((m, i), out long q) ? q : 0)) continue;
                        inst.nodeUsed[i] = true;
                        NodeDef nd = m.nodes[i];
                        Unit unit = new Unit { inst = inst, node = i };
                        foreach (Port pi in nd.inputs)
                        {
                            // A paired input does not draw from the pool; wire threads it into a
                            // chain of the same resource. Its passthrough output is left out of
                            // realOuts below, so the resource is not counted as produced.
                            if (pi.pair != null) unit.pairs.Add((pi, pi.pair, pi.fixedResource));
                            else unit.realIns.Add((pi, pi.fixedResource));
                        }
                        foreach (Port po in nd.outputs)
                        {
                            if (po.passthrough) continue;
                            unit.realOuts.Add((po, po.fixedResource));
                        }
                        units.Add(unit);
                    }
                }
            }

            // Sinks: one instance per counted copy, wildcard ports fed per the solution's allotments.
            foreach (MachineDef sink in analysis.sinks)
            {
                long count = solution.count.TryGetValue(sink, out long c) ? c : 0;
                List<Port> fill = analysis.fill[sink];

                Dictionary<string, Queue<int>> allotments = new Dictionary<string, Queue<int>>();
                // Builds, per wildcard key, a queue of resource picks. Each flow entry for this
                // sink adds its resource once per unit of flow, in ascending resource order: flows
                // of 2 of resource 1 and 1 of resource 4 queue 1, 1, 4.
                foreach (var f in solution.flow.Where(f => f.Key.Item1 == sink).OrderBy(f => f.Key.Item3))
                {
                    if (!allotments.TryGetValue(f.Key.Item2, out Queue<int> q)) allotments[f.Key.Item2] = q = new Queue<int>();
                    for (long i = 0; i < f.Value; i++) q.Enqueue(f.Key.Item3);
                }

                for (long k = 0; k < count; k++)
                {
                    // Each copy dequeues one pick per wildcard port with that key, so the flows
                    // must supply enough picks for every copy; a missing key or empty queue
                    // throws.
                    addSinkInstance(plan, units, sink, fill, key => allotments[key].Dequeue(), false);
                }
            }

            // Partial sinks run after wire so they see only what remains in the pool; depths and
            // loops come last because they read the complete wire list.
            plan.messages.AddRange(wire(problem, plan, units, out Stack<(int, int, int)>[] pool));
            if (problem.allowPartialSinks)
                addPartialSinks(analysis, plan, pool);

            assignDepths(analysis, plan);
            plan.loops.AddRange(findPointLoops(plan));

            return plan;
        }

        // Builds a sink instance from a fill list, resolving wildcard ports per the given allotment picker.
        private static Instance addSinkInstance(Plan plan, List<Unit> units, MachineDef sink,
                                                List<Port> fill, Func<string, int> pickWildcard, bool partial)
        {
            Instance sinkInst = new Instance
            {
                id = plan.instances.Count,
                machine = sink,
                partial = partial,
                nodeUsed = new bool[sink.nodes.Count]
            };
            plan.instances.Add(sinkInst);
            // Only nodes that appear in fill are marked used and become units. The resolved
            // resource of each filled port, fixed or wildcard, is stored under its portKey.
            foreach (var grp in fill.GroupBy(p => p.node))
            {
                sinkInst.nodeUsed[grp.Key] = true;
                Unit unit = new Unit { inst = sinkInst, node = grp.Key };
                foreach (Port pi in grp)
                {
                    // pickWildcard is called once per wildcard port, in grouped fill order, so a
                    // caller's queue must be built in that same order.
                    int res = pi.isWildcard ? pickWildcard(Analysis.wildKey(pi)) : pi.fixedResource;
                    sinkInst.resolved[portKey(sinkInst.id, pi.node, pi.point)] = res;
                    if (pi.pair != null) unit.pairs.Add((pi, pi.pair, res));
                    else unit.realIns.Add((pi, res));
                }
                units.Add(unit);
            }
            return sinkInst;
        }

        // Repeatedly finalizes each colour whose producers are all wired, chaining the passthrough
        // units waiting on it off the pool, then wires every unit whose inputs are all final.
        private static List<string> wire(Problem problem, Plan plan, List<Unit> units,
                                         out Stack<(int inst, int node, int point)>[] pool)
        {
            List<string> messages = new List<string>();
            int R = problem.resourceNames.Length;
            // pool[c] holds produced but unconsumed points of resource c as (instance, node,
            // point). As a stack, it hands out the most recently produced point first.
            pool = new Stack<(int, int, int)>[R];
            // pending[c] counts real outputs of c not yet produced. A resource is finalized only
            // when this reaches zero, so consumers wait for its whole supply.
            int[] pending = new int[R];
            bool[] finalized = new bool[R];
            List<(Unit unit, Port inPort, Port outPort)>[] pairedBy = new List<(Unit, Port, Port)>[R];
            for (int c = 0; c < R; c++)
            {
                pool[c] = new Stack<(int, int, int)>();
                pairedBy[c] = new List<(Unit, Port, Port)>();
            }

            foreach (Unit u in units)
            {
                foreach (var (_, res) in u.realOuts) pending[res]++;
                foreach (var (inPort, outPort, res) in u.pairs) pairedBy[res].Add((u, inPort, outPort));
            }

            bool progress = true;
            // Rounds repeat until a round neither finalizes a resource nor wires a unit.
            while (progress)
            {
                progress = false;
                for (int c = 0; c < R; c++)
                {
                    // A resource is finalized once, after every unit producing it has been wired,
                    // and then its passthrough units are chained. One origin point is popped and
                    // feeds the first pair's input, that pair's output feeds the next, and the
                    // last output is pushed back, leaving the pool count unchanged.
                    if (finalized[c] || pending[c] > 0) continue;
                    finalized[c] = true;
                    progress = true;
                    if (pairedBy[c].Count == 0) continue;
                    // With passthroughs but no pooled point, the resource stays finalized with its
                    // chain unwired, and an error is recorded.
                    if (pool[c].Count == 0) { messages.Add("ERROR: passthrough on " + problem.resourceNames[c] + " has no origin point"); continue; }
                    (int, int, int) cur = pool[c].Pop();
                    foreach (var (inU, inPort, outPort) in pairedBy[c])
                    {
                        wireTo(plan, cur.Item1, cur.Item2, cur.Item3, inU, inPort, c);
                        cur = (inU.inst.id, outPort.node, outPort.point);
                    }
                    pool[c].Push(cur);
                }
                foreach (Unit u in units)
                {
                    // A unit is wired only when every resource it consumes is finalized, so units
                    // with no real inputs go in the first round. A unit consuming a resource that
                    // is still pending, for instance one it produces itself, never qualifies and
                    // is reported after the loop.
                    if (u.done || u.realIns.Any(i => !finalized[i.res])) continue;
                    u.done = true;
                    progress = true;
                    foreach (var (inPort, res) in u.realIns)
                    {
                        // An empty pool records a shortfall and skips that input, but the unit is
                        // still marked done and its outputs still enter the pool.
                        if (pool[res].Count == 0) { messages.Add("ERROR: shortfall of " + problem.resourceNames[res] + " for " + u.inst.label); continue; }
                        (int, int, int) src = pool[res].Pop();
                        wireTo(plan, src.Item1, src.Item2, src.Item3, u, inPort, res);
                    }
                    foreach (var (outPort, res) in u.realOuts)
                    {
                        pool[res].Push((u.inst.id, outPort.node, outPort.point));
                        pending[res]--;
                    }
                }
            }

            foreach (Unit u in units.Where(u => !u.done))
                messages.Add($"ERROR: {u.inst.label} node {u.node} could not be wired (dependency loop or missing fluid)");

            // Records unconsumed points per resource; addPartialSinks overwrites these counts
            // after spending some of them.
            plan.leftoverOutputs = new int[R];
            for (int c = 0; c < R; c++) plan.leftoverOutputs[c] = pool[c].Count;

            return messages;
        }

        private static void wireTo(Plan plan, int fromInst, int fromNode, int fromPoint, Unit toUnit, Port toPort, int res)
        {
            plan.wires.Add(new Wire { fromInst = fromInst, fromNode = fromNode, fromPoint = fromPoint,
                                      toInst = toUnit.inst.id, toNode = toPort.node, toPoint = toPort.point, resource = res });
        }

        // Adds sink instances that absorb whatever is left over — greedily, per colour, by fill,
        // rejecting sinks that cannot seat their first group.
        private static void addPartialSinks(Analysis analysis, Plan plan, Stack<(int, int, int)>[] pool)
        {
            // Counts start from every instance already placed, so maxCount covers full sinks as
            // well as earlier partial ones.
            Dictionary<MachineDef, long> built = plan.instances
                .GroupBy(i => i.machine).ToDictionary(g => g.Key, g => (long)g.Count());

            // Each pass adds at most one sink. The loop normally ends when no sink can take
            // anything, and the pass limit caps it otherwise.
            for (int attempt = 0; attempt < 100000; attempt++)
            {
                MachineDef bestSink = null;
                List<(Port port, int res)> bestFills = null;

                foreach (MachineDef sink in analysis.sinks)
                {
                    List<Port> fill = analysis.fill[sink];
                    if (sink.countMultiple > 1) continue;             // keep multiple-of-N machines whole
                    if (fill.Any(p => p.pair != null)) continue;      // passthroughs need their counterpart
                    if (sink.maxCount > 0 && (built.TryGetValue(sink, out long b) ? b : 0) >= sink.maxCount)
                        continue;

                    // Every candidate is trialled against the same current pool counts, so
                    // candidates are compared fairly within a pass.
                    int[] available = pool.Select(s => s.Count).ToArray();
                    List<(Port port, int res)> filling = new List<(Port port, int res)>();
                    bool rejected = false;
                    // Whole groups at a time — never strand part of a multi-point purchase.
                    foreach (var group in fill.GroupBy(p => p.node).OrderBy(g => g.Key))
                    {
                        // Each node group is tried on a copy of the counts and kept only if all
                        // its ports fit. A later group that fails is simply dropped, but if node 0
                        // fails the whole sink is rejected.
                        int[] trial = (int[])available.Clone();
                        List<(Port, int)> groupFill = new List<(Port, int)>();
                        bool fits = true;
                        foreach (Port port in group)
                        {
                            // Picks the accepted resource with the most points left, and the
                            // stable sort keeps the earlier accepts entry on ties. Example:
                            // accepts {2, 5} with 1 and 3 points left picks 5.
                            int res = port.accepts.Where(r => trial[r] > 0)
                                        .OrderByDescending(r => trial[r]).DefaultIfEmpty(-1).First();
                            if (res < 0) { fits = false; break; }
                            trial[res]--;
                            groupFill.Add((port, res));
                        }
                        if (fits) { available = trial; filling.AddRange(groupFill); }
                        else if (group.Key == 0) { rejected = true; break; }   // cannot seat a whole sink
                    }
                    if (rejected) continue;
                    // Only a strictly larger fill replaces the best, so earlier sinks win ties and
                    // a sink that seats nothing is never chosen.
                    if (filling.Count > (bestFills?.Count ?? 0)) { bestSink = sink; bestFills = filling; }
                }

                if (bestSink == null) break;

                // Wildcard ports take their picks in fill order.
                Queue<int> wildcardQueue = new Queue<int>(
                    bestFills.Where(f => f.port.isWildcard).Select(f => f.res));
                List<Unit> units = new List<Unit>();
                // addSinkInstance regroups the chosen ports by node, which keeps the
                // ascending-node order they were collected in, so the queue gives each wildcard
                // port its own pick. The local units list keeps these units out of wire.
                Instance inst = addSinkInstance(plan, units, bestSink, bestFills.Select(f => f.port).ToList(), a => wildcardQueue.Dequeue(), true);
                built[bestSink] = (built.TryGetValue(bestSink, out long bb) ? bb : 0) + 1;

                // Fed straight off the leftover pool.
                foreach (Unit u in units)
                    foreach (var (inPort, res) in u.realIns)
                    {
                        (int, int, int) src = pool[res].Pop();
                        // Each pop has a point, because a port was seated only while its
                        // resource's trial count was above zero.
                        plan.wires.Add(new Wire { fromInst = src.Item1, fromNode = src.Item2, fromPoint = src.Item3,
                                                   toInst = inst.id, toNode = inPort.node, toPoint = inPort.point, resource = res });
                    }
            }

            // The partial sinks have consumed some points, so the leftover counts are taken again
            // from the pool.
            for (int c = 0; c < pool.Length; c++) plan.leftoverOutputs[c] = pool[c].Count;
        }

        private static void assignDepths(Analysis analysis, Plan plan)
        {
            Dictionary<int, int> producerDepth = new Dictionary<int, int>();
            foreach (Wire wire in plan.wires)
            {
                int resDepth = analysis.resourceDepth[wire.resource];
                // An instance's depth is one more than the deepest resource it receives. For
                // example, wires carrying resources of depth 0 and 2 give depth 3.
                producerDepth[wire.toInst] = Math.Max(producerDepth.TryGetValue(wire.toInst, out int d) ? d : 0, resDepth + 1);
            }
            foreach (Instance i in plan.instances)
                i.depth = i.isSource ? 0 : (producerDepth.TryGetValue(i.id, out int d) ? d : 1);

            // Counts wires ending on sink instances, partial ones included, since each wire fills
            // one sink point.
            plan.filledSinkPoints = plan.wires.Count(w => plan.instances[w.toInst].machine.isSink);
        }

        // Finds cycles among individual points. Edges: each input point depends on whatever feeds it,
        // each output depends on its inputs, each passthrough depends on its counterpart.
        public static List<string> findPointLoops(Plan plan)
        {
            Dictionary<long, int> index = new Dictionary<long, int>();
            List<long> keys = new List<long>();
            List<List<int>> adj = new List<List<int>>();

            // Graph vertices are created lazily, one per distinct point key, and keys maps a
            // vertex back to its key for describe.
            int node(long key)
            {
                if (!index.TryGetValue(key, out int id)) { id = keys.Count; index[key] = id; keys.Add(key); adj.Add(new List<int>()); }
                return id;
            }
            // An edge points from a point to what it waits on, so a cycle is a set of points
            // waiting on each other.
            void depend(long a, long b) => adj[node(a)].Add(node(b));

            HashSet<long> inPorts = new HashSet<long>();
            foreach (Wire w in plan.wires)
            {
                long toKey = portKey(w.toInst, w.toNode, w.toPoint);
                inPorts.Add(toKey);
                depend(toKey, portKey(w.fromInst, w.fromNode, w.fromPoint));
            }
            foreach (Instance inst in plan.instances)
                for (int ni = 0; ni < inst.machine.nodes.Count; ni++)
                {
                    // Unused nodes have no units and no wires, so they add no edges.
                    if (!inst.nodeUsed[ni]) continue;
                    NodeDef nd = inst.machine.nodes[ni];
                    foreach (Port o in nd.outputs)
                    {
                        long outKey = portKey(inst.id, ni, o.point);
                        // A passthrough output waits only on its paired input. Any other output
                        // waits on every wired input of the same node.
                        if (o.passthrough)
                        {
                            long pk = portKey(inst.id, ni, o.pair.point);
                            if (inPorts.Contains(pk)) depend(outKey, pk);
                        }
                        else
                        {
                            foreach (Port i in nd.inputs)
                            {
                                long inKey = portKey(inst.id, ni, i.point);
                                if (inPorts.Contains(inKey)) depend(outKey, inKey);
                            }
                        }
                    }
                    // Timed machines: every extra node waits on node 0.
                    if (ni > 0 && nd.dependsOnNode0)
                    {
                        foreach (Port oi in nd.inputs)
                        foreach (Port i0 in inst.machine.nodes[0].inputs)
                        {
                            long key0 = portKey(inst.id, 0, i0.point);
                            // Only node 0 inputs that are actually wired add an edge, and the same
                            // holds for the other input checks above.
                            if (inPorts.Contains(key0)) depend(portKey(inst.id, ni, oi.point), key0);
                        }
                    }
                }

            List<string> loops = new List<string>();
            int n = keys.Count;
            // state 0 is unvisited, 1 on the current search path, and 2 finished. An explicit
            // stack with iterIndex keeps the search iterative, so its depth is not limited by the
            // call stack.
            byte[] state = new byte[n];
            int[] iterIndex = new int[n];
            int[] parent = new int[n];

            // No new search starts once five loops are found, though a single search can still add
            // more.
            for (int s = 0; s < n && loops.Count < 5; s++)
            {
                if (state[s] != 0) continue;
                Stack<int> stack = new Stack<int>();
                stack.Push(s); state[s] = 1; parent[s] = -1;
                while (stack.Count > 0)
                {
                    int u = stack.Peek();
                    if (iterIndex[u] < adj[u].Count)
                    {
                        int v = adj[u][iterIndex[u]++];
                        if (state[v] == 0) { state[v] = 1; parent[v] = u; stack.Push(v); }
                        else if (state[v] == 1)
                        {
                            // Reaching a vertex that is still on the path closes a cycle. The
                            // parent chain from u back toward v is collected, capped at 12
                            // entries, and reversed to read in waiting order, ending at v.
                            List<string> cyc = new List<string> { describe(v) };
                            int w = u;
                            while (w != v && w >= 0 && cyc.Count < 12) { cyc.Add(describe(w)); w = parent[w]; }
                            cyc.Reverse();
                            loops.Add("Wiring loop: " + string.Join(" -> ", cyc));
                        }
                    }
                    else { state[u] = 2; stack.Pop(); }
                }
            }
            return loops;

            string describe(int id)
            {
                long key = keys[id];
                // Reverses portKey: the low four bits' worth is the point, the next factor of 8 is
                // the node, and the rest is the instance id.
                int point = (int)(key % 16);
                int ni = (int)((key / 16) % 8);
                Instance inst = plan.instances[(int)(key / (16L * 8L))];
                return $"{inst.label}.n{ni}p{point}";
            }
        }

        /// <summary>
        /// One used node of one instance, as wire sees it: real inputs taken from the pool,
        /// passthrough pairs chained per resource, and real outputs pushed back. done is set once
        /// its inputs have been wired.
        /// </summary>
        private sealed class Unit
        {
            public Instance inst;
            public int node;
            public bool done;
            public List<(Port port, int res)> realIns = new List<(Port port, int res)>();
            public List<(Port inPort, Port outPort, int res)> pairs = new List<(Port inPort, Port outPort, int res)>();
            public List<(Port port, int res)> realOuts = new List<(Port port, int res)>();
        }
    }
}
