using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SandboxGen;

// Does the Unity editor's part of the sandbox generator, no more: sets up the prototypes as the game does, takes a
// SandboxSettings (its defaults, a strategy, field=value), runs settings -> problem -> solver -> plan -> layout and
// prints the plan and the layout instead of spawning them.
public static class Program
{
    public static int Main(string[] args)
    {
        var settings = new SandboxSettings();
        foreach (string arg in args)
        {
            string[] kv = arg.Split('=', 2);
            FieldInfo field = kv.Length == 2 ? typeof(SandboxSettings).GetField(kv[0]) : null;
            if (kv.Length == 1 && Enum.TryParse(arg, out SandboxStrategy strategy)) settings.strategy = strategy;
            else if (field != null && (field.FieldType.IsPrimitive || field.FieldType.IsEnum))
                field.SetValue(settings, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, kv[1])
                    : Convert.ChangeType(kv[1], field.FieldType, CultureInfo.InvariantCulture));
            else
            {
                Console.Error.WriteLine("usage: SandboxGen [" + string.Join("|", Enum.GetNames(typeof(SandboxStrategy))) +
                                        "] [field=value ...]   (any number or flag of SandboxSettings, e.g. aetherSources=8)");
                return 2;
            }
        }
        Console.WriteLine("settings: " + string.Join(" ", typeof(SandboxSettings).GetFields()
            .Where(f => f.FieldType.IsPrimitive || f.FieldType.IsEnum).Select(f => f.Name + "=" + f.GetValue(settings))));

        SystemInit.init();
        PropPrototypes protos = PropPrototypes.instance;

        var setup = SandboxSetup.create(protos, settings);
        Problem problem = setup.problem;
        Analysis analysis = Analysis.run(problem);
        Solution solution = Solver.solve(problem, analysis);
        Plan plan = Planner.build(problem, analysis, solution);
        var layout = SandboxLayout.compute(plan, protos, settings, settings.groundY);

        Console.WriteLine($"problem: {problem.sources.Count} sources, {problem.converters.Count} converters, " +
                          $"{problem.sinks.Count} sinks; resources {string.Join(", ", problem.resourceNames)}");
        foreach (var c in setup.candidates.Where(c => c.role == "unusable")) Console.WriteLine($"  unusable {c.name}: {c.reason}");
        foreach (string w in setup.warnings) Console.WriteLine("  warning: " + w);
        foreach (string note in analysis.notes.Concat(analysis.loops)) Console.WriteLine("  analysis: " + note);
        foreach (string m in solution.messages) Console.WriteLine("  solver: " + m);

        Console.WriteLine($"plan: {plan.instances.Count} instances, {plan.wires.Count} wires, {plan.filledSinkPoints} filled sink points");
        foreach (Instance i in plan.instances)
            Console.WriteLine($"  {i.label}: depth {i.depth}, nodes [{string.Join(",", Enumerable.Range(0, i.nodeUsed.Length).Where(n => i.nodeUsed[n]))}]" +
                              (i.isSource ? ", source" : "") + (i.partial ? ", partial" : ""));
        foreach (Wire w in plan.wires)
            Console.WriteLine($"  wire {plan.instances[w.fromInst].label} n{w.fromNode}p{w.fromPoint} -> " +
                              $"{plan.instances[w.toInst].label} n{w.toNode}p{w.toPoint}: {problem.resourceNames[w.resource]}");
        foreach (string m in plan.messages.Concat(plan.loops)) Console.WriteLine("  " + m);
        Console.WriteLine("  leftover outputs: " + string.Join(", ", Enumerable.Range(0, plan.leftoverOutputs.Length)
            .Where(r => plan.leftoverOutputs[r] > 0).Select(r => problem.resourceNames[r] + " " + plan.leftoverOutputs[r])));
        setup.computeEfforts(plan, settings.accessServers, settings.spawnSubstrateMaker, out long substrate, out long[] perServer);
        Console.WriteLine($"  expected effort: substrate {substrate}, access servers [{string.Join(", ", perServer)}]");

        Console.WriteLine($"layout: {layout.position.Length} props, {layout.pipePoints.Length} pipes, extent radius {layout.extentRadius:F2}");
        for (int i = 0; i < layout.position.Length; i++)
        {
            string label = i < layout.instanceCount ? plan.instances[i].label : layout.extras[i - layout.instanceCount].label;
            Console.WriteLine($"  prop {label} at {show(layout.position[i])} yaw {layout.yaw[i]:F1}");
        }
        for (int w = 0; w < layout.pipePoints.Length; w++)
            Console.WriteLine($"  pipe {w} ({layout.pipeTypes[w]}): " + string.Join(" ", layout.pipePoints[w].Select(show)));
        foreach (string w in layout.warnings) Console.WriteLine("  warning: " + w);
        return 0;
    }

    static string show(UnityEngine.Vector3 v) => FormattableString.Invariant($"({v.x:F2}, {v.y:F2}, {v.z:F2})");
}
