/*
 * Builds node graphs by hand in a new World for each test. node makes a free-standing node from
 * connection-point prototypes, prop allocates a prop and attaches one node per array, and connect
 * links two points. After each change to the graph a test calls NodeLogic.updateIfNeeded to settle
 * it, then checks the satisfied, consuming, distanceFromProducer and item-type fields. Nothing
 * ticks: each test checks only the settled state right after updateIfNeeded.
 */
using System;
using System.Collections.Generic;
using Xunit;

// NodeLogic rules beyond src/Tests.cs: pass-through props, flexible inputs, machines passing consumption upstream,
// nodes waiting on node 0, unused inputs, and big-pipe contents.
public unsafe class NodeLogicTests {
    readonly World world = new World();
    readonly AllocatorContext allocator = new AllocatorContext();

    /// <summary>
    /// The fluid defaults to None, which the flexible-input and unused-input tests rely on.
    /// </summary>
    static ConnectionPointPrototype point(ConnectionPointType type, FluidPrototypeId fluid = FluidPrototypeId.None) =>
        new ConnectionPointPrototype { connectionType = type, staticItemType = fluid };

    Node* node(params ConnectionPointPrototype[] points) => world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>(points), allocator));

    /// <summary>
    /// Sets each node's owner and indexInOwner to match its place in the prop's node list, the link
    /// back from node to prop.
    /// </summary>
    Prop* prop(PropPrototypeId id, params ConnectionPointPrototype[][] nodes) {
        Prop* p = world.get(world.props.allocate(allocator));
        p->prototypeId = id;
        for (int i = 0; i < nodes.Length; i++) {
            NodeHandle h = NodeLogic.addNode(world, new List<ConnectionPointPrototype>(nodes[i]), allocator);
            world.get(h)->owner = p->getHandleToSelf();
            world.get(h)->indexInOwner = i;
            p->addNode(h);
        }
        return p;
    }

    ConnectionPoint* cp(Node* n, int i) => world.get(n->getConnectionPoint(i));
    ConnectionPoint* cp(Prop* p, int n, int i) => world.get(world.get(p->getNode(n))->getConnectionPoint(i));
    void connect(ConnectionPoint* a, ConnectionPoint* b) => NodeLogic.connect(world, a->getHandleToSelf(), b->getHandleToSelf());

    /// <summary>
    /// Each side has an outer point for a pipe and an inner point; the two inner points are joined,
    /// so fluid crosses from one outer point to the other.
    /// </summary>
    Prop* passThrough() {
        var side = new[] { point(ConnectionPointType.HiddenIntermediateOuter), point(ConnectionPointType.HiddenIntermediateInner) };
        Prop* p = prop(PropPrototypeId.PipePassThrough, side, side);
        connect(cp(p, 0, 1), cp(p, 1, 1));
        return p;
    }

    [Fact]
    public void passThroughCarriesFluidAsOneHop() {
        Node* source = node(point(ConnectionPointType.Output, FluidPrototypeId.Spark));
        Node* sink = node(point(ConnectionPointType.Input, FluidPrototypeId.Spark));
        Prop* pt = passThrough();
        // start is side 0's outer point and end is side 1's.
        ConnectionPoint* start = cp(pt, 0, 0), end = cp(pt, 1, 0);
        connect(cp(source, 0), start);
        connect(end, cp(sink, 0));
        NodeLogic.updateIfNeeded(world);

        Assert.True(sink->satisfied);
        // Both outer points carry the sink's demand upstream, so both consume.
        Assert.True(start->consuming && end->consuming);
        Assert.True(NodeLogic.isPassThrough(start->connectionType));
        Assert.True(NodeLogic.passThroughOtherSide(world, start) == end);
        Assert.True(NodeLogic.passThroughOtherSide(world, end) == start);
        // PipePassThroughBehaviour: the end is an output (one past the start), the start an input (one past its pipe)
        Assert.Equal(start->distanceFromProducer + 1, end->distanceFromProducer);
        // With the source at distance d, start is at d + 1 and end at d + 2.
        Assert.Equal(cp(source, 0)->distanceFromProducer + 1, start->distanceFromProducer);
        Assert.Equal(FluidPrototypeId.Spark, end->currentItemType);
    }

    [Fact]
    public void flexibleInputTakesAnyListedFluidAsItsOwn() {
        // Picks the first fluid not listed for the decrypter; it stays None only if every fluid is
        // listed.
        FluidPrototypeId listed = Constants.decrypterNodeFluidTypes[1];
        FluidPrototypeId unlisted = FluidPrototypeId.None;
        foreach (FluidPrototypeId f in Enum.GetValues(typeof(FluidPrototypeId)))
            if (f != FluidPrototypeId.None && Array.IndexOf(Constants.decrypterNodeFluidTypes, f) < 0) { unlisted = f; break; }
        // The decrypter's input names no fluid, so it is flexible.
        Prop* decrypter = prop(PropPrototypeId.Decrypter, new[] { point(ConnectionPointType.Input) });
        Node* wrong = node(point(ConnectionPointType.Output, unlisted));
        Node* right = node(point(ConnectionPointType.Output, listed));

        connect(cp(wrong, 0), cp(decrypter, 0, 0));
        NodeLogic.updateIfNeeded(world);
        // An unlisted fluid leaves the flexible input unsatisfied.
        Assert.False(world.get(decrypter->getNode(0))->satisfied);

        connect(cp(right, 0), cp(decrypter, 0, 0));
        NodeLogic.updateIfNeeded(world);
        Assert.True(world.get(decrypter->getNode(0))->satisfied);
        // Once fed a listed fluid, the input takes that fluid as its own static type.
        Assert.Equal(listed, cp(decrypter, 0, 0)->staticItemType);
    }

    [Fact]
    public void machineInputConsumesOnlyWhileItsOutputDoes() {
        Node* source = node(point(ConnectionPointType.Output, FluidPrototypeId.Spark));
        Node* machine = node(point(ConnectionPointType.Input, FluidPrototypeId.Spark), point(ConnectionPointType.Output, FluidPrototypeId.Flux));
        Node* sink = node(point(ConnectionPointType.Input, FluidPrototypeId.Flux));
        connect(cp(source, 0), cp(machine, 0));
        NodeLogic.updateIfNeeded(world);
        // The machine and its output are satisfied even with nothing downstream.
        Assert.True(machine->satisfied && cp(machine, 1)->satisfied);
        // Without a consumer downstream, neither the source nor the machine's input consumes.
        Assert.False(cp(source, 0)->consuming || cp(machine, 0)->consuming);

        connect(cp(machine, 1), cp(sink, 0));
        NodeLogic.updateIfNeeded(world);
        Assert.True(sink->satisfied);
        // A consuming sink makes the machine's output consume, and that consumption passes back
        // through its input to the source.
        Assert.True(cp(source, 0)->consuming && cp(machine, 0)->consuming && cp(machine, 1)->consuming);
    }

    [Fact]
    public void nodeDependingOnNode0WaitsForIt() {
        Prop* machine = prop(PropPrototypeId.Reducer,
            new[] { point(ConnectionPointType.Input, FluidPrototypeId.Spark) },
            new[] { point(ConnectionPointType.Input, FluidPrototypeId.Exo), point(ConnectionPointType.Output, FluidPrototypeId.Gel) });
        Node* node1 = world.get(machine->getNode(1));
        // The flag is set by hand, as nothing in prop sets it.
        node1->dependsOnNode0 = true;
        Node* exo = node(point(ConnectionPointType.Output, FluidPrototypeId.Exo));
        Node* spark = node(point(ConnectionPointType.Output, FluidPrototypeId.Spark));
        connect(cp(exo, 0), cp(machine, 1, 0));
        NodeLogic.updateIfNeeded(world);
        // Node 1's own Exo input is fed, yet it is still not satisfied.
        Assert.True(NodeLogic.ownInputsSatisfied(world, node1));
        Assert.False(node1->satisfied || cp(machine, 1, 1)->satisfied);

        connect(cp(spark, 0), cp(machine, 0, 0));
        NodeLogic.updateIfNeeded(world);
        // Only after node 0 gets its Spark do node 1 and its Gel output become satisfied.
        Assert.True(node1->satisfied && cp(machine, 1, 1)->satisfied);
    }

    [Fact]
    public void inputWithoutFluidIsUnused() {
        // The second input names no fluid and is left unconnected, yet it does not keep the node
        // from being satisfied.
        Node* n = node(point(ConnectionPointType.Input, FluidPrototypeId.Spark), point(ConnectionPointType.Input));
        Node* spark = node(point(ConnectionPointType.Output, FluidPrototypeId.Spark));
        connect(cp(spark, 0), cp(n, 0));
        NodeLogic.updateIfNeeded(world);
        Assert.True(n->satisfied);
    }

    [Fact]
    public void bigPipeSummaryCountsChannelsPerFluid() {
        var channels = new ConnectionPointPrototype[8];
        // Alternating types make points 0, 2, 4 and 6 outer channels and 1, 3, 5 and 7 inner.
        for (int i = 0; i < 8; i++) channels[i] = point(i % 2 == 0 ? ConnectionPointType.HiddenIntermediateOuter : ConnectionPointType.HiddenIntermediateInner);
        var big = new[] { new ConnectionPointPrototype { connectionType = ConnectionPointType.HiddenIntermediateOuter, pipeType = PipeType.Big } };
        // Both splitters share one big point, and the sphere joins them through its two points.
        Prop* splitter1 = prop(PropPrototypeId.BigPipeSplitter, big, channels);
        Prop* splitter2 = prop(PropPrototypeId.BigPipeSplitter, big, channels);
        var joint = new[] { point(ConnectionPointType.IntermediateConnection), point(ConnectionPointType.IntermediateConnection) };
        Prop* sphere = prop(PropPrototypeId.IntermediatePipeSphere, joint);
        connect(cp(splitter1, 0, 0), cp(sphere, 0, 0));
        connect(cp(sphere, 0, 1), cp(splitter2, 0, 0));
        connect(cp(node(point(ConnectionPointType.Output, FluidPrototypeId.Spark)), 0), cp(splitter1, 1, 0));
        // Spark enters splitter 1 on channel 0 and splitter 2 on channel 2.
        connect(cp(node(point(ConnectionPointType.Output, FluidPrototypeId.Spark)), 0), cp(splitter2, 1, 2));
        Node* exoSink = node(point(ConnectionPointType.Input, FluidPrototypeId.Exo));
        connect(cp(node(point(ConnectionPointType.Output, FluidPrototypeId.Exo)), 0), cp(splitter1, 1, 4));
        // Exo runs from splitter 1's channel 4 through the big pipe to splitter 2's channel 4.
        connect(cp(splitter2, 1, 4), cp(exoSink, 0));
        NodeLogic.updateIfNeeded(world);

        Assert.True(exoSink->satisfied);
        var summary = NodeLogic.summarizeBigPipeContents(world, new ConnectionPair(world, cp(splitter1, 0, 0)->getHandleToSelf(), cp(sphere, 0, 0)->getHandleToSelf()));
        // The counts match the four outer channels: Spark on 0 and on 2 gives 2, Exo on 4 gives 1,
        // and the empty channel 6 counts as None.
        Assert.Equal(3, summary.Count);
        Assert.Equal(2, summary[FluidPrototypeId.Spark]);
        Assert.Equal(1, summary[FluidPrototypeId.Exo]);
        Assert.Equal(1, summary[FluidPrototypeId.None]);

        NodeLogic.disconnect(world, cp(sphere, 0, 1));
        NodeLogic.updateIfNeeded(world);
        // Breaking the sphere's second link cuts the big pipe, so the Exo no longer reaches the
        // sink.
        Assert.False(exoSink->satisfied);
        // Afterwards splitter 1's inner point 5 has no connection.
        Assert.True(cp(splitter1, 1, 5)->connectedTo == ConnectionPointHandle.Null);
    }
}
