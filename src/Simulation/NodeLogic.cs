using System.Collections.Generic;

// The pipe network. Every connection point joins at most one other (connectedTo, both ways). Inputs and outputs belong
// to machines; every other type passes fluid on, its points paired inside their node (0-1, 2-3, ...), so each network
// is a chain. Hidden inner points link the two sides of a pass-through prop, and the channels of big-pipe splitters:
// a splitter's node 1 pairs outer ports (even) with inner points (odd), and while its big port (node 0, point 0) is
// piped, through joints only, to another splitter's, their inner points join pairwise.
// updateIfNeeded works out from scratch which outputs produce (PropLogic.outputPointSatisfied), where their fluid flows,
// which inputs it satisfies, which chains end in a consuming input, and which nodes are satisfied.
public static unsafe class NodeLogic {
    public static NodeHandle addNode(World world, List<ConnectionPointPrototype> connections, AllocatorContext allocator) {
        NodeHandle handle = world.nodes.allocate(allocator);
        Node* node = world.get(handle);
        for (int i = 0; i < connections.Count; i++) {
            ConnectionPointPrototype prototype = connections[i];
            ConnectionPointHandle cpHandle = world.connectionPoints.allocate(allocator);
            ConnectionPoint* cp = world.get(cpHandle);
            cp->owner = handle;
            cp->indexInOwner = i;
            cp->connectionType = prototype.connectionType;
            cp->staticItemType = prototype.staticItemType;
            cp->pipeType = prototype.pipeType;
            cp->positionRelativeToProp = (Vec3f)prototype.positionRelativeToProp;
            cp->directionRelativeToProp = (Vec3f)prototype.directionRelativeToProp;
            cp->distanceFromProducer = -1;
            node->addConnectionPoint(cpHandle);
        }
        return handle;
    }

    public static void removeNode(World world, NodeHandle handle) {
        Node* node = world.get(handle);
        for (int i = 0; i < node->connectionPointCount; i++) {
            ConnectionPointHandle cpHandle = node->getConnectionPoint(i);
            disconnect(world, cpHandle);
            world.connectionPoints.free(cpHandle);
        }
        world.nodes.free(handle);
    }

    public static void connect(World world, ConnectionPointHandle a, ConnectionPointHandle b) {
        SUtil.ReleaseAssert(a != b, "can't connect a connection point to itself");
        ConnectionPoint* pa = world.get(a);
        ConnectionPoint* pb = world.get(b);
        disconnect(world, pa);
        disconnect(world, pb);
        pa->connectedTo = b;
        pb->connectedTo = a;
    }

    public static void disconnect(World world, ConnectionPointHandle point) => disconnect(world, world.get(point));

    public static void disconnect(World world, ConnectionPoint* point) {
        ConnectionPoint* other = world.tryGet(point->connectedTo);
        if (other != null && other->connectedTo == point->getHandleToSelf()) other->connectedTo = ConnectionPointHandle.Null;
        point->connectedTo = ConnectionPointHandle.Null;
    }

    // Every point that isn't a machine's input or output passes fluid on (pipe joints, pass-through props, splitters).
    public static bool isPassThrough(ConnectionPointType type) =>
        type != ConnectionPointType.Input && type != ConnectionPointType.Output;

    // The point paired with this one in its node; null when it has none.
    static ConnectionPoint* pairOf(World world, ConnectionPoint* point) {
        Node* node = world.get(point->owner);
        int other = point->indexInOwner ^ 1;
        return other < node->connectionPointCount ? world.get(node->getConnectionPoint(other)) : null;
    }

    // The point paired with this one in its node; the point itself when it has no pair.
    public static ConnectionPoint* intermediateGetOtherSide(World world, ConnectionPoint* point) {
        ConnectionPoint* other = pairOf(world, point);
        return other != null ? other : point;
    }

    // Where a pipe walk goes on after arriving at a pass-through point: the paired point, or, where that is a hidden
    // inner point, across its hidden link to the far side's outer point. A point without a pair leads nowhere:
    // an unconnected, unowned point.
    public static ConnectionPoint* passThroughOtherSide(World world, ConnectionPoint* point) {
        ConnectionPoint* other = pairOf(world, point);
        if (other == null) return nowhere;
        if (other->connectionType != ConnectionPointType.HiddenIntermediateInner) return other;
        ConnectionPoint* far = world.tryGet(other->connectedTo);
        ConnectionPoint* beyond = far != null ? pairOf(world, far) : null;
        return beyond != null ? beyond : other;
    }

    static readonly ConnectionPoint* nowhere = (ConnectionPoint*)System.Runtime.InteropServices.NativeMemory.AllocZeroed((nuint)sizeof(ConnectionPoint));

    public static bool ownInputsSatisfied(World world, Node* node) {
        for (int i = 0; i < node->connectionPointCount; i++) {
            ConnectionPoint* cp = world.get(node->getConnectionPoint(i));
            if (cp->connectionType != ConnectionPointType.Input || cp->satisfied) continue;
            // an input with no fluid of its own that takes no choice of fluids is unused
            if (cp->staticItemType == FluidPrototypeId.None && flexibleFluids(world, cp) == null) continue;
            return false;
        }
        return true;
    }

