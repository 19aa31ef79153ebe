/*
 * Animates a research node prop and shows whether its research is unlocked. resetVisualisation
 * sets the substrate animation, shows only connection bodies that carry a static fluid and lights
 * the indicator; Update then refreshes the visuals, the substrate flag and the unlock indicator on
 * a staggered schedule.
 */
using UnityEngine;

public class ResearchNodeBehaviour : AnimatedMachineBehaviour
{
    public BaseIndicator activeIndicator;

    public ResearchNodeBehaviour() : base(PropPrototypeId.ResearchNode)
    {
    }

    public override bool IsRefundable => true;

    private unsafe void UpdateActiveIndicator()
    {
        var active = PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.p->data.researchNode.researchId);
        activeIndicator.SetState(active);
    }
    
    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        if (GetComponent<Animator>() != null)
        {
            // The substrateIn flag mirrors whether upgrade slot 0 is filled.
            GetComponent<Animator>().SetBool("substrateIn", propHandle.p->getUpgraded(0));
        }
        
        var connectionBodies = GetComponentsInChildren<ConnectionPointBody>(true);
        foreach (var body in connectionBodies)
        {
            var hasStaticConnection = body.getConnectionPoint()->staticItemType != FluidPrototypeId.None;
            // Inactive bodies are included, and each body's parent object is shown only when its
            // point has a static item type.
            body.transform.parent.gameObject.SetActive(hasStaticConnection);
        }

        if (activeIndicator != null)
        {
            activeIndicator.SetState(true, true);
        }
    }

    public override unsafe void Update()
    {
        // spread the updates over several ticks, because these can get expensive
        const ulong updateSpread = 12;
        // Runs on one tick in twelve, chosen by entity id, so nodes are spread across ticks; an id
        // of 25 gives remainder 1 and updates on ticks 1, 13, 25 and so on.
        if ((EntityId.ToULong(gameObject.GetEntityId()) % updateSpread) != (PiperMain.p.game.world.data.currentTick % updateSpread))
            return;
        
        updateVisualisation();
        
        if (GetComponent<Animator>() != null)
        {
            GetComponent<Animator>().SetBool("substrateIn", propHandle.p->getUpgraded(0));
        }
        
        if (activeIndicator != null)
        {
            UpdateActiveIndicator();
        }
    }
    
    protected override unsafe bool IsConnected()
    {
        var node = propHandle.p->getNode(0).p;

        for (int cpi = 0; cpi < node->connectionPointCount; cpi++)
        {
            var connectPoint = node->getConnectionPoint(cpi).p;
            // Points with no static item type are ignored, so a node with none counts as
            // connected.
            if (connectPoint->staticItemType == FluidPrototypeId.None) continue;
            if (!connectPoint->satisfied)
            {
                return false;
            }
        }

        return true;
    }

    protected override unsafe bool IsSatisfied()
    {
        return PropLogic.researchNodeSatisfied(propHandle.p);
    }
}
