/*
 * Shared behaviour for slot-based crafting machines. It caches the selected recipe index from the
 * prop data, shows only the model under Recipes whose name matches that recipe's output, and fills
 * a progress indicator with the remaining fraction of the current craft. Slot interactions, the
 * super interaction and recipe changes are queued as input actions that identify the prop, rather
 * than written to prop data here.
 */
using System;
using UnityEngine;

public class SlotCrafterBehavior : AnimatedMachineBehaviour
{
    /// <summary>
    /// Local copy of the prop's recipe index, refreshed on every reset and visual update.
    /// </summary>
    protected int recipeIndex;

    public BaseContinuousIndicator progressIndicator;

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        UpdateRecipeSetup();
    }

    private unsafe void UpdateRecipeSetup()
    {
        recipeIndex = propHandle.p->data.slotCrafter.recipe;
        var cRecipe = GetCurrentRecipe(propHandle);

        // Without a valid recipe or a Recipes child, the existing models are left as they were.
        if (cRecipe == null)
            return;
        
        var recipeGO = transform.Find("Recipes");
        if (recipeGO == null)
            return;
        
        for (var i = 0; i < recipeGO.childCount; i++)
        {
            var child = recipeGO.GetChild(i);
            child.gameObject.SetActive(child.name == cRecipe.outputId.ToString());
        }
    }

    public void InteractWithSlot(int slotIndex)
    {
        PiperMain.p.game.inputActionManager.add(new SlotCrafterSlotInteractionData()
        {
            prop = new PropNetworkIdentifier(this),
            slotIndex = slotIndex
        });
    }

    public void SuperInteraction()
    {
        PiperMain.p.game.inputActionManager.add(new SlotCrafterSuperSlotInteractionData()
        {
            prop = new PropNetworkIdentifier(this),
        });
    }

    public void NextRecipe()
    {
        // Expects a non-empty recipe list registered for this prototype; the index wraps, so with
        // three recipes index 2 moves to 0.
        var recipeCount = Constants.slotCrafterRecipes[PropPrototypeId].Count;

        recipeIndex = (recipeIndex + 1) % recipeCount;

        PiperMain.p.game.inputActionManager.add(new SlotCrafterChangeRecipeData()
        {
            prop = new PropNetworkIdentifier(this),
            recipe = recipeIndex
        });
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        UpdateRecipeSetup();

        if (progressIndicator == null) return;

        float remainingTimeNormalized = 0;

        var recipe = GetCurrentRecipe(propHandle);
        // A nextMakeTick of UInt64.MaxValue means nothing is being crafted and leaves the
        // indicator at 0; otherwise it gets remaining ticks over total craft time, so 150 of 600
        // gives 0.25.
        if (propHandle.p->data.slotCrafter.nextMakeTick < UInt64.MaxValue && recipe != null)
        {
            float totalCraftTime =
                PropLogic.getSlotCrafterCraftTime(PiperMain.p.game.world, propHandle.p, recipe);
            remainingTimeNormalized =
                (propHandle.p->data.slotCrafter.nextMakeTick - PiperMain.p.game.world.data.currentTick) /
                totalCraftTime;
        }

        progressIndicator.SetState(remainingTimeNormalized);
    }

    protected override unsafe bool IsConnected()
    {
        return PropLogic.slotCrafterNodesSatisfied(PiperMain.p.game.world, propHandle.p);
    }

    protected override unsafe bool IsSatisfied()
    {
        var anyInputsSatisfied = false;

        for (var i = 0; i < propHandle.p->data.slotCrafter.slotCount; i++)
        {
            var input = propHandle.p->data.slotCrafter.getInput(i);
            var output  = propHandle.p->data.slotCrafter.getOutput(i);

            // A slot counts when it holds input and its output is still empty.
            if (input
                && !output)
                anyInputsSatisfied = true;
        }

        return IsConnected() && anyInputsSatisfied;
    }

    public bool AnyRecipeAvailable()
    {
        return true;
    }

    /// <summary>
    /// Returns null when the prototype has no recipe list or the stored index falls outside it.
    /// </summary>
    public static unsafe SlotCrafterRecipe GetCurrentRecipe(PropHandle propHandle)
    {
        if (!Constants.slotCrafterRecipes.TryGetValue(propHandle.p->prototypeId, out var recipeList))
            return null;

        var id = propHandle.p->data.slotCrafter.recipe;

        if (id < 0 || id >= recipeList.Count)
            return null;

        return recipeList[id];
    }

    /// <summary>
    /// Concrete machines pass their own prototype id.
    /// </summary>
    protected SlotCrafterBehavior(PropPrototypeId propPrototypeId) : base(propPrototypeId)
    {
    }
}