    // The fluid kinds in a big pipe, from the splitters at its ends: each channel's fluid with how many channels carry it
    // (None for empty channels).
    public static Dictionary<FluidPrototypeId, int> summarizeBigPipeContents(World world, ConnectionPair pipe) {
        var result = new Dictionary<FluidPrototypeId, int>();
        Node* channels1 = splitterChannels(world, pipeEnd(world, world.tryGet(pipe.a)));
        Node* channels2 = splitterChannels(world, pipeEnd(world, world.tryGet(pipe.b)));
        if (channels1 == null) { channels1 = channels2; channels2 = null; }
        if (channels1 == null) return result;
        for (int i = 1; i < channels1->connectionPointCount; i += 2) {
            FluidPrototypeId fluid = world.get(channels1->getConnectionPoint(i))->currentItemType;
            if (fluid == FluidPrototypeId.None && channels2 != null && i < channels2->connectionPointCount) {
                fluid = world.get(channels2->getConnectionPoint(i))->currentItemType;
            }
            result.TryGetValue(fluid, out int count);
            result[fluid] = count + 1;
        }
        return result;
    }

    // Following pipe joints, the first point that isn't one; null at an open end.
    static ConnectionPoint* pipeEnd(World world, ConnectionPoint* point) {
        for (int guard = world.connectionPoints.slabs.size; point != null && guard > 0; guard--) {
            ConnectionPoint* other = pairOf(world, point);
            if (point->connectionType != ConnectionPointType.IntermediateConnection || other == null) return point;
            point = world.tryGet(other->connectedTo);
        }
        return null;
    }

    // The channel node of the splitter whose big port this is; null if it isn't one.
    static Node* splitterChannels(World world, ConnectionPoint* point) {
        if (point == null || point->indexInOwner != 0) return null;
        Node* node = world.get(point->owner);
        Prop* prop = world.tryGet(node->owner);
        if (prop == null || prop->prototypeId != PropPrototypeId.BigPipeSplitter || node->indexInOwner != 0 || prop->nodeCount < 2) return null;
        return world.get(prop->getNode(1));
    }

    static void joinBigPipeSplitters(World world) {
        for (int s = 0; s < world.props.slabs.size; s++) {
            Prop* prop = world.props.slabs.get(s);
            if (!prop->slabHeader.allocated || prop->prototypeId != PropPrototypeId.BigPipeSplitter || prop->nodeCount < 2) continue;
            ConnectionPoint* port = world.get(world.get(prop->getNode(0))->getConnectionPoint(0));
            ConnectionPoint* far = world.tryGet(port->connectedTo);
            Node* farChannels = far == null ? null : splitterChannels(world, pipeEnd(world, far));
            Node* channels = world.get(prop->getNode(1));
            if (farChannels == channels) farChannels = null;
            for (int i = 1; i < channels->connectionPointCount; i += 2) {
                ConnectionPointHandle inner = channels->getConnectionPoint(i);
                ConnectionPointHandle target = farChannels != null && i < farChannels->connectionPointCount
                    ? farChannels->getConnectionPoint(i) : ConnectionPointHandle.Null;
                if (world.get(inner)->connectedTo == target) continue;
                if (target == ConnectionPointHandle.Null) disconnect(world, inner);
                else connect(world, inner, target);
            }
        }
    }

    // Constants.getFlexibleInputFluids applies to the first input of node 0 (of every node, where it says so).
    static FluidPrototypeId[] flexibleFluids(World world, ConnectionPoint* point) {
        if (point->connectionType != ConnectionPointType.Input) return null;
        Node* node = world.get(point->owner);
        Prop* prop = world.tryGet(node->owner);
        if (prop == null) return null;
        FluidPrototypeId[] fluids = Constants.getFlexibleInputFluids(prop->prototypeId, out bool everyNode);
        if (fluids == null || !(everyNode || node->indexInOwner == 0)) return null;
        for (int i = 0; i < point->indexInOwner; i++) {
            if (world.get(node->getConnectionPoint(i))->connectionType == ConnectionPointType.Input) return null;
        }
        return fluids;
    }

    // A flexible input takes any of its fluids, and then holds it as its own.
    static bool accepts(World world, ConnectionPoint* input, FluidPrototypeId fluid) {
        if (fluid == FluidPrototypeId.None || !PropLogic.nodeGateOpen(world, world.get(input->owner))) return false;
        FluidPrototypeId[] flexible = flexibleFluids(world, input);
        if (flexible == null) return input->staticItemType == fluid;
        if (System.Array.IndexOf(flexible, fluid) < 0) return false;
        input->staticItemType = fluid;
        return true;
    }

