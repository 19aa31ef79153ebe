/*
 * Builds a hover tooltip for a pipe connection, with two display modes that share one element
 * tree. The constructor creates a heading row, a fluid row and a hidden summary container. Create
 * and Update both go through Refresh, which reads the pipe type through the pointer on the
 * connection's first endpoint. Big pipes switch to the summary container, which lists each cached
 * fluid with its count; other pipes show a single fluid name and keep the summary hidden.
 * CreatePreview skips the pipe entirely and shows a given fluid.
 */
using System.Linq;
using UnityEngine.UIElements;

public class PipeTooltip : TooltipElement
{
    private readonly Label _nameLabel;
    private readonly FluidNameElement _fluidNameElement;
    private readonly VisualElement _fluidRow;
    private readonly VisualElement _bigSummary;
    /// <summary>
    /// Key of the last summary rendered in big mode. It is null until the first ApplyBig, so that
    /// first call always builds rows.
    /// </summary>
    private string _bigSummaryKey;

    public PipeTooltip()
    {
        var headingRow = new VisualElement();
        headingRow.AddToClassList("tooltip-heading-row");
        Add(headingRow);

        var headingNameRow = new VisualElement();
        headingNameRow.AddToClassList("tooltip-heading-name-row");
        headingRow.Add(headingNameRow);

        _nameLabel = new Label { name = "heading" };
        _nameLabel.AddToClassList("hudtext-large");
        headingNameRow.Add(_nameLabel);

        // The heading reads as the variable name label followed by this fixed suffix, e.g. "Big
        // Pipe" in big mode.
        var suffix = new Label { name = "heading-suffix", text = " Pipe" };
        suffix.AddToClassList("hudtext-large");
        headingNameRow.Add(suffix);

        _fluidRow = new VisualElement();
        _fluidRow.AddToClassList("pipe-fluid-row");
        Add(_fluidRow);

        var fluidLabel = new Label { text = "Fluid: " };
        fluidLabel.AddToClassList("hudtext");
        _fluidRow.Add(fluidLabel);

        _fluidNameElement = new FluidNameElement();
        _fluidNameElement.AddToClassList("hudtext");
        _fluidRow.Add(_fluidNameElement);

        _bigSummary = new VisualElement();
        // Stays collapsed until ApplyBig shows it; Apply collapses it again for normal and preview
        // modes.
        _bigSummary.style.display = DisplayStyle.None;
        Add(_bigSummary);
    }

    public static PipeTooltip Create(ConnectionPair connection)
    {
        var tooltip = new PipeTooltip();
        tooltip.Refresh(connection);
        return tooltip;
    }

    public static PipeTooltip CreatePreview(FluidPrototypeId fluidId)
    {
        var tooltip = new PipeTooltip();
        tooltip.Apply(fluidId);
        return tooltip;
    }

    /// <summary>
    /// Re-reads the connection on an existing tooltip, following the same path as Create, so no new
    /// elements are made.
    /// </summary>
    public void Update(ConnectionPair connection)
    {
        Refresh(connection);
    }

    private unsafe void Refresh(ConnectionPair connection)
    {
        // Only endpoint a is read, so its pointer must reference live pipe data when this runs.
        if (connection.a.p->pipeType == PipeType.Big)
        {
            ApplyBig(connection);
            return;
        }

        Apply(connection.a.p->currentItemType);
    }

    // Big-pipe mode: show everything in the pipe's caches — one fluid icon per
    // kind with its run length, e.g. "[circle-u3]3 [diamond-u1]1".
    private void ApplyBig(ConnectionPair connection)
    {
        _nameLabel.text = "Big";
        // Clears the inline colour and the fluid-name class so "Big" falls back to the default
        // label style after normal mode has styled the label.
        _nameLabel.style.color = StyleKeyword.Null;
        _nameLabel.RemoveFromClassList("fluid-name");
        _fluidRow.style.display = DisplayStyle.None;
        _bigSummary.style.display = DisplayStyle.Flex;

        // Sort the empty icon last, each group by descending count.
        var summary = NodeLogic.summarizeBigPipeContents(PiperMain.p.game.world, connection)
            .OrderBy(pair => pair.Key == FluidPrototypeId.None ? 1 : 0)
            .ThenByDescending(pair => pair.Value)
            .ToList();

        // Tooltips rebuild every frame while hovered; only rebuild rows when
        // the contents actually changed.
        string key = string.Join(",", summary.Select(pair => string.Format("{0}:{1}", (int)pair.Key, pair.Value)));
        // Fluids with ids 3 and 1 and counts 3 and 1 give the key "3:3,1:1". A matching key means
        // the existing rows already show these contents.
        if (key == _bigSummaryKey)
            return;
        _bigSummaryKey = key;

        // Old rows are dropped and one row is added per fluid kind, in the sorted order.
        _bigSummary.Clear();
        foreach (var pair in summary)
        {
            var row = new ConnectionPointStatusElement();
            row.AddToClassList("tooltip-fluid-item");
            row.AddToClassList("tooltip-pipe-contents-item");
            row.direction = "";
            if (pair.Key == FluidPrototypeId.None)
                row.SetFluidPlaceholder("Empty", true);
            else
                row.SetFluid(pair.Key);
            // The row message is just the count, e.g. "3".
            row.msg = string.Format("{0}", pair.Value);
            row.SetNeutral();
            _bigSummary.Add(row);
        }
    }

    private void Apply(FluidPrototypeId fluidId)
    {
        // Normal and preview mode: the summary is hidden, the fluid row is shown, and the heading
        // is styled for the fluid.
        _bigSummary.style.display = DisplayStyle.None;
        _fluidRow.style.display = DisplayStyle.Flex;
        FluidNameStyle.Apply(_nameLabel, fluidId);
        _fluidNameElement.SetFluid(fluidId);
    }
}
