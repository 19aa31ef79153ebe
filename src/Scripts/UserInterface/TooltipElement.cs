/*
 * Decides which tooltips sit under this element on each update call. update clears everything
 * while the wake-up input lock is active, and resets its state whenever the interaction mode
 * changes. It then shows either a tooltip list that the mode supplies as an override, or tooltips
 * from the TooltipProvider on the nearest raycast hit. Provider tooltips appear only after the
 * crosshair has rested on the same provider, without walking, for 0.4 seconds. They are built once
 * per target and refreshed in place through updateTooltips. They are rebuilt once a set number of
 * world ticks after MarkTooltipDirty. Any tooltip with no children is hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UIElements;

// Default tooltip that hides if it has no children
public class TooltipElement : VisualElement
{
    public TooltipElement()
    {
    }
}

public class TooltipManagerElement : VisualElement
{
    private TooltipProvider previousTooltipProvider = null;
    private bool builtForCurrentTarget = false;
    private List<VisualElement> previousOverrideTooltips = null;
    private InteractionMode previousMode = null;

    public bool canTipThroughWalls = false;
    public float tipViewDistance = 5.0f;
    private readonly List<VisualElement> currentTooltips = new List<VisualElement>();
    private InteractionModeSelector modeSelector;
    /// <summary>
    /// This is the number of ticks to wait after MarkTooltipDirty before a rebuild. A
    /// wasDirtyOnTick of 0 means no rebuild is pending.
    /// </summary>
    private ulong dirtyRefreshTime = 20;
    private ulong wasDirtyOnTick = 0;
    private float dwellTimer = 0f;
    private const float tooltipDelaySeconds = 0.4f;

    public void MarkTooltipDirty()
    {
        this.wasDirtyOnTick = PiperMain.p.game.world.data.currentTick;
    }

    public TooltipManagerElement()
    {
        modeSelector = GameObject.FindFirstObjectByType<InteractionModeSelector>();
    }

    public void update()
    {
        if (PiperMain.p.game.playerObject.wakeUpInputLockActive)
        {
            ClearAll();
            previousTooltipProvider = null;
            previousOverrideTooltips = null;
            builtForCurrentTarget = false;
            dwellTimer = 0f;
            return;
        }

        InteractionMode currentMode = modeSelector.CurrentMode;

        if (currentMode != previousMode)
        {
            ClearAll();
            previousTooltipProvider = null;
            previousOverrideTooltips = null;
            builtForCurrentTarget = false;
            dwellTimer = 0f;
            previousMode = currentMode;
        }

        if (currentMode != null && currentMode.TryOverrideTooltips(out var overrideTooltips))
        {
            overrideModeUpdate(overrideTooltips);
            return;
        }

        tagRequestUpdate(currentMode);
    }

    private void overrideModeUpdate(List<VisualElement> tooltips)
    {
        previousTooltipProvider = null;
        builtForCurrentTarget = false;

        // The override list is compared by reference. A mode that hands back the same list
        // instance keeps its current elements, and only a different list object causes a rebuild.
        if (!ReferenceEquals(tooltips, previousOverrideTooltips))
        {
            ClearAll();
            foreach (VisualElement element in tooltips)
            {
                Add(element);
                currentTooltips.Add(element);
            }
            previousOverrideTooltips = tooltips;
        }

        foreach (VisualElement element in currentTooltips)
            element.visible = element.childCount != 0;
    }

    private void tagRequestUpdate(InteractionMode currentMode)
    {
        previousOverrideTooltips = null;

        TooltipProvider tooltipProvider = getTooltipProviderUnderCrosshair();

        TooltipRequestTags requestTags = currentMode != null
            ? currentMode.RequestedTooltipTags
            : TooltipRequestTags.Prop;

        bool providerChanged = !ReferenceEquals(tooltipProvider, previousTooltipProvider);
        bool walking = PiperMain.p.game.playerObject.IsWalking;

        // Walking or moving to another provider zeroes the timer on that call, so the delay counts
        // only steady, non-walking time on one target.
        if (providerChanged || walking)
        {
            dwellTimer = 0f;
        }
        else
        {
            dwellTimer += Time.deltaTime;
        }

        if (providerChanged)
        {
            if (currentTooltips.Count > 0)
            {
                ClearAll();
            }
            builtForCurrentTarget = false;
        }

        // builtForCurrentTarget stops the tooltips from being recreated on every call once the
        // delay is reached. It is cleared only by a provider change or one of the resets in
        // update.
        if (tooltipProvider != null && dwellTimer >= tooltipDelaySeconds && !builtForCurrentTarget)
        {
            TooltipRequestTags createTags = requestTags;
            foreach (var element in tooltipProvider.createTooltips(createTags))
            {
                Add(element);
                currentTooltips.Add(element);
            }
            builtForCurrentTarget = true;
        }

        if (currentTooltips.Count > 0)
        {
            ulong now = PiperMain.p.game.world.data.currentTick;
            // For example, if the tooltip is marked dirty on tick 100 with the delay of 20, the
            // first update at tick 121 or later rebuilds the tooltips. Until then they are only
            // updated in place.
            if (wasDirtyOnTick > 0 && now > wasDirtyOnTick + dirtyRefreshTime)
            {
                wasDirtyOnTick = 0;
                ClearAll();
                TooltipRequestTags createTags = requestTags;
                foreach (var element in tooltipProvider.createTooltips(createTags))
                {
                    Add(element);
                    currentTooltips.Add(element);
                }
            }
            else
            {
                TooltipRequestTags createTags = requestTags;
                tooltipProvider.updateTooltips(createTags);
            }
            // Tooltips with nothing in them stay attached but are made invisible.
            foreach (VisualElement element in currentTooltips)
                element.visible = element.childCount != 0;
        }

        previousTooltipProvider = tooltipProvider;
    }

    private void ClearAll()
    {
        currentTooltips.Clear();
        Clear();
    }

    private TooltipProvider getTooltipProviderUnderCrosshair()
    {
        var player = PiperMain.p.game.playerObject;
        // Only the first hit is considered, and it must lie within tipViewDistance.
        if (player.raycastHitsCount == 0 || player.raycastHits[0].distance > tipViewDistance)
            return null;

        var hit = player.raycastHits[0];
        // A hit whose layer bit equals Constants.LAYER_TERRAIN yields no tooltip.
        if ((1 << hit.collider.gameObject.layer) == Constants.LAYER_TERRAIN)
            return null;

        return hit.collider.GetComponent<TooltipProvider>();
    }

    public void ClearTooltip()
    {
        ClearAll();
    }
}
