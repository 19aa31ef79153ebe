/*
 * Lets the player collect the clusters stored in an unpacker outlet. The verb text, enabled state
 * and interactability all read currentStored from the prop's data, and Interact queues a
 * CollectUnpackerOutletData action that identifies this prop. The outlet is also movable through
 * explicit IAmMovable members.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UnpackerOutletBehaviour : PropBehaviour, IInteractable, IAmMovable
{
    PropHandle IAmMovable.GetHandle()
    {
        return propHandle;
    }
    
    GameObject IAmMovable.GetGameObject()
    {
        return gameObject;
    }
    
    public UnpackerOutletBehaviour() : base(PropPrototypeId.UnpackerOutlet) { }

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        var currentStored = propHandle.p->data.unpackerOutlet.currentStored;
        // The word is pluralised unless the count is 1: 0 gives "Collect 0 Clusters" and 1 gives
        // "Collect 1 Cluster".
        text = $"Collect {currentStored} Cluster{(currentStored != 1 ? "s" : "")}";
        actionEnabled = currentStored > 0;
        errorMessage = currentStored > 0 ? "" : "Nothing stored";
    }

    public void Interact(InteractionMode interactionMode)
    {
        // The collect runs through the input action queue; this component does not change the
        // stored count itself.
        PiperMain.p.game.inputActionManager.add(new CollectUnpackerOutletData{prop = new PropNetworkIdentifier(this)});
    }

    public unsafe bool IsInteractable(InteractionMode interactionMode)
    {
        // Uses the same currentStored > 0 test as actionEnabled, so an empty outlet is not
        // interactable.
        return propHandle.p->data.unpackerOutlet.currentStored > 0;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
