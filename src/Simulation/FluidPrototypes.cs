/*
 * Builds one FluidPrototype per FluidPrototypeId when constructed and serves them by id through
 * the indexer. The array is sized from the enum's value count and indexed by the id cast to int,
 * so this relies on ids running from 0 without gaps. Each add call fills one slot, and an id with
 * no add stays null.
 */
using System;
using UnityEngine;

// Every fluid's FluidPrototype, indexed by FluidPrototypeId (SystemInit sets instance).
public class FluidPrototypes {
    public static FluidPrototypes instance;

    readonly FluidPrototype[] prototypes;

    /// <summary>
    /// There is no range check, so an id outside the array throws.
    /// </summary>
    public FluidPrototype this[FluidPrototypeId id] => prototypes[(int)id];

    public FluidPrototypes() {
        prototypes = new FluidPrototype[Enum.GetValues(typeof(FluidPrototypeId)).Length];
        add(FluidPrototypeId.None, "Nothing", 0f, 0f, 0f);
        add(FluidPrototypeId.Aether, "Aether", 0.62f, 0.35f, 0.95f);
        add(FluidPrototypeId.Spark, "Spark", 1f, 0.86f, 0.2f);
        add(FluidPrototypeId.Flux, "Flux", 0.2f, 0.85f, 0.95f);
        add(FluidPrototypeId.Matter, "Matter", 0.6f, 0.42f, 0.25f);
        add(FluidPrototypeId.FixFoam, "FixFoam", 0.85f, 0.95f, 0.8f);
        add(FluidPrototypeId.Sludge, "Sludge", 0.45f, 0.5f, 0.15f);
        add(FluidPrototypeId.Exo, "Exo", 1f, 0.4f, 0.15f);
        add(FluidPrototypeId.Endo, "Endo", 0.2f, 0.4f, 1f);
        add(FluidPrototypeId.Echo, "Echo", 0.15f, 0.75f, 0.65f);
        add(FluidPrototypeId.Glimmer, "Glimmer", 1f, 0.75f, 0.45f);
        add(FluidPrototypeId.Boost, "Boost", 0.95f, 0.25f, 0.7f);
        add(FluidPrototypeId.Lattice, "Lattice", 0.75f, 0.78f, 0.85f);
        add(FluidPrototypeId.Mash, "Mash", 0.8f, 0.65f, 0.45f);
        add(FluidPrototypeId.Drift, "Drift", 0.55f, 0.8f, 1f);
        add(FluidPrototypeId.Gel, "Gel", 0.3f, 0.9f, 0.35f);
        add(FluidPrototypeId.Shard, "Shard", 1f, 0.55f, 0.8f);
        add(FluidPrototypeId.Cluster, "Cluster", 0.55f, 0.55f, 0.6f);
        add(FluidPrototypeId.Core, "Core", 0.9f, 0.15f, 0.15f);
        add(FluidPrototypeId.Beacon, "Beacon", 1f, 1f, 0.9f);
        add(FluidPrototypeId.Gauntlet, "Gauntlet", 0.55f, 0.1f, 0.2f);
    }

    void add(FluidPrototypeId id, string name, float r, float g, float b) {
        // One RGB sets both the emissive and the pipe-view colour, and the HUD colour too, except
        // for None, which is white. The texture path is "FluidTextures/" plus the enum name, for
        // example "FluidTextures/Spark"; if none is found, Resources.Load gives null. glassWidth
        // and emissionMod keep their defaults.
        prototypes[(int)id] = new FluidPrototype {
            id = id,
            englishName = name,
            color = new Vector3(r, g, b),
            pipeViewColor = new Vector3(r, g, b),
            hudColor = id == FluidPrototypeId.None ? Color.white : new Color(r, g, b),
            fluidTexture = Resources.Load<Texture2D>("FluidTextures/" + id),
        };
    }
}
