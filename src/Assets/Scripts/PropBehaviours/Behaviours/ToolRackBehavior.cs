/*
 * Binds the shared RefreshableLootBehavior logic to the ToolRack prototype and adds nothing else.
 */
using UnityEngine;

public class ToolRackBehavior : RefreshableLootBehavior
{
    public ToolRackBehavior() : base(PropPrototypeId.ToolRack) { }
}
