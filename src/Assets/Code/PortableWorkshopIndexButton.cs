/*
 * Steps a portable workshop's selection by queuing an AdjustPortableWorkshopIndexData action with
 * this button's delta through the input action manager, rather than changing the world directly.
 * The verb shows Next for a positive delta and Previous otherwise, so a delta of zero also reads
 * Previous.
 */
using UnityEngine;

/// <summary>
/// Button that steps the portable workshop's selected index; delta +1 = next prototype, -1 = previous.
/// </summary>
public class PortableWorkshopIndexButton : MonoBehaviour, IInteractable
{
    public PortableWorkshopBehaviour workshop;
    public int delta = 1;

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = delta > 0 ? "Next" : "Previous";
        actionEnabled = true;
        errorMessage = "";
    }

    unsafe public void Interact(InteractionMode interactionMode)
    {
        Prop* prop = PiperMain.p.game.world.tryGet(workshop.propHandle);
        // If the handle no longer resolves, the click does nothing, even though IsInteractable
        // still reports true.
        if (prop == null) return;
        var data = new AdjustPortableWorkshopIndexData();
        data.prop = new PropNetworkIdentifier(prop);
        data.delta = delta;
        PiperMain.p.game.inputActionManager.add(data);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
