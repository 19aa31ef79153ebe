/*
 * Builds the table of prop definitions once at startup and offers a tooltip helper that reads it.
 * The constructor runs one fluent Builder chain per prop, and UpgradeSlotGroupBuilder adds
 * numbered groups of upgrade slots to the same prototype. Each Builder.build() loads the matching
 * prefab from Resources and instantiates a hidden copy of it. It checks that the copy's root is
 * centred and unrotated, then copies the node connection layout, the optional wireframe meshes and
 * the vertex bounds into the PropPrototype. The finished prototypes go into an array indexed by
 * the byte value of PropPrototypeId, with checks for duplicate ids and for prefabs that have no
 * entry. The tooltip helper reads the static instance, so that field must already hold a
 * constructed table.
 */
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UIElements;

// PropPrototypes contains data about objects you can build in the game,
// such as their name and upgrade slots and node layout.
//
// PropPrototypes.prototypes[i] should always be null or prototypes[i].id == i.
public class PropPrototypes
{
    /// <summary>
    /// Shared table read by AddPropTooltipWithCostAndTech. The constructor does not assign it, so
    /// the code that creates the table has to store it here before any tooltip is built.
    /// </summary>
    public static PropPrototypes instance;

    /// <summary>
    /// Indexed by (byte)PropPrototypeId and sized to the largest enum value plus one. Slots for ids
    /// that have no Builder entry stay null. Only the constructor assigns it.
    /// </summary>
    public PropPrototype[] prototypes { get; private set; }

    /// <summary>
    /// Casts the id to byte, so a lookup uses the raw enum value. An id with no entry returns null
    /// rather than throwing, so callers have to handle a missing prototype themselves.
    /// </summary>
    public PropPrototype this[PropPrototypeId id] { get => prototypes[(byte)id]; }

    /// <summary>
    /// Fluent builder for one PropPrototype: each setter changes the shared prototype object and
    /// returns this, so calls chain, and build() completes it from the prefab. A Builder is meant
    /// to be built once, because build() appends to the prototype's nodes list and a second call
    /// would add every node again.
    /// </summary>
    private class Builder
    {
        /// <summary>
        /// Group number given to slots in the next upgrade block. UpgradeSlotGroupBuilder.build()
        /// increments it, so the groups of one prop are numbered 0, 1, 2 in the order their
        /// upgrade() blocks appear in the chain.
        /// </summary>
        public int nextSlateGroup = 0;
        /// <summary>
        /// The object under construction. build() returns this same instance, and
        /// UpgradeSlotGroupBuilder writes its slots straight into its upgradeSlots list.
        /// </summary>
        public PropPrototype prototype = new PropPrototype();

        /// <summary>
        /// itemId starts as None, and no Builder method changes it. So in build() the inventory
        /// back-link is skipped, and any entry without name() is named after the None value.
        /// </summary>
        public Builder(PropPrototypeId id)
        {
            prototype.id = id;
            prototype.itemId = InventoryItemPrototypeId.None;
        }

        /// <summary>
        /// Cost shorthand that always pays in Obtainium. Example: costs(50) on the Fabricator sets
        /// craftCost 50 and craftCostItemId Obtainium.
        /// </summary>
        public Builder costs(int craftCost)
        {
            prototype.craftCost = craftCost;
            prototype.craftCostItemId = InventoryItemPrototypeId.Obtainium;
            return this;
        }

        /// <summary>
        /// Cost in an explicit item type; costs(Kit, 1) means one Kit. A later costs call in the
        /// same chain overwrites both fields, so the last call wins.
        /// </summary>
        public Builder costs(InventoryItemPrototypeId craftCostItemId, int craftCost)
        {
            prototype.craftCost = craftCost;
            prototype.craftCostItemId = craftCostItemId;
            return this;
        }

        /// <summary>
        /// Can appear anywhere in the chain. build() only supplies a fallback name when this was
        /// never called and name is still null.
        /// </summary>
        public Builder name(string name)
        {
            prototype.name = name;
            return this;
        }

        public Builder description(string description)
        {
            prototype.description = description;
            return this;
        }

        public Builder descriptiveType(string descriptiveType)
        {
            prototype.descriptiveType = descriptiveType;
            return this;
        }

        /// <summary>
        /// Only sets the flag to true, and the builder has no way to clear it again.
        /// </summary>
        public Builder hideFromProducerList()
        {
            prototype.hideFromProducerList = true;
            return this;
        }

        /// <summary>
        /// Stores the tier with no range check. Entries that never call it keep the default tier of
        /// PropPrototype.
        /// </summary>
        public Builder tier(int tier)
        {
            prototype.tier = tier;
            return this;
        }

        /// <summary>
        /// Opens a new upgrade group. Every slot() added before the matching
        /// UpgradeSlotGroupBuilder.build() gets the group number that is current at that moment.
        /// </summary>
        public UpgradeSlotGroupBuilder upgrade()
        {
            return new UpgradeSlotGroupBuilder(this);
        }

