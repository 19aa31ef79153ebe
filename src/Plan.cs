using System.Collections.Generic;

namespace SandboxGen
{
    // What Planner.build makes of a solution: every machine to spawn, every pipe between their points, and what went wrong.
    public class Plan
    {
        public List<Instance> instances = new List<Instance>();
        public List<Wire> wires = new List<Wire>();
        public List<string> loops = new List<string>();      // "Wiring loop: ..." among the wired points
        public List<string> messages = new List<string>();   // "ERROR: ..." for what couldn't be wired
        public int filledSinkPoints;                         // wires that end on a sink
        public int[] leftoverOutputs;                        // per resource, outputs left unwired
    }
}
