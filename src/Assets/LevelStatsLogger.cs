/*
 * Builds one Debug.Log report for a world. It scans each allocated prop slab once, tallying
 * prototypes, the research slots of DataPanels and the recipe slots of Workshop and
 * WorkshopDouble. Each tally is then printed by count, highest first, with the name as tiebreak.
 * The report also lists research ids that no DataPanel offers, the pipe length from
 * CalculatePipeMetres and the door level per sector. Tally ignores enum value 0, so empty slots
 * never appear.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

public static class LevelStatsLogger
{
    /// Prints a snapshot of the level's paint/research distribution.
    public static unsafe void LogStats(World world, string when = "on load")
    {
        var propCounts = new System.Collections.Generic.Dictionary<PropPrototypeId, int>();
        var researchCounts = new System.Collections.Generic.Dictionary<ResearchId, int>();
        var workshopRecipeCounts = new System.Collections.Generic.Dictionary<PropPrototypeId, int>();
        var workshopDoubleRecipeCounts = new System.Collections.Generic.Dictionary<PropPrototypeId, int>();

        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            // Free slab slots are skipped, so only live props are counted.
            if (!prop->slabHeader.allocated) continue;
            // Every live prop is counted by prototype, including DataPanels and workshops, which
            // also add their slot tallies below.
            Tally(propCounts, prop->prototypeId);
            if (prop->prototypeId == PropPrototypeId.DataPanel)
            {
                // Each of the three slots is tallied, so an id placed twice on one panel counts
                // twice.
                Tally(researchCounts, prop->data.dataPanel.researchId1);
                Tally(researchCounts, prop->data.dataPanel.researchId2);
                Tally(researchCounts, prop->data.dataPanel.researchId3);
            }
            else if (prop->prototypeId == PropPrototypeId.Workshop)
            {
                Tally(workshopRecipeCounts, prop->data.workshop.builtHere1);
            }
            else if (prop->prototypeId == PropPrototypeId.WorkshopDouble)
            {
                // WorkshopDouble tallies both builtHere slots into its own dictionary, while a
                // single Workshop contributes only builtHere1.
                Tally(workshopDoubleRecipeCounts, prop->data.workshop.builtHere1);
                Tally(workshopDoubleRecipeCounts, prop->data.workshop.builtHere2);
            }
        }

        var sb = new StringBuilder();

        sb.AppendLine($"=== Level Stats ({when}) ===");

        sb.AppendLine("Prop counts:");
        // For example, counts {A:3, B:5, C:3} print as B, A, C.
        foreach (var kv in propCounts.OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key.ToString()))
            sb.AppendLine($"  {kv.Key}: {kv.Value}");

        sb.AppendLine("Research findable in DataPanels:");
        foreach (var kv in researchCounts.OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key.ToString()))
            sb.AppendLine($"  {kv.Key}: {kv.Value}");

        sb.AppendLine("Research NOT findable in any DataPanel:");
        // Every enum value except None and MAX_VALUE is checked, so a research id missing from all
        // panels is printed here.
        foreach (ResearchId id in Enum.GetValues(typeof(ResearchId)))
            switch (id)
            {
                case ResearchId.None:
                case ResearchId.MAX_VALUE:
                    break;
                default:
                    if (!researchCounts.ContainsKey(id))
                        sb.AppendLine($"  {id}");
                    break;
            }

        sb.AppendLine("Workshop recipes:");
        foreach (var kv in workshopRecipeCounts.OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key.ToString()))
            sb.AppendLine($"  {kv.Key}: {kv.Value}");

        sb.AppendLine("WorkshopDouble recipes:");
        foreach (var kv in workshopDoubleRecipeCounts.OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key.ToString()))
            sb.AppendLine($"  {kv.Key}: {kv.Value}");
        
        sb.AppendLine($"Pipe length: {CalculatePipeMetres(world):F1}m");

        sb.AppendLine("Max door access level per sector:");
        // The same index i reads both arrays, pairing sector names with levels by position.
        for (int i = 0; i < Constants.sectorNames.Length; i++)
            sb.AppendLine($"  {Constants.sectorNames[i]}: {world.maxDoorAccessLevelPerSector[i]}");

        Debug.Log(sb.ToString());
    }

    private static void Tally<T>(System.Collections.Generic.Dictionary<T, int> dict, T id) where T : Enum
    {
        // Convert.ToInt32 turns the enum into its numeric value, and 0 is treated as an empty
        // slot.
        if (Convert.ToInt32(id) == 0) return; // None
        // On the first sighting TryGetValue leaves n at 0, so that id gets stored as 1.
        dict.TryGetValue(id, out var n);
        dict[id] = n + 1;
    }

    /// Total length, in metres, of all pipes -- each pair of connection points is one continuous
    /// pipe segment, but it's counted once per endpoint, so we halve the raw sum at the end.
    /// Spans through pass-through props with an unconnected side are skipped.
    public static unsafe float CalculatePipeMetres(World world)
    {
        float total = 0f;
        // Both ends of a connection add the same distance; two points 3 m apart linked to each
        // other sum to 6, which returns 3.
        for (int i = 0; i < world.connectionPoints.slabs.size; i++)
        {
            var point = world.connectionPoints.slabs.get(i);
            if (!point->slabHeader.allocated) continue;
            // A point with no connection adds nothing.
            if (point->connectedTo == null) continue;
            if (isUnusedPassThroughSpan(world, point)) continue;
            var o = world.get(point->connectedTo);
            total += Vector3.Distance(point->getPosition(world), o->getPosition(world));
        }
        return total / 2f;
    }

    private static unsafe bool isUnusedPassThroughSpan(World world, ConnectionPoint* point)
    {
        var node = world.get(point->owner);
        var prop = world.get(node->owner);
        // Only connection point 1 of a PipePassThrough gets the extra check; all other points
        // count normally.
        if (prop->prototypeId != PropPrototypeId.PipePassThrough || point->indexInOwner != 1) return false;
        // Looks at connection point 0 of both nodes of the prop, and one unconnected node is
        // enough to skip the span.
        for (int i = 0; i < 2; i++)
        {
            var nodeRef = prop->getNode(i);
            var nodePtr = nodeRef.p;
            var cpRef = nodePtr->getConnectionPoint(0);
            if (world.get(cpRef)->connectedTo == null) return true;
        }
        return false;
    }
}
