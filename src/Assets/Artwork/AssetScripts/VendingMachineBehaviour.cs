/*
 * Keeps a vending machine's view in step with the world at a reduced rate and exposes its handle
 * and game object through IAmMovable. Update does its work only on one tick in twelve for each
 * machine.
 */
using UnityEngine;

public class VendingMachineBehaviour : PropBehaviour, IAmMovable
{
    public RecipeSelector[] recipeButtons;

    public VendingMachineBehaviour() : base(PropPrototypeId.VendingMachine)
    {
    }

    public override unsafe void Update()
    {
        ulong vmUpdatePeriod = 12;
        // A machine proceeds only on ticks where currentTick % 12 equals its entity id % 12; id 25
        // runs on ticks 1, 13, 25 and so on, which spreads machines across the twelve ticks.
        if (EntityId.ToULong(gameObject.GetEntityId()) % vmUpdatePeriod != PiperMain.p.game.world.data.currentTick % vmUpdatePeriod) return;

        // Stops if the handle no longer resolves to a vending machine in the world.
        if (PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId.VendingMachine) == null) return;

        foreach (var b in recipeButtons)
        {
            // Each recipe button is reset to None before the visualisation is refreshed.
            b.setOwnerRecipe(InventoryItemPrototypeId.None);
        }

        updateVisualisation();
    }
    public PropHandle GetHandle()
    {
        return propHandle;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
