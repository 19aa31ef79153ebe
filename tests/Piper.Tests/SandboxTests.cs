using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SandboxGen;
using Xunit;

// The sandbox generator as the editor ran it: settings -> problem -> solver -> plan -> layout, the solver's rules, and
// the experiment played from the layout (examples/SandboxGen --play, a process of its own with its own HOME, since the
// game ends its process itself). In the "PiperMain" collection: SystemInit sets up the global prototypes.
[Collection("PiperMain")]
public class SandboxTests {
    // One node: an input point per fluid in `ins`, then an output point per fluid in `outs`.
    static MachineDef machine(string name, int[] ins, int[] outs) {
        // Inputs are numbered first, then outputs, all on node 0. Worked: ins {1}, outs {0, 0}
        // gives input point 0 and output points 1 and 2.
        var node = new NodeDef();
        int point = 0;
        foreach (int r in ins) node.inputs.Add(new Port { node = 0, point = point++, accepts = new[] { r } });
        foreach (int r in outs) node.outputs.Add(new Port { node = 0, point = point++, accepts = new[] { r } });
        // A machine without outputs is a sink.
        var m = new MachineDef { name = name, isSink = outs.Length == 0 };
        m.nodes.Add(node);
        return m;
    }

    [Fact]
    public void settingsGiveAPlanWhoseWiresJoinItsInstancesAndALayoutOfThem() {
        SystemInit.init();
        // With minOneOfEachSink off, the solver need not feed every sink, and the plan is expected
        // to have no messages.
        var settings = new SandboxSettings { minOneOfEachSink = false };
        var setup = SandboxSetup.create(PropPrototypes.instance, settings);
        var analysis = Analysis.run(setup.problem);
        var plan = Planner.build(setup.problem, analysis, Solver.solve(setup.problem, analysis));
        var layout = SandboxLayout.compute(plan, PropPrototypes.instance, settings, settings.groundY);

        Assert.NotEmpty(plan.wires);
        Assert.Empty(plan.messages);
        foreach (Wire w in plan.wires) {
            Assert.Contains(plan.instances[w.fromInst].machine.nodes[w.fromNode].outputs, p => p.point == w.fromPoint);
            Assert.Contains(plan.instances[w.toInst].machine.nodes[w.toNode].inputs, p => p.point == w.toPoint);
        }
        // The layout has one position per instance plus one per extra, and one pipe-point list per
        // wire.
        Assert.Equal(plan.instances.Count + layout.extras.Count, layout.position.Length);
        Assert.Equal(plan.wires.Count, layout.pipePoints.Length);
    }

    [Fact]
    public void oneOfEverySinkThatCantBeFedIsInfeasible() {
        // One source with one output can feed only one of the two sinks, so requiring one of each
        // can't be met, and the count is left empty.
        var problem = new Problem { resourceNames = new[] { "Aether" }, minOneOfEachSink = true };
        problem.sources.Add(new SourceDef { machine = machine("source", new int[0], new[] { 0 }), count = 1 });
        problem.sinks.Add(machine("a", new[] { 0 }, new int[0]));
        problem.sinks.Add(machine("b", new[] { 0 }, new int[0]));

        var solution = Solver.solve(problem, Analysis.run(problem));

        Assert.False(solution.feasible);
        Assert.Empty(solution.count);
    }

    [Fact]
    public void aRecipeLoopIsNotBuiltSinceItCantBeWired() {
        // Matter -> Flux -> two Matter would feed every sink the cap allows, but Planner can't wire a loop.
        var problem = new Problem { resourceNames = new[] { "Matter", "Flux" } };
        problem.sources.Add(new SourceDef { machine = machine("source", new int[0], new[] { 0 }), count = 1 });
        var toFlux = machine("toFlux", new[] { 0 }, new[] { 1 });
        var toMatter = machine("toMatter", new[] { 1 }, new[] { 0, 0 });
        problem.converters.Add(toFlux);
        problem.converters.Add(toMatter);
        problem.sinks.Add(machine("sink", new[] { 0 }, new int[0]));

        var analysis = Analysis.run(problem);
        var solution = Solver.solve(problem, analysis);
        var plan = Planner.build(problem, analysis, solution);

        // At most one of the loop's two converters is chosen.
        Assert.False(solution.count.ContainsKey(toFlux) && solution.count.ContainsKey(toMatter));
        Assert.Empty(plan.messages);
        // Only the sink's single input is filled, straight from the source.
        Assert.Equal(1, plan.filledSinkPoints);
    }

    // The layout spawned in the experiment scene and played: the game bakes it into its world, and the verifier finds
    // every sink input that the plan fills (10 with these settings) satisfied in the running world.
    [Fact]
    public void aPlayedLayoutFeedsEverySinkInputThePlanFills() {
        // The process gets its own HOME with Documents made ahead, as the game writes under it.
        string home = Directory.CreateTempSubdirectory("piper-sandbox").FullName;
        Directory.CreateDirectory(Path.Join(home, "Documents"));
        var info = new ProcessStartInfo("dotnet", new[] { Path.Join(AppContext.BaseDirectory, "SandboxGen.dll"), "--play", "minOneOfEachSink=false" }) {
            RedirectStandardOutput = true, RedirectStandardError = true };
        info.Environment["HOME"] = home;
        using var process = Process.Start(info);
        // Stderr is read asynchronously while stdout is read to its end, so neither pipe can fill
        // and stall the process.
        var error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        // The process gets 120 s to exit on its own.
        Assert.True(process.WaitForExit(120_000), "the sandbox didn't end");
        Assert.True(process.ExitCode == 0, output + error.Result);
        Assert.Contains("[SandboxVerifier] satisfied sink inputs 10/10", output);
    }
}
