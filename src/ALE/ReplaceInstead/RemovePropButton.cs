/*
 * Offers only a hold-to-activate secondary action, which queues a refunded removal of the prop
 * owned by the nearest PropBehaviour up the parent hierarchy. The primary action is disabled and
 * does nothing.
 */
using UnityEngine;

// Secondary (hold) interaction that removes the parent prop with a craft-cost refund.
public class RemovePropButton : MonoBehaviour, IInteractable
{
    // seconds
    public float holdTime = 1.5f;

    public string verb = "Remove";

    private PropBehaviour _owner;
    private PropBehaviour Owner
    {
        get
        {
            // The parent lookup is cached once found and retried on each access while no owner
            // exists.
            if (_owner == null) _owner = GetComponentInParent<PropBehaviour>();
            return _owner;
        }
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        // No primary action.
        text = "";
        actionEnabled = false;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode) { }

    public float secondaryInteractionTime() => holdTime;
    public string GetSecondaryVerb() => verb;

    public unsafe void InteractSecondary(InteractionMode interactionMode)
    {
        Prop* prop = PiperMain.p.game.world.tryGet(Owner.propHandle);
        // If the handle no longer resolves to a prop, nothing is queued.
        if (prop == null) return;

        PiperMain.p.game.inputActionManager.add(new RemovePropWithCraftCostRefundData
        {
            prop = new PropNetworkIdentifier(prop),
        });
    }

    public bool IsInteractable(InteractionMode interactionMode) => Owner != null;

    public GameObject GetGameObject() => gameObject;
}
