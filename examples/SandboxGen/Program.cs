/*
 * Command-line words become either SandboxSettings changes, applied at once, or SandboxVerifier
 * field values, held in a list until the scene builder creates the verifier. The settings then
 * drive one pass through the generator stages. The expected efforts computed from the plan are
 * both printed and handed to the verifier. With --play, the process exit code comes from the
 * verifier's log line, which ends the loop of the assembly aliased start.
 */
extern alias start;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SandboxGen;
using UnityEngine;
using UnityEngine.SceneManagement;

// Does the Unity editor's part of the sandbox generator, no more: sets up the prototypes as the game does, takes a
// SandboxSettings (its defaults, a strategy, field=value), runs settings -> problem -> solver -> plan -> layout and
// prints the plan and the layout. With --play it then builds the experiment scene from the layout, as the editor did,
// and plays it on the stand-in with player/'s scene and loop code: the game bakes the scene into its world
// (SystemSync), SandboxStartState sets it up and SandboxVerifier reads it back against the plan.
public static class Program
{
    public static int Main(string[] args)
    {
        var settings = new SandboxSettings();
        bool play = false;
        var verifierFields = new List<(FieldInfo, object)>(); // as set on the verifier in the editor
        foreach (string arg in args)
        {
            // Splitting at the first '=' only keeps any later '=' in the value, and a word without
            // '=' gives one part.
            string[] kv = arg.Split('=', 2);
            // Fields are looked up by exact public name, and a name declared on SandboxSettings
            // wins over one on SandboxVerifier.
            FieldInfo field = kv.Length == 2 ? typeof(SandboxSettings).GetField(kv[0]) ?? typeof(SandboxVerifier).GetField(kv[0]) : null;
            // "--play" is checked first, then a bare strategy name, then field=value; a bare word
            // that names no strategy ends in the usage text.
            if (arg == "--play") play = true;
            else if (kv.Length == 1 && Enum.TryParse(arg, out SandboxStrategy strategy)) settings.strategy = strategy;
            else if (field != null && (field.FieldType.IsPrimitive || field.FieldType.IsEnum))
            {
                // Enum fields take a member name, and numbers and flags go through the invariant
                // culture, e.g. "aetherSources=8" becomes the int 8 and "x=true" a bool; a value
                // that cannot be converted throws out of Main.
                object value = field.FieldType.IsEnum ? Enum.Parse(field.FieldType, kv[1])
                    : Convert.ChangeType(kv[1], field.FieldType, CultureInfo.InvariantCulture);
                // A verifier value can only be recorded here, since the verifier object exists
                // only once the scene builder runs.
                if (field.DeclaringType == typeof(SandboxSettings)) field.SetValue(settings, value);
                else verifierFields.Add((field, value));
            }
            else
            {
                Console.Error.WriteLine("usage: SandboxGen [--play] [" + string.Join("|", Enum.GetNames(typeof(SandboxStrategy))) +
                                        "] [field=value ...]   (any number or flag of SandboxSettings, e.g. aetherSources=8, " +
                                        "or of SandboxVerifier, e.g. expectedSubstratesClaimed=3)");
                return 2;
            }
        }
        // Every primitive or enum field is echoed, so defaults show alongside the values given on
        // the command line.
        Console.WriteLine("settings: " + string.Join(" ", typeof(SandboxSettings).GetFields()
            .Where(f => f.FieldType.IsPrimitive || f.FieldType.IsEnum).Select(f => f.Name + "=" + f.GetValue(settings))));

        SystemInit.init();
        PropPrototypes protos = PropPrototypes.instance;

        // Each stage takes the results of the ones before it, and the layout stands on
        // settings.groundY.
        var setup = SandboxSetup.create(protos, settings);
        Problem problem = setup.problem;
        Analysis analysis = Analysis.run(problem);
        Solution solution = Solver.solve(problem, analysis);
        Plan plan = Planner.build(problem, analysis, solution);
        var layout = SandboxLayout.compute(plan, protos, settings, settings.groundY);

        Console.WriteLine($"problem: {problem.sources.Count} sources, {problem.converters.Count} converters, " +
                          $"{problem.sinks.Count} sinks; resources {string.Join(", ", problem.resourceNames)}");
        // Only candidates with the role "unusable" are listed, each with its reason.
        foreach (var c in setup.candidates.Where(c => c.role == "unusable")) Console.WriteLine($"  unusable {c.name}: {c.reason}");
        foreach (string w in setup.warnings) Console.WriteLine("  warning: " + w);
        foreach (string note in analysis.notes.Concat(analysis.loops)) Console.WriteLine("  analysis: " + note);
        foreach (string m in solution.messages) Console.WriteLine("  solver: " + m);

        Console.WriteLine($"plan: {plan.instances.Count} instances, {plan.wires.Count} wires, {plan.filledSinkPoints} filled sink points");
        // The node list holds the indices whose nodeUsed flag is set, e.g. {true, false, true}
        // prints "nodes [0,2]".
        foreach (Instance i in plan.instances)
            Console.WriteLine($"  {i.label}: depth {i.depth}, nodes [{string.Join(",", Enumerable.Range(0, i.nodeUsed.Length).Where(n => i.nodeUsed[n]))}]" +
                              (i.isSource ? ", source" : "") + (i.partial ? ", partial" : ""));
        // A wire names its ends by index into plan.instances plus node n and point p, and its
        // resource by index into resourceNames.
        foreach (Wire w in plan.wires)
            Console.WriteLine($"  wire {plan.instances[w.fromInst].label} n{w.fromNode}p{w.fromPoint} -> " +
                              $"{plan.instances[w.toInst].label} n{w.toNode}p{w.toPoint}: {problem.resourceNames[w.resource]}");
        foreach (string m in plan.messages.Concat(plan.loops)) Console.WriteLine("  " + m);
        // Only resources with a positive leftover are listed, e.g. leftoverOutputs {0, 3} prints
        // just the second resource with 3.
        Console.WriteLine("  leftover outputs: " + string.Join(", ", Enumerable.Range(0, plan.leftoverOutputs.Length)
            .Where(r => plan.leftoverOutputs[r] > 0).Select(r => problem.resourceNames[r] + " " + plan.leftoverOutputs[r])));
        // These same numbers become the verifier's expectations in the scene builder.
        setup.computeEfforts(plan, settings.accessServers, settings.spawnSubstrateMaker, out long substrate, out long[] perServer);
        Console.WriteLine($"  expected effort: substrate {substrate}, access servers [{string.Join(", ", perServer)}]");

        Console.WriteLine($"layout: {layout.position.Length} props, {layout.pipePoints.Length} pipes, extent radius {layout.extentRadius:F2}");
        for (int i = 0; i < layout.position.Length; i++)
        {
            // Positions hold the plan's instances first and the extras after them; e.g. with
            // instanceCount 5, prop 6 is extras[1].
            string label = i < layout.instanceCount ? plan.instances[i].label : layout.extras[i - layout.instanceCount].label;
            Console.WriteLine($"  prop {label} at {show(layout.position[i])} yaw {layout.yaw[i]:F1}");
        }
        for (int w = 0; w < layout.pipePoints.Length; w++)
            Console.WriteLine($"  pipe {w} ({layout.pipeTypes[w]}): " + string.Join(" ", layout.pipePoints[w].Select(show)));
        foreach (string w in layout.warnings) Console.WriteLine("  warning: " + w);
        if (!play) return 0;

        // The experiment scene: the player and UI, the layout's props as copies of their prefabs, its pipes as the
        // level's pipes, the start state from the settings and the verifier with the plan's expectations.
        SceneManager.RegisterBuilder("SandboxExperiment", () =>
        {
            start::Scenes.PlayerAndUi();
            for (int i = 0; i < layout.position.Length; i++)
            {
                bool extra = i >= layout.instanceCount;
                // An extra carries its own id, while a plan instance's id comes from its machine
                // tag cast through byte; the prefab is loaded by the id's name under PropPrefabs.
                var id = extra ? layout.extras[i - layout.instanceCount].id : (PropPrototypeId)(byte)plan.instances[i].machine.tag;
                var prop = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("PropPrefabs/" + id), layout.position[i],
                    Quaternion.Euler(0f, layout.yaw[i], 0f));
                if (extra && id == PropPrototypeId.AccessServer)
                    prop.GetComponent<AccessServerBehavior>()._editorOnlySector = layout.extras[i - layout.instanceCount].sector;
                else if (!extra && plan.instances[i].machine.userData is FluidPrototypeId fluid) // a source sells this fluid
                {
                    // SourceSingle gets the fluid on SourceSingleBehaviour, and every other source
                    // id gets it on SourceSmallBehaviour.
                    if (id == PropPrototypeId.SourceSingle) prop.GetComponent<SourceSingleBehaviour>().editorOnly_fluidType = fluid;
                    else prop.GetComponent<SourceSmallBehaviour>().editorOnly_fluidType = fluid;
                }
            }
            for (int w = 0; w < layout.pipePoints.Length; w++)
            {
                // Each pipe starts as a line whose positions are the layout's polyline, with
                // LineToPipeImporter on the same object carrying the pipe type.
                var line = new GameObject("Pipe " + w).AddComponent<LineRenderer>();
                line.positionCount = layout.pipePoints[w].Length;
                for (int p = 0; p < line.positionCount; p++) line.SetPosition(p, layout.pipePoints[w][p]);
                var pipe = line.gameObject.AddComponent<LineToPipeImporter>();
                pipe.pipeType = layout.pipeTypes[w];
                pipe.snapEnd = true;
            }
            var experiment = new GameObject("Experiment");
            var state = experiment.AddComponent<SandboxStartState>();
            state.substratesClaimed = settings.startSubstrates;
            state.accessServerStartLevel = settings.accessServerStartLevel;
            state.crackAccessServers = settings.crackAccessServers;
            var verifier = experiment.AddComponent<SandboxVerifier>();
            // The sink ids are the distinct tags of the plan's sink instances, so two sinks of one
            // kind count once.
            verifier.sinkPrototypeIds = plan.instances.Where(i => i.machine.isSink).Select(i => (int)i.machine.tag).Distinct().ToArray();
            verifier.expectedSatisfiedSinkInputs = plan.filledSinkPoints;
            verifier.expectedSubstrateEffort = substrate;
            verifier.expectedAccessServerEfforts = perServer;
            // These are applied after the plan's expectations, so a command-line value such as
            // expectedSubstratesClaimed=3 overrides them.
            foreach (var (field, value) in verifierFields) field.SetValue(verifier, value);
        });
        // The verifier has spoken: its line is printed; a mismatch (an error) ends the game with 1.
        Application.logMessageReceived += (message, _, type) =>
        {
            // Only lines with the verifier's prefix end the run: LogType.Log quits with 0, and any
            // other log type quits with 1.
            if (message.StartsWith("[SandboxVerifier]")) Application.Quit(type == LogType.Log ? 0 : 1);
        };
        // A frame count of -1 lets the loop run until quit, and no input script is fed.
        return start::Program.Run("SandboxExperiment", -1, null);
    }

    /// <summary>
    /// Invariant formatting keeps '.' as the decimal point with two places, e.g. (1.50, 0.00,
    /// -2.25).
    /// </summary>
    static string show(UnityEngine.Vector3 v) => FormattableString.Invariant($"({v.x:F2}, {v.y:F2}, {v.z:F2})");
}
