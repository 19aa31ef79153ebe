/*
 * Flips one upgrade slot of a machine on or off, gated by an optional research requirement.
 * GetPrimaryVerb reports the gate as a disabled action with a message. Interact checks the gate
 * again, reads the slot's current state from the world and queues the opposite state.
 */
using UnityEngine;

public class UpgradeToggle : MachinePart, IInteractable
{
    public int upgradeIndex;
    public string text = "Toggle";
    /// <summary>
    /// The default Base value is passed to getUnlocked like any other research.
    /// </summary>
    public ResearchId requiredResearch = ResearchId.Base;

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        text = this.text;
        actionEnabled = true;
        errorMessage = "";
        if(!PiperMain.p.game.world.data.researchData.getUnlocked(requiredResearch))
        {
            actionEnabled = false;
            
            Constants.researchDescriptions.TryGetValue(requiredResearch, out ResearchInfo researchInfo);
            errorMessage = "Requires research: " + (researchInfo?.name ?? requiredResearch.ToString());
        }
    }

    public unsafe void Interact(InteractionMode interactionMode) {
        // The research check is repeated here because IsInteractable always returns true and does
        // not check it.
        if (!PiperMain.p.game.world.data.researchData.getUnlocked(requiredResearch))
        {
            return;
        }

        // Reads the live state through the world at interaction time, so the queued value is its
        // inverse.
        bool upgraded = PiperMain.p.game.world.get(owner.GetComponent<PropBehaviour>().propHandle)->getUpgraded(upgradeIndex);
        PiperMain.p.game.inputActionManager.add(new SetPropUpgradeSlotData(){
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
            index = upgradeIndex,
            upgraded = !upgraded
        });

    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject() {
        return gameObject;
    }
}