    // Whether the node may work at all: its gate is open and, if it waits on node 0, node 0's inputs are satisfied.
    static bool nodeEnabled(World world, Node* node) {
        if (!PropLogic.nodeGateOpen(world, node)) return false;
        if (!node->dependsOnNode0) return true;
        Prop* prop = world.tryGet(node->owner);
        if (prop == null || prop->nodeCount == 0) return true;
        Node* node0 = world.get(prop->getNode(0));
        return node0 == node || (PropLogic.nodeGateOpen(world, node0) && ownInputsSatisfied(world, node0));
    }

    struct Chain {
        public int start, count;
        public ConnectionPoint* end;
        public bool consuming;
    }

    // scratch of updateIfNeeded, per thread (a server and a client may share the process)
    [System.ThreadStatic] static List<nint> outputs;
    [System.ThreadStatic] static List<nint> chainPoints;
    [System.ThreadStatic] static List<Chain> chains;

    // Sends an output's fluid down its chain, to the input (or open end, or other output) at the far end.
    // Every hop adds one to distanceFromProducer, except a hop onto a hidden inner point, so a pass-through prop
    // counts as one hop between its two outer ports.
    static void flood(World world, ConnectionPoint* output) {
        FluidPrototypeId fluid = output->staticItemType;
        output->satisfied = true;
        output->currentItemType = fluid;
        output->distanceFromProducer = 0;
        var chain = new Chain { start = chainPoints.Count };
        chainPoints.Add((nint)output);
        ConnectionPoint* cur = output;
        while (fluid != FluidPrototypeId.None) {
            ConnectionPoint* next = world.tryGet(cur->connectedTo);
            if (next == null || next->distanceFromProducer >= 0 || next->connectionType == ConnectionPointType.Output) break;
            int distance = cur->distanceFromProducer + (next->connectionType == ConnectionPointType.HiddenIntermediateInner ? 0 : 1);
            next->distanceFromProducer = distance;
            next->currentItemType = fluid;
            chainPoints.Add((nint)next);
            if (next->connectionType == ConnectionPointType.Input) {
                next->satisfied = accepts(world, next, fluid);
                chain.end = next;
                break;
            }
            next->satisfied = true;
            ConnectionPoint* other = pairOf(world, next);
            if (other == null || other->distanceFromProducer >= 0 || !isPassThrough(other->connectionType)) break;
            other->distanceFromProducer = distance + (other->connectionType == ConnectionPointType.HiddenIntermediateInner ? 0 : 1);
            other->currentItemType = fluid;
            other->satisfied = true;
            chainPoints.Add((nint)other);
            cur = other;
        }
        chain.count = chainPoints.Count - chain.start;
        chains.Add(chain);
    }

    public static void updateIfNeeded(World world) {
        joinBigPipeSplitters(world);

        (outputs ??= new List<nint>()).Clear();
        (chainPoints ??= new List<nint>()).Clear();
        (chains ??= new List<Chain>()).Clear();
        var points = world.connectionPoints.slabs;
        for (int i = 0; i < points.size; i++) {
            ConnectionPoint* cp = points.get(i);
            if (!cp->slabHeader.allocated) continue;
            cp->satisfied = false;
            cp->consuming = false;
            cp->currentItemType = FluidPrototypeId.None;
            cp->distanceFromProducer = -1;
            if (cp->connectionType == ConnectionPointType.Output) outputs.Add((nint)cp);
        }

        // Outputs start producing as the inputs they need fill; repeat until nothing more starts.
        bool progress = true;
        while (progress) {
            progress = false;
            foreach (nint o in outputs) {
                ConnectionPoint* output = (ConnectionPoint*)o;
                if (output->satisfied) continue;
                if (!nodeEnabled(world, world.get(output->owner)) || !PropLogic.outputPointSatisfied(world, output)) continue;
                flood(world, output);
                progress = true;
            }
        }

        // A chain consumes when the input at its end does, which in turn may depend on its machine's outputs consuming
        // (latest chains first: they are mostly downstream).
        progress = true;
        while (progress) {
            progress = false;
            for (int c = chains.Count - 1; c >= 0; c--) {
                Chain chain = chains[c];
                if (chain.consuming || chain.end == null || !PropLogic.inputPointConsuming(world, chain.end)) continue;
                chain.consuming = true;
                chains[c] = chain;
                for (int i = chain.start; i < chain.start + chain.count; i++) ((ConnectionPoint*)chainPoints[i])->consuming = true;
                progress = true;
            }
        }

        var nodes = world.nodes.slabs;
        for (int i = 0; i < nodes.size; i++) {
            Node* node = nodes.get(i);
            if (node->slabHeader.allocated) node->satisfied = nodeEnabled(world, node) && ownInputsSatisfied(world, node);
        }

        // Every pipe once; ConnectionPair puts the upstream end first.
        world.directedConnections.Clear();
        for (int i = 0; i < points.size; i++) {
            ConnectionPoint* a = points.get(i);
            if (!a->slabHeader.allocated) continue;
            ConnectionPoint* b = world.tryGet(a->connectedTo);
            if (b != null && a->slabHeader.index < b->slabHeader.index) world.directedConnections.Add(new ConnectionPair(world, b->connectedTo, a->connectedTo));
        }
    }
}
