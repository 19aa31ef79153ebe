/*
 * Holds the game's fixed tuning numbers and lookup tables in one static class, plus a few helpers
 * that read them. Static fields initialize top to bottom on first use of the class, so fields
 * computed from other static fields must sit below what they read; const values can be used
 * anywhere. Tables are keyed by prop, research, fluid or sector enums, and several refer to each
 * other by those keys: placement rules reuse distance constants, research entries share five-slot
 * fluid patterns, and the helpers scan research entries, pick a sorted node-fluid array or clamp a
 * level into the substrate table. The folder properties build profile paths under the user's
 * Documents folder on each access.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Every member is static or const, so each value is process-wide and shared by all callers. Static
/// field initializers run in textual order the first time the class is touched. That is why the
/// sorted node-fluid arrays and the research entries that use the shared fluid arrays sit below
/// what they read: moved above their source, they would see null and either throw during type
/// initialization or store null. Const fields are compile-time values, so propPlacementSettings can
/// use SIPHON_MIN_SPACING and connectorRackMaxLength even though they are declared much further
/// down.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Tick rate used to turn second-based values into ticks. At 60 ticks per second, a value named
    /// in ticks divides by 60 to give seconds: ACCESS_SERVER_RECHECK_TICKS of 120 is 2 seconds,
    /// respawnTicksPerScrap of 1800 is 30 seconds, and sublimatorTicksPerSlate of 36000 is 600
    /// seconds.
    /// </summary>
    public const ulong TICKS_PER_SECOND = 60;
    /// <summary>
    /// Points at Keysmith, the research whose entry in researchDescriptions unlocks the Keysmith
    /// prop and requires MachineModification. Because it is const, code that reads it is compiled
    /// with the enum value itself, so changing it takes a rebuild.
    /// </summary>
    public const ResearchId platformGroupActivatorResearch = ResearchId.Keysmith;
    public const double timeAlreadyUnderway = 3405997728;
    public const double originalTripDistance = 163;
    /// <summary>
    /// Typed ulong because 5,000,000,000 exceeds both int.MaxValue (2,147,483,647) and
    /// uint.MaxValue (4,294,967,295). Arithmetic with it stays 64-bit unless a caller narrows it,
    /// and narrowing would overflow or truncate.
    /// </summary>
    public const ulong humansOnBoard = 5000000000;
    public const float slotConfirmTimeout = 15f;
    /// <summary>
    /// Seconds per human for the implant reclaimer. Only its whole-number part reaches
    /// implantReclaimerTicksPerHuman below, because of where that expression places its cast.
    /// </summary>
    public const double implantReclaimerSecondsPerHuman = 5;
    /// <summary>
    /// The cast binds to implantReclaimerSecondsPerHuman alone, so the double is truncated before
    /// it is multiplied: (ulong)5.0 * 60 = 300 ticks. A fractional value such as 2.5 would give 2 *
    /// 60 = 120 ticks, not 150. The whole expression is constant, so the compiler evaluates it and
    /// a change to either input only takes effect after a rebuild.
    /// </summary>
    public const ulong implantReclaimerTicksPerHuman = (ulong)(implantReclaimerSecondsPerHuman) * TICKS_PER_SECOND;
    public const double cryoFailureDuration = 1409659200.0000002;
    public const double cryoFailureModPerReclaimer = 1.265;
    /// <summary>
    /// Acceleration band running from 0.005 up to maxAcceleration at 0.045. corruptedAcceleration,
    /// at 0.2, lies above the top of this band.
    /// </summary>
    public const double minAcceleration = 0.005;
    public const double maxAcceleration = 0.045;
    public const double corruptedAcceleration = 0.2;
    /// <summary>
    /// Corruption time range. The maximum is exactly 40 times the minimum: 157,680,000 × 40 =
    /// 6,307,200,000.
    /// </summary>
    public const double minCorruptionTime = 157680000;
    public const double maxCorruptionTime = 6307200000;
    public const int corruptionMaxCollectors = 20;
    /// <summary>
    /// Speed range from 0.5 to maxSpeed. maxSpeed is written with a float literal assigned to a
    /// double.
    /// </summary>
    public const double minSpeed = 0.5;
    public const double maxSpeed = 0.8f;
    //Fluids
    public static Dictionary<FluidPrototypeId, FluidNodeValue> goalSinkNodeValues = new()
    {
        { FluidPrototypeId.Matter, new(20, 0) },
        { FluidPrototypeId.Lattice, new(15, 1) },
        { FluidPrototypeId.Glimmer, new(30, 2) },
        { FluidPrototypeId.Shard, new(150, 3) },
        { FluidPrototypeId.Cluster, new(200, 4) },
        { FluidPrototypeId.Core, new(300, 5) },
        { FluidPrototypeId.Beacon, new(2250, 6) },
        { FluidPrototypeId.Gauntlet, new(3000, 7) },
    };
    /// <summary>
    /// Second of three node tables keyed by fluid; goalSinkNodeValues sits above and
    /// decrypterNodeValues below. Each FluidNodeValue is built from two arguments, and its order
    /// field is what the matching *NodeFluidTypes array sorts by, so the order in which the entries
    /// are written does not decide the final sequence. One fluid can carry different numbers in
    /// different tables. Glimmer's first argument, for example, is 30 in the goal sink table, 50
    /// here and 5 in the decrypter table. Adding a fluid here changes unpackerBoosterNodeFluidTypes
    /// only when the class initializes.
    /// </summary>
    public static Dictionary<FluidPrototypeId, FluidNodeValue> unpackerBoosterNodeValues = new()
    {
        { FluidPrototypeId.Glimmer, new(50, 0) },
        { FluidPrototypeId.Shard, new(400, 1) },
        { FluidPrototypeId.Beacon, new(3000, 2) },
        { FluidPrototypeId.Gauntlet, new(6000, 3) },
    };
    /// <summary>
    /// Decrypter table. It is the only one of the three that holds Mash, and it has six entries
    /// against eight for the goal sink and four for the booster. getFlexibleInputFluids hands out
    /// its sorted key array and sets everyNode to true for the Decrypter prop alone.
    /// </summary>
    public static Dictionary<FluidPrototypeId, FluidNodeValue> decrypterNodeValues = new()
    {
        { FluidPrototypeId.Lattice, new(3, 1) },
        { FluidPrototypeId.Glimmer, new(5, 2) },
        { FluidPrototypeId.Mash, new(400, 3) },
        { FluidPrototypeId.Matter, new(200, 4) },
        { FluidPrototypeId.Beacon, new(3000, 5) },
        { FluidPrototypeId.Gauntlet, new(6000, 6) },
    };

    /// <summary>
    /// Built once at static initialization by sorting decrypterNodeValues by each value's order and
    /// keeping only the keys. The sort is needed because Dictionary enumeration order is not a
    /// documented contract. OrderBy is stable, so entries with equal order would keep enumeration
    /// order. This field must stay below decrypterNodeValues: declared earlier, the dictionary
    /// would still be null, OrderBy would throw ArgumentNullException and the whole type
    /// initializer would fail. Later edits to the dictionary do not refresh this array.
    /// </summary>
    public static FluidPrototypeId[] decrypterNodeFluidTypes = decrypterNodeValues.OrderBy(kv => kv.Value.order).Select(kv => kv.Key).ToArray();
    /// <summary>
    /// Unpacker cycle length bounds, 7200 at the minimum and 54000 at the maximum, a ratio of 7.5.
    /// </summary>
    public const int UNPACKER_CYCLE_LENGTH_MAX = 54000;
    public const int UNPACKER_CYCLE_LENGTH_MIN = 7200;
    public const int UNPACKER_EFFORT_TO_REACH_50_PERCENT = 2400;
    public const int UNPACKER_RECHECK_CYCLE_LENGTH = 120;
    /// <summary>
    /// Holds the same value as UNPACKER_OUTLET_MAX_DISTANCE but is a separate constant, so changing
    /// one leaves the other where it is.
    /// </summary>
    public const float UNPACKER_BOOSTER_MAX_DISTANCE = 20f;
    /// <summary>
    /// Used as anchorMaxDistance for both UnpackerPlatform and UnpackerMachine in
    /// propPlacementSettings, so a single edit here changes both placement rules.
    /// </summary>
    public const float UNPACKER_OUTLET_MAX_DISTANCE = 20f;
    public const int RESOURCES_PER_CRATE = 100;
    /// <summary>
    /// A static Vector3 field rather than a const, since const cannot hold a struct like Vector3.
    /// Reading it gives the caller a copy. Assigning to the field, or to its x, y or z through the
    /// field, changes the one shared value for every reader.
    /// </summary>
    public static Vector3 UNPACKER_PLATFORM_BOUNDING_BOX = new(10f, 2.5f, 10f);
    public const int juicePerSubstrate = 1000;
    public const float substrateIncrementalIncreaseFactor = 2.5f;
    public const int FINAL_SUBSTRATE = 7;
    public const int shardsPerFinalSubstrate = 20;
    /// <summary>
    /// Radius for each pipe size. The Dictionary indexer throws KeyNotFoundException for a PipeType
    /// that has no entry, so a new pipe size needs an entry here; TryGetValue avoids the throw.
    /// </summary>
    public static Dictionary<PipeType, float> pipeTypeRadii = new()
    {
        { PipeType.Big, 0.25f },
        { PipeType.Normal, 0.1f },
        { PipeType.Small, 0.07f }     
    };
    /// <summary>
    /// Five-slot input patterns shared by the research entries below, with None marking an unused
    /// slot. Position matters: FluxAndMatter leaves slot 0 empty and fills slots 1 and 2. Entries
    /// reuse these arrays by reference. readonly only stops the field from being reassigned, so
    /// writing into one element changes every research entry that uses it. They must stay above
    /// researchDescriptions or those entries would capture null. SludgeFluid is used by
    /// OrganicsProcessing, FoamHarvesting and AetherExtraction.
    /// </summary>
    private static readonly FluidPrototypeId[] SludgeFluid = new[] { FluidPrototypeId.Sludge, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None };
    /// <summary>
    /// Used by CanisterRecycling and OrbProcessing.
    /// </summary>
    private static readonly FluidPrototypeId[] ExoFluid = new[] { FluidPrototypeId.Exo, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None };
    /// <summary>
    /// Used by SparkExtraction and ElectronicsRecycling.
    /// </summary>
    private static readonly FluidPrototypeId[] EndoFluid = new[] { FluidPrototypeId.Endo, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None };
    /// <summary>
    /// Used by VentDeconstruction and FixtureDeconstruction.
    /// </summary>
    private static readonly FluidPrototypeId[] FluxNodeFluids = new[] { FluidPrototypeId.Flux, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None };
    /// <summary>
    /// Three Flux slots, used only by the Keysmith research.
    /// </summary>
    private static readonly FluidPrototypeId[] TripleFlux = new[] { FluidPrototypeId.Flux, FluidPrototypeId.Flux, FluidPrototypeId.Flux, FluidPrototypeId.None, FluidPrototypeId.None };
    /// <summary>
    /// Shared by TemperatureSplitting and OrganicSynthesis, so both ask for the same fluids in the
    /// same slots.
    /// </summary>
    private static readonly FluidPrototypeId[] FluxAndMatter = new[] { FluidPrototypeId.None, FluidPrototypeId.Flux, FluidPrototypeId.Matter, FluidPrototypeId.None, FluidPrototypeId.None };
    /// <summary>
    /// Used by MachineModification and ConsoleDeconstruction.
    /// </summary>
    private static readonly FluidPrototypeId[] MatterNodeFluids = new[] { FluidPrototypeId.Matter, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None };
    /// <summary>
    /// The most shared pattern: OverrideModules, DisintegrationTool, PowerCellManufacture,
    /// LightPlacement, PlatformConstruction and Nanites all point at this one array.
    /// </summary>
    private static readonly FluidPrototypeId[] SparkNodeFluids = new[] { FluidPrototypeId.Spark, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None };
    private static readonly FluidPrototypeId[] AetherNodeFluids = new[] { FluidPrototypeId.Aether, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None };
    /// <summary>
    /// Research table. Each entry sets a display name and description, and may also set
    /// access-level strings, unlocked props, one prerequisite and a five-slot fluid pattern.
    /// Prerequisites chain: ElectronicsRecycling needs Nanites, which needs OrganicsProcessing,
    /// then OrganicSynthesis, then MachineModification. Entries that omit unlockedProps rely on the
    /// default that ResearchInfo provides, and GetResearchThatUnlocks calls Contains on every
    /// entry's list. LatticeUpgrades writes accessLevels = { ... } without new(). That form is a
    /// nested collection initializer, which calls Add on the list ResearchInfo already holds
    /// instead of assigning a new one.
    /// </summary>
    public static Dictionary<ResearchId, ResearchInfo> researchDescriptions = new()
    {
        { ResearchId.Keysmith, new()
            {
                name = "Keysmith",
                description = "A machine that creates Hack Spikes. Can be built from any Access Server.",
                accessLevels = new(){ "Access server upgrade" },
                unlockedProps = new(){ PropPrototypeId.Keysmith },
                requiredResearch = ResearchId.MachineModification,
                inputFluids = TripleFlux
            }
        },
        { ResearchId.OverrideModules, new()
            {
                name = "Override Modules",
                description = "Fabricators can now produce Override Modules, which bypass the security on special restricted doors.",
                inputFluids = SparkNodeFluids
            }
        },
        { ResearchId.DisintegrationTool, new()
            {
                name = "Disintegration Tool",
                description = "Unlocks a handheld tool that breaks down large objects directly into your inventory, bypassing manual deconstruction.",
                inputFluids = SparkNodeFluids
            }
        },
        { ResearchId.PipeEnlargement, new()
            {
                name = "Pipe Enlargement",
                description = "Unlocks the Big Pipe Splitter, which splits big pipes into multiple medium pipes.",
                unlockedProps = new(){ PropPrototypeId.BigPipeSplitter },
                requiredResearch = ResearchId.MachineModification,
                inputFluids = new[] { FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.Echo, FluidPrototypeId.None }
            }
        },
        { ResearchId.LogisticsHacking, new ()
            {
                name="Logistics Hacking",
                description="Allows hacking into logistics systems to reroute deliveries.",
                requiredResearch = ResearchId.Keysmith,
                inputFluids = new[]{ FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.Drift, FluidPrototypeId.Drift }
            }
        },
        { ResearchId.PowerCellManufacture, new()
            {
                name = "Power Cell Manufacture",
                description = "Fabricators can now produce Power Cells. Power Cells are required to install upgrades into machines.",
                inputFluids = SparkNodeFluids
            }
        },
        { ResearchId.LatticeUpgrades, new()
            {
                name = "Lattice Upgrades",
                description = "Unlocks upgrades made from Lattice.",
                accessLevels = { "Cauldron Upgrades", "BioVat Upgrades" },
                inputFluids = new[]{ FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.Boost, FluidPrototypeId.Boost }
            }
        },
        { ResearchId.BoostGeneration, new()
            {
                name = "Boost Generation",
                description = "Unlocks the Replicator, which converts Glimmer into Boost.",
                unlockedProps = new(){ PropPrototypeId.Replicator },
                requiredResearch = ResearchId.LatticeUpgrades,
                inputFluids = new[]{ FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.Boost, FluidPrototypeId.Boost }
            }
        },
        { ResearchId.LightPlacement, new()
            {
                name = "Light Placement",
                description = "Fabricators can now produce Light Units. These can be installed anywhere on a surface to illuminate dark areas.",
                unlockedProps = new(){ PropPrototypeId.IlluminatorStandardYellow },
                inputFluids = SparkNodeFluids
            }
        },
        { ResearchId.PlatformConstruction, new()
            {
                name = "Platform Construction",
                description = "Unlocks the ability to construct walkable platforms on walls and other surfaces. Platforms are fabricated from Obtainium.",
                inputFluids = SparkNodeFluids
            }
        },
        { ResearchId.OrganicsProcessing, new()
            {
                name = "Organics Processing",
                description = "Unlocks machines that process the Sludge output from the BioVat into more refined organic materials.",
                unlockedProps = new(){ PropPrototypeId.Compiler, PropPrototypeId.Analyzer },
                requiredResearch = ResearchId.OrganicSynthesis,
                inputFluids = SludgeFluid
            }
        },
        { ResearchId.Nanites, new()
            {
                name = "Nanite Synthesis",
                description = "Unlocks the production of Nanites — a highly versatile fluid used as a catalyst in advanced manufacturing processes.",
                unlockedProps = new(){ PropPrototypeId.Fabricator },
                requiredResearch = ResearchId.OrganicsProcessing,
                inputFluids = SparkNodeFluids
            }
        },
        { ResearchId.FoamHarvesting, new()
            {
                name = "Fix Foam Harvesting",
                description = "Streamlines the collection of Obtainium from the ship.",
                unlockedProps = new(){ PropPrototypeId.CryoChamber, PropPrototypeId.PaintSprayer },
                requiredResearch = ResearchId.FixtureDeconstruction,
                inputFluids = SludgeFluid
            }
        },
        { ResearchId.TemperatureSplitting, new()
            {
                name = "Temperature Splitting",
                description = "Unlocks creating Endo and Exo using the Cauldron.",
                accessLevels = new(){ "Endo/Exo fluids" },
                unlockedProps = new(){ PropPrototypeId.FunctionCauldron },
                requiredResearch = ResearchId.MachineModification,
                inputFluids = FluxAndMatter
            }
        },
        { ResearchId.OrganicSynthesis, new()
            {
                name = "Organic Synthesis",
                description = "Unlocks creating Sludge using the BioVat.",
                accessLevels = new(){ "Sludge fluid" },
                unlockedProps = new(){ PropPrototypeId.VatGrowth, PropPrototypeId.FunctionBioVat },
                requiredResearch = ResearchId.MachineModification,
                inputFluids = FluxAndMatter
            }
        },
        { ResearchId.AetherExtraction, new()
            {
                name = "Aether Extraction",
                description = "Allows adding more outputs to Aether sources.",
                requiredResearch = ResearchId.MachineModification,
                inputFluids = SludgeFluid
            }
        },
        { ResearchId.SparkExtraction, new()
            {
                name = "Spark Extraction",
                description = "Allows adding more outputs to Spark sources.",
                requiredResearch = ResearchId.MachineModification,
                inputFluids = EndoFluid
            }
        },
        { ResearchId.CanisterRecycling, new()
             {
                 name = "Canister Recycling",
                 description = "Allows red canisters to be broken down for resources.",
                 unlockedProps = new(){ PropPrototypeId.AccessServer },
                 requiredResearch = ResearchId.FixtureDeconstruction,
                 inputFluids = ExoFluid,
             }
        },
        { ResearchId.OrbProcessing, new()
            {
                name = "Orb Processing",
                description = "Allows the glowing energy orbs inside micro-reactors to be safely extracted.",
                requiredResearch = ResearchId.CanisterRecycling,
                inputFluids = ExoFluid
            }
        },
        { ResearchId.ElectronicsRecycling, new()
            {
                name = "Electronics Recycling",
                description = "Allows circuit boards and wiring to be salvaged.",
                requiredResearch = ResearchId.Nanites,
                inputFluids = EndoFluid,
            }
        },
        { ResearchId.ConsoleDeconstruction, new()
            {
                name = "Console Deconstruction",
                description = "Allows computers, control desks, and display screens to be deconstructed into recoverable materials.",
                requiredResearch = ResearchId.FixtureDeconstruction,
                inputFluids = MatterNodeFluids
            }
        },
        { ResearchId.MachineModification, new()
            {
                name = "Machine Modification",
                description = "Allows adding functionality to, and stripping parts from, machines found around the ship.",
                accessLevels = new(){ "Substrate Maker mods", "Part removal" },
                unlockedProps = new(){ PropPrototypeId.IceColdModule, PropPrototypeId.ObtainiumCollectModule, PropPrototypeId.KitExtractModule, PropPrototypeId.ObsidianBug},
                inputFluids = MatterNodeFluids
            }
        },
        { ResearchId.VentDeconstruction, new()
            {
                name = "Vent Deconstruction",
                description = "Allows removal of vent covers.",
                accessLevels = new(){ "Substrate Maker mods", "Part removal" },
                requiredResearch = ResearchId.MachineModification,
                inputFluids = FluxNodeFluids
            }
        },
        { ResearchId.PortableWorkshop, new()
            {
                name = "Portable Workshop",
                description = "Unlocks the Portable Workshop, a bar of build stations that can be placed anywhere. Press T to place one.",
                unlockedProps = new(){ PropPrototypeId.PortableWorkshop },
                inputFluids = new[] { FluidPrototypeId.Echo, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None }
            }
        },
        { ResearchId.FixtureDeconstruction, new()
            {
                name = "Fixture Deconstruction",
                description = "Allows fixed furniture to be broken down for parts.",
                accessLevels = new(){ "Cluster recycling", "Fix foam access" },
                unlockedProps = new(){ PropPrototypeId.Sublimator },
                requiredResearch = ResearchId.VentDeconstruction,
                inputFluids = FluxNodeFluids
            }
        },
        { ResearchId.PipeVision, new()
            {
                name = "Pipe Vision",
                description = "Unlocks Pipe Vision. Unlocked by upgrading the Capstone Node.",
            }
        },
    };

    //Slot crafter recipes
    public static Dictionary<PropPrototypeId, List<SlotCrafterRecipe>> slotCrafterRecipes = new()
    {
        { PropPrototypeId.Fabricator, new List<SlotCrafterRecipe>()
            {
                new()
                {
                    // Crafting recipes keyed by the prop that crafts them; every list in this
                    // table holds one recipe. inputs is an array of (item, count) tuples,
                    // outputAmount is how many outputId items one craft yields, and slotsAvailable
                    // is set per recipe. The Fabricator turns 40 Obtainium into 1 Kit, with one
                    // slot.
                    outputId = InventoryItemPrototypeId.Kit,
                    outputAmount = 1,
                    inputs = new[] { (InventoryItemPrototypeId.Obtainium, 40) },
                    craftTime = 18000,
                    slotsAvailable = 1
                }
            }
        },
        { PropPrototypeId.Keysmith, new List<SlotCrafterRecipe>()
            {
                new()
                {
                    // The Keysmith makes 1 HackSpike from 20 Obtainium and is one of three recipes
                    // here with 3 slots; TankDrainer and Crimper are the others.
                    outputId = InventoryItemPrototypeId.HackSpike,
                    outputAmount = 1,
                    inputs = new[] { (InventoryItemPrototypeId.Obtainium, 20) },
                    craftTime = 10800,
                    slotsAvailable = 3
                }
            }
        },
        { PropPrototypeId.SocketStation, new List<SlotCrafterRecipe>()
            {
                new()
                {
                    // The SocketStation recipe is the only one in this table with 2 slots, and at
                    // 50 Obtainium per Socket it has the largest Obtainium input.
                    outputId = InventoryItemPrototypeId.Socket,
                    outputAmount = 1,
                    inputs = new[] { (InventoryItemPrototypeId.Obtainium, 50) },
                    craftTime = 36000,
                    slotsAvailable = 2
                }
            }
        },
        { PropPrototypeId.Recycler, new List<SlotCrafterRecipe>()
            {
                new()
                {
                    // The Recycler reverses the Keysmith recipe: 1 HackSpike gives back 25
                    // Obtainium, which is 5 more than the 20 the Keysmith consumes to make it.
                    outputId = InventoryItemPrototypeId.Obtainium,
                    outputAmount = 25,
                    inputs = new[] { (InventoryItemPrototypeId.HackSpike, 1) },
                    craftTime = 18000,
                    slotsAvailable = 1
                }
            }
        },
        { PropPrototypeId.TankDrainer, new List<SlotCrafterRecipe>()
            {
                new()
                {
                    // The TankDrainer turns one FixtureExoPanel into 5 Clusters. FixtureExoPanel
                    // is also one of the Crimper's inputs.
                    outputId = InventoryItemPrototypeId.Cluster,
                    outputAmount = 5,
                    inputs = new[] { (InventoryItemPrototypeId.FixtureExoPanel, 1) },
                    craftTime = 36000,
                    slotsAvailable = 3
                }
            }
        },
        { PropPrototypeId.Compressor, new List<SlotCrafterRecipe>()
            {
                new()
                {
                    // The Compressor needs one each of three different items, including a
                    // HackSpike, so it depends on Keysmith output. Its craftTime of 7200 is the
                    // shortest in this table.
                    outputId = InventoryItemPrototypeId.Lattice,
                    outputAmount = 1,
                    inputs = new[] { (InventoryItemPrototypeId.Cluster, 1), (InventoryItemPrototypeId.Mash, 1), (InventoryItemPrototypeId.HackSpike, 1) },
                    craftTime = 7200,
                    slotsAvailable = 1
                }
            }
        },
        { PropPrototypeId.Splicer, new List<SlotCrafterRecipe>()
            {
                new()
                {
                    // The Splicer is the only recipe here whose output is Substrate. Its
                    // Minicircuit input is counted in tens while the other two inputs are single
                    // items.
                    outputId = InventoryItemPrototypeId.Substrate,
                    outputAmount = 1,
                    inputs = new[] { (InventoryItemPrototypeId.Panel, 1), (InventoryItemPrototypeId.Lattice, 1), (InventoryItemPrototypeId.Minicircuit, 10) },
                    craftTime = 36000,
                    slotsAvailable = 1
                }
            }
        },
        { PropPrototypeId.Crimper, new List<SlotCrafterRecipe>()
            {
                new()
                {
                    // The Crimper yields 2 Lances per craft. Lance is the neededItem on several
                    // parts in multiPartCollectableMap, so this recipe feeds those
                    // deconstructions.
                    outputId = InventoryItemPrototypeId.Lance,
                    outputAmount = 2,
                    inputs = new[] { (InventoryItemPrototypeId.Obtainium, 10), (InventoryItemPrototypeId.Exo, 1), (InventoryItemPrototypeId.FixtureExoPanel, 1) },
                    craftTime = 18000,
                    slotsAvailable = 3
                }
            }
        },
        { PropPrototypeId.Collector, new List<SlotCrafterRecipe>()
            {
                new()
                {
                    // The Collector's craftTime of 432000 is the longest here, 60 times the
                    // Compressor's 7200.
                    outputId = InventoryItemPrototypeId.Matrix,
                    outputAmount = 1,
                    inputs = new[] { (InventoryItemPrototypeId.PowerCell, 1), (InventoryItemPrototypeId.Panel, 1) },
                    craftTime = 432000,
                    slotsAvailable = 1
                }
            }
        },
    };

    //Fluid routing nodes
    public static FluidPrototypeId[] goalSinkNodeFluidTypes = goalSinkNodeValues.OrderBy(kv => kv.Value.order).Select(kv => kv.Key).ToArray();
    /// <summary>
    /// Uses the same sort-by-order projection as decrypterNodeFluidTypes, here for the booster
    /// table; goalSinkNodeFluidTypes just before it does the same for the goal sink. Both must stay
    /// below the dictionaries they read, for the same static-initialization reason.
    /// </summary>
    public static FluidPrototypeId[] unpackerBoosterNodeFluidTypes = unpackerBoosterNodeValues.OrderBy(kv => kv.Value.order).Select(kv => kv.Key).ToArray();
    /// <summary>
    /// Display names by sector index; there are 8 of them. Their positions match the index comments
    /// in makeDefaultAccessServerLevelConfigs (Maintenance 0, Cryogenics 1, Fabrication 3, Storage
    /// 4) and the key order of sectorColors. "Life Support" contains a space here, while the
    /// SectorId member is LifeSupport.
    /// </summary>
    public static string[] sectorNames = new[] { "Maintenance", "Cryogenics", "Registry", "Fabrication", "Storage", "Life Support", "Nexus", "Drives" };
    /// <summary>
    /// Unity Color built from three floats in the 0 to 1 range, which leaves alpha at 1. The table
    /// is keyed by SectorId rather than by index, so indexer lookup of a sector with no entry
    /// throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<SectorId, Color> sectorColors = new()
    {
        {SectorId.Maintenance, new Color(0.968f, 0.682f, 0.313f) },
        {SectorId.Cryogenics, new Color(0.227f, 0.478f, 0.741f) },
        {SectorId.Registry, new Color(0.298f, 0.470f, 0.247f) },
        {SectorId.Fabrication, new Color(0.9f, 0.75f, 0.2f) },
        {SectorId.Storage, new Color(0.752f, 0.27f, 0.192f) },
        {SectorId.LifeSupport, new Color(0.317f, 0.247f, 0.466f) },
        {SectorId.Nexus, new Color(0.85f, 0.85f, 0.9f) },
        {SectorId.Drives, new Color(0.3f, 0.5f, 0.85f) },
    };

    //Placement
    public const float DECRYPTER_MAX_DISTANCE = 8f;
    //Access servers
    public const int ACCESS_SERVER_RECHECK_TICKS = 120;
    /// <summary>
    /// Built once during static initialization by the method below. The first index is the sector,
    /// as the comments inside that method show, and the second runs from 0 to 7. Both the outer
    /// array and its rows are writable, so any code can replace a row or a config at runtime.
    /// </summary>
    public static AccessServerLevelConfig[][] accessServerLevelConfigs = makeDefaultAccessServerLevelConfigs();

    /// <summary>
    /// Fills every sector with the same defaults, then overwrites selected slots for four sectors.
    /// The overrides must run after the default loop, or the loop would write over them. In every
    /// config this method creates, the four constructor arguments rise from left to right; for
    /// example the base default runs 0, 7200, 54000, 864000.
    /// </summary>
    private static AccessServerLevelConfig[][] makeDefaultAccessServerLevelConfigs()
    {
        // A jagged array: each row is allocated separately in the loop below, so until that loop
        // runs, conf[i] is null for every sector.
        AccessServerLevelConfig[][] conf = new AccessServerLevelConfig[8][]; //8 is the length of the Sectors enum

        //Base value
        for (int i = 0; i < 8; i++)
        {
            // Each sector gets its own row array. A single shared row would let the per-sector
            // overrides further down show up in every sector.
            conf[i] = new AccessServerLevelConfig[8];
            // Slots 0 to 6 get the common default here. Slot 7 gets its own larger default just
            // after this inner loop, so every row ends with all 8 slots filled.
            for (int si = 0; si < 7; si++)
            {
                // The base default for slots 0 to 6 in every sector that has no override.
                conf[i][si] = new AccessServerLevelConfig(0, 7200, 54000, 864000);
            }
            // Slot 7 default for every sector. None of the overrides below touch slot 7, so these
            // values hold in all eight rows.
            conf[i][7] = new AccessServerLevelConfig(0, 90000, 155520000, 1892160000);
        }

        //Maintenance
        conf[0][0] = new AccessServerLevelConfig(5, 15, 7200, 54000);
        // Maintenance overrides slots 0 to 4; its slots 5 and 6 keep the loop defaults. Its slot
        // 0, set just before, is the only config whose first argument is 5 rather than 0 or 400.
        conf[0][1] = new AccessServerLevelConfig(400, 800, 18000, 54000);
        conf[0][2] = new AccessServerLevelConfig(400, 800, 54000, 162000);
        conf[0][3] = new AccessServerLevelConfig(400, 1200, 216000, 1296000);
        // The second argument jumps from 1200 in slot 3 to 16000 here, while the third stays at
        // 216000.
        conf[0][4] = new AccessServerLevelConfig(400, 16000, 216000, 1728000);

        //Storage
        conf[4][0] = new AccessServerLevelConfig(0, 3200, 108000, 864000);

        //Cryogenics
        conf[1][0] = new AccessServerLevelConfig(0, 3200, 108000, 864000);

        //Fabrication
        conf[3][0] = new AccessServerLevelConfig(400, 800, 7200, 90000);
        // Fabrication overrides only slots 0 and 1. Sectors with no block here, namely Registry 2,
        // Life Support 5, Nexus 6 and Drives 7, keep the defaults in every slot.
        conf[3][1] = new AccessServerLevelConfig(400, 1200, 54000, 648000);

        // The array is returned without further checks. Any sector or slot left unassigned would
        // stay null, but the loops above fill all 8 × 8 entries.
        return conf;
    }

    /// <summary>
    /// Substrate build data by level, 15 entries at indices 0 to 14. It is read through
    /// GetSubstrateBuildData, which clamps the level into that range. Each of the four columns
    /// never decreases from one level to the next. Entry 0 is much smaller than entry 1, with a
    /// last argument of 2 against 36000.
    /// </summary>
    public static SubstrateBuildData[] substrateBuildData = new[]
    {
        new SubstrateBuildData(0, 20, 1, 2),
        new SubstrateBuildData(10, 45, 120, 36000), 
        new SubstrateBuildData(50, 80, 1200, 36000),
        new SubstrateBuildData(50, 150, 3600, 54000),
        new SubstrateBuildData(100, 300, 3600, 72000),
        new SubstrateBuildData(100, 600, 3600, 72000),
        new SubstrateBuildData(210, 600, 14400, 144000),
        new SubstrateBuildData(210, 1200, 14400, 144000),
        new SubstrateBuildData(210, 1500, 18000, 432000),
        new SubstrateBuildData(600, 1800, 18000, 432000),
        new SubstrateBuildData(600, 2100, 18000, 432000),
        new SubstrateBuildData(1200, 2400, 54000, 432000),
        new SubstrateBuildData(1200, 2700, 54000, 432000),
        new SubstrateBuildData(1200, 3000, 54000, 432000),
        new SubstrateBuildData(3000, 6000, 216000, 2160000)
    };

    //Props
    public static Dictionary<PropPrototypeId, PropPlacementSettings> propPlacementSettings = new()
    {
        { PropPrototypeId.IlluminatorStandardYellow, new()
            {
                anchorId = PropPrototypeId.SubstrateMaker,
                anchorMaxDistance = 25f,
                anchorDetectionRange = 30
            }
        },
        { PropPrototypeId.UnpackerPlatform, new()
            {
                anchorId = PropPrototypeId.UnpackerPlatform,
                anchorMaxDistance = UNPACKER_OUTLET_MAX_DISTANCE,
                anchorDetectionRange = 30
            }
        },
        { PropPrototypeId.UnpackerMachine, new()
            {
                anchorId = PropPrototypeId.UnpackerPlatform,
                anchorMaxDistance = UNPACKER_OUTLET_MAX_DISTANCE,
                anchorDetectionRange = 30
            }
        },
        { PropPrototypeId.Decrypter, new()
            {
                anchorId = PropPrototypeId.AccessServer,
                anchorMaxDistance = DECRYPTER_MAX_DISTANCE,
                anchorDetectionRange = 12
            }
        },
        { PropPrototypeId.EndGoalReactor, new()
            {
                placementSurface = PlacementTargetProvider.PlacementTypes.Reactor,
                avoidId = PropPrototypeId.Siphon,
                avoidMinDistance = SIPHON_MIN_SPACING,
                avoidDetectionRange = 12
            }
        },
        { PropPrototypeId.EndGoalSink, new()
            {
                placementSurface = PlacementTargetProvider.PlacementTypes.Reactor,
            }
        },
        { PropPrototypeId.ConnectorRackSmall, new()
            {
                placementSurface = PlacementTargetProvider.PlacementTypes.Pipes,
                twoPoint = true,
                requireCoplanar = true,
                requireLineOfSight = true,
                maxLength = connectorRackMaxLength,
                minCount = 2,
                maxCount = connectorRackMaxConnectors,
                defaultCount = connectorRackMaxConnectors
            }
        },
        { PropPrototypeId.ConnectorRackNormal, new()
            {
                placementSurface = PlacementTargetProvider.PlacementTypes.Pipes,
                twoPoint = true,
                requireCoplanar = true,
                requireLineOfSight = true,
                maxLength = connectorRackMaxLength,
                minCount = 2,
                maxCount = connectorRackMaxConnectors,
                defaultCount = connectorRackMaxConnectors
            }
        },
        { PropPrototypeId.PortableWorkshop, new()
            {
                twoPoint = true,
                requireCoplanar = true,
                requireLineOfSight = true,
                wheelCount = false,
                maxLength = portableWorkshopMaxLength
            }
        },
        { PropPrototypeId.VatGrowth, new()
            {
                needsCold = false,
            }
        },
        { PropPrototypeId.BigPipeSplitter, new()
            {
                needsCold = true,
                usesColdCapacity = false
            }
        },
        { PropPrototypeId.ColdBooster, new()
            {
                needsCold = true,
                usesColdCapacity = false
            }
        },
        { PropPrototypeId.AreaFluidSourceCrystal, new()
            {
                needsCold = true
            }
        },
        { PropPrototypeId.AreaFluidSocketAether, new()
            {
                anchorId = PropPrototypeId.AreaFluidSourceAether,
                anchorMaxDistance = 4f,
                anchorDetectionRange = 5f,
                anchorUsesCapacity = true
            }
        },
        { PropPrototypeId.AreaFluidSocketSpark, new()
            {
                anchorId = PropPrototypeId.AreaFluidSourceSpark,
                anchorMaxDistance = 4f,
                anchorDetectionRange = 5f,
                anchorUsesCapacity = true
            }
        },
        { PropPrototypeId.AreaFluidSocketFixFoamSmall, new()
            {
                anchorId = PropPrototypeId.AreaFluidSourceFixFoamSmall,
                anchorMaxDistance = 6f,
                anchorDetectionRange = 7f,
                anchorUsesCapacity = true
            }
        },
        { PropPrototypeId.AreaFluidSourceFixFoamSmall_2x4x4, new()
            {
                anchorId = PropPrototypeId.AreaFluidSourceFixFoamSmall,
                anchorMaxDistance = 4f,
                anchorDetectionRange = 5f,
                anchorUsesCapacity = true
            }
        },
        { PropPrototypeId.AreaFluidSourceFixFoamSmall_4x4x4Invert, new()
            {
                anchorId = PropPrototypeId.AreaFluidSourceFixFoamSmall,
                anchorMaxDistance = 4f,
                anchorDetectionRange = 5f,
                anchorUsesCapacity = true
            }
        },
    };

    //Area fluid sources
    public const int fridgeZoneBaseCapacity = 2;
    /// <summary>
    /// Fridge zone capacity: a base of 2, and a bonus of 3 tied to the ColdBooster. ColdBooster and
    /// BigPipeSplitter both set usesColdCapacity to false in propPlacementSettings.
    /// </summary>
    public const int fridgeZoneColdBoosterCapacityBonus = 3;
    /// <summary>
    /// A list of (research, bonus) pairs for each area fluid source, so more than one research can
    /// raise the same source; each list here has one pair worth 1. Sources with no entry should be
    /// looked up with TryGetValue, since the indexer throws for them.
    /// </summary>
    public static Dictionary<PropPrototypeId, List<(ResearchId, int)>> areaFluidSourceCapacityBonuses = new()
    {
        { PropPrototypeId.AreaFluidSourceAether, new() { (ResearchId.AetherExtraction, 1) } },
        { PropPrototypeId.AreaFluidSourceSpark, new() { (ResearchId.SparkExtraction, 1) } }
    };
    /// <summary>
    /// Maps each fix foam source variant to a (consumer prop, float) pair. All five entries use
    /// SublimatorAreaConsumer with 4. Two of the variants, _2x4x4 and _4x4x4Invert, also appear in
    /// propPlacementSettings anchored to AreaFluidSourceFixFoamSmall.
    /// </summary>
    public static Dictionary<PropPrototypeId, (PropPrototypeId, float)> areaFluidSourceFixedConsumers = new()
    {
        { PropPrototypeId.AreaFluidSourceFixFoamSmall, (PropPrototypeId.SublimatorAreaConsumer, 4) },
        { PropPrototypeId.AreaFluidSourceFixFoamSmall_1x1x2, (PropPrototypeId.SublimatorAreaConsumer, 4) },
        { PropPrototypeId.AreaFluidSourceFixFoamSmall_0_5x1x1, (PropPrototypeId.SublimatorAreaConsumer, 4) },
        { PropPrototypeId.AreaFluidSourceFixFoamSmall_2x4x4, (PropPrototypeId.SublimatorAreaConsumer, 4) },
        { PropPrototypeId.AreaFluidSourceFixFoamSmall_4x4x4Invert, (PropPrototypeId.SublimatorAreaConsumer, 4) },
    };

    //Cold overlay
    public const float coldVignetteRampUpTime = 120;
    public const float coldVignetteRampDownMultiplier = 5;

    /// <summary>
    /// The parts each prop breaks into, as arrays of CollectablePartData. Names repeat within one
    /// array, such as six "canister" parts on ClusterPantry, so a name alone does not tell parts
    /// apart. requiredResearchId Base marks parts with no research gate, and some parts also name
    /// Lance as neededItem. For CryoChamber, without FixtureDeconstruction only the Base parts
    /// qualify: 10 Obtainium, 1 Cluster and 1 Tank, with the 5 Cluster hull held back.
    /// </summary>
    public static Dictionary<PropPrototypeId, CollectablePartData[]> multiPartCollectableMap = new()
    {
        {
            PropPrototypeId.Fridge, new[]
            {
                new CollectablePartData { name = "top cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.MachineModification },
                new CollectablePartData { name = "mid cover", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 2, requiredResearchId = ResearchId.MachineModification },
            }
        },
        {
            PropPrototypeId.CableConnector, new[]
            {
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "terminal", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.Pipe_2m_Del_Straight, new[]
            {
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.Pipe_2m_Del_3Way, new[]
            {
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.Table_A, new[]
            {
                new CollectablePartData { name = "table", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.PowerConnect, new[]
            {
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "broken cell", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.CrioticFreezer, new[]
            {
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "lock", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "cell", obtainedItem = InventoryItemPrototypeId.PowerCell, obtainedAmount = 1, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.TV, new[]
            {
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.Incinerator, new[]
            {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 3, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "contents", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 200, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.CryoChamber, new[]
            {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 5, requiredResearchId = ResearchId.FixtureDeconstruction },
                new CollectablePartData { name = "door", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "suit", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.ClusterPantry, new[]
            {
                new CollectablePartData { name = "crate", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 2, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.ConsoleFridge, new[]
            {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.FixtureDeconstruction },
                new CollectablePartData { name = "panel", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.ConsoleDeconstruction },
                new CollectablePartData { name = "blades", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 2, requiredResearchId = ResearchId.ConsoleDeconstruction }
            }
        },
        {
            PropPrototypeId.ConsoleScrub, new[]
            {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.FixtureDeconstruction },
                new CollectablePartData { name = "panel", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.ConsoleDeconstruction },
                new CollectablePartData { name = "panel", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.ConsoleDeconstruction },
                new CollectablePartData { name = "blades", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 3, requiredResearchId = ResearchId.ConsoleDeconstruction },
                new CollectablePartData { name = "blades", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 2, requiredResearchId = ResearchId.ConsoleDeconstruction }
            }
        },
        {
            PropPrototypeId.ConsoleComputer, new[]
            {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.FixtureDeconstruction },
                new CollectablePartData { name = "orb", obtainedItem = InventoryItemPrototypeId.PowerCell, obtainedAmount = 1, requiredResearchId = ResearchId.OrbProcessing },
                new CollectablePartData { name = "container", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.OrbProcessing },
                new CollectablePartData { name = "controls", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.ConsoleDeconstruction }
            }
        },
        {
            PropPrototypeId.DroneTerminal, new[]
            {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 25, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.FixtureDeconstruction },
                new CollectablePartData { name = "head", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "panel", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.ConsoleDeconstruction },
                new CollectablePartData { name = "cables", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 15, requiredResearchId = ResearchId.ConsoleDeconstruction },
                new CollectablePartData { name = "tank1", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "tank2", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.Controller_Large, new[]
            {
                new CollectablePartData { name = "table", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "controller", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 2, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "carbine", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 3, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.SLB_Loose_comb, new[]
            {
                new CollectablePartData { name = "body", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 2, requiredResearchId = ResearchId.Nanites },
            }
        },
        {
            PropPrototypeId.SLB_Loose_tri, new[]
            {
                new CollectablePartData { name = "body", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 3, requiredResearchId = ResearchId.Nanites },
            }
        },
        {
            PropPrototypeId.PortableWorkshop, new[]
            {
                new CollectablePartData { name = "body", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 8, requiredResearchId = ResearchId.Nanites },
                new CollectablePartData { name = "power cell", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "chassis", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Nanites },
                new CollectablePartData { name = "engine", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "engine", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "optics", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.SubstrateMaker, new[]
            {
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 30, requiredResearchId = ResearchId.MachineModification },
                new CollectablePartData { name = "plate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.MachineModification },
                new CollectablePartData { name = "inner plate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.AetherHacking }
            }
        },
        {
            PropPrototypeId.AccessServer, new[]
            {
                new CollectablePartData { name = "top cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "bottom cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.SparkHacking }
            }
        },
        {
            PropPrototypeId.ArcadeCabinetSingleScreen, new[]
            {
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "shard", obtainedItem = InventoryItemPrototypeId.Shard, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "board", obtainedItem = InventoryItemPrototypeId.Board, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "cluster", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "frame", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.FixtureDeconstruction }
            }
        },
        {
            PropPrototypeId.ArcadeCabinetScreenControls, new[]
            {
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 10, requiredResearchId = ResearchId.FixtureDeconstruction },
                new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Illuminator, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Illuminator, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Illuminator, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Illuminator, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Illuminator, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Illuminator, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
            }
        },
        {
            PropPrototypeId.ArcadeCabinetStand, new[]
            {
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "stock", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 20, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "cluster", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "board", obtainedItem = InventoryItemPrototypeId.Board, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "kit", obtainedItem = InventoryItemPrototypeId.Kit, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.FixtureDeconstruction }
            }
        },
        {
            PropPrototypeId.ArcadeCabinetScreenControlsCluster, new[]
            {
                new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "board", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "board", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "cluster", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "cluster", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "kit", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "frame", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 10, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.FixtureDeconstruction }
            }
        },
        {
            PropPrototypeId.ArcadeCabinet, new[]
            {
                new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "board", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "board", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "cluster", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "cluster", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "kit", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "frame", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 10, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.FixtureDeconstruction }
            }
        },
        {
            PropPrototypeId.ArcadeCabinetPump, new[]
            {
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "board", obtainedItem = InventoryItemPrototypeId.Board, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Illuminator, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "base", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.FixtureDeconstruction },
            }
        },
        {
            PropPrototypeId.CollectableLocker, new[]
            {
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "contents", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "contents", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "contents", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.CollectableWorkshopTable, new[]
            {
                new CollectablePartData { name = "centerpiece", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "tool", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "tool", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "tool", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "tool", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "tool", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "tool", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.CollectableCanisterCrate, new[]
            {
                new CollectablePartData { name = "centerpiece", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.CrateRackShort, new[]
            {
                new CollectablePartData { name = "crate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "crate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "crate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "crate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "crate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "crate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "crate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.CrateRackTall, new[]
            {
                new CollectablePartData { name = "crate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "crate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "crate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "crate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "crate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "crate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "crate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.BladeUnit, new[]
            {
                new CollectablePartData { name = "blade", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "blade", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "blade", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "blade", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "blade", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "blade", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.HabPanel1, new[]
            {
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "terminal", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.HabPanel2, new[]
            {
                new CollectablePartData { name = "panel", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.HabPanel3, new[]
            {
                new CollectablePartData { name = "panel", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.HabPanel5, new[]
            {
                new CollectablePartData { name = "panel", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.HabPanel8, new[]
            {
                new CollectablePartData { name = "panel", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.HabPanel4, new[]
            {
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "panel", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.HabPanel7, new[]
            {
                new CollectablePartData { name = "panel", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
                new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.CollectableCarbine, new[]
            {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.CollectableRifle, new[]
            {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.CollectableDrone, new[]
            {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.CollectableControlDeskLong, new[]
            {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.CollectableControlDeskSingle, new[]
            {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.CollectableObtainiumTank, new[]
            {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.CollectableOrbReactor, new[]
            {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.CollectableSlideRack, new[]
            {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.DeckLathe, new[]
            {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.MonitorDome, new[]
            {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
        {
            PropPrototypeId.PulseCoil, new[]
            {
                new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }
            }
        },
    };

    //Multiplayer
    public const int MAX_PLAYER_COUNT = 32;
    /// <summary>
    /// Parsed from a fixed string during static initialization. Guid.Parse throws FormatException
    /// on malformed text, and that would fail the whole type initializer, not just this field.
    /// </summary>
    public static NetUid spectatorGuid = new NetUid(Guid.Parse("695569e9-7f9e-4df8-b6c1-2da4ae7d20c8"));
    /// <summary>
    /// Equals MAX_PLAYER_COUNT - 1, the last index in the range 0 to 31. It is a static int rather
    /// than a const, so it is not a compile-time value and can be changed at runtime.
    /// </summary>
    public static int SPECTATOR_PLAYER_INDEX = 31;

    //Life support
    public const long lifeSupportMaxRequiredGoalJuice = 2000000;
    /// <summary>
    /// lifeSupportMaxPossibleTime is exactly 4 times lifeSupportFirstThresholdTime (3,153,600,000 ×
    /// 4 = 12,614,400,000). lifeSupportInitialTimeRemaining, at 2,592,000, starts far below the
    /// first threshold.
    /// </summary>
    public const double lifeSupportMaxPossibleTime = 12614400000;
    public const double lifeSupportInitialTimeRemaining = 2592000;
    public const double lifeSupportFirstThresholdTime = 3153600000;

    //Machines
    public const int consolidatorStorage = 100;
    public const int consolidatorStorageUpgradeMod = 3;
    public const float consolidatorSpeedUpgradeMod = 0.8f;
    /// <summary>
    /// 1800 ticks is 30 seconds at TICKS_PER_SECOND of 60.
    /// </summary>
    public const int respawnTicksPerScrap = 1800;
    public const float socketStationBoostSpeedMod = 0.5f;
    /// <summary>
    /// Collector distance bounds of 5 to 100, paired with speed modifier bounds of 1 to 300.
    /// collectorLinkModeRange, at 200, is twice the maximum distance.
    /// </summary>
    public const float collectorMinDistance = 5f;
    public const float collectorMaxDistance = 100f;
    public const float collectorMinSpeedMod = 1f;
    public const float collectorMaxSpeedMod = 300f;
    public const float collectorLinkModeRange = 200f;
    /// <summary>
    /// Used as avoidMinDistance in the EndGoalReactor placement rule, which avoids Siphon props
    /// within this spacing. Because it is const, that earlier initializer can read it despite being
    /// declared first.
    /// </summary>
    public const float SIPHON_MIN_SPACING = 4f;
    /// <summary>
    /// This length and connectorRackMaxConnectors feed both connector rack placement entries, as
    /// maxLength, maxCount and defaultCount. Racks therefore default to the maximum of 6
    /// connectors, with minCount fixed at 2.
    /// </summary>
    public const float connectorRackMaxLength = 4f;
    public const int connectorRackMaxConnectors = 6;
    public const float connectorRackHeightOffset = 0.001f;
    /// <summary>
    /// Feeds maxLength for the PortableWorkshop placement rule. The slot width, gap, surface offset
    /// and clearance constants below are separate values that this limit does not scale.
    /// </summary>
    public const float portableWorkshopMaxLength = 10f;
    public const float portableWorkshopSlotWidth = 0.25f;
    public const float portableWorkshopSlotGap = 0.5f;
    public const float portableWorkshopSlotSurfaceOffset = 0.3f;
    public const float portableWorkshopClearance = 0.5f;
    /// <summary>
    /// 36000 ticks is 600 seconds at 60 ticks per second. sublimatorMaxStored, just below, is 5.
    /// </summary>
    public const int sublimatorTicksPerSlate = 36000;
    public const int sublimatorMaxStored = 5;
    public const int refreshableAutoCloseTime = 3600;
    public const int fabricatorCycleTime = 2700;

    //Layers
    public const int LAYER_DEFAULT = 1;
    /// <summary>
    /// Each value from LAYER_DEFAULT through LAYER_LEVEL_CHUNK is a single-bit mask, 1 &lt;&lt; n
    /// for n from 0 to 15 (DEFAULT is 1 &lt;&lt; 0, LEVEL_CHUNK is 1 &lt;&lt; 15). They combine
    /// with bitwise OR into the int layer masks that Unity physics queries take. Adding a layer
    /// means using the next free power of two.
    /// </summary>
    public const int LAYER_TRANSPARENT_FX = 2;
    public const int LAYER_IGNORE_RAYCAST = 4;
    public const int LAYER_PLAYER = 8;
    public const int LAYER_WATER = 16;
    public const int LAYER_UI = 32;
    public const int LAYER_TERRAIN = 64;
    public const int LAYER_ATTACHSURFACE = 128;
    public const int LAYER_PIPE_END = 256;
    public const int LAYER_HOLOGRAM = 512;
    public const int LAYER_FURNITURE = 1024;
    public const int LAYER_PIPE_ATTACH_ONLY = 2048;
    public const int LAYER_PLAYER_BLOCKING_ONLY = 4096;
    public const int LAYER_UNUSED = 8192;
    public const int LAYER_INTERACTION_ONLY = 16384;
    public const int LAYER_LEVEL_CHUNK = 32768;
    /// <summary>
    /// -1 in two's complement has all 32 bits set, so it matches every layer.
    /// </summary>
    public const int LAYER_ALL = -1;
    /// <summary>
    /// -20482 equals ~20481, and 20481 is 1 + 4096 + 16384, which is LAYER_DEFAULT |
    /// LAYER_PLAYER_BLOCKING_ONLY | LAYER_INTERACTION_ONLY. This mask therefore has every bit set
    /// except those three, and can be written as ~(LAYER_DEFAULT | LAYER_PLAYER_BLOCKING_ONLY |
    /// LAYER_INTERACTION_ONLY).
    /// </summary>
    public const int LAYER_NORMAL_COLLISION = -20482;
    /// <summary>
    /// -4102 equals ~4101, and 4101 is 1 + 4 + 4096, which is LAYER_DEFAULT | LAYER_IGNORE_RAYCAST
    /// | LAYER_PLAYER_BLOCKING_ONLY. Every bit except those three is set. Like the mask before it,
    /// this one clears both DEFAULT and PLAYER_BLOCKING_ONLY.
    /// </summary>
    public const int LAYER_INTERACTION_RAYCAST = -4102;

    //Player
    public const int MAX_PLAYER_NAME_LENGTH_UTF8_BYTES = 63;
    /// <summary>
    /// Crouch height is exactly half of standing height, 1.1 against 2.2.
    /// </summary>
    public const float PLAYER_STAND_HEIGHT = 2.2f;
    public const float PLAYER_CROUCH_HEIGHT = 1.1f;

    //Saves
    public const int saveVersion = 5;
    /// <summary>
    /// Set to 4, one below saveVersion, which is 5.
    /// </summary>
    public const int migratableSaveVersion = 4;
    public const int MULTIPLAYER_AUTH_KEY_LENGTH = 32;

    /// <summary>
    /// Finds which research lists propId among its unlockedProps by scanning researchDescriptions.
    /// For example, Replicator returns BoostGeneration and Sublimator returns
    /// FixtureDeconstruction. Cost grows with the number of research entries, since every call
    /// scans the table.
    /// </summary>
    public static ResearchId GetResearchThatUnlocks(PropPrototypeId propId)
    {
        // Enumeration follows Dictionary order and the first match returns. If two entries ever
        // listed the same prop, which one is returned would depend on that order.
        foreach (var kv in researchDescriptions)
        {
            // Calls Contains on every entry's unlockedProps, including entries that never set it.
            // The scan therefore relies on ResearchInfo giving each entry a non-null list by
            // default; a null list would throw here before the scan could reach later entries.
            if (kv.Value.unlockedProps.Contains(propId))
            {
                return kv.Key;
            }
        }
        // Fallback when no entry lists the prop; SubstrateMaker, for instance, is in no
        // unlockedProps list and gets Base. Callers cannot tell "no research found" apart from a
        // prop that Base genuinely unlocks.
        return ResearchId.Base;
    }

    /// <summary>
    /// Returns the sorted fluid-type array for the three props with flexible node inputs, and
    /// reports through everyNode whether it applies to every node. The array returned is the shared
    /// static field itself, so a caller that writes into it changes the result for everyone.
    /// </summary>
    public static FluidPrototypeId[] getFlexibleInputFluids(PropPrototypeId id, out bool everyNode)
    {
        // Assigned before the switch so the out parameter is set on every path, including the
        // default branch, as C# requires. It is true only for Decrypter.
        everyNode = id == PropPrototypeId.Decrypter;
        switch (id)
        {
            case PropPrototypeId.EndGoalSink:
                return goalSinkNodeFluidTypes;
            case PropPrototypeId.UnpackerBooster:
                return unpackerBoosterNodeFluidTypes;
            case PropPrototypeId.Decrypter:
                return decrypterNodeFluidTypes;
            default:
                // Every other prop gets null with everyNode false, so callers must check for null
                // before using the result.
                return null;
        }
    }

    /// <summary>
    /// Returns the substrate build entry for a level. A level outside the table is clamped rather
    /// than rejected, so every level at or above the top shares the last entry.
    /// </summary>
    public static SubstrateBuildData GetSubstrateBuildData(int level)
    {
        // Clamps into 0 to 14 for the 15-entry table: level -3 reads entry 0 and level 20 reads
        // entry 14. An empty table would make the upper bound -1, below the lower bound of 0, and
        // Math.Clamp would then throw ArgumentException.
        int index = Math.Clamp(level, 0, substrateBuildData.Length - 1);
        return substrateBuildData[index];
    }

    /// <summary>
    /// Recomputed on every access, since it is an expression-bodied property. Inside the Unity
    /// editor, Application.isEditor picks a different folder name, so editor runs keep their
    /// profile apart from built-game runs. Path.Join only joins the strings; it neither creates the
    /// folder nor checks that it exists.
    /// </summary>
    public static string profileFolder => Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Application.isEditor ? "PipeGameInEditor" : "PipeGame");
    /// <summary>
    /// The Saves, Replays and Screenshots folders all sit under profileFolder, so each inherits the
    /// editor/build split. Callers must create these folders themselves before writing to them.
    /// </summary>
    public static string saveGameFolder => Path.Join(profileFolder, "Saves");
    public static string replaysFolder => Path.Join(profileFolder, "Replays");
    public static string screenshotsFolder => Path.Join(profileFolder, "Screenshots");
}
