/*
 * Records every prop in the world with its connection points and the pipe links between them,
 * tears down player-owned props other than platforms and sources, and then rebuilds the network as
 * a timed sequence of queued input actions. doUpdate runs a three-phase state machine. The first
 * call snapshots the world, queues the teardown and runs any skipped steps at once. Later calls
 * count ticks and run one breadth-first build step per interval until a step finds nothing to do.
 * Props placed in one step get their upgrades and data back at the start of the next doUpdate
 * through pendingRestore.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CutsceneBuilder {
    /// <summary>
    /// Only moves forward: Snapshot on the first running update, then Build, then Done once a build
    /// step makes no progress.
    /// </summary>
    private enum Phase {
        Snapshot,
        Build,
        Done,
    }

    /// <summary>
    /// Count written for every inventory item on each update while the builder runs, so the rebuild
    /// does not run out of materials.
    /// </summary>
    private const int ITEM_GRANT = 9999;

    private Phase phase = Phase.Snapshot;
    /// <summary>
    /// Updates between build steps, clamped to at least 1 by the constructor.
    /// </summary>
    private readonly int stepIntervalTicks;
    private int ticksUntilNextStep;
    /// <summary>
    /// All of these steps run in the same update that takes the snapshot, which fast-forwards the
    /// rebuild.
    /// </summary>
    private int stepsToSkip;

    /// <summary>
    /// Snapshot of one prop. Its index in props is the propIndex used by every connection point
    /// record.
    /// </summary>
    private struct PropRecord {
        public PropPrototypeId prototypeId;
        public Vec3f position;
        public Vec3f eulerRotation;
        public PropExtraData data;
        /// <summary>
        /// One flag per upgrade slot of the prototype, or null when the prototype has none.
        /// </summary>
        public bool[] upgraded;
        /// <summary>
        /// True for props the teardown removes and the rebuild places again.
        /// </summary>
        public bool willDelete;
        /// <summary>
        /// Whether the prop exists in the world being rebuilt. It starts as !willDelete and becomes
        /// true once a place action is queued.
        /// </summary>
        public bool placed;
        /// <summary>
        /// Set only for an IntermediatePipeSphere that a pipe placement creates.
        /// liveConnectionIndex then maps entryConnectionIndex to 0 and any other index to 1.
        /// </summary>
        public bool remapConnectionIndices;
        public int entryConnectionIndex;
    }

    /// <summary>
    /// One connection point as it was at snapshot time, located by prop record, node index and
    /// connection index. segmentIndex stays -1 when the point was not linked.
    /// </summary>
    private struct ConnectionPointRecord {
        public int propIndex;
        public int nodeIndex;
        public int connectionIndex;
        public ConnectionPointType connectionType;
        public int segmentIndex;
    }

    /// <summary>
    /// One link between two connection points, stored once with the lower record index as
    /// connectionPointA.
    /// </summary>
    private struct Segment {
        public int connectionPointA;
        public int connectionPointB;
        /// <summary>
        /// True while the link exists in the world: at snapshot time only if neither end's prop is
        /// deleted, and afterwards once its pipe is queued.
        /// </summary>
        public bool built;
        /// <summary>
        /// Marks a link the breadth-first walk has already passed through, so no link is expanded
        /// twice.
        /// </summary>
        public bool traversed;
    }

    private PropRecord[] props;
    private ConnectionPointRecord[] connectionPoints;
    private Segment[] segments;
    /// <summary>
    /// For each prop record, the indices of its connection point records, in node order and then
    /// connection order.
    /// </summary>
    private List<int>[] propConnectionPoints;
    /// <summary>
    /// FIFO of connection point indices to expand from. Each build step consumes only the entries
    /// that were present when it started.
    /// </summary>
    private readonly List<int> queue = new List<int>();
    /// <summary>
    /// Props whose PlacePropData was queued this update. Their upgrades and data are restored at
    /// the start of the next update.
    /// </summary>
    private readonly List<int> pendingRestore = new List<int>();

    /// <summary>
    /// stepSeconds is rounded to whole ticks and raised to at least 1, so a stepSeconds of 0 still
    /// gives a step every update.
    /// </summary>
    public CutsceneBuilder(float stepSeconds, int skipSteps) {
        this.stepIntervalTicks = Mathf.Max(1, Mathf.RoundToInt(stepSeconds * Constants.TICKS_PER_SECOND));
        this.stepsToSkip = skipSteps;
    }

    /// <summary>
    /// Stays true until a build step reports no progress.
    /// </summary>
    public bool isRunning => phase != Phase.Done;

    /// <summary>
    /// Restores run before the Done check and before any new step. A prop queued for placement in
    /// the previous update is expected to exist by now, which applyPendingRestores asserts.
    /// </summary>
    public void doUpdate(World world, InputActionManager inputActionManager) {
        applyPendingRestores(world);

        if (phase == Phase.Done) {
            return;
        }

        // Inventory is refilled on every running update, not only once, because placements made
        // between updates can consume items.
        grantItems(world);

        // The snapshot update returns without waiting for a tick. The disconnect and delete
        // actions are queued before the actions of any skipped build steps.
        if (phase == Phase.Snapshot) {
            takeSnapshot(world);
            tearDown(inputActionManager);
            phase = Phase.Build;
            ticksUntilNextStep = stepIntervalTicks;
            while (stepsToSkip > 0) {
                stepsToSkip--;
                buildOneStep(inputActionManager);
            }
            return;
        }

        // With an interval of 3 the counter starts at 3, drops to 2 and then 1 on the next two
        // updates, and reaches 0 on the third, where a step runs and the counter resets.
        ticksUntilNextStep--;
        if (ticksUntilNextStep > 0) {
            return;
        }
        ticksUntilNextStep = stepIntervalTicks;
        bool didBuild = buildOneStep(inputActionManager);
        // An empty queue, or one holding only unlinked or already traversed points, gives false
        // and ends the cutscene.
        if (!didBuild) {
            phase = Phase.Done;
            Debug.Log("CutsceneBuilder: rebuild finished");
        }
    }

    /// <summary>
    /// Props of these types are kept through teardown, alongside platforms and spectator-owned
    /// props.
    /// </summary>
    private static bool isSource(PropPrototypeId id) {
        switch (id) {
            case PropPrototypeId.SourceSpark:
            case PropPrototypeId.SourceFlux:
            case PropPrototypeId.SourceMatter:
            case PropPrototypeId.SourceMulti:
            case PropPrototypeId.SourceSmall:
            case PropPrototypeId.SourceSingle:
            case PropPrototypeId.SourceMultiOperations:

            case PropPrototypeId.AreaFluidSourceAether:
            case PropPrototypeId.AreaFluidSourceSpark:
            case PropPrototypeId.AreaFluidSourceFixFoamSmall:
            case PropPrototypeId.AreaFluidSocketAether:
            case PropPrototypeId.AreaFluidSocketSpark:
            case PropPrototypeId.AreaFluidSocketFixFoamSmall:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Walks every value of the item enum and skips the None and MAX_VALUE entries.
    /// </summary>
    private static void grantItems(World world) {
        foreach (InventoryItemPrototypeId id in Enum.GetValues(typeof(InventoryItemPrototypeId))) {
            switch (id) {
                case InventoryItemPrototypeId.None:
                case InventoryItemPrototypeId.MAX_VALUE:
                    break;
                default:
                    world.data.inventory.setCount(id, ITEM_GRANT);
                    break;
            }
        }
    }

    /// <summary>
    /// Runs two passes over the prop slabs. The first records every allocated prop and its
    /// connection points and fills handleToIndex. The second resolves links, and it can only run
    /// once every handle has an index. The queue is then seeded from kept props.
    /// </summary>
    private void takeSnapshot(World world) {
        List<PropRecord> propRecords = new List<PropRecord>();
        List<ConnectionPointRecord> connectionRecords = new List<ConnectionPointRecord>();
        List<List<int>> propToConnectionPoints = new List<List<int>>();
        Dictionary<ConnectionPointHandle, int> handleToIndex = new Dictionary<ConnectionPointHandle, int>();

        unsafe {
            for (int slabIndex = 0; slabIndex < world.props.slabs.size; slabIndex++) {
                Prop* prop = world.props.slabs.get(slabIndex);
                if (!prop->slabHeader.allocated) continue;

                PropHandle handle = prop->getHandleToSelf();
                // A prop is kept if the spectator player index owns it, if it is a Platform, or if
                // isSource accepts its type. Every other prop is torn down.
                bool willDelete = handle.real.playerIndex != Constants.SPECTATOR_PLAYER_INDEX
                    && prop->prototypeId != PropPrototypeId.Platform
                    && !isSource(prop->prototypeId);

                PropPrototype prototype = PropPrototypes.instance[prop->prototypeId];
                bool[] upgraded = null;
                // upgraded stays null when the prototype has no upgrade slots, and
                // applyPendingRestores then skips slot restoring.
                if (prototype.upgradeSlots.Count > 0) {
                    upgraded = new bool[prototype.upgradeSlots.Count];
                    for (int i = 0; i < upgraded.Length; i++) {
                        upgraded[i] = prop->getUpgraded(i);
                    }
                }

                int propRecordIndex = propRecords.Count;
                // Kept props never leave the world, so they count as placed from the start.
                propRecords.Add(new PropRecord {
                    prototypeId = prop->prototypeId,
                    position = prop->position,
                    eulerRotation = prop->eulerRotation,
                    data = prop->data,
                    upgraded = upgraded,
                    willDelete = willDelete,
                    placed = !willDelete,
                });

                List<int> connectionIndices = new List<int>();
                propToConnectionPoints.Add(connectionIndices);
                for (int nodeIndex = 0; nodeIndex < prop->nodeCount; nodeIndex++) {
                    Node* node = world.get(prop->getNode(nodeIndex));
                    for (int connectionIndex = 0; connectionIndex < node->connectionPointCount; connectionIndex++) {
                        ConnectionPointHandle connectionHandle = node->getConnectionPoint(connectionIndex);
                        ConnectionPoint* connectionPoint = world.get(connectionHandle);
                        int recordIndex = connectionRecords.Count;
                        // Maps live handles to record indices so the second pass can find both
                        // ends of a link.
                        handleToIndex[connectionHandle] = recordIndex;
                        connectionIndices.Add(recordIndex);
                        connectionRecords.Add(new ConnectionPointRecord {
                            propIndex = propRecordIndex,
                            nodeIndex = nodeIndex,
                            connectionIndex = connectionIndex,
                            connectionType = connectionPoint->connectionType,
                            segmentIndex = -1,
                        });
                    }
                }
            }
        }
        props = propRecords.ToArray();
        connectionPoints = connectionRecords.ToArray();
        propConnectionPoints = propToConnectionPoints.ToArray();

        List<Segment> segmentRecords = new List<Segment>();

        // Each link is seen once from each end.
        unsafe {
            for (int slabIndex = 0; slabIndex < world.props.slabs.size; slabIndex++) {
                Prop* prop = world.props.slabs.get(slabIndex);
                if (!prop->slabHeader.allocated) continue;

                for (int nodeIndex = 0; nodeIndex < prop->nodeCount; nodeIndex++) {
                    Node* node = world.get(prop->getNode(nodeIndex));
                    for (int connectionIndex = 0; connectionIndex < node->connectionPointCount; connectionIndex++) {
                        ConnectionPointHandle handleA = node->getConnectionPoint(connectionIndex);
                        ConnectionPoint* connectionPointA = world.get(handleA);
                        // A null result means this point has no live partner, so the point keeps
                        // segmentIndex -1.
                        ConnectionPoint* connectionPointB = world.tryGet(connectionPointA->connectedTo);
                        if (connectionPointB == null) continue;

                        int recordIndexA = handleToIndex[handleA];
                        int recordIndexB = handleToIndex[connectionPointA->connectedTo];
                        // If records 4 and 9 are linked, the link is added when visiting 4 and
                        // skipped when visiting 9, so it is stored only once.
                        if (recordIndexA > recordIndexB) continue;

                        // A link survives teardown only if both of its props are kept. Otherwise
                        // the rebuild must lay its pipe again.
                        bool built = !props[connectionPoints[recordIndexA].propIndex].willDelete
                            && !props[connectionPoints[recordIndexB].propIndex].willDelete;

                        // Both ends point at the same segment, so buildOneStep can step across
                        // from either side.
                        connectionPoints[recordIndexA].segmentIndex = segmentRecords.Count;
                        connectionPoints[recordIndexB].segmentIndex = segmentRecords.Count;
                        segmentRecords.Add(new Segment {
                            connectionPointA = recordIndexA,
                            connectionPointB = recordIndexB,
                            built = built,
                        });
                    }
                }
            }
        }
        segments = segmentRecords.ToArray();

        // Seeds the walk from every linked Input or Output point on a kept prop.
        for (int propIndex = 0; propIndex < props.Length; propIndex++) {
            if (props[propIndex].willDelete) continue;
            foreach (int connectionPointIndex in propConnectionPoints[propIndex]) {
                if (connectionPoints[connectionPointIndex].connectionType is not (ConnectionPointType.Input or ConnectionPointType.Output)) continue;
                if (connectionPoints[connectionPointIndex].segmentIndex < 0) continue;
                queue.Add(connectionPointIndex);
            }
        }
    }

    /// <summary>
    /// Queues the teardown in this order: first a disconnect for every link that will not survive,
    /// addressed through its A end, then a delete for every torn-down prop. No remap flags are set
    /// yet, so liveConnectionIndex returns the snapshot indices here.
    /// </summary>
    private void tearDown(InputActionManager inputActionManager) {
        for (int segmentIndex = 0; segmentIndex < segments.Length; segmentIndex++) {
            if (segments[segmentIndex].built) continue;
            int connectionPointRecordIndex = segments[segmentIndex].connectionPointA;
            PropRecord prop = props[connectionPoints[connectionPointRecordIndex].propIndex];
            inputActionManager.add(new DisconnectPipeData {
                point = new ConnectionPointNetworkIdentifier {
                    nodeNetworkIdentifier = new NodeNetworkIdentifier {
                        propNetworkIdentifier = new PropNetworkIdentifier {
                            propPrototypeId = prop.prototypeId,
                            position = prop.position,
                        },
                        nodeIndex = connectionPoints[connectionPointRecordIndex].nodeIndex,
                    },
                    connectionIndex = liveConnectionIndex(connectionPointRecordIndex),
                },
            });
        }

        for (int propIndex = 0; propIndex < props.Length; propIndex++) {
            PropRecord prop = props[propIndex];
            if (!prop.willDelete) continue;
            // Intermediate pipe spheres get no delete action.
            if (prop.prototypeId == PropPrototypeId.IntermediatePipeSphere) continue;
            inputActionManager.add(new DeletePropData {
                prop = new PropNetworkIdentifier {
                    propPrototypeId = prop.prototypeId,
                    position = prop.position,
                },
            });
        }
    }

    /// <summary>
    /// Runs one breadth-first layer. count fixes how many entries this call consumes, so points
    /// queued during the step wait for the next call. Returns true if any link was traversed or any
    /// prop was placed.
    /// </summary>
    private bool buildOneStep(InputActionManager inputActionManager) {
        bool anything = false;
        int count = queue.Count;
        for (int step = 0; step < count; step++) {
            int fromConnectionPointIndex = queue[0];
            // Taking from the front keeps the walk first-in, first-out.
            queue.RemoveAt(0);

            int segmentIndex = connectionPoints[fromConnectionPointIndex].segmentIndex;
            if (segmentIndex < 0) continue;
            // Already traversed links are skipped. This also drops the arrival point when
            // enqueueOnward queues it again.
            if (segments[segmentIndex].traversed) continue;
            int toConnectionPointIndex = segments[segmentIndex].connectionPointA == fromConnectionPointIndex
                ? segments[segmentIndex].connectionPointB
                : segments[segmentIndex].connectionPointA;

            // A link that still exists costs nothing: the walk steps across it and the step still
            // counts as progress.
            if (segments[segmentIndex].built) {
                segments[segmentIndex].traversed = true;
                enqueueOnward(toConnectionPointIndex);
                anything = true;
                continue;
            }

            int toPropIndex = connectionPoints[toConnectionPointIndex].propIndex;
            PropRecord toProp = props[toPropIndex];

            // An absent regular prop must exist before a pipe can attach to it. The prop is placed
            // now, and the same from point is queued again so the pipe is laid in the next step.
            // For example, a kept Output A linked to a deleted machine M places M in one step and
            // connects A to M in the next.
            if (!toProp.placed && toProp.prototypeId != PropPrototypeId.IntermediatePipeSphere) {
                inputActionManager.add(new PlacePropData {
                    propPrototypeId = toProp.prototypeId,
                    position = toProp.position,
                    eulerRotation = toProp.eulerRotation,
                });
                props[toPropIndex].placed = true;
                // Its snapshot upgrades and data are applied at the start of the next update.
                pendingRestore.Add(toPropIndex);
                queue.Add(fromConnectionPointIndex);
                anything = true;
            } else {
                // An absent intermediate sphere is not placed as a prop. A pipe is run from the
                // existing point to the sphere's position, and the sphere's connection indices are
                // remapped from then on.
                if (!toProp.placed) {
                    PropRecord fromProp = props[connectionPoints[fromConnectionPointIndex].propIndex];
                    inputActionManager.add(new PlacePipeData {
                        from = new PipeTargetNetworkIdentifier {
                            isExistingPoint = true,
                            u = new PipeTargetNetworkIdentifierUnion {
                                connectionPoint = new ConnectionPointNetworkIdentifier {
                                    nodeNetworkIdentifier = new NodeNetworkIdentifier {
                                        propNetworkIdentifier = new PropNetworkIdentifier {
                                            propPrototypeId = fromProp.prototypeId,
                                            position = fromProp.position,
                                        },
                                        nodeIndex = connectionPoints[fromConnectionPointIndex].nodeIndex,
                                    },
                                    connectionIndex = liveConnectionIndex(fromConnectionPointIndex),
                                },
                            },
                        },
                        to = toProp.position,
                    });
                    props[toPropIndex].placed = true;
                    // The sphere's entry point becomes index 0 in liveConnectionIndex.
                    props[toPropIndex].remapConnectionIndices = true;
                    props[toPropIndex].entryConnectionIndex = connectionPoints[toConnectionPointIndex].connectionIndex;
                } else {
                    PropRecord fromProp = props[connectionPoints[fromConnectionPointIndex].propIndex];
                    PropRecord destinationProp = props[connectionPoints[toConnectionPointIndex].propIndex];
                    inputActionManager.add(new PlacePipeData {
                        from = new PipeTargetNetworkIdentifier {
                            isExistingPoint = true,
                            u = new PipeTargetNetworkIdentifierUnion {
                                connectionPoint = new ConnectionPointNetworkIdentifier {
                                    nodeNetworkIdentifier = new NodeNetworkIdentifier {
                                        propNetworkIdentifier = new PropNetworkIdentifier {
                                            propPrototypeId = fromProp.prototypeId,
                                            position = fromProp.position,
                                        },
                                        nodeIndex = connectionPoints[fromConnectionPointIndex].nodeIndex,
                                    },
                                    connectionIndex = liveConnectionIndex(fromConnectionPointIndex),
                                },
                            },
                        },
                        to = new PipeTargetNetworkIdentifier {
                            isExistingPoint = true,
                            u = new PipeTargetNetworkIdentifierUnion {
                                connectionPoint = new ConnectionPointNetworkIdentifier {
                                    nodeNetworkIdentifier = new NodeNetworkIdentifier {
                                        propNetworkIdentifier = new PropNetworkIdentifier {
                                            propPrototypeId = destinationProp.prototypeId,
                                            position = destinationProp.position,
                                        },
                                        nodeIndex = connectionPoints[toConnectionPointIndex].nodeIndex,
                                    },
                                    connectionIndex = liveConnectionIndex(toConnectionPointIndex),
                                },
                            },
                        },
                    });
                }

                // Covers both pipe cases. The far end then becomes the next place to expand from.
                segments[segmentIndex].built = true;
                segments[segmentIndex].traversed = true;
                enqueueOnward(toConnectionPointIndex);
                anything = true;
            }
        }
        return anything;
    }

    /// <summary>
    /// Chooses where the walk continues after crossing a link.
    /// </summary>
    private void enqueueOnward(int arrivedAtConnectionPointIndex) {
        int arrivedPropIndex = connectionPoints[arrivedAtConnectionPointIndex].propIndex;
        // Arriving at an intermediate connection continues through the other points on the same
        // node only.
        if (connectionPoints[arrivedAtConnectionPointIndex].connectionType == ConnectionPointType.IntermediateConnection) {
            foreach (int connectionPointIndex in propConnectionPoints[arrivedPropIndex]) {
                if (connectionPointIndex == arrivedAtConnectionPointIndex) continue;
                if (connectionPoints[connectionPointIndex].nodeIndex != connectionPoints[arrivedAtConnectionPointIndex].nodeIndex) continue;
                queue.Add(connectionPointIndex);
            }
        } else {
            // Arriving at a regular point continues from every Input or Output point on the prop,
            // including the arrival point, which buildOneStep then skips because its link is
            // traversed.
            foreach (int connectionPointIndex in propConnectionPoints[arrivedPropIndex]) {
                if (connectionPoints[connectionPointIndex].connectionType is not (ConnectionPointType.Input or ConnectionPointType.Output)) continue;
                queue.Add(connectionPointIndex);
            }
        }
    }

    /// <summary>
    /// Finds each newly placed prop by prototype and position and reapplies every upgrade slot
    /// flag. It then overwrites the prop's data with the snapshot copy and marks world data dirty.
    /// </summary>
    private void applyPendingRestores(World world) {
        foreach (int propIndex in pendingRestore) {
            PropNetworkIdentifier identifier = new PropNetworkIdentifier {
                propPrototypeId = props[propIndex].prototypeId,
                position = props[propIndex].position,
            };
            unsafe {
                Prop* prop = identifier.tryGet(world);
                // Fails if the prop queued for placement in the previous step does not exist.
                SUtil.ReleaseAssert(prop != null, "");
                if (props[propIndex].upgraded != null) {
                    for (int i = 0; i < props[propIndex].upgraded.Length; i++) {
                        PropLogic.trySetUpgradeSlot(world, prop, i, props[propIndex].upgraded[i]);
                    }
                }
                prop->data = props[propIndex].data;
            }
            world.data.dirty = true;
        }
        // Cleared so each prop is restored once.
        pendingRestore.Clear();
    }

    /// <summary>
    /// Gives the connection index to use in actions for a snapshot connection point record.
    /// </summary>
    private int liveConnectionIndex(int connectionPointIndex) {
        PropRecord prop = props[connectionPoints[connectionPointIndex].propIndex];
        if (!prop.remapConnectionIndices) {
            return connectionPoints[connectionPointIndex].connectionIndex;
        }
        // If the sphere's entry point had snapshot index 2, index 2 maps to 0 and index 0 maps to
        // 1.
        return connectionPoints[connectionPointIndex].connectionIndex == prop.entryConnectionIndex ? 0 : 1;
    }
}