        /// <summary>
        /// Completes the prototype from the prefab at the Resources path PropPrefabs/ followed by
        /// the id's enum name. The steps run in a fixed order: back-link and name fallback, prefab
        /// load and root checks, node extraction from a hidden copy, wireframe fetch, bounds, then
        /// destruction of the copy. Each ReleaseAssert message carries the prop id, so a failure
        /// names the prefab at fault.
        /// </summary>
        public PropPrototype build()
        {
            // Points the inventory item back at this prop, so the item knows what it places. This
            // touches InventoryItemPrototypes.instance only when an itemId other than None is set.
            if (prototype.itemId != InventoryItemPrototypeId.None)
            {
                InventoryItemPrototypes.instance[prototype.itemId].placedBuildingId = prototype.id;
            }
            // Props built without name() take the enum name of itemId as their display name.
            if (prototype.name == null)
            {
                prototype.name = prototype.itemId.ToString();
            }

            // The prefab is found by the enum member's name. Renaming an enum member or a prefab
            // file without renaming the other breaks the lookup for that prop.
            GameObject loaded_prefab = Resources.Load<GameObject>("PropPrefabs/" + prototype.id.ToString());
            SUtil.ReleaseAssert(loaded_prefab != null, $"couldn't find PropPrefabs/{prototype.id}");
            // GetComponent looks only at the prefab's root object, so PropBehaviour has to sit on
            // the root and not on a child.
            prototype.prefab = loaded_prefab.GetComponent<PropBehaviour>();
            SUtil.ReleaseAssert(prototype.prefab, $"PropPrefabs/{prototype.id} is missing PropBehaviour");
            // The copy is made under a parent that is inactive, so it is never active in the
            // hierarchy. Unity then does not run Awake or OnEnable on it, yet its transforms and
            // components can still be read.
            var tempParent = new GameObject();
            tempParent.SetActive(false);
            // Instantiating a copy, rather than reading the prefab asset, gives a scene object
            // whose transforms resolve to world positions. InverseTransformPoint and
            // TransformPoint below depend on that.
            PropBehaviour tempInstance = GameObject.Instantiate(prototype.prefab, tempParent.transform);
            // The id stored on the prefab must match the id this Builder was created with, which
            // catches a prefab copied from another prop and left unchanged. The two checks that
            // follow allow at most 0.001 units of offset and 0.1 degrees of rotation at the root.
            // That keeps the node and bounds coordinates below relative to the prop's own origin.
            SUtil.ReleaseAssert(tempInstance.PropPrototypeId == prototype.id, $"PropPrefabs/{prototype.id} has incorrect PropPrototypeId");
            // Verify root transform is centered (no offset from origin)
            SUtil.ReleaseAssert(tempInstance.transform.localPosition.magnitude < 0.001f,
                $"PropPrefabs/{prototype.id} root is not centered at the origin (localPosition = {tempInstance.transform.localPosition}). Re-center the prefab root before committing.");
            // Verify root transform has no rotation
            SUtil.ReleaseAssert(Quaternion.Angle(tempInstance.transform.localRotation, Quaternion.identity) < 0.1f,
                $"PropPrefabs/{prototype.id} root is not at identity rotation (localRotation euler = {tempInstance.transform.localRotation.eulerAngles}). Re-center the prefab root before committing.");
            
            // Prop prefabs have 6 node bodies whenever possible but
            // in that case excess ones should be destroyed by the prefab
            SUtil.ReleaseAssert(tempInstance.myNodeBodies.Count <= 6, $"{prototype.id} has too many nodes!");
            // Node index i becomes the node's position in prototype.nodes, so the order of
            // myNodeBodies on the prefab sets the node numbering. The assert above caps this at
            // six nodes, and node 0 is the one other nodes may depend on.
            for (int i = 0; i < tempInstance.myNodeBodies.Count; i++)
            {
                var nodeBody = tempInstance.myNodeBodies[i];

                // Only node 0 is barred from setting dependsOnNode0. For any i other than 0 this
                // check passes.
                SUtil.ReleaseAssert(i != 0 || !nodeBody.editorOnly_dependsOnNode0, $"{prototype.id}: node 0 can't depend on itself (editorOnly_dependsOnNode0)");
                // Each node body gets a fresh NodePrototype, so nodes never share a connection
                // list.
                NodePrototype nodePrototype = new NodePrototype();
                nodePrototype.dependsOnNode0 = nodeBody.editorOnly_dependsOnNode0;

                // Each connection point body of this node becomes one ConnectionPointPrototype, in
                // the order the body lists them.
                foreach (ConnectionPointBody cp in nodeBody.myConnectionPointBodies)
                {
                    // convert stuff to node-relative coordinates
                    Vector3 relativePosition = tempInstance.transform.InverseTransformPoint(cp.transform.position);
                    // InverseTransformPoint above undoes the root's position, rotation and scale.
                    // InverseTransformDirection undoes only rotation, so the unit forward vector
                    // stays unit length even on a scaled root.
                    Vector3 relativeDirection = tempInstance.transform.InverseTransformDirection(cp.transform.forward);

                    // The editorOnly_ values on the prefab components are copied into the
                    // prototype here, so they are still available after the temporary copy is
                    // destroyed.
                    nodePrototype.connections.Add(new ConnectionPointPrototype
                    {
                        pipeType = cp.editorOnly_pipeType,
                        connectionType = cp.editorOnly_connectionPointType,
                        staticItemType = cp.editorOnly_fluidType,
                        positionRelativeToProp = relativePosition,
                        directionRelativeToProp = relativeDirection
                    });
                }

                // A node is appended even when it has no connection points, which keeps node
                // indices lined up with myNodeBodies.
                prototype.nodes.Add(nodePrototype);
            }

            // Has to run before calculateBounds, because that method takes a different path when
            // fetchBlobMeshData has set wireframeTriangleMesh.
            fetchBlobMeshData(tempInstance.gameObject);
            // Bounds are taken while the copy still exists, because the renderer path walks its
            // hierarchy.
            prototype.bounds = calculateBounds(tempInstance.gameObject);

            // Destroying the temporary parent also destroys the copy under it. Everything build()
            // needs has already been copied into prototype by this point, so the returned
            // prototype holds no reference to the destroyed objects.
            GameObject.DestroyImmediate(tempParent);

            return prototype;
        }

        /// <summary>
        /// Looks for WireframeData anywhere under the copy. includeInactive is true because the
        /// whole copy sits under an inactive parent, and without it nothing would be found.
        /// </summary>
        private void fetchBlobMeshData(GameObject tempInstance)
        {
            WireframeData wireframeData = tempInstance.GetComponentInChildren<WireframeData>(true);
            if (wireframeData == null)
            {
                // no wireframe data = blob not supported on this prop
                return;
            }
            else
            {
                // Once a WireframeData component exists, both of its meshes are required. A
                // half-filled component is reported rather than treated as having no wireframe.
                SUtil.ReleaseAssert(wireframeData.triangleMesh != null && wireframeData.complexMesh != null, $"Bad wireframe data on prop {prototype.id}!");
                prototype.wireframeTriangleMesh = wireframeData.triangleMesh;
                prototype.wireframeComplexMesh = new ComplexPolygonMesh();
                // The complex mesh is parsed from the text of the complexMesh asset through
                // loadFromObjString into a new ComplexPolygonMesh. The triangle mesh is kept as
                // the asset reference.
                prototype.wireframeComplexMesh.loadFromObjString(wireframeData.complexMesh.text);
                return;
            }
        }

