using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

// =============================================================================
// PuzzleSolver: works out which machines, and how many of each, to build for a puzzle.
//
// There are two halves.
//
// First an analysis of what is actually worth building: which converter nodes can be fed from
// the sources, how deep each fluid sits in the production chain, which recipes loop, and which
// sink inputs can be filled at all.
//
// Then an integer LP: a dense two-phase simplex with branch and bound on top of it.
// =============================================================================

namespace SandboxGen {

    // --- problem -----------------------------------------------------------

    public class Problem
    {
        public string[] resourceNames;
        public List<SourceDef> sources = new List<SourceDef>();
        public List<MachineDef> converters = new List<MachineDef>();
        public List<MachineDef> sinks = new List<MachineDef>();

        public bool minOneOfEachSink;
        public bool allowPartialSinks;

        public Dictionary<MachineDef, double[]> effortWeights;
        public Dictionary<MachineDef, double> machineValues;

        public bool onlyFirstGoal;
        public long machineCap = 20000;
        public int nodeLimit = 4000;
        public int timeLimitMs = 20000;

        public long[] computeSupply()
        {
            long[] s = new long[resourceNames.Length];
            // A source adds its count once per output port, so two ports of one fluid on the same
            // source count twice.
            foreach (SourceDef src in sources)
                foreach (NodeDef n in src.machine.nodes)
                    foreach (Port p in n.outputs)
                        s[p.fixedResource] += src.count;
            return s;
        }

        public void prepare()
        {
            // Analysis.run calls this first because it reads pair and passthrough on the ports.
            foreach (SourceDef s in sources) s.machine.pairPassthroughs();
            foreach (MachineDef m in converters) m.pairPassthroughs();
            foreach (MachineDef m in sinks) m.pairPassthroughs();
        }
    }

    // --- simplex -----------------------------------------------------------
    //
    // A dense tableau simplex, and an integer one on top of it.
    //
    // Phase 1 finds a basis and phase 2 runs the objective. A two-phase method is needed rather
    // than a single pass: a greater-or-equal or an equality row has no slack that can start in
    // the basis, so it gets an artificial variable that phase 1 drives out.
    // =========================================================================

    public sealed class Row
    {
        public int[] idx;
        public double[] val;
        public Sense sense;
        public double rhs;

        public static Row make(Sense sense, double rhs, params (int i, double v)[] terms)
        {
            Row r = new Row { sense = sense, rhs = rhs, idx = new int[terms.Length],
                              val = new double[terms.Length] };
            for (int i = 0; i < terms.Length; i++) { r.idx[i] = terms[i].i; r.val[i] = terms[i].v; }
            return r;
        }
    }

    public sealed class LpResult
    {
        public bool feasible;
        public bool unbounded;
        public double obj;
        public double[] x;
    }

    public static class Simplex
    {
        const double Eps = 1e-9;

