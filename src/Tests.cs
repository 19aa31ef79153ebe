/*
 * Runs self-checks of the node connection logic, bit helpers, prop slab allocator, content-defined
 * chunking and WorldDiff encoding, each throwing an Exception through assert at its first failed
 * check. testsMain creates the shared allocator that the node and prop tests pass to addNode,
 * allocate and setupProp, then calls the tests in a fixed order. Each graph test installs a fresh
 * World as the game's current world, adds nodes from lists of connection point descriptions, links
 * them with NodeLogic.connect or disconnect, calls updateIfNeeded and then reads satisfied,
 * consuming, item type and distance state. The diff tests use deterministic pseudo-random byte
 * buffers, so every run sees the same data.
 */
using System;
using Standart.Hash.xxHash;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.CompilerServices;
using UnityEngine.UIElements;

/// <summary>
/// Marked unsafe because the tests hold raw pointers returned by world.get and dereference them
/// with -&gt;.
/// </summary>
public static unsafe class Tests{
    /// <summary>
    /// Shared by every node and prop test and by testSlabAllocator; it stays null until testsMain
    /// assigns it, so a single test called on its own needs it set first.
    /// </summary>
    static AllocatorContext allocator;
    /// <summary>
    /// Every false check throws the same plain Exception with a fixed message, which stops the
    /// whole run; only the stack trace shows which check failed.
    /// </summary>
    public static void assert(bool b){
        if(!b){
            throw new Exception("assert failed");
        }
    }
    /// <summary>
    /// A lone Output point with a static item type needs no connection: after one update the node
    /// and its point both report satisfied, and the point carries that type as currentItemType.
    /// </summary>
    public static void testOneOutput(){
        // Storing the new World as the game's current world and in a local gives each test an
        // empty graph without the nodes of earlier tests.
        var world = PiperMain.p.game.world = new World();
        // addNode takes one description per connection point and returns a handle that world.get
        // turns into a node pointer; the tests treat list position as the index later given to
        // getConnectionPoint.
        var node = world.get(NodeLogic.addNode(world, new(){new(){
            connectionType = ConnectionPointType.Output,
            staticItemType = FluidPrototypeId.Spark
        }}, allocator));
        // State is read only after updateIfNeeded; every test calls it after adding or changing
        // connections and before asserting.
        NodeLogic.updateIfNeeded(world);
        assert(node->satisfied);
        assert(world.get(node->getConnectionPoint(0))->satisfied);
        assert(world.get(node->getConnectionPoint(0))->currentItemType == FluidPrototypeId.Spark);
    }
    /// <summary>
    /// A Spark Input starts unsatisfied while unconnected, at node and point level, and becomes
    /// satisfied once linked to a Spark Output and updated again.
    /// </summary>
    public static void testOneInputOneOutput(){
        var world = PiperMain.p.game.world = new World();
        var node1 = world.get(NodeLogic.addNode(world, new(){new(){
            connectionType = ConnectionPointType.Output,
            staticItemType = FluidPrototypeId.Spark
        }}, allocator));
        var node2 = world.get(NodeLogic.addNode(world, new(){new(){
            connectionType = ConnectionPointType.Input,
            staticItemType = FluidPrototypeId.Spark
        }}, allocator));
        NodeLogic.updateIfNeeded(world);
        assert(!node2->satisfied);
        assert(!world.get(node2->getConnectionPoint(0))->satisfied);
        NodeLogic.connect(world, node1->getConnectionPoint(0), node2->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        assert(node2->satisfied);
        assert(world.get(node2->getConnectionPoint(0))->satisfied);
    }
    /// <summary>
    /// Chains producer, two-point intermediate and consumer: feeding one intermediate point
    /// satisfies both of its points even while the other is still open, and the consumer becomes
    /// satisfied only after the second link and update.
    /// </summary>
    public static void testIntermediate(){
        var world = PiperMain.p.game.world = new World();
        var node1 = world.get(NodeLogic.addNode(world, new(){new(){
            connectionType = ConnectionPointType.Output,
            staticItemType = FluidPrototypeId.Spark
        }}, allocator));
        var node2 = world.get(NodeLogic.addNode(world, new(){new(){
            // Intermediate points get no staticItemType; testIntermediateWrongType shows they take
            // the type of the producer they are fed from.
            connectionType = ConnectionPointType.IntermediateConnection
        },new(){
            connectionType = ConnectionPointType.IntermediateConnection,
        }}, allocator));
        var node3 = world.get(NodeLogic.addNode(world, new(){new(){
            connectionType = ConnectionPointType.Input,
            staticItemType = FluidPrototypeId.Spark
        }}, allocator));
        NodeLogic.connect(world, node1->getConnectionPoint(0), node2->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        assert(node2->satisfied);
        assert(world.get(node2->getConnectionPoint(0))->satisfied);
        assert(world.get(node2->getConnectionPoint(1))->satisfied);
        assert(!node3->satisfied);
        assert(!world.get(node3->getConnectionPoint(0))->satisfied);
        NodeLogic.connect(world, node2->getConnectionPoint(1), node3->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        assert(node2->satisfied);
        assert(world.get(node2->getConnectionPoint(0))->satisfied);
        assert(world.get(node2->getConnectionPoint(1))->satisfied);
        assert(node3->satisfied);
        assert(world.get(node3->getConnectionPoint(0))->satisfied);
    }
    /// <summary>
    /// Same chain as testIntermediate, but the producer emits Exo while the consumer wants Spark:
    /// both intermediate points carry Exo and stay satisfied, and the Spark Input stays unsatisfied
    /// even after it is connected.
    /// </summary>
    public static void testIntermediateWrongType(){
        var world = PiperMain.p.game.world = new World();
        var node1 = world.get(NodeLogic.addNode(world, new(){new(){
            connectionType = ConnectionPointType.Output,
            staticItemType = FluidPrototypeId.Exo
        }}, allocator));
        var node2 = world.get(NodeLogic.addNode(world, new(){new(){
            connectionType = ConnectionPointType.IntermediateConnection
        },new(){
            connectionType = ConnectionPointType.IntermediateConnection,
        }}, allocator));
        var node3 = world.get(NodeLogic.addNode(world, new(){new(){
            connectionType = ConnectionPointType.Input,
            staticItemType = FluidPrototypeId.Spark
        }}, allocator));
        NodeLogic.connect(world, node1->getConnectionPoint(0), node2->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        assert(node2->satisfied);
        assert(world.get(node2->getConnectionPoint(0))->satisfied);
        assert(world.get(node2->getConnectionPoint(0))->currentItemType == FluidPrototypeId.Exo);
        assert(world.get(node2->getConnectionPoint(1))->satisfied);
        assert(world.get(node2->getConnectionPoint(1))->currentItemType == FluidPrototypeId.Exo);
        assert(!node3->satisfied);
        assert(!world.get(node3->getConnectionPoint(0))->satisfied);
        // The link is made, yet the type mismatch keeps node3 unsatisfied while nothing on the
        // intermediate side changes.
        NodeLogic.connect(world, node2->getConnectionPoint(1), node3->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        assert(node2->satisfied);
        assert(world.get(node2->getConnectionPoint(0))->satisfied);
        assert(world.get(node2->getConnectionPoint(0))->currentItemType == FluidPrototypeId.Exo);
        assert(world.get(node2->getConnectionPoint(1))->satisfied);
        assert(world.get(node2->getConnectionPoint(1))->currentItemType == FluidPrototypeId.Exo);
        assert(!node3->satisfied);
        assert(!world.get(node3->getConnectionPoint(0))->satisfied);
    }
    /// <summary>
    /// A node with two Inputs, Spark at point 0 and Exo at point 1, is satisfied only when every
    /// input is: after the Spark link point 0 alone is satisfied, and the node follows only once
    /// the Exo link is added.
    /// </summary>
    public static void testMakeASandwich(){
        var world = PiperMain.p.game.world = new World();
        var node1 = world.get(NodeLogic.addNode(world, new(){new(){
            connectionType = ConnectionPointType.Output,
            staticItemType = FluidPrototypeId.Spark
        }}, allocator));
        var node2 = world.get(NodeLogic.addNode(world, new(){new(){
            connectionType = ConnectionPointType.Output,
            staticItemType = FluidPrototypeId.Exo,
        }}, allocator));
        var node3 = world.get(NodeLogic.addNode(world, new(){new(){
            connectionType = ConnectionPointType.Input,
            staticItemType = FluidPrototypeId.Spark
        },new(){
            connectionType = ConnectionPointType.Input,
            staticItemType = FluidPrototypeId.Exo
        }}, allocator));
        NodeLogic.connect(world, node1->getConnectionPoint(0), node3->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        assert(!node3->satisfied);
        assert(world.get(node3->getConnectionPoint(0))->satisfied);
        assert(!world.get(node3->getConnectionPoint(1))->satisfied);
        NodeLogic.connect(world, node2->getConnectionPoint(0), node3->getConnectionPoint(1));
        NodeLogic.updateIfNeeded(world);
        assert(node3->satisfied);
        assert(world.get(node3->getConnectionPoint(0))->satisfied);
        assert(world.get(node3->getConnectionPoint(1))->satisfied);
    }
    /// <summary>
    /// Checks that link orientation and distanceFromProducer follow the flow of items, not the
    /// argument order of connect. Along producer, intermediate and consumer the distance rises by
    /// one per point, internal hop included: producer point 0, intermediate points 1 and 2,
    /// consumer 3.
    /// </summary>
    public static void testConnectionDirection(){
        var world = PiperMain.p.game.world = new World();
        var pNode1 = world.get(NodeLogic.addNode(world, new()
        {
            new()
            {
                connectionType = ConnectionPointType.Output,
                staticItemType = FluidPrototypeId.Spark
            }
        }, allocator));
        var pNode2 = world.get(NodeLogic.addNode(world, new()
        {
            new()
            {
                connectionType = ConnectionPointType.Input,
                staticItemType = FluidPrototypeId.Spark
            }
        }, allocator));
        var pNodeM = world.get(NodeLogic.addNode(world, new()
        {
            new()
            {
                connectionType = ConnectionPointType.IntermediateConnection
            },
            new ()
            {
                connectionType = ConnectionPointType.IntermediateConnection,
            }
        }, allocator));
        // Both calls pass the downstream side first and wire the intermediate's point 1 before its
        // point 0, the reverse of the flow.
        NodeLogic.connect(world, pNode2->getConnectionPoint(0), pNodeM->getConnectionPoint(1));
        NodeLogic.connect(world, pNodeM->getConnectionPoint(0), pNode1->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        assert(world.get(pNode1->getConnectionPoint(0))->distanceFromProducer == 0);
        assert(world.get(pNodeM->getConnectionPoint(0))->distanceFromProducer == 1);
        assert(world.get(pNodeM->getConnectionPoint(1))->distanceFromProducer == 2);
        assert(world.get(pNode2->getConnectionPoint(0))->distanceFromProducer == 3);
        // Exactly two directed entries, one per connect call, so the step between the
        // intermediate's own two points is not stored here.
        assert(world.directedConnections.Count == 2);
        // A newly built entry must compare equal to the stored one for Contains to succeed, and
        // each is oriented producer side first.
        assert(world.directedConnections.Contains(new(world, pNode1->getConnectionPoint(0), pNodeM->getConnectionPoint(0))));
        assert(world.directedConnections.Contains(new(world, pNodeM->getConnectionPoint(1), pNode2->getConnectionPoint(0))));
    }
    /// <summary>
    /// With no producer reachable, distanceFromProducer stays at -1 on intermediate points, both
    /// when they are only linked to each other and when fed from the Aether Output of a node whose
    /// Spark Input is unconnected.
    /// </summary>
    public static void testUnsatisfiedIntermediates(){
        var world = PiperMain.p.game.world = new World();
        //two unconnected intermediates
        //assert both have distance from producer -1
        var pNodeI1 = world.get(NodeLogic.addNode(world, new()
        {
            new ()
            {
                connectionType = ConnectionPointType.IntermediateConnection,
            },
            new ()
            {
                connectionType = ConnectionPointType.IntermediateConnection,
            }
        }, allocator));
        var pNodeI2 = world.get(NodeLogic.addNode(world, new()
        {
            new ()
            {
                connectionType = ConnectionPointType.IntermediateConnection,
            },
            new ()
            {
                connectionType = ConnectionPointType.IntermediateConnection,
            }
        }, allocator));
        NodeLogic.connect(world, pNodeI1->getConnectionPoint(1), pNodeI2->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        assert(pNodeI1->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(pNodeI1->getConnectionPoint(1).p->distanceFromProducer == -1);
        assert(pNodeI2->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(pNodeI2->getConnectionPoint(0).p->distanceFromProducer == -1);
        //repeat the above test but add unsatisfied input and output nodes
        var pNodeI3 = world.get(NodeLogic.addNode(world, new()
        {
            new ()
            {
                connectionType = ConnectionPointType.Input,
                staticItemType = FluidPrototypeId.Spark
            },
            new ()
            {
                connectionType = ConnectionPointType.Output,
                staticItemType = FluidPrototypeId.Aether,
            },
        }, allocator));
        // Point 1 of pNodeI3 is its Aether Output; its Spark Input at point 0 has nothing
        // connected, and the intermediates fed from it still read -1.
        NodeLogic.connect(world, pNodeI1->getConnectionPoint(0), pNodeI3->getConnectionPoint(1));
        NodeLogic.updateIfNeeded(world);
        assert(pNodeI1->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(pNodeI1->getConnectionPoint(1).p->distanceFromProducer == -1);
        assert(pNodeI2->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(pNodeI2->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(pNodeI3->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(pNodeI3->getConnectionPoint(0).p->distanceFromProducer == -1);
    }
    /// <summary>
    /// Separates satisfied from consuming. An open chain ending at an intermediate is satisfied on
    /// every point but consuming on none; closing it with the Spark Input makes every point
    /// consuming; breaking the middle link leaves the upstream side satisfied but not consuming and
    /// the downstream side neither.
    /// </summary>
    public static void testIsConsuming(){
        var world = PiperMain.p.game.world = new World();
        var pNode1 = world.get(NodeLogic.addNode(world, new()
        {
            new ()
            {
                connectionType = ConnectionPointType.Output,
                staticItemType = FluidPrototypeId.Spark,
            }
        }, allocator));
        var pNodeI1 = world.get(NodeLogic.addNode(world, new()
        {
            new ()
            {
                connectionType = ConnectionPointType.IntermediateConnection,
            }, new ()
            {
                connectionType = ConnectionPointType.IntermediateConnection,
            }
        }, allocator));
        var pNodeI2 = world.get(NodeLogic.addNode(world, new()
        {
            new ()
            {
                connectionType = ConnectionPointType.IntermediateConnection,
            }, new ()
            {
                connectionType = ConnectionPointType.IntermediateConnection,
            }
        }, allocator));
        var pNode2 = world.get(NodeLogic.addNode(world, new()
        {
            new ()
            {
                connectionType = ConnectionPointType.Input,
                staticItemType = FluidPrototypeId.Spark,
            }
        }, allocator));
        NodeLogic.connect(world, pNode1->getConnectionPoint(0), pNodeI1->getConnectionPoint(0));
        NodeLogic.connect(world, pNodeI1->getConnectionPoint(1), pNodeI2->getConnectionPoint(0));
        //all connections should be satisfied but not consuming since the last piece is missing
        NodeLogic.updateIfNeeded(world);
        assert(world.get(pNode1->getConnectionPoint(0))->satisfied);
        assert(!world.get(pNode1->getConnectionPoint(0))->consuming);
        assert(world.get(pNodeI1->getConnectionPoint(0))->satisfied);
        assert(!world.get(pNodeI1->getConnectionPoint(0))->consuming);
        assert(world.get(pNodeI1->getConnectionPoint(1))->satisfied);
        assert(!world.get(pNodeI1->getConnectionPoint(1))->consuming);
        assert(world.get(pNodeI2->getConnectionPoint(0))->satisfied);
        assert(!world.get(pNodeI2->getConnectionPoint(0))->consuming);
        assert(world.get(pNodeI2->getConnectionPoint(1))->satisfied);
        assert(!world.get(pNodeI2->getConnectionPoint(1))->consuming);
        assert(!world.get(pNode2->getConnectionPoint(0))->satisfied);
        assert(!world.get(pNode2->getConnectionPoint(0))->consuming);
        // Closing the chain at the Spark Input is the only change between the two blocks of
        // checks, and it turns consuming on along the whole path, producer included.
        NodeLogic.connect(world, pNodeI2->getConnectionPoint(1), pNode2->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        assert(world.get(pNode1->getConnectionPoint(0))->satisfied);
        assert(world.get(pNode1->getConnectionPoint(0))->consuming);
        assert(world.get(pNodeI1->getConnectionPoint(0))->satisfied);
        assert(world.get(pNodeI1->getConnectionPoint(0))->consuming);
        assert(world.get(pNodeI1->getConnectionPoint(1))->satisfied);
        assert(world.get(pNodeI1->getConnectionPoint(1))->consuming);
        assert(world.get(pNodeI2->getConnectionPoint(0))->satisfied);
        assert(world.get(pNodeI2->getConnectionPoint(0))->consuming);
        assert(world.get(pNodeI2->getConnectionPoint(1))->satisfied);
        assert(world.get(pNodeI2->getConnectionPoint(1))->consuming);
        assert(world.get(pNode2->getConnectionPoint(0))->satisfied);
        assert(world.get(pNode2->getConnectionPoint(0))->consuming);
        // disconnect takes a single point; the checks that follow show the link between pNodeI1
        // point 1 and pNodeI2 point 0 is gone, so pNodeI2 and pNode2 lose their supply.
        NodeLogic.disconnect(world, pNodeI2->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        assert(world.get(pNode1->getConnectionPoint(0))->satisfied);
        assert(!world.get(pNode1->getConnectionPoint(0))->consuming);
        assert(world.get(pNodeI1->getConnectionPoint(0))->satisfied);
        assert(!world.get(pNodeI1->getConnectionPoint(0))->consuming);
        assert(world.get(pNodeI1->getConnectionPoint(1))->satisfied);
        assert(!world.get(pNodeI1->getConnectionPoint(1))->consuming);
        assert(!world.get(pNodeI2->getConnectionPoint(0))->satisfied);
        assert(!world.get(pNodeI2->getConnectionPoint(0))->consuming);
        assert(!world.get(pNodeI2->getConnectionPoint(1))->satisfied);
        assert(!world.get(pNodeI2->getConnectionPoint(1))->consuming);
        assert(!world.get(pNode2->getConnectionPoint(0))->satisfied);
        assert(!world.get(pNode2->getConnectionPoint(0))->consuming);
    }
    /// <summary>
    /// Builds two BigPipeSplitter props, each with node 0 and node 1. A Spark Output feeds node 1
    /// of the first and a Spark Input hangs on node 1 of the second. After point 0 of the two node
    /// 0s is joined and the world updated, points 1 and 3 of the two node 1s are linked and the
    /// Input is satisfied; disconnecting clears those links on both sides.
    /// </summary>
    public static void testBigPipeSplitter()
    {
        var world = PiperMain.p.game.world = new World();
        // Allocates a prop, sets its prototype to BigPipeSplitter before calling
        // PropLogic.setupProp on it, and returns the handle; callers fetch pointers again with
        // world.get.
        PropHandle makeSplitter()
        {
            var ph = world.props.allocate(allocator);
            var p = world.get(ph);
            p->prototypeId = PropPrototypeId.BigPipeSplitter;
            PropLogic.setupProp(world, p, allocator);
            return ph;
        }
        // PipeEnlargement is unlocked before any splitter exists or is connected.
        world.data.researchData.setUnlocked(ResearchId.PipeEnlargement, true);
        var splitterHandle1 = makeSplitter();
        var splitterHandle2 = makeSplitter();
        var splitter1 = world.get(splitterHandle1);
        var splitter2 = world.get(splitterHandle2);
        // Node 1 of each splitter is where the plug nodes attach, at point 0; its points 1 and 3
        // are checked later.
        var largeNodeHandle1 = (*splitter1).getNode(1);
        var largeNodeHandle2 = (*splitter2).getNode(1);
        var plugNode1 = world.get(NodeLogic.addNode(world, new()
        {
            new ()
            {
                connectionType = ConnectionPointType.Output,
                staticItemType = FluidPrototypeId.Spark
            }
        }, allocator));
        var plugNode2 = world.get(NodeLogic.addNode(world, new()
        {
            new ()
            {
                connectionType = ConnectionPointType.Input,
                staticItemType = FluidPrototypeId.Spark
            }
        }, allocator));
        NodeLogic.connect(world, plugNode1->getConnectionPoint(0), world.get(largeNodeHandle1)->getConnectionPoint(0));
        NodeLogic.connect(world, plugNode2->getConnectionPoint(0), world.get(largeNodeHandle2)->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);
        assert(!plugNode2->satisfied);
        // tryGet on connectedTo gives null when the point has no partner, which is how this test
        // checks for a missing link.
        assert(world.tryGet(world.get(world.get(largeNodeHandle1)->getConnectionPoint(1))->connectedTo) == null);
        var cp1 = world.get(splitter1->getNode(0))->getConnectionPoint(0);
        var cp2 = world.get(splitter2->getNode(0))->getConnectionPoint(0);
        // Only node 0 point 0 of each splitter is linked directly; the node 1 links checked below
        // appear after the update.
        NodeLogic.connect(world, cp1, cp2);
        NodeLogic.updateIfNeeded(world);
        var ncp1 = world.get(largeNodeHandle1)->getConnectionPoint(1);
        var ncp2 = world.get(largeNodeHandle2)->getConnectionPoint(1);
        var ncp3 = world.get(largeNodeHandle1)->getConnectionPoint(3);
        var ncp4 = world.get(largeNodeHandle2)->getConnectionPoint(3);
        // Links pair point 1 with point 1 and point 3 with point 3.
        assert(world.get(ncp1)->connectedTo.Equals(ncp2));
        assert(world.get(ncp3)->connectedTo.Equals(ncp4));
        //assert plugnode2 is satisfied
        assert(plugNode2->satisfied);
        assert(world.get(plugNode2->getConnectionPoint(0))->currentItemType == FluidPrototypeId.Spark);
        //unpiece splitter 1
        NodeLogic.disconnect(world, cp1);
        NodeLogic.updateIfNeeded(world);
        // Both sides are cleared, not just one direction.
        assert(world.tryGet(world.get(ncp1)->connectedTo) == null);
        assert(world.tryGet(world.get(ncp2)->connectedTo) == null);
        //assert unsatisfied
        assert(!plugNode2->satisfied);
    }
    /// <summary>
    /// A new PropAllocator must hold at least two free slabs. Allocation hands out the lowest free
    /// slab first and sets its header index to position plus one (slab 0 gets 1, slab 1 gets 2);
    /// freeing clears allocated and makes tryGet on the old handles return null, and later
    /// allocations reuse slab 0 then slab 1 with the same indices.
    /// </summary>
    public static void testSlabAllocator()
    {
        var world = new PropAllocator();
        assert(world.slabs.size>=2);

        var slab0 = world.slabs.get(0);
        assert(!slab0->slabHeader.allocated);
        var slab1 = world.slabs.get(1);
        assert(!slab1->slabHeader.allocated);

        var ph1 = world.allocate(allocator);
        // Casting both pointers to nint compares addresses: the prop returned for the handle
        // starts at the slab itself.
        assert((nint)world.get(ph1)==(nint)slab0);
        assert(slab0->slabHeader.allocated);
        assert(slab0->slabHeader.index==1);

        var ph2 = world.allocate(allocator);
        assert((nint)world.get(ph2)==(nint)slab1);
        assert(slab1->slabHeader.allocated);
        assert(slab1->slabHeader.index==2);

        world.free(ph1);
        world.free(ph2);
        // Stale handles must miss through tryGet, checked while both slabs are still free and
        // before any reallocation.
        assert(world.tryGet(ph1)==null);
        assert(world.tryGet(ph2)==null);
        assert(!slab0->slabHeader.allocated);
        assert(!slab1->slabHeader.allocated);

        var ph3 = world.allocate(allocator);
        assert((nint)world.get(ph3)==(nint)slab0);
        assert(slab0->slabHeader.allocated);
        assert(slab0->slabHeader.index==1);
        var ph4 = world.allocate(allocator);
        assert((nint)world.get(ph4)==(nint)slab1);
        assert(slab1->slabHeader.allocated);
        assert(slab1->slabHeader.index==2);
    }
    /// <summary>
    /// Walks a single set bit through all 32 positions of an int, position 31 being the sign bit,
    /// and checks that exactly that bit reads true; clearing it again returns a to 0 before the
    /// next position.
    /// </summary>
    public static void testBit32()
    {
        int a = 0;
        for(var i = 0; i < 32; i++)
        {
            Bit.set(ref a, i, true);
            for(var j = 0; j < 32; j++)
            {
                if(i == j)
                {
                    assert(Bit.get(a, j) == true);
                }else
                {
                    assert(Bit.get(a, j) == false);
                }
            }
            Bit.set(ref a, i, false);
        }
    }
    /// <summary>
    /// Same walk over the 8 bits of a byte value.
    /// </summary>
    public static void testBit8()
    {
        byte a = 0;
        for(var i = 0; i < 8; i++)
        {
            Bit.set(ref a, i, true);
            for(var j = 0; j < 8; j++)
            {
                if(i == j)
                {
                    assert(Bit.get(a, j) == true);
                }else
                {
                    assert(Bit.get(a, j) == false);
                }
            }
            Bit.set(ref a, i, false);
        }
    }

    // ---------------- WorldDiff / ChunkMap invariants ----------------

    static byte[] makePseudoRandomBytes(int length, int seed)
    {
        var result = new byte[length];
        // xorshift32 generator (shifts 13, 17, 5) keeping the low byte of each state, so a seed
        // always yields the same bytes. OR-ing in 1 keeps the state nonzero, since a zero state
        // would stay zero forever; it also means seeds 0 and 1 both start from state 1 and give
        // identical output.
        uint state = (uint)seed | 1u;
        for (var i = 0; i < length; i++)
        {
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            result[i] = (byte)state;
        }
        return result;
    }

    /// <summary>
    /// Splitting the same 50,000 bytes twice must give the same chunk list. Then one byte at 25,000
    /// has all 8 bits flipped in a copy; with the length unchanged, more than 20 chunks must match
    /// from the start and more than 20 from the end, so the change only disturbs chunks near the
    /// edit.
    /// </summary>
    public static void testCdcDeterministic()
    {
        var bytes = makePseudoRandomBytes(50_000, 1);
        var split1 = new List<ContentDefinedChunkRef>();
        var split2 = new List<ContentDefinedChunkRef>();
        // fixed pins the array so the byte pointer handed to split stays valid during the call.
        fixed (byte* fp = bytes)
        {
            ContentDefinedChunker.split(fp, bytes.Length, split1);
            ContentDefinedChunker.split(fp, bytes.Length, split2);
        }
        assert(split1.Count == split2.Count);
        for (var i = 0; i < split1.Count; i++)
        {
            assert(split1[i].offset == split2[i].offset && split1[i].length == split2[i].length);
        }
        // Edit one byte in the middle and verify most of the chunk list is still the suffix tail.
        var edited = (byte[])bytes.Clone();
        edited[25_000] ^= 0xff;
        var splitEdited = new List<ContentDefinedChunkRef>();
        fixed (byte* fp = edited)
        {
            ContentDefinedChunker.split(fp, edited.Length, splitEdited);
        }
        var matchedPrefix = 0;
        var minLen = Math.Min(split1.Count, splitEdited.Count);
        for (var i = 0; i < minLen; i++)
        {
            // A chunk matches only if offset and length both agree; the first mismatch ends the
            // prefix count.
            if (split1[i].offset != splitEdited[i].offset || split1[i].length != splitEdited[i].length) break;
            matchedPrefix++;
        }
        assert(matchedPrefix > 20); // most chunks are still aligned after the prefix
        var matchedSuffix = 0;
        // i runs from 1 to minLen, so Count - i walks both lists backwards from their last chunk
        // without going below index 0 in the shorter one.
        for (var i = 1; i <= minLen; i++)
        {
            var a = split1[split1.Count - i];
            var b = splitEdited[splitEdited.Count - i];
            if (a.offset != b.offset || a.length != b.length) break;
            matchedSuffix++;
        }
        assert(matchedSuffix > 20); // and most chunks are aligned in the suffix
    }

    /// <summary>
    /// Splits bytes into content-defined chunks, leaving the chunk list in scratch, and maps the
    /// xxHash64 of each chunk's bytes with seed 0 to its chunk ref. TryAdd keeps the first chunk
    /// when two chunks hash the same, for example repeated content. The tests then pass the same
    /// scratch list to encode as newScratchChunks.
    /// </summary>
    static Dictionary<ulong, ContentDefinedChunkRef> buildChunkIndex(byte[] bytes, List<ContentDefinedChunkRef> scratch)
    {
        var index = new Dictionary<ulong, ContentDefinedChunkRef>();
        fixed (byte* fp = bytes)
        {
            ContentDefinedChunker.split(fp, bytes.Length, scratch);
            for (var i = 0; i < scratch.Count; i++)
            {
                var r = scratch[i];
                // Hashes length bytes starting at offset inside the pinned buffer.
                var h = xxHash64.ComputeHash(fp + r.offset, r.length, 0ul);
                index.TryAdd(h, r);
            }
        }
        return index;
    }

    /// <summary>
    /// Encoding a buffer against itself must round-trip to the same 10,000 bytes with newId 2, and
    /// the diff must stay under a quarter of the input, 2,500 bytes.
    /// </summary>
    public static void testDiffRoundTripIdentical()
    {
        var bytes = makePseudoRandomBytes(10_000, 2);
        var scratch = new List<ContentDefinedChunkRef>();
        var anchorIndex = buildChunkIndex(bytes, scratch);
        var diff = WorldDiff.encode(anchorId: 1, anchorBytes: bytes, anchorIndex: anchorIndex,
            newId: 2, newBytes: bytes, newScratchChunks: scratch);
        var decoded = WorldDiff.decode(diff, bytes, out var newId);
        assert(newId == 2);
        assert(decoded.Length == bytes.Length);
        for (var i = 0; i < bytes.Length; i++) assert(decoded[i] == bytes[i]);
        // Identical world should diff to ~empty (just header bytes).
        assert(diff.Length < bytes.Length / 4);
    }

    /// <summary>
    /// An anchorId of uint.MaxValue with null anchor bytes and index gives a diff that needs no
    /// anchor: peekAnchorId reads that id back from the diff alone, and decode with a null anchor
    /// reproduces all 8,000 bytes and newId 1.
    /// </summary>
    public static void testDiffRoundTripNoAnchor()
    {
        var bytes = makePseudoRandomBytes(8_000, 3);
        var scratch = new List<ContentDefinedChunkRef>();
        var diff = WorldDiff.encode(anchorId: uint.MaxValue, anchorBytes: null, anchorIndex: null,
            newId: 1, newBytes: bytes, newScratchChunks: scratch);
        assert(WorldDiff.peekAnchorId(diff) == uint.MaxValue);
        var decoded = WorldDiff.decode(diff, anchorBytes: null, out var newId);
        assert(newId == 1);
        assert(decoded.Length == bytes.Length);
        for (var i = 0; i < bytes.Length; i++) assert(decoded[i] == bytes[i]);
    }

    /// <summary>
    /// Overwrites 1,024 bytes at offsets 20,000 to 21,023 of a 40,000 byte copy, keeping its
    /// length, and checks the decoded result byte for byte; the diff must stay under 40,000 / 3 =
    /// 13,333 bytes.
    /// </summary>
    public static void testDiffRoundTripRandomEdit()
    {
        var anchor = makePseudoRandomBytes(40_000, 4);
        var newBytes = (byte[])anchor.Clone();
        // Insert a 1KB region of fresh random bytes into the middle so the diff has to splice.
        var filler = makePseudoRandomBytes(1024, 99);
        Array.Copy(filler, 0, newBytes, 20_000, filler.Length);
        var scratch = new List<ContentDefinedChunkRef>();
        var anchorIndex = buildChunkIndex(anchor, scratch);
        var diff = WorldDiff.encode(anchorId: 1, anchorBytes: anchor, anchorIndex: anchorIndex,
            newId: 2, newBytes: newBytes, newScratchChunks: scratch);
        var decoded = WorldDiff.decode(diff, anchor, out _);
        assert(decoded.Length == newBytes.Length);
        for (var i = 0; i < newBytes.Length; i++) assert(decoded[i] == newBytes[i]);
        // The diff should be much smaller than the new world bytes (most chunks were unchanged).
        assert(diff.Length < newBytes.Length / 3);
    }

    /// <summary>
    /// Builds a 42,000 byte buffer: anchor bytes 0 to 19,999, then 2,000 new bytes, then the rest
    /// of the anchor shifted 2,000 later. Matching chunks sit at other offsets than in the anchor,
    /// yet decoding must be exact and the diff under 21,000 bytes.
    /// </summary>
    public static void testDiffRoundTripInsertion()
    {
        var anchor = makePseudoRandomBytes(40_000, 5);
        var filler = makePseudoRandomBytes(2_000, 77);
        var newBytes = new byte[anchor.Length + filler.Length];
        Array.Copy(anchor, 0, newBytes, 0, 20_000);
        Array.Copy(filler, 0, newBytes, 20_000, filler.Length);
        Array.Copy(anchor, 20_000, newBytes, 20_000 + filler.Length, anchor.Length - 20_000);
        var scratch = new List<ContentDefinedChunkRef>();
        var anchorIndex = buildChunkIndex(anchor, scratch);
        var diff = WorldDiff.encode(anchorId: 1, anchorBytes: anchor, anchorIndex: anchorIndex,
            newId: 2, newBytes: newBytes, newScratchChunks: scratch);
        var decoded = WorldDiff.decode(diff, anchor, out _);
        assert(decoded.Length == newBytes.Length);
        for (var i = 0; i < newBytes.Length; i++) assert(decoded[i] == newBytes[i]);
        assert(diff.Length < newBytes.Length / 2);
    }

    /// <summary>
    /// Flips the low bit of byte 12 of a diff that needs no anchor; decode must throw, and any
    /// Exception type counts.
    /// </summary>
    public static void testCrcMismatchDetected()
    {
        var bytes = makePseudoRandomBytes(4_000, 6);
        var scratch = new List<ContentDefinedChunkRef>();
        var diff = WorldDiff.encode(anchorId: uint.MaxValue, anchorBytes: null, anchorIndex: null,
            newId: 1, newBytes: bytes, newScratchChunks: scratch);
        // Corrupt one byte; the decoder should throw rather than return wrong bytes.
        diff[12] ^= 0x01;
        var threw = false;
        try { WorldDiff.decode(diff, null, out _); } catch (Exception) { threw = true; }
        assert(threw);
    }

    /// <summary>
    /// Creates the shared allocator, then runs bit, node graph, splitter, slab allocator and diff
    /// checks in that order. The first failing assert throws out of this method, so the world reset
    /// and the success log happen only when every test passes.
    /// </summary>
    public static void testsMain(){
        allocator = new();
        testBit32();
        testBit8();
        testOneOutput();
        testOneInputOneOutput();
        testIntermediate();
        testIntermediateWrongType();
        testMakeASandwich();
        testUnsatisfiedIntermediates();
        testConnectionDirection();
        testIsConsuming();
        testBigPipeSplitter();
        testSlabAllocator();
        // Diff / chunk-map invariants
        testCdcDeterministic();
        testDiffRoundTripIdentical();
        testDiffRoundTripNoAnchor();
        testDiffRoundTripRandomEdit();
        testDiffRoundTripInsertion();
        testCrcMismatchDetected();
        // Leaves no test world installed as the game's current world.
        PiperMain.p.game.world = null;
        Debug.Log("all tests passed successfully!");
    }
}
