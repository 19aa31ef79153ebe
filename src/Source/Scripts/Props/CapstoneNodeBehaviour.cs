/*
 * Hides a capstone node's upgrade adder once upgrade 0 is applied and rechecks this on every reset
 * and update. Apply returns early when the prop handle no longer resolves to a prop.
 */
using UnityEngine;

public unsafe class CapstoneNodeBehaviour : PropBehaviour
{
    public CapstoneNodeBehaviour() : base(PropPrototypeId.CapstoneNode)
    {
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        Apply();
    }

    public override void updateVisualisation()
    {
        base.updateVisualisation();
        Apply();
    }

    private void Apply()
    {
        Prop* prop = propHandle.tryGetPointer();
        if (prop == null)
        {
            return;
        }
        // Passing true includes inactive children, and only the first adder found is toggled.
        UpgradeAddPart adder = GetComponentInChildren<UpgradeAddPart>(true);
        adder.SetAllowVisibility(!prop->getUpgraded(0));
    }
}