        /// <summary>
        /// Starts from PropBounds.initial() and grows it with expand() once per vertex. When a
        /// wireframe triangle mesh was fetched, only that mesh counts, and its vertices are used as
        /// stored. Otherwise every enabled renderer mesh in the active part of the copy's hierarchy
        /// counts, with its vertices moved into world space.
        /// </summary>
        private PropBounds calculateBounds(GameObject initialItem)
        {
            PropBounds bounds = PropBounds.initial();

            // checkMesh is called once per mesh before that mesh's vertices are read, on both the
            // wireframe path and the renderer path.
            void checkMesh(Mesh mesh)
            {
                
            }

            // Depth-first walk over the copy's hierarchy, starting at the root passed in from
            // build().
            void process(GameObject item)
            {
                // Uses activeSelf because the temporary parent is inactive, which makes
                // activeInHierarchy false for every object here. Returning early skips the whole
                // subtree under an object that is switched off.
                if (!item.activeSelf)
                {
                    return;
                }

                var meshFilter = item.GetComponent<MeshFilter>();
                var meshRenderer = item.GetComponent<MeshRenderer>();
                // GetComponentInParent also checks item itself, and includeInactive is true so the
                // component is found despite the inactive parent. isOkhologram is true only for
                // the object that is exactly its connection point's hologramArrow, which keeps
                // that arrow mesh out of the bounds.
                var connBody = item.GetComponentInParent<ConnectionPointBody>(true);
                bool isOkhologram = connBody != null && connBody.hologramArrow == item.transform;
                // Needs a MeshFilter and a MeshRenderer that is enabled. A filter without a
                // renderer, or a disabled renderer, adds nothing to the bounds.
                if (meshRenderer != null && meshFilter != null && meshRenderer.enabled && isOkhologram == false)
                {
                    checkMesh(meshFilter.sharedMesh);
                    // Reads sharedMesh rather than mesh, so no per-object copy of the mesh asset
                    // is made just to read its vertices.
                    for (int i = 0; i < meshFilter.sharedMesh.vertices.Length; i++)
                    {
                        // TransformPoint applies the whole chain of transforms, including the
                        // temporary parent at the origin and the root that was checked to be
                        // centred and unrotated. The points therefore lie around the prop's own
                        // origin. Example: a vertex at (0,1,0) on a child placed at (2,0,0) under
                        // an unscaled root lands at (2,1,0).
                        Vector3 vertex = item.transform.TransformPoint(meshFilter.sharedMesh.vertices[i]);
                        bounds.expand(vertex);
                    }
                }

                // Children are walked whether or not this object added a mesh. A disabled renderer
                // or a hologram arrow therefore does not hide its descendants from the bounds.
                foreach (Transform child in item.transform)
                {
                    process(child.gameObject);
                }
            }

            // The wireframe path returns without walking the renderers at all, so a wireframe mesh
            // fully replaces the visible meshes as the bounds source.
            if (prototype.wireframeTriangleMesh != null)
            {
                checkMesh(prototype.wireframeTriangleMesh);
                for (int i = 0; i < prototype.wireframeTriangleMesh.vertices.Length; i++)
                {
                    // Vertices are used without any transform, so the bounds follow the wireframe
                    // mesh's own coordinates directly.
                    Vector3 vertex = prototype.wireframeTriangleMesh.vertices[i];
                    bounds.expand(vertex);
                }
                return bounds;
            }
            else
            {
                // Renderer path, used only for props that have no wireframe triangle mesh.
                process(initialItem);
                return bounds;
            }
        }
    }

    /// <summary>
    /// Collects the slots of one upgrade group. It writes into the parent Builder's prototype, and
    /// its build() hands the Builder back. That is why chains read upgrade().slot(...).build() to
    /// close a group, followed by a final .build() that finishes the prop.
    /// </summary>
    private class UpgradeSlotGroupBuilder
    {
        private Builder builder;

        public UpgradeSlotGroupBuilder(Builder builder)
        {
            this.builder = builder;
        }

        /// <summary>
        /// The group number is read from nextSlateGroup at call time, so several slot() calls
        /// before build() share one group. The defaults give a quantity of one, empty texts and
        /// ResearchId.None. Example: the Unpacker Outlet's two upgrade blocks each add one
        /// PowerCell slot, the first in group 0 and the second in group 1.
        /// </summary>
        public UpgradeSlotGroupBuilder slot(InventoryItemPrototypeId itemType, string desc = "", int quantity = 1, string upgradeName="", ResearchId researchId = ResearchId.None) {
            builder.prototype.upgradeSlots.Add(new UpgradeSlotPrototype { itemType = itemType, desc = desc, group = builder.nextSlateGroup, itemQuantity = quantity, upgradeName = upgradeName, researchId = researchId});
            return this;
        }

        /// <summary>
        /// The increment closes the current group and numbers the next upgrade() block. It also
        /// happens when the block added no slot, which would leave an unused group number.
        /// </summary>
        public Builder build()
        {
            builder.nextSlateGroup++;
            return builder;
        }
    }

