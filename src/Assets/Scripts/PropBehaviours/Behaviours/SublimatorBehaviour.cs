/*
 * Sublimator view: each frame it runs the animated-machine update, then, on a staggered tick,
 * refreshes the output slot count and working indicator from the prop's itemMaker data.
 * IsConnected and IsSatisfied give the base class the power and storage states.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class SublimatorBehaviour : AnimatedMachineBehaviour, IAmMovable
{
    public SublimatorBehaviour() : base(PropPrototypeId.Sublimator) { }

    public StackOutputSlot outputSlot;
    public BaseIndicator workingIndicator;

    public override bool IsRefundable => true;

    public PropHandle GetHandle() => propHandle;

    public GameObject GetGameObject() => gameObject;

    public override unsafe void Update()
    {
        base.Update();
        
        // Only one tick in twelve refreshes each object, chosen by entity id, so many sublimators
        // spread their work; for example, id 25 updates when currentTick % 12 is 1.
        if ((EntityId.ToULong(gameObject.GetEntityId()) % 12) != (PiperMain.p.game.world.data.currentTick % 12)) return;
        
        // Returns early if the handle no longer resolves to a Sublimator.
        Prop* prop = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId.Sublimator);
        if (prop == null) return;
        
        outputSlot.SetAmount(prop->data.itemMaker.storedCount);
        
        if (workingIndicator != null)
        {
            workingIndicator.SetState(IsConnected(), false);
        }
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        
        // Caps the output slot display at five items.
        outputSlot.maxAmount = 5;
        workingIndicator?.SetState(false, true);
    }

    protected override unsafe bool IsConnected()
    {
        return  propHandle.p->getNode(0).p->satisfied;
    }
    
    protected override unsafe  bool IsSatisfied()
    {
        // Satisfied only while storage has room, so a full store counts as unsatisfied.
        return propHandle.p->data.itemMaker.storedCount < propHandle.p->data.itemMaker.maxStored;
    }
}