        // Maximise c.x subject to the rows, x >= 0.
        public static LpResult maximize(int n, double[] c, IList<Row> rows)
        {
            int m = rows.Count;
            Sense[] sense = new Sense[m];
            double[] b = new double[m];
            double[] flip = new double[m];
            int nSlack = 0, nArt = 0;
            double bigM = 0;

            for (int i = 0; i < m; i++)
            {
                // Work with a non-negative right hand side.
                flip[i] = rows[i].rhs < 0 ? -1 : 1;
                b[i] = rows[i].rhs * flip[i];
                Sense s = rows[i].sense;
                // Negating a row turns LE into GE and back, and EQ stays as it is. For example, x
                // - y <= -3 becomes -x + y >= 3.
                if (flip[i] < 0 && s != Sense.EQ) s = s == Sense.LE ? Sense.GE : Sense.LE;
                sense[i] = s;
                bigM = Math.Max(bigM, b[i]);

                if (s == Sense.EQ) { nArt++; }
                else if (s == Sense.GE) { nSlack++; nArt++; }
                else          { nSlack++; }
            }

            // Column layout: original variables, then slacks, then artificials.
            int colSlack0 = n;
            int colArt0 = n + nSlack;
            int cols = colArt0 + nArt;

            double[][] t = new double[m + 1][];
            for (int i = 0; i <= m; i++) t[i] = new double[cols + 1];

            int[] basis = new int[m];
            int si = colSlack0, ai = colArt0;

            for (int i = 0; i < m; i++)
            {
                Row r = rows[i];
                for (int k = 0; k < r.idx.Length; k++)
                    t[i][r.idx[k]] += r.val[k] * flip[i];
                t[i][cols] = b[i];

                if (sense[i] == Sense.EQ)
                { t[i][ai] = 1; basis[i] = ai++; }
                else if (sense[i] == Sense.GE)
                { t[i][si++] = -1; t[i][ai] = 1; basis[i] = ai++; }
                else
                { t[i][si] = 1; basis[i] = si++; }
            }

            // Phase 1: minimise sum(artificials), i.e. maximise -sum.
            if (nArt > 0)
            {
                double[] c1 = new double[cols];
                for (int i = colArt0; i < cols; i++) c1[i] = -1;
                setObjective(t, basis, c1, m, cols);
                // Phase 1 cannot be unbounded, since its objective never rises above zero. A false
                // result here can only come from the pass guard.
                if (!iterate(t, basis, m, cols, cols))
                    return new LpResult { feasible = false };

                // After phase 1 the objective cell holds the sum of the artificials still in the
                // basis. Anything above a tolerance scaled by the largest right hand side means
                // there is no feasible point. With a largest right hand side of 500 the cut-off is
                // about 5e-4.
                if (t[m][cols] > 1e-6 * (1.0 + bigM))
                    return new LpResult { feasible = false };

                // Evict a basic artificial if one is still out there.
                for (int i = 0; i < m; i++)
                {
                    // Any artificial still basic sits at zero, so pivoting it out on any non-zero
                    // entry, even a negative one, leaves the right hand sides unchanged up to
                    // rounding. A row with no such entry is redundant and keeps its artificial.
                    if (basis[i] < colArt0) continue;
                    for (int j = 0; j < colArt0; j++)
                        if (Math.Abs(t[i][j]) > Eps) { pivot(t, basis, m, cols, i, j); break; }
                }
            }

            // Phase 2.
            double[] c2 = new double[cols];
            Array.Copy(c, c2, n);
            setObjective(t, basis, c2, m, cols);
            // Artificials are kept out of the entering columns from here on. A false result is
            // reported as unbounded, and that also covers the pass guard running out.
            if (!iterate(t, basis, m, cols, colArt0))
                return new LpResult { feasible = true, unbounded = true };

            // Only the original variables are read back. x is null in every failed result.
            double[] x = new double[n];
            for (int i = 0; i < m; i++)
                if (basis[i] < n) x[basis[i]] = t[i][cols];

            double obj = 0;
            for (int i = 0; i < n; i++) obj += c[i] * x[i];
            return new LpResult { feasible = true, obj = obj, x = x };
        }

        static void setObjective(double[][] t, int[] basis, double[] c, int m, int cols)
        {
            for (int j = 0; j <= cols; j++)
            {
                double v = j < cols ? c[j] : 0;
                // This is the reduced cost: c_j minus the basic costs times column j. In the last
                // column it gives minus the current objective, which pivot then keeps up to date.
                for (int i = 0; i < m; i++) v -= c[basis[i]] * t[i][j];
                t[m][j] = v;
            }
        }