    /// <summary>
    /// Builds every entry eagerly, so constructing the table loads and instantiates each listed
    /// prefab once before any lookup is possible.
    /// </summary>
    public PropPrototypes()
    {
        // The order of entries does not affect lookups, because each prototype is placed by its id
        // below. Entries without name() get the fallback name, and entries without costs() keep
        // PropPrototype's default craftCost and craftCostItemId. Upgrade groups are numbered per
        // prop starting from 0. For example, SourceMultiOperations gets three groups, 0, 1 and 2,
        // each holding one Socket slot. In chains that have upgrades, each inner build() only
        // closes a group, and the last build() returns the PropPrototype stored in this array.
        PropPrototype[] prototypesBase = new PropPrototype[] {
            // Salvageable Props
            new Builder(PropPrototypeId.CollectableDrone)
                .name("Drone")
                .descriptiveType("Salvageable Object")
                .build(),
            new Builder(PropPrototypeId.CollectableCarbine)
                .name("Carbine")
                .descriptiveType("Salvageable Object")
                .build(),
            new Builder(PropPrototypeId.CollectableRifle)
                .name("Rifle")
                .descriptiveType("Salvageable Object")
                .build(),

            new Builder(PropPrototypeId.IntermediatePipeSphere)
                .build(),

            // MACHINES
            new Builder(PropPrototypeId.FoamGen)
                .name("Foam Generator")
                .description("Filters FixFoam out of Flux for use in the Consolidator.")
                .descriptiveType("Movable Machine")
                .costs(InventoryItemPrototypeId.Kit, 1)
                .build(),
            new Builder(PropPrototypeId.Replicator)
                .name("Replicator")
                .description("Converts Glimmer into Boost.")
                .descriptiveType("Movable Machine")
                .costs(InventoryItemPrototypeId.Elixir, 1)
                .build(),
            new Builder(PropPrototypeId.AreaFluidSourceAether)
                .name("Area Fluid Source (Aether)")
                .description("Anchors nearby Aether Fluid Sockets.")
                .descriptiveType("Area")
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Allows modifying fluid output", 10, "Fluid Controls", ResearchId.MachineModification)
                .build()
                .build(),
            new Builder(PropPrototypeId.AreaFluidSourceSpark)
                .name("Area Fluid Source (Spark)")
                .description("Anchors nearby Spark Fluid Sockets.")
                .descriptiveType("Area")
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Allows modifying fluid output", 10, "Fluid Controls", ResearchId.MachineModification)
                .build()
                .build(),
            new Builder(PropPrototypeId.AreaFluidSourceFixFoamSmall)
                .name("Area Fluid Source (FixFoam, Small)")
                .description("Anchors nearby FixFoam Fluid Sockets.")
                .descriptiveType("Area")
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Allows modifying fluid output", 10, "Fluid Controls", ResearchId.MachineModification)
                .build()
                .build(),
            new Builder(PropPrototypeId.AreaFluidSocketAether)
                .name("Fluid Socket (Aether)")
                .description("Outputs Aether. Must be built near an Area Fluid Source (Aether).")
                .descriptiveType("Movable Machine")
                .costs(InventoryItemPrototypeId.Crown, 1)
                .build(),
            new Builder(PropPrototypeId.AreaFluidSocketSpark)
                .name("Fluid Socket (Spark)")
                .description("Outputs Spark. Must be built near an Area Fluid Source (Spark).")
                .descriptiveType("Movable Machine")
                .costs(InventoryItemPrototypeId.Crown, 1)
                .build(),
            new Builder(PropPrototypeId.AreaFluidSocketFixFoamSmall)
                .name("Fluid Socket (FixFoam)")
                .description("Outputs FixFoam at Small pipe size. Must be built near an Area Fluid Source (FixFoam, Small).")
                .descriptiveType("Movable Machine")
                .costs(InventoryItemPrototypeId.Obtainium, 15)
                .build(),
            new Builder(PropPrototypeId.SourceMultiOperations)
                .name("Aether source")
                .descriptiveType("Machine")
                .upgrade()
                .slot(InventoryItemPrototypeId.Socket, "Adds an Aether output.", 1, "Aether output")
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.Socket, "Adds an additional Aether output.", 1, "Extra Aether output")
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.Socket, "Adds an additional Aether output.", 1, "Extra Aether output")
                .build()
                .build(),
            new Builder(PropPrototypeId.Congealer)
                .name("Congealer")
                .descriptiveType("Movable Machine")
                .description("Hardens Sludge into Chunks using Echo.")
                .costs(InventoryItemPrototypeId.Elixir, 1)
                .build(),
            new Builder(PropPrototypeId.Loom)
                .name("Loom")
                .descriptiveType("Movable Machine")
                .description("Weaves Filament from Chunks and Flux.")
                .costs(InventoryItemPrototypeId.Elixir, 1)
                .build(),
            new Builder(PropPrototypeId.BioVat)
                .name("Bio Vat")
                .descriptiveType("Movable Machine")
                .description("Produces Sludge from Matter. Requires Spark but does not consume it.")
                .costs(InventoryItemPrototypeId.Kit, 1)
                .upgrade()
                .slot(InventoryItemPrototypeId.Lattice, "Use Boost for double output", 1, "Fluid Boost", ResearchId.LatticeUpgrades)
                .build().build(),
            new Builder(PropPrototypeId.Cauldron)
                .name("Cauldron")
                .descriptiveType("Movable Machine")
                .description("Combines Flux and Spark then splits it into Exo and Endo.")
                .costs(InventoryItemPrototypeId.Kit, 1)
                .upgrade()
                .slot(InventoryItemPrototypeId.Lattice, "Use Boost for double output", 1, "Fluid Boost", ResearchId.LatticeUpgrades)
                .build().build(),
            new Builder(PropPrototypeId.Refinery)
                .name("Refinery")
                .descriptiveType("Movable Machine")
                .description("A machine that converts Aether into Matter and Flux.")
                .costs(InventoryItemPrototypeId.Obtainium, 50)
                .build(),
            new Builder(PropPrototypeId.Reducer)
                .name("Reducer")
                .descriptiveType("Movable Machine")
                .description("Produces Neurogel from Sludge and Exo.")
                .costs(InventoryItemPrototypeId.Elixir, 1)
                .build(),
            new Builder(PropPrototypeId.NanitePress)
                .costs(InventoryItemPrototypeId.Kit, 1)
                .description("Produces Nanites from Matter, Filament and Neurogel. Requires Glimmer but does not consume it.")
                .name("Nanite Press")
                .descriptiveType("Movable Machine")
                .build(),
            new Builder(PropPrototypeId.Fabricator)
                .costs(50)
                .description("Creates machine kits from Obtainum.")
                .name("Fabricator")
                .descriptiveType("Movable Crafting station")
                .build(),
            new Builder(PropPrototypeId.SocketStation)
                .costs(InventoryItemPrototypeId.Kit, 1)
                .description("Fabricates Sockets from Obtainium using Matter. Doubles crafting speed once both FixFoam inputs are also connected.")
                .name("Socket Station")
                .descriptiveType("Movable Crafting station")
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Adds sockets which speed up Socket manufacture.", 30, "Fluid Boost")
                .build().build(),
            new Builder(PropPrototypeId.Recycler)
                .costs(InventoryItemPrototypeId.Kit, 1)
                .description("Breaks down Clusters into raw Obtainium using Flux.")
                .name("Recycler")
                .descriptiveType("Movable Crafting station")
                .build(),
            new Builder(PropPrototypeId.TankDrainer)
                .costs(InventoryItemPrototypeId.Kit, 1)
                .description("Drains Tanks using Flux, salvaging their contents as Clusters.")
                .name("Tank Drainer")
                .descriptiveType("Movable Crafting station")
                .build(),
            new Builder(PropPrototypeId.SourceSpark)
                .name("Spark source")
                .descriptiveType("Machine")
                .upgrade()
                .slot(InventoryItemPrototypeId.Socket, "Adds a Spark output.", 1, "Spark output")
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.Socket, "Adds an additional Spark output.", 1, "Extra Spark output")
                .build()
                .build(),
            new Builder(PropPrototypeId.SourceFlux)
                .build(),
            new Builder(PropPrototypeId.SourceMatter)
                .build(),
            new Builder(PropPrototypeId.TeleportPad)
                .name("Teleport Pad")
                .build(),
            new Builder(PropPrototypeId.BrokenPipe)
                .build(),
            new Builder(PropPrototypeId.PipePuzzle)
                .build(),
            new Builder(PropPrototypeId.EndGoalSink)
                .name("Overclocker")
                .description("Takes one of several different fluids and creates Effort.")
                .descriptiveType("Movable Machine")
                .costs(InventoryItemPrototypeId.Obtainium, 50)
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "Doubles the effort output of this Overclocker", 1, "Power Booster")
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.PlasmaCell, "Doubles the effort output of this Overclocker", 1, "Plasma Booster")
                .build()
                .build(),
            new Builder(PropPrototypeId.PipePassThrough)
                .upgrade()
                .slot(InventoryItemPrototypeId.Lance, "Gives access to fluid bypass", 1, "Bypass access", ResearchId.LogisticsHacking)
                .build()
                .build(),
            new Builder(PropPrototypeId.Platform)
                .build(),
            new Builder(PropPrototypeId.VendingMachine)
                .costs(InventoryItemPrototypeId.Kit, 1)
                .name("Vending Machine")
                .description("Can turn Obtainium into many useful items. New recipes are unlocked by connecting Research Nodes.")
                .build(),
            new Builder(PropPrototypeId.ToolRack)
                .name("Tool Rack")
                .descriptiveType("Respawning salvage")
                .description("A handheld tool that can be refined into Obtainium. The ship will replace it over time.")
                .build(),
            new Builder(PropPrototypeId.CanisterRack)
                .name("Canister Rack")
                .descriptiveType("Respawning salvage")
                .description("Canisters be refined into large amounts of Obtainium. The ship will replace them over time.")
                .build(),
            new Builder(PropPrototypeId.OverheadLocker)
                .name("Overhead Locker")
                .descriptiveType("Respawning salvage")
                .description("Contains equipment that can be refined into Obtainium. The ship will replace it over time.")
                .upgrade()
                .slot(InventoryItemPrototypeId.None, "", 1, "")
                .build().build(),
            new Builder(PropPrototypeId.OxyRack)
                .name("Atmo Station")
                .descriptiveType("Respawning salvage")
                .description("The canister can be refined into Obtainium. The ship will replace it over time. ")
                .build(),
            new Builder(PropPrototypeId.LootablePanel)
                .name("Maintenance Panel")
                .descriptiveType("Respawning salvage")
                .description("The tools inside but can be refined into Obtainium. The ship will replace them over time.")
                .upgrade()
                .slot(InventoryItemPrototypeId.None, "", 1, "")
                .build().build(),
            new Builder(PropPrototypeId.RefreshableBox)
                .name("Refreshable Box")
                .descriptiveType("Respawning salvage")
                .description("Contents can be refined into Obtainium. The ship will replace them over time. Must be built near an Area Fluid Source (FixFoam, Small).")
                .costs(InventoryItemPrototypeId.Canister, 1)
                .build(),
            new Builder(PropPrototypeId.RefreshableTank)
                .name("Refreshable Tank")
                .descriptiveType("Respawning salvage")
                .description("Contents can be refined into Obtainium. The ship will replace them over time. Must be built near an Area Fluid Source (FixFoam, Small).")
                .costs(InventoryItemPrototypeId.Lattice, 1)
                .build(),
            new Builder(PropPrototypeId.DoorSingleItem)
                .upgrade()
                .slot(InventoryItemPrototypeId.HackSpike, "", 1, "")
                .build().build(),
            new Builder(PropPrototypeId.DoorSingleGlass)
                .upgrade()
                .slot(InventoryItemPrototypeId.HackSpike, "", 1, "")
                .build().build(),
            new Builder(PropPrototypeId.DoorGarageItem)
                .upgrade()
                .slot(InventoryItemPrototypeId.HackSpike, "", 1, "")
                .build().build(),
            new Builder(PropPrototypeId.DoorMaint)
                .upgrade()
                .slot(InventoryItemPrototypeId.HackSpike, "", 1, "")
                .build().build(),
            new Builder(PropPrototypeId.MaintLock)
                .upgrade()
                .slot(InventoryItemPrototypeId.HackSpike, "", 1, "")
                .build().build(),
            new Builder(PropPrototypeId.MassiveDoor)
                .upgrade()
                .slot(InventoryItemPrototypeId.HackSpike, "", 1, "")
                .build().build(),
            new Builder(PropPrototypeId.DoorTriplePanel)
                .upgrade()
                .slot(InventoryItemPrototypeId.HackSpike, "", 1, "")
                .build().build(),
            new Builder(PropPrototypeId.BoxCrate)
                .upgrade()
                .slot(InventoryItemPrototypeId.None, "", 1, "")
                .build().build(),
            new Builder(PropPrototypeId.Locker)
                .upgrade()
                .slot(InventoryItemPrototypeId.None, "", 1, "")
                .build().build(),
            new Builder(PropPrototypeId.DoorHatch)
                .upgrade()
                .slot(InventoryItemPrototypeId.HackSpike, "", 1, "")
                .build().build(),
            new Builder(PropPrototypeId.SourceMulti)
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "")
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "")
                .build().build(),
            new Builder(PropPrototypeId.SourceSmall)
                .build(),
            new Builder(PropPrototypeId.SourceSingle)
                .build(),
            new Builder(PropPrototypeId.CollectableGreenSlate)
                .name("Green Slate")
                .build(),
            new Builder(PropPrototypeId.CollectablePowerCell)
                .name("Power Cell")
                .build(),
            new Builder(PropPrototypeId.CollectableGeneric)
                .name("Package")
                .build(),
            new Builder(PropPrototypeId.CollectableOverrideModule)
                .name("Override Module")
                .build(),
            new Builder(PropPrototypeId.CollectableHackSpike)
                .name("Hack Spike")
                .build(),
            new Builder(PropPrototypeId.CollectableComponent)
                .name("Component")
                .build(),
            new Builder(PropPrototypeId.CollectableStruct)
                .name("Box")
                .build(),
            new Builder(PropPrototypeId.CollectableCart)
                .build(),
            new Builder(PropPrototypeId.CollectableCanisterLong)
                .name("Canister")
                .build(),
            new Builder(PropPrototypeId.CollectableCanisterShort)
                .name("Canister")
                .build(),
            new Builder(PropPrototypeId.CollectableChairBacked)
                .name("Chair")
                .build(),
            new Builder(PropPrototypeId.CollectableChairControl)
                .name("Chair")
                .build(),
            new Builder(PropPrototypeId.CollectableStool)
                .name("Stool")
                .build(),
            new Builder(PropPrototypeId.CollectableWorkshopTable)
                .name("Table")
                .build(),
            new Builder(PropPrototypeId.CollectableSlideRack)
                .name("Rack")
                .build(),
            new Builder(PropPrototypeId.CollectableObtainiumTank)
                .name("Tank")
                .build(),
            new Builder(PropPrototypeId.CollectableOrbReactor)
                .name("Reactor")
                .build(),
            new Builder(PropPrototypeId.CollectableControlDeskSingle)
                .name("Workstation")
                .build(),
            new Builder(PropPrototypeId.CollectableControlDeskLong)
                .name("Workstation")
                .build(),
            new Builder(PropPrototypeId.CollectableScreen)
                .name("Screen")
                .build(),
            new Builder(PropPrototypeId.CollectableKeyboard)
                .name("Keyboard")
                .build(),
            new Builder(PropPrototypeId.CollectableCanisterCrate)
                .name("Crate")
                .build(),
            new Builder(PropPrototypeId.CollectableLocker)
                .name("Locker")
                .build(),
            new Builder(PropPrototypeId.BladeUnit)
                .name("Blade Unit")
                .build(),
            new Builder(PropPrototypeId.PulseCoil)
                .name("Pulse Coil")
                .build(),
            new Builder(PropPrototypeId.DeckLathe)
                .name("Deck Lathe")
                .build(),
            new Builder(PropPrototypeId.CrateRackShort)
                .name("Crate Rack")
                .build(),
            new Builder(PropPrototypeId.CrateRackTall)
                .name("Crate Rack")
                .build(),
            new Builder(PropPrototypeId.MonitorDome)
                .name("Monitor Dome")
                .build(),
            new Builder(PropPrototypeId.CollectablePlasmaCell)
                .name("Plasma Cell")
                .build(),
            new Builder(PropPrototypeId.JunkObject)
                .build(),
            new Builder(PropPrototypeId.HabPanel7)
                .hideFromProducerList()
                .name("Contamination Sensor")
                .build(),
            new Builder(PropPrototypeId.HabPanel1)
                .hideFromProducerList()
                .name("Service panel")
                .build(),
            new Builder(PropPrototypeId.HabPanel2)
                .hideFromProducerList()
                .name("Service panel")
                .build(),
            new Builder(PropPrototypeId.HabPanel3)
                .hideFromProducerList()
                .name("Service panel")
                .build(),
            new Builder(PropPrototypeId.HabPanel4)
                .hideFromProducerList()
                .name("Service panel")
                .build(),
            new Builder(PropPrototypeId.HabPanel5)
                .hideFromProducerList()
                .name("Door Override")
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "", 1, "Door Override", researchId: ResearchId.Base)
                .build().build(),
            new Builder(PropPrototypeId.HabPanel6)
                .hideFromProducerList()
                .name("Service panel")
                .build(),
            new Builder(PropPrototypeId.HabPanel8)
                .hideFromProducerList()
                .name("Service panel")
                .build(),
            new Builder(PropPrototypeId.PlaceableLamp)
                .name("Lamp")
                .costs(InventoryItemPrototypeId.Kit, 1)
                .build(),
            new Builder(PropPrototypeId.SubstrateMaker)
                .name("Substrate Maker")
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Adds an upgrade for building Overclockers.", 20, "Overclocker workshop", researchId: ResearchId.MachineModification)
                .build().build(),
            new Builder(PropPrototypeId.LifeSupport)
                .name("Life Support")
                .build(),
            new Builder(PropPrototypeId.ResearchNode)
                .name("Research Node")
                .description("Unlocks new options when given the correct fluids and a Substrate.")
                .costs(InventoryItemPrototypeId.Obtainium, 20)
                .upgrade()
                .slot(InventoryItemPrototypeId.Substrate, "")
                .build().build(),
            new Builder(PropPrototypeId.Consolidator)
                .name("Consolidator")
                .description("Turns FixFoam into itemized Obtainium. A power cell can be added to increase efficiency.")
                .costs(InventoryItemPrototypeId.Kit, 1)
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "")
                .build().build(),
            new Builder(PropPrototypeId.SecretCompartment)
                .name("Secret Compartment")
                .build(),
            new Builder(PropPrototypeId.DoubleSlideLocker)
                .name("Double Slide Locker")
                .build(),
            new Builder(PropPrototypeId.PumpCapBox)
                .name("Pump Cap Box")
                .build(),
            new Builder(PropPrototypeId.RemovableVentGrill)
                .name("Removable Vent Grill")
                .build(),
            new Builder(PropPrototypeId.PanelCover2x1)
                .name("Panel Cover")
                .build(),
            new Builder(PropPrototypeId.PanelCover2x2)
                .name("Panel Cover")
                .build(),
            new Builder(PropPrototypeId.PanelCover2x3)
                .name("Panel Cover")
                .build(),
            new Builder(PropPrototypeId.DataPanel)
                .name("Data Panel")
                .description("Displays information about linked research.")
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Provides machine recipes.", 10, "Data Bypass")
                .build()
                .build(),
            new Builder(PropPrototypeId.Workshop)
                .name("Workshop")
                .description("Provides a place to build a specific machine.")
                .upgrade()
                .slot(InventoryItemPrototypeId.None, "Unlocks the workshop bench.", 0, "Add Recipe")
                .build()
                .build(),
            new Builder(PropPrototypeId.WorkshopDouble)
                .name("Workshop")
                .description("Provides a place to build two specific machines.")
                .upgrade()
                .slot(InventoryItemPrototypeId.None, "Unlocks the workshop bench.", 0, "Add Recipe")
                .build()
                .build(),
            new Builder(PropPrototypeId.StackableCrate)
                .name("Slate Crate")
                .descriptiveType("Stackable Object")
                .build(),
            new Builder(PropPrototypeId.UnpackerPlatform)
                .name("Unpacker Platform")
                .description("Crates placed on the platform will be unpacked over time, if there are outlets available.")
                .descriptiveType("Area")
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "Increases effort applied to this platform by 50%.", 1, "Effort Amplifier")
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "Distributes 5 more resources per cycle.", 1, "Distribution Booster I")
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "Distributes 10 more resources per cycle.", 1, "Distribution Booster II")
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.Kit, "Powers on the platform. Required before it will unpack anything.", 1, "Activation Core")
                .build()
                .build(),
            new Builder(PropPrototypeId.UnpackerOutlet)
                .name("Unpacker Outlet")
                .description("Receives output from the Unpacker Platform.")
                .descriptiveType("Movable Machine")
                .costs(InventoryItemPrototypeId.Kit, 1)
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "Doubles the maximum stored amount.", 1, "Capacity Booster I")
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "Doubles the maximum stored amount.", 1, "Capacity Booster II")
                .build()
                .build(),
            new Builder(PropPrototypeId.UnpackerBooster)
                .name("Unpacker Booster")
                .description("Increases the unpacking rate of the nearest Unpacker Platform. Each additional PowerCell node connected doubles its effort.")
                .descriptiveType("Movable Machine")
                .costs(InventoryItemPrototypeId.Kit, 1)
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "Doubles effort provided", 1, "Power boost")
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.Lattice, "Adds sockets to boost effort further", 1, "Fluid boost")
                .build()
                .build(),
            new Builder(PropPrototypeId.AccessServer)
                .name("Access Server")
                .descriptiveType("Hackable Machine")
                .upgrade()
                .slot(InventoryItemPrototypeId.None, "Allows the server to be decrypted.", 10, "Crack firewall")
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Allows building of Decrypters.", 10, "Decrypter module")
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.Obtainium, "Allows building of Keysmiths.", 10, "Keysmith module", ResearchId.Keysmith)
                .build()
                .build(),
            new Builder(PropPrototypeId.Decrypter)
                .name("Decrypter")
                .description("Increases the decryption rate of the nearest Access Server.")
                .descriptiveType("Movable Machine")
                .costs(InventoryItemPrototypeId.Kit, 1)
                .upgrade()
                .slot(InventoryItemPrototypeId.PowerCell, "Doubles the effort given by this Decrypter.", 1, "Effort Doubler I")
                .build()
                .build(),
            new Builder(PropPrototypeId.Keysmith)
                .name("Keysmith")
                .description("Crafts a range of items from Obtainium and Matter.")
                .descriptiveType("Movable Crafting Station")
                .costs(InventoryItemPrototypeId.Kit, 1)
                .build(),
            new Builder(PropPrototypeId.BigPipeSplitter)
                .name("Big Pipe Splitter")
                .description("Splits big pipes into multiple medium pipes")
                .costs(10)
                .tier(2)
                .build(),

            new Builder(PropPrototypeId.FloatingPlatform)
                .name("Floating Platform")
                .description("A platform that moves into place when its control panel is activated.")
                .build(),
            new Builder(PropPrototypeId.LightBridgeController)
                .name("Light Bridge Controller")
                .description("Extends a light bridge when activated with sufficient sector access.")
                .build(),
            new Builder(PropPrototypeId.FridgeZone)
                .name("Fridge Zone")
                .description("Props that need refrigeration must be built inside a Fridge Zone.")
                .descriptiveType("Zone")
                .build(),
            new Builder(PropPrototypeId.ColdBooster)
                .name("Cold Booster")
                .description("Extends the capacity of the Fridge Zone it's built in.")
                .descriptiveType("Movable Machine")
                .costs(InventoryItemPrototypeId.Elixir, 1)
                .tier(2)
                .build(),
            new Builder(PropPrototypeId.Sublimator)
                .name("Sublimator")
                .description("Produces Slates over time using Aether. Must be built inside a Fridge Zone.")
                .descriptiveType("Movable Machine")
                .costs(InventoryItemPrototypeId.Kit, 1)
                .tier(2)
                .build(),
            new Builder(PropPrototypeId.Compressor)
                .name("Compressor")
                .description("Compresses Machine Kits into Lattice using Echo.")
                .descriptiveType("Movable Crafting station")
                .costs(InventoryItemPrototypeId.Kit, 1)
                .tier(2)
                .build(),
            new Builder(PropPrototypeId.Splicer)
                .name("Splicer")
                .description("Splices Lattice, Slate, and Shards into Tech Substrate using Neurogel.")
                .descriptiveType("Movable Crafting station")
                .costs(InventoryItemPrototypeId.Elixir, 1)
                .tier(2)
                .build(),
            new Builder(PropPrototypeId.Crimper)
                .name("Crimper")
                .description("Crimps Obtainium, Hack Spikes, and Tanks into Lances using FixFoam. Requires Exo.")
                .descriptiveType("Movable Crafting station")
                .costs(InventoryItemPrototypeId.Kit, 1)
                .tier(2)
                .build(),
            new Builder(PropPrototypeId.Siphon)
                .name("Siphon")
                .description("Draws fluid from a Reactor. Must be built on a Reactor surface, at least 1 unit from other Siphons.")
                .descriptiveType("Movable Machine")
                .costs(InventoryItemPrototypeId.Trap, 1)
                .tier(2)
                .build(),
            new Builder(PropPrototypeId.Scrubber)
                .name("Scrubber")
                .description("Purifies fluid on a Reactor. Active while its first node is satisfied. A Collector can link to it.")
                .descriptiveType("Movable Machine")
                .costs(InventoryItemPrototypeId.Elixir, 1)
                .tier(2)
                .build(),
            new Builder(PropPrototypeId.Collector)
                .name("Collector")
                .description("Links to a Scrubber it can see. While both are active, grows Matrix from Substrate and Lattice, faster the farther away the Scrubber is.")
                .descriptiveType("Movable Crafting station")
                .costs(InventoryItemPrototypeId.Flux, 1)
                .tier(2)
                .build(),

            new Builder(PropPrototypeId.ConnectorRackNormal)
                .name("Connector Rack")
                .description("A bar with several pipe connections along it. Connect two racks to bridge their free connections.")
                .descriptiveType("Fixed Machine")
                .costs(30)
                .build(),
            new Builder(PropPrototypeId.ConnectorRackSmall)
                .name("Small Connector Rack")
                .description("A bar with several small pipe connections along it. Connect two racks to bridge their free connections.")
                .descriptiveType("Fixed Machine")
                .costs(30)
                .build(),
            new Builder(PropPrototypeId.ImplantReclaimer)
                .name("Implant Reclaimer")
                .description("Reclaims implants from the cryo-stored. Only runs once an implant is installed.")
                .descriptiveType("Movable Machine")
                .costs(InventoryItemPrototypeId.Echo, 1)
                .upgrade()
                .slot(InventoryItemPrototypeId.None, "Loads the chamber.", 0, "Chamber")
                .build()
                .upgrade()
                .slot(InventoryItemPrototypeId.None, "Begins reclamation.", 0, "Reclamation")
                .build()
                .build(),
            new Builder(PropPrototypeId.CapstoneNode)
                .name("Capstone Node")
                .description("Upgrading it unlocks a technology.")
                .descriptiveType("Fixed Machine")
                .upgrade()
                .slot(InventoryItemPrototypeId.Lattice, "Unlocks Pipe Vision.", 1, "Pipe Vision")
                .build()
                .build(),
            new Builder(PropPrototypeId.Cryopod)
                .name("Cryopod")
                .description("Your cryogenic sleep pod.")
                .descriptiveType("Fixed Machine")
                .build(),
            new Builder(PropPrototypeId.PortableWorkshop)
                .name("Portable Workshop")
                .description("A bar of build stations placed from one point to another. Its buttons cycle which machines it offers.")
                .descriptiveType("Fixed Machine")
                .costs(20)
                .build(),
        };

        // check for null or mismatched id/index
        var prototypeTableSize = Enum.GetValues(typeof(PropPrototypeId)).Cast<PropPrototypeId>().Select(x => (int)(byte)x).Max();
        // The table size is the largest enum value cast to byte, plus one, so every defined id has
        // a slot. Example: if the highest PropPrototypeId value were 140, the array would have 141
        // entries, indices 0 through 140.
        prototypes = new PropPrototype[prototypeTableSize + 1];
        // Places each prototype at the index of its own id, which gives the invariant that
        // prototypes[i] is null or has id i.
        foreach (var p in prototypesBase)
        {
            // Two entries with the same id fail here instead of the later one silently replacing
            // the earlier.
            SUtil.ReleaseAssert(prototypes[(byte)p.id] == null);
            prototypes[(byte)p.id] = p;
        }
        // Reverse check: every defined id other than 0 that has a prefab under PropPrefabs must
        // have received an entry. Adding an enum member and a prefab without a Builder entry is
        // therefore reported. Ids with no prefab may stay null.
        for (byte i = 0; i <= prototypeTableSize; i++)
        {
            // Id 0 is skipped whether or not it has a prefab. The enum check comes before the
            // load, so no path is built for numbers that are not enum members.
            if (Enum.IsDefined(typeof(PropPrototypeId), i) && i != 0 && Resources.Load<GameObject>("PropPrefabs/" + (PropPrototypeId)i) != null)
            {
                SUtil.ReleaseAssert(prototypes[i] != null);
            }
        }
    }

    /// <summary>
    /// Appends to the tooltip a heading with the prop name, a research line, a cost line, and the
    /// description when there is one. It reads PropPrototypes.instance,
    /// InventoryItemPrototypes.instance and the current game's research data, so all of them must
    /// exist when it is called.
    /// </summary>
    public static void AddPropTooltipWithCostAndTech(TooltipElement tooltip, PropPrototypeId propId, ResearchId researchId, int cost)
    {
        var prototype = PropPrototypes.instance[propId];

        var heading = new Label
        {
            name = "heading",
            text = prototype.name,
        };
        // hudtext-large and hudtext are USS class names that the UI stylesheet matches for
        // styling.
        heading.AddToClassList("hudtext-large");
        tooltip.Add(heading);

        // Shows the research id's enum name, not a display name.
        var instruction = new Label
        {
            name = "description",
            text = $"Requires research {researchId}"
        };
        instruction.AddToClassList("hudtext");
        // Adds the incorrect class only while this research is still locked, so the same line is
        // styled differently once it has been unlocked.
        if (!PiperMain.p.game.world.data.researchData.getUnlocked(researchId))
        {
            instruction.AddToClassList("incorrect");
        }
        tooltip.Add(instruction);
        // The item named in the cost line comes from the prototype's craftCostItemId, but the
        // amount comes from the cost argument rather than prototype.craftCost. Example: passing
        // cost 3 for a prop built with costs(Kit, 1) shows "Costs 3" followed by the Kit item's
        // name.
        var costItem = InventoryItemPrototypes.instance[prototype.craftCostItemId];
        var costString = costItem.name;
        var costlabel = new Label
        {
            name = "description",
            text = $"Costs {cost} {costString}"
        };
        costlabel.AddToClassList("hudtext");
        tooltip.Add(costlabel);

        // Only a null description is skipped. Props built without description() get no label,
        // while an empty string would still add an empty one.
        if (prototype.description != null)
        {
            var description = new Label
            {
                name = "description",
                text = prototype.description
            };
            description.AddToClassList("hudtext");
            tooltip.Add(description);
        }
    }
}
