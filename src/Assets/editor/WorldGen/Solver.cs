using System;
using System.Collections.Generic;
using System.Linq;

namespace SandboxGen
{
    // The integer LP over an analysed problem: how many of each machine, how many units of each extra node and which
    // fluid each wildcard sink input takes. Solved goal by goal with branch and bound; whole solutions that Planner
    // couldn't wire (a passthrough with no origin, a recipe loop in use) are branched away.
    public static class Solver
    {
        public static Solution solve(Problem problem, Analysis analysis)
        {
            int R = problem.resourceNames.Length;
            long[] supply = problem.computeSupply();
            int n = 0;

            // Columns: a count per machine (a sink's counts in groups of countMultiple), the units of each extra
            // converter node, and per sink and wildcard kind the points given each fluid.
            var countCol = new Dictionary<MachineDef, int>();
            var nodeCols = new List<(MachineDef m, int node, int col)>();
            var flowCols = new List<(MachineDef m, string key, int res, int col)>();
            var produce = new List<(int i, double v)>[R];
            var consume = new List<(int i, double v)>[R];
            var passing = new List<(int i, double v)>[R];     // passthrough inputs: they take nothing but need an origin
            var filled = new Dictionary<MachineDef, List<(int col, double v, int res)>>();   // input points filled, by fluid
            var units = new List<(int col, int[] ins, int[] outs)>();
            var rows = new List<Row>();
            for (int r = 0; r < R; r++)
            {
                produce[r] = new List<(int, double)>();
                consume[r] = new List<(int, double)>();
                passing[r] = new List<(int, double)>();
            }

            void input(MachineDef m, Port p, int res, int col, double v)
            {
                (p.pair != null ? passing : consume)[res].Add((col, v));
                filled[m].Add((col, v, res));
            }

            foreach (MachineDef m in analysis.converters)
            {
                countCol[m] = n++;
                filled[m] = new List<(int, double, int)>();
                for (int i = 0; i < m.nodes.Count; i++)
                {
                    if (!analysis.unitOk[m][i]) continue;
                    int col = countCol[m];
                    if (i > 0)
                    {
                        col = n++;
                        nodeCols.Add((m, i, col));
                        rows.Add(Row.make(Sense.LE, 0, (col, 1), (countCol[m], -1)));
                    }
                    NodeDef node = m.nodes[i];
                    foreach (Port p in node.inputs) input(m, p, p.fixedResource, col, 1);
                    foreach (Port o in node.outputs)
                        if (!o.passthrough) produce[o.fixedResource].Add((col, 1));
                    units.Add((col, node.inputs.Where(p => p.pair == null).Select(p => p.fixedResource).ToArray(),
                               node.outputs.Where(o => !o.passthrough).Select(o => o.fixedResource).ToArray()));
                }
                if (m.maxCount > 0) rows.Add(Row.make(Sense.LE, m.maxCount, (countCol[m], 1)));
            }

            foreach (MachineDef s in analysis.sinks)
            {
                int col = countCol[s] = n++;
                long mult = multiple(s);
                filled[s] = new List<(int, double, int)>();
                List<Port> fill = analysis.fill[s];
                foreach (Port p in fill.Where(p => !p.isWildcard)) input(s, p, p.fixedResource, col, mult);
                // Every sink copy gives each of its wildcard points one fluid it accepts.
                foreach (var kind in fill.Where(p => p.isWildcard).GroupBy(Analysis.wildKey))
                {
                    var share = new List<(int i, double v)> { (col, -kind.Count() * mult) };
                    foreach (int res in kind.First().accepts)
                    {
                        flowCols.Add((s, kind.Key, res, n));
                        share.Add((n, 1));
                        input(s, kind.First(), res, n++, 1);
                    }
                    rows.Add(Row.make(Sense.EQ, 0, share.ToArray()));
                }
                if (s.maxCount > 0) rows.Add(Row.make(Sense.LE, s.maxCount / mult, (col, 1)));
                if (problem.minOneOfEachSink) rows.Add(Row.make(Sense.GE, 1, (col, 1)));
            }

            // What is drawn of a fluid can't exceed what the sources and converters put out.
            for (int r = 0; r < R; r++)
                if (consume[r].Count > 0)
                    rows.Add(Row.make(Sense.LE, supply[r], consume[r].Concat(produce[r].Select(t => (t.i, -t.v))).ToArray()));
            rows.Add(Row.make(Sense.LE, problem.machineCap, countCol.Select(kv => (kv.Value, (double)multiple(kv.Key))).ToArray()));

            double sum(List<(int i, double v)> terms, double[] x) => terms.Sum(t => t.v * x[t.i]);

            // A whole solution is wired as Planner does it: every passthrough chain needs a point of its fluid to start
            // from, and the fluids in use must not feed back into themselves.
            List<Row>[] branches(double[] x)
            {
                for (int r = 0; r < R; r++)
                {
                    if (supply[r] > 0 || sum(passing[r], x) == 0 || sum(produce[r], x) > 0) continue;
                    var split = new List<List<Row>> { new List<Row> { Row.make(Sense.LE, 0, passing[r].ToArray()) } };
                    if (produce[r].Count > 0) split.Add(new List<Row> { Row.make(Sense.GE, 1, produce[r].ToArray()) });
                    return split.ToArray();
                }
                List<int> loop = findLoop(R, units.Where(u => x[u.col] > 0).ToList());
                if (loop == null) return null;
                return loop.Distinct().Select(col => new List<Row> { Row.make(Sense.LE, 0, (col, 1)) }).ToArray();
            }

            // Goal 1 is the strategy's; goal 2 keeps it and fills as many sink points as it can.
            double[] goal1 = new double[n], goal2 = new double[n];
            string goal1Name;
            if (problem.effortWeights != null)
            {
                goal1Name = "effort";
                foreach (var kv in problem.effortWeights)
                    if (filled.TryGetValue(kv.Key, out var points))
                        foreach (var (col, v, res) in points) goal1[col] += v * kv.Value[res];
            }
            else if (problem.machineValues != null)
            {
                goal1Name = "machine value";
                foreach (var kv in problem.machineValues)
                    if (countCol.TryGetValue(kv.Key, out int col)) goal1[col] += kv.Value * multiple(kv.Key);
            }
            else
            {
                goal1Name = "sink props";
                foreach (MachineDef s in analysis.sinks) goal1[countCol[s]] += multiple(s);
            }
            foreach (MachineDef s in analysis.sinks) goal2[countCol[s]] += multiple(s) * analysis.fill[s].Count;

            Solution solution = new Solution();
            IntResult best = new BranchAndBound(n, goal1, rows, branches, problem.nodeLimit, problem.timeLimitMs).solve();
            solution.messages.Add(report(goal1Name, best));
            if (best.status == IntStatus.Infeasible)
            {
                if (problem.minOneOfEachSink) solution.messages.Add("one of every sink can't be fed together; allow fewer with minOneOfEachSink off");
                return solution;
            }
            solution.feasible = true;
            solution.proven = best.status == IntStatus.Optimal;

            if (!problem.onlyFirstGoal)
            {
                var held = new List<Row>(rows)
                    { Row.make(Sense.GE, best.obj - 1e-6 * Math.Max(1, Math.Abs(best.obj)),
                                   Enumerable.Range(0, n).Where(j => goal1[j] != 0).Select(j => (j, goal1[j])).ToArray()) };
                IntResult second = new BranchAndBound(n, goal2, held, branches, problem.nodeLimit, problem.timeLimitMs).solve();
                solution.messages.Add(report("sink points", second));
                if (second.status != IntStatus.Infeasible) best = second;
                solution.proven &= second.status == IntStatus.Optimal;
            }

            double[] x = best.x;
            foreach (var kv in countCol)
                if (x[kv.Value] > 0) solution.count[kv.Key] = (long)x[kv.Value] * multiple(kv.Key);
            foreach (var (m, node, col) in nodeCols)
                if (x[col] > 0) solution.nodeUnits[(m, node)] = (long)x[col];
            foreach (var (m, key, res, col) in flowCols)
                if (x[col] > 0) solution.flow[(m, key, res)] = (long)x[col];
            foreach (MachineDef s in analysis.sinks)
                solution.points += (long)x[countCol[s]] * multiple(s) * analysis.fill[s].Count;
            return solution;
        }

