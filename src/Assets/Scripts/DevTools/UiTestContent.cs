/*
 * Builds sample UI content for a design playground. BuildHud fills named regions of the given
 * content with an inventory list, quest log, progress panels, compass, location, a crosshair
 * flanked by prompts and a prop tooltip, and a debug panel, then returns the elements a caller may
 * keep updating. BuildTooltips adds a full-size vertical scroll view that holds one wrapping row
 * of captioned samples. Each sample is built through Cell, which catches an exception from that
 * sample so the samples after it still appear. Small helpers such as Prompt, Box, Need, Upgrade
 * and ConnectionRow construct and configure single elements, and Box groups several of them into
 * one TooltipElement.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Builds the design playground's sample content: a populated HUD and a
/// gallery of tooltips and status elements, each under its own caption.
/// </summary>
public static class UiTestContent
{
    /// <summary>
    /// The HUD elements a caller may want to keep driving after BuildHud.
    /// </summary>
    public class HudSample
    {
        /// <summary>
        /// These references point at elements that are already attached to the content, so setting
        /// their properties later acts on the HUD that is shown.
        /// </summary>
        public CompassElement compass;
        public LocationDisplayElement location;
        public InventoryListElement inventory;
    }

    /// <summary>
    /// Fills the HUD regions of the given content with sample elements.
    /// </summary>
    public static HudSample BuildHud(VisualElement content)
    {
        // The Q lookups below expect content to hold elements named full-left, full-right,
        // top-center, CrossHairLayer, bottom-center and bottom-right. Q returns null when nothing
        // matches, so a missing region makes the following Add throw.
        HudRegions.Build(content);
        HudSample sample = new HudSample();

        sample.inventory = new InventoryListElement();
        // Each of the four ids becomes one item named after the id with quantity 12. For example,
        // Slate becomes an element named "Slate-item".
        foreach (InventoryItemPrototypeId id in new[]
                 {
                     InventoryItemPrototypeId.Slate, InventoryItemPrototypeId.Shard,
                     InventoryItemPrototypeId.Lattice, InventoryItemPrototypeId.Substrate,
                 })
        {
            InventoryItemElement item = new InventoryItemElement { name = $"{id}-item" };
            sample.inventory.Add(item);
            item.itemId = id;
            // The title is looked up through the InventoryItemPrototypes indexer, so each id in
            // the array needs an entry there.
            item.title = InventoryItemPrototypes.instance[id].name;
            item.quantity = 12;
        }
        // UpdateElement runs once, after all four items have been added and configured, so it sees
        // the final set.
        sample.inventory.UpdateElement();
        content.Q<VisualElement>("full-left").Add(sample.inventory);

        VisualElement right = content.Q<VisualElement>("full-right");
        QuestLogElement questLog = new QuestLogElement();
        // The two preview rows differ in their flag: the first is false with detail text, and the
        // second is true with an empty second string. This way both flag states are visible.
        questLog.SetPreview("Restore Power", new (string, string, bool)[]
        {
            ("Find the fuse box", "Check the maintenance corridor", false),
            ("Open the hatch", "", true),
        });
        right.Add(questLog);
        // This empty Label with a fixed 10-unit height serves only as a vertical spacer between
        // the quest log and the substrate progress.
        right.Add(new Label { style = { height = 10f } });
        SubstrateProgressElement substrate = new SubstrateProgressElement();
        substrate.SetPreview("12:34", false);
        right.Add(substrate);
        AccessServerProgressListElement accessServers = new AccessServerProgressListElement();
        accessServers.SetPreview();
        right.Add(accessServers);

        VisualElement topCenter = content.Q<VisualElement>("top-center");
        sample.compass = new CompassElement();
        sample.location = new LocationDisplayElement();
        sample.location.location = "HAB RING";
        sample.location.subLocation = "Corridor 4";
        topCenter.Add(sample.compass);
        topCenter.Add(sample.location);

        // The left container, the crosshair and the right container are added in that order, so in
        // child order the crosshair sits between the prompts and the prop tooltip.
        VisualElement crosshairLayer = content.Q<VisualElement>("CrossHairLayer");
        VisualElement crosshairLeft = new VisualElement { name = "crosshair-left" };
        CrosshairElement crosshair = new CrosshairElement();
        crosshair.SetStyle(CrosshairStyle.Interact);
        crosshair.SetProgress(0.6f);
        VisualElement crosshairRight = new VisualElement { name = "crosshair-right" };
        crosshairLayer.Add(crosshairLeft);
        crosshairLayer.Add(crosshair);
        crosshairLayer.Add(crosshairRight);

        // The three prompts cover an enabled action, a disabled action with an error message, and
        // a hold action. The named argument hold: true leaves error at its default empty string.
        crosshairLeft.Add(Prompt("prompt-left-click", "mouse_left", "Interact", true));
        crosshairLeft.Add(Prompt("prompt-right-click", "mouse_right", "Remove", false, "Not enough Obtainium"));
        crosshairLeft.Add(Prompt("prompt-scroll-wheel", "mouse_scroll_vertical", "Rotate", true, hold: true));
        crosshairRight.Add(PropTooltip.CreatePreview("Resonance Forge", "Fabrication Unit", "Tempers Slate into Lattice using pressurised Aether."));

        content.Q<VisualElement>("bottom-center").Add(Prompt("prompt-wake-up", "keyboard_space", "Wake Up", true));

        DebugHudPanelElement debugPanel = new DebugHudPanelElement();
        // Absolute positioning with right and bottom set to 0 pins the panel to the bottom-right
        // corner of its parent.
        debugPanel.style.position = Position.Absolute;
        debugPanel.style.right = 0f;
        debugPanel.style.bottom = 0f;
        debugPanel.SetPreview("server tick: 123456", "behind server: 0.03s (2 ticks)", "Shadow request count:    12 (    2)");
        content.Q<VisualElement>("bottom-right").Add(debugPanel);

        return sample;
    }

    /// <summary>
    /// The sprite path is the folder joined to the glyph name, for example
    /// "Glyphs/KeyboardMouse/mouse_left". Resources.Load returns null when no sprite exists at that
    /// path. The defaults give a prompt with no error, no hold and the keyboard and mouse glyph
    /// folder.
    /// </summary>
    static InteractionPromptElement Prompt(string name, string glyph, string text, bool enabled, string error = "", bool hold = false, string glyphFolder = "Glyphs/KeyboardMouse/")
    {
        InteractionPromptElement prompt = new InteractionPromptElement
        {
            name = name,
            icon = Resources.Load<Sprite>(glyphFolder + glyph),
        };
        prompt.setAction(text, enabled, error, hold);
        return prompt;
    }

    /// <summary>
    /// Fills the given content with a scrollable, wrapping grid of captioned
    /// tooltip and status element samples.
    /// </summary>
    public static void BuildTooltips(VisualElement content)
    {
        // Absolute positioning with all four edges at 0 makes the scroll view fill content, so the
        // samples scroll inside it rather than stretching it.
        ScrollView scroll = new ScrollView(ScrollViewMode.Vertical);
        scroll.style.position = Position.Absolute;
        scroll.style.left = 0f;
        scroll.style.right = 0f;
        scroll.style.top = 0f;
        scroll.style.bottom = 0f;
        content.Add(scroll);

        // Wrap makes cells flow onto new lines when the width runs out. FlexStart keeps each cell
        // at its own height instead of stretching it to the tallest cell in the line.
        VisualElement row = new VisualElement();
        row.style.flexDirection = FlexDirection.Row;
        row.style.flexWrap = Wrap.Wrap;
        row.style.alignItems = Align.FlexStart;
        row.style.paddingLeft = 20f;
        row.style.paddingTop = 20f;
        scroll.Add(row);

        // The lambdas below capture these shared inputs, so several samples show the same sector,
        // item and refund list.
        SectorId sector = SectorId.Cryogenics;
        InventoryItemPrototypeId item = InventoryItemPrototypeId.Lattice;
        List<(InventoryItemPrototypeId, int)> refundItems = new List<(InventoryItemPrototypeId, int)>
        {
            (InventoryItemPrototypeId.Alloy, 3),
            (InventoryItemPrototypeId.Circuit, 2),
        };

        // Each sample is passed as a lambda so that its construction runs inside Cell's try block.
        // An exception from one constructor is then shown in that cell only.
        Cell(row, "TooltipPreview (machine, recipe, research)", () => TooltipPreview.Build());
        Cell(row, "PropTooltip", () => PropTooltip.CreatePreview("Resonance Forge", "Fabrication Unit", "Tempers Slate into Lattice using pressurised Aether."));
        Cell(row, "ItemInfoTooltip", () => ItemInfoTooltip.Create(item));
        Cell(row, "FluidInfoTooltip", () => FluidInfoTooltip.Create(FluidPrototypeId.Aether));
        Cell(row, "InfoTooltip", () => InfoTooltip.Create("Heading", "A plain heading with a description underneath."));
        Cell(row, "TechInfoTooltip", () => TechInfoTooltip.Create(FirstResearchId()));
        // The denied and granted door samples differ only in their last two flags.
        Cell(row, "DoorTooltip (denied)", () => DoorTooltip.CreatePreview(sector, 2, item, false, false));
        Cell(row, "DoorTooltip (granted)", () => DoorTooltip.CreatePreview(sector, 2, item, true, true));
        Cell(row, "UpgradeTooltip (locked)", () => UpgradeTooltip.CreatePreview("Resonance Forge", "Resonant Coil", "Doubles output per craft.", InventoryItemPrototypeId.Substrate, 2, FirstResearchId(), false, false, 1));
        Cell(row, "UpgradeTooltip (upgraded)", () => UpgradeTooltip.CreatePreview("Resonance Forge", "Resonant Coil", "Doubles output per craft.", InventoryItemPrototypeId.Substrate, 2, FirstResearchId(), true, true, 2));
        // Both refund samples use the same item list. The first passes None with null labels, and
        // the second passes Shard with "Requires:" and "Gives:" labels.
        Cell(row, "PropRefundInfoTooltip", () => PropRefundInfoTooltip.CreatePreview("Resonance Forge", "Fabrication Unit", refundItems, InventoryItemPrototypeId.None, null, null));
        Cell(row, "PropRefundInfoTooltip (part)", () => PropRefundInfoTooltip.CreatePreview("Access Panel", "Part", refundItems, InventoryItemPrototypeId.Shard, "Requires:", "Gives:"));
        Cell(row, "ConnectionPointTooltip (connected)", () => ConnectionPointTooltip.CreatePreview(FluidPrototypeId.Aether, ConnectionPointType.Input, "Resonance Forge", false, "Connected", true));
        Cell(row, "ConnectionPointTooltip (wrong fluid)", () => ConnectionPointTooltip.CreatePreview(FluidPrototypeId.Spark, ConnectionPointType.Input, "Resonance Forge", false, "Wrong Fluid", false));
        Cell(row, "ConnectionPointTooltip (omni)", () => ConnectionPointTooltip.CreatePreview(FluidPrototypeId.Aether, ConnectionPointType.Input, "Overclocker", true, "Not Connected", false));
        Cell(row, "ConnectionPointTooltip (output)", () => ConnectionPointTooltip.CreatePreview(FluidPrototypeId.Gel, ConnectionPointType.Output, "Resonance Forge", false, "Active", true));
        Cell(row, "PipeTooltip", () => PipeTooltip.CreatePreview(FluidPrototypeId.Aether));
        Cell(row, "WorkshopTooltip (research locked)", () => WorkshopSample(false));
        Cell(row, "WorkshopTooltip (already built)", () => WorkshopSample(true));
        // Correct returns the element it receives, so the state can be set inline inside the Box
        // argument list.
        Cell(row, "StatusElement", () => Box(
            new StatusElement { title = "Power", status = "Active" }.Correct(true),
            new StatusElement { title = "Power", status = "Inactive" }.Correct(false)));
        Cell(row, "ConnectionPointStatusElement", () => Box(ConnectionRow(true, false), ConnectionRow(false, false), ConnectionRow(true, true)));
        Cell(row, "UpgradeStatusElement", () => Box(Upgrade(true), Upgrade(false)));
        Cell(row, "ItemNeedElement", () => Box(
            Need(InventoryItemPrototypeId.Slate, 3, "Have 3", true),
            Need(InventoryItemPrototypeId.Slate, 3, "1/3", false)));
        Cell(row, "ItemListElement", () =>
        {
            ItemListElement list = new ItemListElement();
            list.SetItems(new (InventoryItemPrototypeId, int)[]
            {
                (InventoryItemPrototypeId.Alloy, 3),
                (InventoryItemPrototypeId.Circuit, 1),
            });
            return Box(list);
        });
        Cell(row, "AccessNeedElement", () =>
        {
            AccessNeedElement unlocked = new AccessNeedElement();
            unlocked.SetAccess(sector, 2);
            unlocked.SetStatus("UNLOCKED", true);
            AccessNeedElement locked = new AccessNeedElement();
            locked.SetAccess(sector, 4);
            locked.SetStatus("LOCKED", false);
            return Box(unlocked, locked);
        });
        Cell(row, "ResearchRequiredElement", () =>
        {
            ResearchRequiredElement research = new ResearchRequiredElement();
            research.SetResearch(FirstResearchId());
            return Box(research);
        });
        Cell(row, "FluidNameElement / ItemNameElement", () =>
        {
            FluidNameElement fluid = new FluidNameElement();
            fluid.SetFluid(FluidPrototypeId.Aether);
            FluidNameElement placeholder = new FluidNameElement();
            placeholder.SetPlaceholder("Omni", false);
            ItemNameElement itemName = new ItemNameElement();
            itemName.SetItem(InventoryItemPrototypeId.Shard, 2, false);
            return Box(fluid, placeholder, itemName);
        });
    }

    /// <summary>
    /// FirstResearchId walks the description keys in their enumeration order and returns the first
    /// one that is neither the default value nor Base. If no such key exists, it falls back to
    /// Base.
    /// </summary>
    static ResearchId FirstResearchId()
    {
        foreach (ResearchId id in Constants.researchDescriptions.Keys)
        {
            if (id != default(ResearchId) && id != ResearchId.Base)
                return id;
        }
        return ResearchId.Base;
    }

    static VisualElement WorkshopSample(bool alreadyBuilt)
    {
        // The tooltip is created with a null argument and zeros, and ApplyState then supplies the
        // actual state. The alreadyBuilt flag is passed to two parameters, so the two samples
        // differ in both.
        WorkshopTooltip tooltip = WorkshopTooltip.Create(PropPrototypeId.Workshop, null, false, 0);
        tooltip.ApplyState(PropPrototypeId.Workshop, FirstResearchId(), alreadyBuilt, alreadyBuilt, 0);
        return tooltip;
    }

    /// <summary>
    /// Because the method is generic, a call on a subtype of StatusElement returns that subtype
    /// rather than the base type.
    /// </summary>
    static T Correct<T>(this T element, bool correct) where T : StatusElement
    {
        element.SetCorrectness(correct);
        return element;
    }

    static ConnectionPointStatusElement ConnectionRow(bool correct, bool highlighted)
    {
        // The direction is always "Input". The message follows correct: true gives "Connected" and
        // false gives "Wrong Fluid".
        ConnectionPointStatusElement element = new ConnectionPointStatusElement { direction = "Input" };
        element.msg = correct ? "Connected" : "Wrong Fluid";
        element.SetFluid(FluidPrototypeId.Aether);
        element.SetCorrectness(correct);
        element.SetHighlighted(highlighted);
        return element;
    }

    static UpgradeStatusElement Upgrade(bool active)
    {
        UpgradeStatusElement element = new UpgradeStatusElement
        {
            upgradeName = "Resonant Coil",
            upgradeDesc = "Doubles output per craft",
        };
        element.SetItem(InventoryItemPrototypeId.Substrate);
        element.SetActive(active);
        return element;
    }

    static ItemNeedElement Need(InventoryItemPrototypeId id, int quantity, string status, bool correct)
    {
        ItemNeedElement element = new ItemNeedElement();
        element.SetItem(id, quantity);
        element.SetStatus(status, correct);
        return element;
    }

    /// <summary>
    /// Box adds the children in argument order to one TooltipElement, so several variants can share
    /// a single tooltip-styled panel.
    /// </summary>
    static TooltipElement Box(params VisualElement[] children)
    {
        TooltipElement box = new TooltipElement();
        foreach (VisualElement child in children)
            box.Add(child);
        return box;
    }

    /// <summary>
    /// Adds one captioned sample to the row; a sample that throws while being
    /// built is replaced by the exception's text and the exception is logged.
    /// </summary>
    static void Cell(VisualElement row, string caption, Func<VisualElement> make)
    {
        // The 24-unit right and bottom margins space the cells apart inside the wrapping row.
        VisualElement cell = new VisualElement();
        cell.style.marginRight = 24f;
        cell.style.marginBottom = 24f;
        Label label = new Label(caption);
        // The caption is drawn in half-transparent white at size 12.
        label.style.color = new Color(1f, 1f, 1f, 0.5f);
        label.style.fontSize = 12f;
        cell.Add(label);
        try
        {
            // make is invoked here, inside the try block. If it throws, nothing from it is added
            // and the error label takes its place under the caption.
            cell.Add(make());
        }
        catch (Exception e)
        {
            // The text is the exception type name followed by its message, for example
            // "NullReferenceException: Object reference not set...". A maximum width of 300 with
            // normal white space makes long messages wrap.
            Label error = new Label(e.GetType().Name + ": " + e.Message);
            error.style.color = new Color(1f, 0.4f, 0.3f);
            error.style.maxWidth = 300f;
            error.style.whiteSpace = WhiteSpace.Normal;
            cell.Add(error);
            // The exception is also logged with its stack trace, which the label does not show.
            Debug.LogException(e);
        }
        // The cell is added in both the success and failure cases, so every caption always appears
        // in the grid.
        row.Add(cell);
    }
}