        // Pivot until nothing in the first `enterLimit` columns improves. Bland's rule keeps it
        // from cycling.
        static bool iterate(double[][] t, int[] basis, int m, int cols, int enterLimit)
        {
            // This caps the number of pivots. With 10 rows and 30 columns that is 9000 passes.
            int guard = 200 * (m + cols) + 1000;
            for (int pass = 0; pass < guard; pass++)
            {
                int enter = -1;
                for (int j = 0; j < enterLimit; j++)
                    if (t[m][j] > Eps) { enter = j; break; }
                if (enter < 0) return true;

                // Leaving variable: smallest ratio, ties to the lowest index.
                int leave = -1;
                double best = double.MaxValue;
                for (int i = 0; i < m; i++)
                {
                    if (t[i][enter] <= Eps) continue;
                    double r = t[i][cols] / t[i][enter];
                    // Bland's tie rule on the leaving side: among equal ratios, the row whose
                    // basic variable has the lowest column wins. The entering column is already
                    // the lowest improving one.
                    if (r < best - 1e-12 || (Math.Abs(r - best) <= 1e-12 && leave >= 0 && basis[i] < basis[leave]))
                    { best = r; leave = i; }
                }
                if (leave < 0) return false;

                pivot(t, basis, m, cols, leave, enter);
            }
            return false;
        }

        static void pivot(double[][] t, int[] basis, int m, int cols, int row, int col)
        {
            double[] pr = t[row];
            double d = pr[col];
            for (int j = 0; j <= cols; j++) pr[j] /= d;
            // These are set exactly so that rounding in the division leaves no stray residue in
            // the pivot column. The same goes for the zero set below.
            pr[col] = 1;

            for (int i = 0; i <= m; i++)
            {
                if (i == row) continue;
                double f = t[i][col];
                if (f == 0) continue;
                double[] ti = t[i];
                for (int j = 0; j <= cols; j++) ti[j] -= f * pr[j];
                ti[col] = 0;
            }
            basis[row] = col;
        }
    }

    public sealed class IntResult
    {
        public IntStatus status;
        public double obj;
        public double[] x;
        public int nodes;
    }

    // =========================================================================
    // Integer solve by branch and bound.
    // =========================================================================

    public sealed class BranchAndBound
    {
        readonly int n;
        readonly double[] c;
        readonly List<Row> rows;
        readonly Func<double[], List<Row>[]> lazyBranches;
        readonly int nodeLimit;
        readonly Stopwatch clock;
        readonly int timeLimitMs;

        double bestObj = double.NegativeInfinity;
        double[] bestX;
        int nodes;
        bool truncated;

        public BranchAndBound(int n, double[] c, List<Row> baseRows,
                              Func<double[], List<Row>[]> lazyBranches, int nodeLimit, int timeLimitMs)
        {
            this.n = n;
            this.c = c;
            // The list is copied because branch rows are pushed onto it and popped off again.
            // Every visit leaves it at the length it found it.
            this.rows = new List<Row>(baseRows);
            this.lazyBranches = lazyBranches;
            this.nodeLimit = nodeLimit;
            this.timeLimitMs = timeLimitMs;
            this.clock = Stopwatch.StartNew();
        }

        public IntResult solve()
        {
            visit();

            if (bestX == null) return new IntResult { status = IntStatus.Infeasible, nodes = nodes };
            return new IntResult { status = truncated ? IntStatus.NodeLimit : IntStatus.Optimal,
                                   obj = bestObj, x = bestX, nodes = nodes };
        }