        static long multiple(MachineDef m) => Math.Max(1, m.countMultiple);

        static string report(string goal, IntResult result)
        {
            if (result.status == IntStatus.Infeasible) return $"{goal}: no whole solution ({result.nodes} branch nodes)";
            return $"{goal}: {result.obj:0.##}" + (result.status == IntStatus.NodeLimit
                ? $", the best found before the node or time limit ({result.nodes} branch nodes)"
                : $", optimal ({result.nodes} branch nodes)");
        }

        // The columns of the units along one fluid cycle among the given units (an edge runs from each fluid a unit
        // draws to each it puts out), or null when there is none.
        static List<int> findLoop(int R, List<(int col, int[] ins, int[] outs)> used)
        {
            var edges = new List<(int to, int col)>[R];
            for (int r = 0; r < R; r++) edges[r] = new List<(int, int)>();
            foreach (var u in used)
                foreach (int a in u.ins)
                    foreach (int b in u.outs)
                        edges[a].Add((b, u.col));

            byte[] state = new byte[R];
            var path = new List<(int res, int col)>();
            List<int> walk(int v)
            {
                state[v] = 1;
                foreach (var (to, col) in edges[v])
                {
                    path.Add((v, col));
                    if (state[to] == 1) return path.Skip(path.FindIndex(p => p.res == to)).Select(p => p.col).ToList();
                    if (state[to] == 0)
                    {
                        List<int> found = walk(to);
                        if (found != null) return found;
                    }
                    path.RemoveAt(path.Count - 1);
                }
                state[v] = 2;
                return null;
            }
            for (int r = 0; r < R; r++)
                if (state[r] == 0)
                {
                    List<int> found = walk(r);
                    if (found != null) return found;
                }
            return null;
        }
    }
}
