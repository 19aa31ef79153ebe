/*
 * Animates a refundable foam generator from its single node, and shows tooltips with its fluid
 * need and active status. The behaviour treats the machine as satisfied if any connection point on
 * node 0 is consuming. It scales the animator's workspeed by how many output points are consuming.
 * The tooltip provider adds the shared active-status and fluid-need tooltips and refreshes them on
 * each update.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class FoamGenBehavior : AnimatedMachineBehaviour
{
    public FoamGenBehavior() : base(PropPrototypeId.FoamGen)
    {
    }

    public override bool IsRefundable => true;

    protected override unsafe bool IsConnected()
    {
        return propHandle.p->getNode(0).p->satisfied;
    }

    /// <summary>
    /// Any consuming connection point, input or output, counts; a node with no points returns
    /// false.
    /// </summary>
    protected override unsafe bool IsSatisfied()
    {
        var node = propHandle.p->getNode(0).p;
        for (var i = 0; i < node->connectionPointCount; i++)
        {
            if (PiperMain.p.game.world.get(node->getConnectionPoint(i))->consuming)
            {
                return true;
            }
        }

        return false;
    }

    public override unsafe void Update()
    {
        base.Update();
        var node = propHandle.p->getNode(0).p;
        // Counts only output points that are consuming.
        var itemcount = 0;
        for (var i = 0; i < node->connectionPointCount; i++)
        {
            var cp = PiperMain.p.game.world.get(node->getConnectionPoint(i));
            if (cp->connectionType != ConnectionPointType.Output || !cp->consuming)
            {
                continue;
            }

            itemcount++;
        }
        
        // Speed rises by 0.25 per consuming output from a base of 0.9, so two outputs give 1.4.
        GetComponent<Animator>().SetFloat("workspeed", 0.9f + itemcount * 0.25f);
    }
}

public class FoamGenTooltipProvider : PropTooltipProvider
{
    public FoamGenTooltipProvider(PropHandle propHandle) : base(propHandle)
    {
    }

    public override System.Collections.Generic.List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        var result = base.createTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
        {
            return result;
        }

        addActiveStatusTooltip(_propTooltip);
        addFluidOnlyNeedTooltip(propHandle, _propTooltip, true);
        return result;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
        {
            return;
        }

        updateFluidOnlyNeedTooltip(propHandle, _propTooltip);
        
        var node = propHandle.p->getNode(0).p;
        // Mirrors node 0's satisfied flag as Active or Inactive, with matching correctness.
        _propTooltip.Q<StatusElement>("satisfied").status = node->satisfied ? "Active" : "Inactive";
        _propTooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);
    }
}
