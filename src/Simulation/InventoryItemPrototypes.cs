/*
 * Creates a prototype for every id below MAX_VALUE, each named from its enum name and priced at
 * int.MaxValue. The set calls then overwrite description, colour and cost for the listed items.
 * Unlike the fluid table, the indexer returns null for an id past the array instead of throwing.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

// Every item's InventoryItemPrototype, indexed by InventoryItemPrototypeId (SystemInit sets instance). Items that can't
// be bought cost int.MaxValue.
public class InventoryItemPrototypes {
    public static InventoryItemPrototypes instance;

    readonly InventoryItemPrototype[] prototypes;

    public InventoryItemPrototype this[InventoryItemPrototypeId id] => (int)id < prototypes.Length ? prototypes[(int)id] : null;

    public InventoryItemPrototypes() {
        // MAX_VALUE itself gets no slot, so it reads as null through the indexer.
        prototypes = new InventoryItemPrototype[(int)InventoryItemPrototypeId.MAX_VALUE];
        for (int i = 0; i < prototypes.Length; i++) {
            var id = (InventoryItemPrototypeId)i;
            prototypes[i] = new InventoryItemPrototype {
                id = id,
                name = id == InventoryItemPrototypeId.None ? "Nothing" : Regex.Replace(id.ToString(), "(?<=[a-z])(?=[A-Z])", " "),
                description = "",
                recipe = new InventoryItemRecipe { cost = int.MaxValue },
            };
        }
        set(InventoryItemPrototypeId.Obtainium, "The ship's raw building material.", new Color(0.55f, 0.9f, 0.75f), 0);
        set(InventoryItemPrototypeId.Kit, "A machine kit: builds one movable machine.", new Color(0.95f, 0.75f, 0.3f), 40);
        set(InventoryItemPrototypeId.PowerCell, "Powers machine upgrades.", new Color(0.4f, 0.85f, 1f), 30);
        set(InventoryItemPrototypeId.HackSpike, "Hacks a locked door open.", new Color(1f, 0.45f, 0.35f), 20);
        set(InventoryItemPrototypeId.LightUnit, "A lamp that can be placed on any surface.", new Color(1f, 0.95f, 0.7f), 10);
        set(InventoryItemPrototypeId.DisintegratorCharge, "Breaks down a crate or locker into Obtainium.", new Color(0.8f, 0.5f, 1f), 15);
        set(InventoryItemPrototypeId.Substrate, "Runs a research node.", new Color(0.5f, 1f, 0.5f), int.MaxValue);
        set(InventoryItemPrototypeId.Slate, "Made by the Sublimator.", new Color(0.6f, 0.65f, 0.7f), int.MaxValue);
        set(InventoryItemPrototypeId.Cluster, "Recycles into Obtainium.", new Color(0.65f, 0.6f, 0.55f), int.MaxValue);
    }

    void set(InventoryItemPrototypeId id, string description, Color color, int cost) {
        var p = prototypes[(int)id];
        p.description = description;
        p.color = color;
        p.recipe.cost = cost;
    }
}
