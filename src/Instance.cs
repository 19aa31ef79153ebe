using System.Collections.Generic;

namespace SandboxGen
{
    // One machine of a plan (plan.instances[id]): which of its nodes run and what each wildcard input was given.
    public class Instance
    {
        public int id;
        public MachineDef machine;
        public bool isSource;
        public bool partial;                                            // a sink fed from leftovers, not every point filled
        public bool[] nodeUsed;
        public Dictionary<long, int> resolved = new Dictionary<long, int>();   // Planner.portKey -> resource of each input
        public int depth;                                               // production step, 0 for sources

        public string label => machine.name + " #" + id;
    }
}
