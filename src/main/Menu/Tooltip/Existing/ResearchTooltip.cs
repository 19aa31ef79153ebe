/*
 * Builds the research tooltip for a research prop: a heading, the description, what the prop needs
 * before the research unlocks, and what the technology unlocks. Create reads the prop's prototype
 * and root node through raw pointers. It adds one item-need row for upgrade slot 0 and one row per
 * typed fluid input, and keeps references to those rows. UpdateState then rewrites their status
 * from the prop's upgrade flag, the world's research data and each input's connection.
 * CreatePreview draws the same layout from plain arguments and keeps no live references. Update
 * must get the same tech id and prop handle that Create was given.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ResearchTooltip : TooltipElement {
    /// <summary>
    /// Both classes are removed before one is added, so exactly one lock state is on the root after
    /// each update.
    /// </summary>
    private static readonly string[] StateClasses = { "research-node-locked", "research-node-unlocked" };

    /// <summary>
    /// Stays null when slot 0 takes no item, which is why UpdateState uses ?. on it.
    /// </summary>
    private ItemNeedElement  _substrateStatus;
    /// <summary>
    /// Holds one element per qualifying fluid input, in connection-point order. UpdateState indexes
    /// it by position, not by point id.
    /// </summary>
    private readonly List<ConnectionPointStatusElement> _fluidInputs = new List<ConnectionPointStatusElement>();

    public static unsafe ResearchTooltip Create(ResearchId techId, PropHandle propHandle)
    {
        ResearchTooltip tooltip = new ResearchTooltip();
        tooltip.AddToClassList("research-node-info");

        // propHandle.p must point at a live prop. The prototype is looked up from its prototype
        // id, and its slot 0 is treated as the substrate slot.
        PropPrototype prototype = PropPrototypes.instance[(*propHandle.p).prototypeId];
        Constants.researchDescriptions.TryGetValue(techId, out ResearchInfo info);

        VisualElement headingRow = new VisualElement();
        headingRow.AddToClassList("research-heading-row");

        Label heading = new Label { name = "heading" };
        heading.text = info?.name ?? techId.ToString();
        heading.AddToClassList("hudtext-large");
        heading.AddToClassList("research-sub-name");
        headingRow.Add(heading);

        Label subtitle = new Label();
        subtitle.text = "RESEARCH";
        subtitle.AddToClassList("tooltip-subtitle");
        headingRow.Add(subtitle);

        tooltip.Add(headingRow);

        VisualElement body = new VisualElement();
        body.AddToClassList("research-body");

        VisualElement left = new VisualElement();
        left.AddToClassList("research-left");

        if (!string.IsNullOrEmpty(info?.description))
        {
            Label description = new Label { name = "description" };
            description.text = info.description;
            left.Add(description);
        }

        VisualElement ruleTop = new VisualElement();
        ruleTop.AddToClassList("tooltip-rule");
        left.Add(ruleTop);

        VisualElement needsSection = new VisualElement();
        needsSection.AddToClassList("research-needs-section");

        Label needsHeader = new Label();
        needsHeader.text = "Needed to Unlock";
        needsHeader.AddToClassList("hudtext");
        needsHeader.AddToClassList("tooltip-section-header");
        needsSection.Add(needsHeader);

        // Slot 0 must exist on the prototype. The same index is read back with getUpgraded(0) in
        // UpdateState.
        InventoryItemPrototypeId substrateId = prototype.upgradeSlots[0].itemType;
        if (substrateId != InventoryItemPrototypeId.None)
        {
            tooltip._substrateStatus = new ItemNeedElement { name = "substrateNeed" };
            tooltip._substrateStatus.SetItem(substrateId, 1);
            // Starts as Missing and incorrect. The UpdateState call at the end of Create replaces
            // this with the real status.
            tooltip._substrateStatus.SetStatus("Missing", false);
            needsSection.Add(tooltip._substrateStatus);
        }

        // Only connection points on node 0 are scanned, and only inputs with a non-None static
        // fluid get a row.
        Node* rootConnections = (*propHandle.p).getNode(0).p;
        for (int i = 0; i < rootConnections->connectionPointCount; i++)
        {
            ConnectionPoint* point = PiperMain.p.game.world.get(rootConnections->getConnectionPoint(i));
            // This filter must match the one in UpdateState exactly, because that loop fills
            // _fluidInputs with a running counter. The prop's qualifying inputs must therefore
            // stay the same between Create and every Update.
            if (point->connectionType != ConnectionPointType.Input || point->staticItemType == FluidPrototypeId.None) continue;

            ConnectionPointStatusElement fluidNeed = new ConnectionPointStatusElement();
            fluidNeed.AddToClassList("tooltip-input-item");
            fluidNeed.direction = point->connectionType.ToString();
            fluidNeed.SetFluid(point->staticItemType);
            fluidNeed.msg = "Not Connected";
            fluidNeed.SetCorrectness(false);
            needsSection.Add(fluidNeed);
            tooltip._fluidInputs.Add(fluidNeed);
        }

        left.Add(needsSection);

        Label unlocked = new Label();
        unlocked.text = "UNLOCKED";
        unlocked.AddToClassList("research-unlocked-display");
        left.Add(unlocked);

        body.Add(left);

        VisualElement right = new VisualElement();
        right.AddToClassList("research-right");

        Label unlocksHeader = new Label();
        unlocksHeader.text = "This technology unlocks";
        unlocksHeader.AddToClassList("research-unlock-header");
        right.Add(unlocksHeader);

        // Set by any prop pill or access pill that is shown. Props whose prototype is null are
        // skipped and do not count.
        bool anyUnlocked = false;
        if (info != null)
        {
            foreach (PropPrototypeId propId in info.unlockedProps)
            {
                PropPrototype unlockedProto = PropPrototypes.instance[propId];
                if (unlockedProto == null) continue;
                Label pill = new Label();
                pill.text = unlockedProto.name;
                pill.AddToClassList("research-unlock-pill");
                right.Add(pill);
                anyUnlocked = true;
            }

            foreach (string accessLevel in info.accessLevels)
            {
                Label pill = new Label();
                pill.text = accessLevel;
                pill.AddToClassList("research-unlock-pill");
                pill.AddToClassList("research-unlock-pill--access");
                right.Add(pill);
                anyUnlocked = true;
            }
        }

        // When nothing was shown, including when info is null, a dash placeholder keeps the right
        // column from being empty.
        if (!anyUnlocked)
        {
            Label none = new Label();
            none.text = "—";
            none.AddToClassList("research-unlock-empty");
            right.Add(none);
        }

        body.Add(right);
        tooltip.Add(body);

        // Fills in the real status before the tooltip is returned.
        tooltip.UpdateState(techId, propHandle);
        return tooltip;
    }

    // Renders the same card from plain data, without a live game world or prop.
    public static ResearchTooltip CreatePreview(string researchName, string description, InventoryItemPrototypeId needItem,
                                                FluidPrototypeId needFluid, string[] unlockedProps, string[] accessLevels)
    {
        ResearchTooltip tooltip = new ResearchTooltip();
        tooltip.AddToClassList("research-node-info");
        // The preview always shows the locked state, since it never calls UpdateState.
        tooltip.AddToClassList("research-node-locked");

        VisualElement headingRow = new VisualElement();
        headingRow.AddToClassList("research-heading-row");

        Label heading = new Label { name = "heading" };
        heading.text = researchName;
        heading.AddToClassList("hudtext-large");
        heading.AddToClassList("research-sub-name");
        headingRow.Add(heading);

        Label subtitle = new Label();
        subtitle.text = "RESEARCH";
        subtitle.AddToClassList("tooltip-subtitle");
        headingRow.Add(subtitle);

        tooltip.Add(headingRow);

        VisualElement body = new VisualElement();
        body.AddToClassList("research-body");

        VisualElement left = new VisualElement();
        left.AddToClassList("research-left");

        // Unlike Create, the preview adds the description label even for an empty string.
        Label desc = new Label { name = "description" };
        desc.text = description;
        left.Add(desc);

        VisualElement rule = new VisualElement();
        rule.AddToClassList("tooltip-rule");
        left.Add(rule);

        VisualElement needsSection = new VisualElement();
        needsSection.AddToClassList("research-needs-section");

        Label needsHeader = new Label();
        needsHeader.text = "Needed to Unlock";
        needsHeader.AddToClassList("hudtext");
        needsHeader.AddToClassList("tooltip-section-header");
        needsSection.Add(needsHeader);

        // The preview need rows have fixed statuses: the item shows Missing and the fluid shows
        // Connected.
        ItemNeedElement needElement = new ItemNeedElement();
        needElement.SetItem(needItem, 1);
        needElement.SetStatus("Missing", false);
        needsSection.Add(needElement);

        ConnectionPointStatusElement fluidNeed = new ConnectionPointStatusElement();
        fluidNeed.AddToClassList("tooltip-input-item");
        fluidNeed.direction = "Input";
        fluidNeed.SetFluid(needFluid);
        fluidNeed.msg = "Connected";
        fluidNeed.SetCorrectness(true);
        needsSection.Add(fluidNeed);

        left.Add(needsSection);
        body.Add(left);

        VisualElement right = new VisualElement();
        right.AddToClassList("research-right");

        Label unlocksHeader = new Label();
        unlocksHeader.text = "This technology unlocks";
        unlocksHeader.AddToClassList("research-unlock-header");
        right.Add(unlocksHeader);

        // There is no dash placeholder here, so empty arrays leave only the header in the right
        // column.
        foreach (string propName in unlockedProps)
        {
            Label pill = new Label();
            pill.text = propName;
            pill.AddToClassList("research-unlock-pill");
            right.Add(pill);
        }

        foreach (string access in accessLevels)
        {
            Label pill = new Label();
            pill.text = access;
            pill.AddToClassList("research-unlock-pill");
            pill.AddToClassList("research-unlock-pill--access");
            right.Add(pill);
        }

        body.Add(right);
        tooltip.Add(body);

        return tooltip;
    }

    public void Update(ResearchId techId, PropHandle propHandle)
    {
        UpdateState(techId, propHandle);
    }

    private unsafe void UpdateState(ResearchId techId, PropHandle propHandle)
    {
        bool unlocked = PiperMain.p.game.world.data.researchData.getUnlocked(techId);
        // Slot 0's upgrade flag stands for whether the substrate has been inserted.
        bool substrateSet = (*propHandle.p).getUpgraded(0);

        foreach (string className in StateClasses) RemoveFromClassList(className);
        AddToClassList(unlocked ? "research-node-unlocked" : "research-node-locked");

        _substrateStatus?.SetStatus(substrateSet ? "Present" : "Missing", substrateSet);

        Node* rootConnections = (*propHandle.p).getNode(0).p;
        // The counter advances only for rows that pass the filter, so the nth qualifying input
        // maps to _fluidInputs[n].
        int fluidIndex = 0;
        for (int i = 0; i < rootConnections->connectionPointCount; i++)
        {
            ConnectionPoint* point = PiperMain.p.game.world.get(rootConnections->getConnectionPoint(i));
            if (point->connectionType != ConnectionPointType.Input || point->staticItemType == FluidPrototypeId.None) continue;

            bool connected = point->connectedTo != null;
            // matches is false whenever the point is unconnected, so the && guards the
            // dereference. Example: an input expecting Flux connected to a point now carrying
            // Spark gives "Wrong Fluid" and an incorrect state. Connected to a point carrying
            // Flux, it gives "Connected" and a correct state.
            bool matches = connected && PiperMain.p.game.world.get(point->connectedTo)->currentItemType == point->staticItemType;
            _fluidInputs[fluidIndex].msg = connected ? (matches ? "Connected" : "Wrong Fluid") : "Not Connected";
            _fluidInputs[fluidIndex].SetCorrectness(connected && matches);
            fluidIndex++;
        }
    }
}