        void visit()
        {
            // Running out of time is reported with the same NodeLimit status as running out of
            // nodes.
            if (nodes >= nodeLimit || clock.ElapsedMilliseconds > timeLimitMs)
            { truncated = true; return; }
            nodes++;

            LpResult r = Simplex.maximize(n, c, rows);
            if (!r.feasible) return;
            // An unbounded relaxation is dropped, not explored. The bound test below adds a
            // relative 1e-7, so an objective of 41.99999999 floors to 42 rather than 41.
            if (r.unbounded) return;

            // Prune when even the rounded-down bound cannot beat the best whole solution.
            if (Math.Floor(r.obj + 1e-7 * Math.Max(1, Math.Abs(r.obj))) <= bestObj) return;

            // Branch on the most fractional variable.
            int frac = -1;
            // Values within 1e-6 of a whole number count as whole and are rounded below.
            double worst = 1e-6;
            for (int j = 0; j < n; j++)
            {
                double f = Math.Abs(r.x[j] - Math.Round(r.x[j]));
                if (f > worst) { worst = f; frac = j; }
            }

            if (frac >= 0)
            {
                double v = r.x[frac];
                Row lo = Row.make(Sense.LE, Math.Floor(v), (frac, 1));
                Row hi = Row.make(Sense.GE, Math.Ceiling(v), (frac, 1));

                // Dive towards the side already nearest.
                Row[] order = (v - Math.Floor(v)) < 0.5 ? new[] { lo, hi } : new[] { hi, lo };
                foreach (Row child in order)
                {
                    rows.Add(child);
                    visit();
                    rows.RemoveAt(rows.Count - 1);
                }
                return;
            }

            // The counts are whole. Ask whether the structure really holds.
            double[] whole = new double[n];
            for (int j = 0; j < n; j++) whole[j] = Math.Round(r.x[j]);

            // Null means the structure holds and the rounded point is accepted. An empty array has
            // no branches to visit, so the point is dropped with nothing recorded.
            List<Row>[] lazy = lazyBranches?.Invoke(whole);
            if (lazy != null)
            {
                foreach (List<Row> branch in lazy)
                {
                    rows.AddRange(branch);
                    visit();
                    rows.RemoveRange(rows.Count - branch.Count, branch.Count);
                }
                return;
            }

            // Accepted whole solution: keep it if it beats the best so far.
            double realOb = 0;
            for (int j = 0; j < n; j++) realOb += c[j] * whole[j];
            // This is scored on the rounded counts, not on the LP objective. whole is a fresh
            // array on every visit, so keeping the reference is enough.
            if (realOb > bestObj) { bestObj = realOb; bestX = whole; }
        }
    }
    // =========================================================================
    // Analysis: what fluids can be produced, and what the sinks need.
    // =========================================================================

    public sealed class Analysis
    {
        public List<MachineDef> converters = new List<MachineDef>();
        public Dictionary<MachineDef, bool[]> unitOk = new Dictionary<MachineDef, bool[]>();
        public List<MachineDef> sinks = new List<MachineDef>();
        public Dictionary<MachineDef, List<Port>> fill = new Dictionary<MachineDef, List<Port>>();
        public bool[] reachable;
        public int[] resourceDepth;          // how deep a fluid has to be made, for the search order
        public List<string> notes = new List<string>();
        public List<string> loops = new List<string>();

        // A port keyed by the fluids it can stand for, for de-duplication.
        public static string wildKey(Port port) => string.Join(",", port.accepts);

