/*
 * Builds a fluid tooltip with the fluid's name and icon and, when any exist, the prop prototypes
 * that produce it. Create scans every prop prototype. It lists a prototype as a producer when one
 * of its nodes outputs the fluid without also taking it as input. The names appear as pills in the
 * order of PropPrototypes.instance.prototypes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class FluidInfoTooltip : TooltipElement
{
    private readonly Label _nameLabel;
    private readonly IconElement _icon;

    public FluidInfoTooltip()
    {
        var topRow = new VisualElement();
        topRow.AddToClassList("tooltip-top-row");

        var headingCol = new VisualElement();
        headingCol.AddToClassList("tooltip-heading-row");

        _nameLabel = new Label { name = "heading" };
        _nameLabel.AddToClassList("hudtext-large");
        headingCol.Add(_nameLabel);

        var typeLabel = new Label { text = "FLUID" };
        typeLabel.AddToClassList("tooltip-subtitle");
        headingCol.Add(typeLabel);

        topRow.Add(headingCol);

        _icon = new IconElement();
        _icon.AddToClassList("tooltip-header-icon");
        topRow.Add(_icon);

        Add(topRow);
    }

    public static FluidInfoTooltip Create(FluidPrototypeId fluidId)
    {
        var tooltip = new FluidInfoTooltip();
        tooltip._nameLabel.text = FluidPrototypes.instance[fluidId].englishName;
        tooltip._icon.SetFluid(fluidId);

        var producers = new HashSet<PropPrototypeId>();
        var producerNames = new List<string>();

        foreach (var p in PropPrototypes.instance.prototypes)
        {
            // This skips null or placeholder prototypes and those marked hideFromProducerList. It
            // also skips ids already listed, so each prototype appears at most once.
            if (p == null || p.id == PropPrototypeId.None ||
                string.IsNullOrEmpty(p.name) ||
                p.name == "None" ||
                p.hideFromProducerList ||
                producers.Contains(p.id))
                continue;

            foreach (var node in p.nodes)
            {
                bool hasOutput = false;
                bool hasInput = false;
                foreach (var cp in node.connections)
                {
                    if (cp.staticItemType == fluidId)
                    {
                        if (cp.connectionType == ConnectionPointType.Output)
                            hasOutput = true;
                        else if (cp.connectionType == ConnectionPointType.Input)
                            hasInput = true;
                    }
                }
                // The check is made per node. A node with both an input and an output of this
                // fluid does not count, but another node of the same prototype still can. The
                // first node that qualifies ends the search for that prototype.
                if (hasOutput && !hasInput)
                {
                    producerNames.Add(p.name);
                    producers.Add(p.id);
                    break;
                }
            }
        }

        // With no producers, the whole section, header included, is left out.
        if (producerNames.Count > 0)
        {
            var header = new Label { text = "Produced by:" };
            header.AddToClassList("hudtext");
            header.AddToClassList("tooltip-section-header");
            tooltip.Add(header);

            var list = new VisualElement();
            list.AddToClassList("tooltip-producers-list");

            foreach (string name in producerNames)
            {
                var pill = new Label { text = name };
                pill.AddToClassList("tooltip-producer-pill");
                list.Add(pill);
            }

            tooltip.Add(list);
        }

        return tooltip;
    }
}
