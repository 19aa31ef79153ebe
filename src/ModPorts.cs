using System.Collections.Generic;

namespace SandboxGen
{
    public class Port
    {
        public int node;
        public int point;
        public int[] accepts;            // single-element for a fixed port; several for a wildcard
        public Port pair;                // the other half of a passthrough pair
        public bool passthrough;         // for an output that is part of a passthrough pair

        /// <summary>
        /// More than one accepted resource makes a port a wildcard. fixedResource reads only the
        /// first entry, so an empty accepts array throws here and in fixedResource.
        /// </summary>
        public bool isWildcard => accepts.Length > 1;
        public int fixedResource => accepts[0];

        public Port clone(int[] newAccepts = null)
        {
            // The clone keeps the same pair reference, and also the same accepts array unless a
            // new one is given. Pairing on the clone still points at the original's counterpart.
            return new Port { node = node, point = point, accepts = newAccepts ?? accepts, pair = pair, passthrough = passthrough };
        }
    }

    public class NodeDef
    {
        public List<Port> inputs = new List<Port>();
        public List<Port> outputs = new List<Port>();
        public bool dependsOnNode0;   // timed machine: every extra node waits on node 0
    }

    public class MachineDef
    {
        public string name;
        public int tag;
        public bool isSink;
        public long countMultiple = 1;  // placed machines must come in multiples of this
        public long maxCount = 0;       // > 0 caps how many may be placed
        public object userData;         // caller payload, untouched
        public List<NodeDef> nodes = new List<NodeDef>();

        // Marks every input/output pair holding the same single resource as a passthrough.
        public void pairPassthroughs()
        {
            foreach (NodeDef nd in nodes)
            {
                // Pairs are cleared first so that calling this again rebuilds pairs from scratch
                // instead of keeping stale ones.
                foreach (Port o in nd.outputs) { o.pair = null; o.passthrough = false; }
                foreach (Port i in nd.inputs) i.pair = null;
                // Each output pairs with at most one input (break), and each input with at most
                // one output (the null check). Only outputs carry the passthrough flag.
                foreach (Port o in nd.outputs)
                    foreach (Port i in nd.inputs)
                        if (i.pair == null && !i.isWildcard && !o.isWildcard && i.fixedResource == o.fixedResource)
                        {
                            i.pair = o; o.pair = i; o.passthrough = true;
                            break;
                        }
            }
        }
    }

    // A starting resource in the given count, from a machine with no inputs.
    public class SourceDef
    {
        public MachineDef machine;
        public long count;
    }
}