        public static Analysis run(Problem problem)
        {
            problem.prepare();
            Analysis a = new Analysis();
            int R = problem.resourceNames.Length;

            // A node is feasible when every input accepts at least one fluid that is already
            // reachable.
            bool nodeFeasible(NodeDef node) => node.inputs.All(p => p.accepts.Any(r => a.reachable[r]));

            long[] supply = problem.computeSupply();
            a.reachable = new bool[R];
            a.resourceDepth = new int[R];
            for (int i = 0; i < R; i++)
            {
                a.reachable[i] = supply[i] > 0;
                a.resourceDepth[i] = a.reachable[i] ? 0 : -1;
            }

            // Each machine is checked node by node: a node is usable when everything it draws
            // from is already reachable. Converters are added round by round until nothing more
            // becomes reachable.
            Dictionary<MachineDef, bool[]> usable = new Dictionary<MachineDef, bool[]>();
            foreach (MachineDef m in problem.converters) usable[m] = new bool[m.nodes.Count];

            // Each round either marks a new node usable or stops. The loop therefore ends within
            // one round more than the total number of nodes.
            bool grew = true;
            while (grew)
            {
                grew = false;
                foreach (MachineDef m in problem.converters)
                {
                    bool[] u = usable[m];
                    for (int i = 0; i < m.nodes.Count; i++)
                    {
                        NodeDef node = m.nodes[i];
                        if (u[i] || (node.inputs.Count == 0 && node.outputs.Count == 0)) continue;

                        // A wildcard input takes any fluid, which pins nothing down, so such a
                        // node is not counted.
                        if (node.inputs.Any(p => p.isWildcard)) continue;
                        // The first node must draw at least one input to be usable, and every
                        // later node waits until the first one is usable. A machine whose first
                        // node takes nothing in therefore never qualifies.
                        if (i == 0 ? node.inputs.Count == 0 : !u[0]) continue;
                        if (!nodeFeasible(node)) continue;

                        u[i] = true;
                        grew = true;

                        // A passthrough output only carries an input across, so it makes nothing
                        // new reachable.
                        foreach (Port o in node.outputs)
                            if (!o.passthrough) a.reachable[o.fixedResource] = true;
                    }
                }
            }

            // A machine whose first node can never be fed is left out.
            foreach (MachineDef m in problem.converters)
            {
                bool[] u = usable[m];
                if (!u[0])
                { a.notes.Add(m.name + ": skipped, its first node needs a fluid that can't be produced"); continue; }
                a.converters.Add(m);
                a.unitOk[m] = u;
            }

            a.computeDepths(problem);
            a.findLoops(problem);
            a.analyseSinks(problem);
            return a;
        }

        // For each fluid, the fewest converter steps needed to produce it from the sources.
        void computeDepths(Problem problem)
        {
            // This relaxes in the style of Bellman-Ford. Once set, a depth only goes down, and the
            // passes stop when nothing moves, with 200 as a hard cap.
            for (int pass = 0; pass < 200; pass++)
            {
                bool moved = false;
                foreach (MachineDef m in converters)
                {
                    bool[] u = unitOk[m];
                    for (int i = 0; i < m.nodes.Count; i++)
                    {
                        if (!u[i]) continue;
                        NodeDef n = m.nodes[i];

                        // An output sits one step below its deepest input, so inputs at depths 0
                        // and 2 give 3. A fluid that no usable node can make keeps -1.
                        int d = 0;
                        bool ok = true;
                        foreach (Port inp in n.inputs)
                        {
                            if (inp.pair != null) continue;   // lane crossing: takes nothing
                            int di = resourceDepth[inp.fixedResource];
                            if (di < 0) { ok = false; break; }
                            d = Math.Max(d, di);
                        }
                        if (!ok) continue;

                        foreach (Port o in n.outputs)
                        {
                            if (o.passthrough) continue;
                            int cur = resourceDepth[o.fixedResource];
                            if (cur < 0 || d + 1 < cur) { resourceDepth[o.fixedResource] = d + 1; moved = true; }
                        }
                    }
                }
                if (!moved) break;
            }
        }

