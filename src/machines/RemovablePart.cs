using UnityEngine;

/// A piece of loot on a refreshable prop (a rack, locker, panel, box or tank), numbered `partIndex` in the prop's
/// refreshable data, where its collected state lives: shown while it is there to take; holding the click on it takes
/// it (CollectPart), and the tick puts it back after a while.
public class RemovablePart : MachinePart, IInteractable
{
    public int partIndex;
    public float removeTime = 0.25f;

    unsafe Prop* Prop => owner.GetComponent<PropBehaviour>().propHandle.p;

    public unsafe string ErrorMessage()
    {
        ResearchId required = Prop->data.refreshable.requiredId;
        return PiperMain.p.game.world.data.researchData.getUnlocked(required) ? "" : $"Requires research {required}";
    }

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = $"Take {InventoryItemPrototypes.instance[Prop->data.refreshable.givenItem].name} x{Prop->data.refreshable.amountPerPull}";
        errorMessage = ErrorMessage();
        actionEnabled = errorMessage == "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new CollectPartData()
        {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
            partIndex = partIndex,
        });
    }

    public override unsafe void updateVisualization()
    {
        base.updateVisualization();
        gameObject.SetActive(Prop->data.refreshable.getCollected(partIndex));
    }

    public bool IsInteractable(InteractionMode interactionMode) => ErrorMessage() == "";

    public float interactionTime() => removeTime;

    public CrosshairStyle GetCrosshairStyle() => CrosshairStyle.DeconstructHold;

    public GameObject GetGameObject() => gameObject;
}
