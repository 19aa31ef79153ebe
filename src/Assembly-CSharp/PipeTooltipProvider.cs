/*
 * Gives the pipe tooltip for one connection pair, but only when the Pipe tag is requested.
 * createTooltips builds the tooltip and keeps it. updateTooltips then refreshes that same instance
 * and does nothing before it exists.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class PipeTooltipProvider(
    ConnectionPair connection
) : TooltipProvider
{
    // Input
    public ConnectionPair connection { get; private set; } = connection;

    // Internal
    private PipeTooltip? _pipeTooltip;

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        if (!requestedTags.HasFlag(TooltipRequestTags.Pipe))
        {
            return [];
        }

        _pipeTooltip = PipeTooltip.Create(connection);
        return [_pipeTooltip];
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        if (!requestedTags.HasFlag(TooltipRequestTags.Pipe))
        {
            return;
        }

        _pipeTooltip?.Update(connection);
    }
}
