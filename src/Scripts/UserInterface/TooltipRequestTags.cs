using System;

// What a tooltip request asks for: the current interaction mode's tags; each TooltipProvider shows only the tooltips tagged so
[Flags]
public enum TooltipRequestTags
{
    Normal = 1 << 0,
    Pipe = 1 << 1,
    PipeConnection = 1 << 2,
    Prop = 1 << 3,
    PropRefund = 1 << 4,
}