        // Recipe loops, found with Tarjan over the fluids, where an edge runs from what a
        // machine draws to what it puts out and the machine is the edge's label. A fluid that a
        // machine feeds back into itself counts as a loop too.
        void findLoops(Problem problem)
        {
            int R = problem.resourceNames.Length;
            // Only usable nodes of kept converters add edges. Paired inputs and passthrough
            // outputs add none.
            List<(int to, string by)>[] edges = new List<(int, string)>[R];
            for (int i = 0; i < R; i++) edges[i] = new List<(int, string)>();

            foreach (MachineDef m in converters)
            {
                bool[] u = unitOk[m];
                for (int i = 0; i < m.nodes.Count; i++)
                {
                    if (!u[i]) continue;
                    foreach (Port inp in m.nodes[i].inputs)
                    {
                        if (inp.pair != null) continue;   // lane crossing: takes nothing
                        foreach (Port outp in m.nodes[i].outputs)
                        {
                            if (outp.passthrough) continue;
                            edges[inp.fixedResource].Add((outp.fixedResource, m.name));
                        }
                    }
                }
            }

            // Tarjan's strongly connected components.
            int[] index = new int[R], low = new int[R];
            bool[] onStack = new bool[R];
            for (int i = 0; i < R; i++) index[i] = -1;
            Stack<int> stack = new Stack<int>();
            int counter = 0;

            System.Action<int> dfs = null;
            dfs = (v) =>
            {
                index[v] = low[v] = counter++;
                stack.Push(v); onStack[v] = true;
                foreach (var e in edges[v])
                {
                    int w = e.to;
                    if (index[w] < 0) { dfs(w); low[v] = Math.Min(low[v], low[w]); }
                    else if (onStack[w]) low[v] = Math.Min(low[v], index[w]);
                }
                if (low[v] == index[v])
                {
                    List<int> comp = new List<int>();
                    int x;
                    do { x = stack.Pop(); onStack[x] = false; comp.Add(x); } while (x != v);
                    // A single fluid only counts as a loop when some machine feeds it back into
                    // itself.
                    bool selfLoop = comp.Count == 1 && edges[v].Any(e => e.to == v);
                    if (comp.Count < 2 && !selfLoop) return;

                    HashSet<int> members = new HashSet<int>(comp);
                    // Machine names come from the edges that stay inside the component, with
                    // duplicates merged.
                    HashSet<string> machines = new HashSet<string>(
                        comp.SelectMany(c => edges[c].Where(e => members.Contains(e.to)).Select(e => e.by)));
                    loops.Add("Recipe loop through fluids ["
                        + string.Join(", ", comp.Select(c => problem.resourceNames[c])) + "] via machines ["
                        + string.Join(", ", machines) + "]");
                }
            };
            for (int i = 0; i < R; i++) if (index[i] < 0) dfs(i);
        }

        // Collapse a port onto the fluids that are actually reachable.
        void analyseSinks(Problem problem)
        {
            foreach (MachineDef s in problem.sinks)
            {
                List<Port> ports = new List<Port>();
                bool feasible = true;

                // A node that takes nothing in is skipped.
                for (int i = 0; i < s.nodes.Count && feasible; i++)
                {
                    NodeDef node = s.nodes[i];
                    if (node.inputs.Count == 0) continue;
                    List<Port> ni = new List<Port>();
                    bool nOk = true;
                    foreach (Port p in node.inputs)
                    {
                        // The clone narrows the port to the fluids the sources can reach. A port
                        // left with none makes its node unfillable.
                        int[] acc = p.accepts.Where(r => reachable[r]).ToArray();
                        if (acc.Length == 0) { nOk = false; break; }
                        ni.Add(p.clone(acc));
                    }
                    // An unfillable first node drops the whole sink, while a later one drops only
                    // that node.
                    if (nOk) ports.AddRange(ni);
                    else if (i == 0) feasible = false;
                    else notes.Add($"{s.name}: node {i} skipped, it needs a fluid that can't be produced");
                }

                // A sink whose nodes draw nothing at all is dropped here as well, with the same
                // note.
                if (!feasible || ports.Count == 0)
                { notes.Add(s.name + ": skipped, its first node needs a fluid that can't be produced"); continue; }
                sinks.Add(s);
                fill[s] = ports;
            }
        }
    }
    public sealed class SolverOptions
    {
        public bool minOneOfEachSink;
    }

    public sealed class Solution
    {
        public bool feasible;
        public bool proven;
        public long points;

        public Dictionary<MachineDef, long> count = new Dictionary<MachineDef, long>();
        public Dictionary<(MachineDef m, int node), long> nodeUnits = new Dictionary<(MachineDef, int), long>();
        public Dictionary<(MachineDef m, string res, int role), long> flow = new Dictionary<(MachineDef, string, int), long>();

        public List<string> messages = new List<string>();
    }
}
