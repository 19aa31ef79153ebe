/*
 * Builds a read-only tooltip card for one technology and keeps its researched badge current.
 * Create assembles a heading, an optional description, an optional unlock list and a status pill
 * from the static research description table, then calls UpdateState once. Update re-runs the same
 * check later, reading the world's research data for the stored id.
 */
using UnityEngine.UIElements;

// Read-only tooltip for a technology: a researched / not-researched badge plus what the technology unlocks.
public class TechInfoTooltip : TooltipElement {
    /// <summary>
    /// Both state classes are stripped before one is added, so the root carries exactly one of them
    /// at a time.
    /// </summary>
    private static readonly string[] StateClasses = { "tech-info-researched", "tech-info-not-researched" };

    private ResearchId _techId;
    private Label      _statusPill;

    public static TechInfoTooltip Create(ResearchId techId)
    {
        TechInfoTooltip tooltip = new TechInfoTooltip();
        tooltip._techId = techId;
        tooltip.AddToClassList("research-node-info");

        // TryGetValue leaves info null for an id with no entry. Every later use goes through a
        // null check or the ?. operator, and the heading then falls back to the enum name.
        Constants.researchDescriptions.TryGetValue(techId, out ResearchInfo info);

        VisualElement headingRow = new VisualElement();
        headingRow.AddToClassList("research-heading-row");

        Label heading = new Label { name = "heading" };
        heading.text = info?.name ?? techId.ToString();
        heading.AddToClassList("hudtext-large");
        heading.AddToClassList("research-sub-name");
        headingRow.Add(heading);

        Label subtitle = new Label();
        subtitle.text = "TECHNOLOGY";
        subtitle.AddToClassList("tooltip-subtitle");
        headingRow.Add(subtitle);

        tooltip.Add(headingRow);

        if (!string.IsNullOrEmpty(info?.description))
        {
            Label description = new Label { name = "description" };
            description.text = info.description;
            tooltip.Add(description);
        }

        // The whole unlock block is skipped when there is no entry or both lists are empty. If
        // every listed prop resolves to null, the header still appears with no pills under it.
        if (info != null && (info.unlockedProps.Count > 0 || info.accessLevels.Count > 0))
        {
            VisualElement ruleUnlocks = new VisualElement();
            ruleUnlocks.AddToClassList("tooltip-rule");
            tooltip.Add(ruleUnlocks);

            Label unlocksHeader = new Label();
            unlocksHeader.text = "This technology unlocks";
            unlocksHeader.AddToClassList("research-unlock-header");
            tooltip.Add(unlocksHeader);

            foreach (PropPrototypeId propId in info.unlockedProps)
            {
                if (PropPrototypes.instance[propId] == null) continue; // named by Constants, not built in this game
                Label pill = new Label();
                pill.text = PropPrototypes.instance[propId].name;
                pill.AddToClassList("research-unlock-pill");
                tooltip.Add(pill);
            }

            foreach (string access in info.accessLevels)
            {
                Label pill = new Label();
                pill.text = access;
                pill.AddToClassList("research-unlock-pill");
                pill.AddToClassList("research-unlock-pill--access");
                tooltip.Add(pill);
            }
        }

        VisualElement rule = new VisualElement();
        rule.AddToClassList("tooltip-rule");
        tooltip.Add(rule);

        // _statusPill is assigned before UpdateState runs, since UpdateState writes its text.
        tooltip._statusPill = new Label { name = "status-pill" };
        tooltip._statusPill.AddToClassList("research-status-pill");
        tooltip.Add(tooltip._statusPill);

        // Sets the initial badge so the card is correct before its first Update call.
        tooltip.UpdateState();
        return tooltip;
    }

    public void Update()
    {
        UpdateState();
    }

    private void UpdateState()
    {
        // Reads live world state on each call, so a loaded game world is needed both here and in
        // Update.
        bool unlocked = PiperMain.p.game.world.data.researchData.getUnlocked(_techId);
        foreach (string className in StateClasses) RemoveFromClassList(className);
        AddToClassList(unlocked ? "tech-info-researched" : "tech-info-not-researched");
        // The badge text and the root class come from the same flag, so they always agree.
        _statusPill.text = unlocked ? "Researched" : "Not Researched";
    }
}
