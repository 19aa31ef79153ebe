/*
 * Interaction mode for pipe vision. Activation enables the `PipeVision` component, swaps the HUD
 * and escape-menu skins, records the player's position and turns noclip on. Each frame,
 * `ModeUpdate` reads the render pass's hover fields. A left click sets the pass's selection. Shift
 * plus left click starts a flight to a ready teleport pad or cryopod. A right click flies toward
 * the hovered point. `Update` drives every flight as an eased lerp and may run a completion
 * callback. Tooltips are rebuilt only when the hovered target changes. `DeactivateMode` undoes the
 * activation steps.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class PipeVisionInteractionMode : InteractionMode
{
    private List<VisualElement> currentTooltips = new List<VisualElement>();

    private PipeVision pipeVision;
    private bool noclipWasOn;

    /// <summary>
    /// A right-click flight stops this many units short of the hovered point; the speed is in units
    /// per second and is used by both kinds of flight.
    /// </summary>
    const float jumpToPropDistance = 10f;
    const float jumpToPropSpeed = 77.77778f;
    /// <summary>
    /// Flight state shared by `ModeUpdate`, `tryTeleportToPad` and `Update`; `zooming` is the only
    /// flag that marks a flight as running.
    /// </summary>
    bool zooming;
    Vector3 zoomStart, zoomEnd;
    float zoomDuration, zoomElapsed;
    System.Action zoomOnComplete;

    /// <summary>
    /// Tag set passed to every tooltip provider's create and update calls.
    /// </summary>
    const TooltipRequestTags pipeVisionTags = TooltipRequestTags.Normal | TooltipRequestTags.PipeConnection | TooltipRequestTags.Pipe;
    private TooltipProvider currentProvider;

    public override ResearchId requiredResearch => ResearchId.PipeVision;

    public override string GetUIID()
    {
        return "pipevision-mode";
    }

    public override string GetEnglishName()
    {
        return "Pipe-Vision mode";
    }

    public override void ActivateMode()
    {
        base.ActivateMode();

        // Enable the PipeVision component — it handles the render feature injection.
        pipeVision = Object.FindFirstObjectByType<PipeVision>(FindObjectsInactive.Include);
        pipeVision.enabled = true;

        SwapToPipeViewSkins();

        gameHud.SetPipeViewActive(true);

        gameHud.SetTooltipValues(true, interactDistance);

        FirstPersonController fpc = GetComponent<FirstPersonController>();
        // The entry position is recorded here and later used by `returnToFakePosition` in
        // `DeactivateMode`; a finished teleport overwrites it.
        fpc.fakePosition = transform.position;

        // Saved so that `DeactivateMode` can restore the player's own noclip setting instead of
        // forcing it off.
        noclipWasOn = fpc.noclip;
        fpc.noclip = true;
    }

    public override unsafe bool ModeUpdate()
    {
        base.ModeUpdate();

        PipeVisionRenderPass renderPass = pipeVision.renderPass;
        bool shiftHeld = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

        updatePrompts(renderPass, shiftHeld);

        // Shift-clicks during a flight are ignored, so a running flight's target and callback are
        // not replaced.
        if (shiftHeld && InputFixed.GetMouseButtonDown(0))
        {
            if (!zooming)
                tryTeleportToPad(renderPass);
        }
        else if (InputFixed.GetMouseButtonDown(0))
        {
            // Order of precedence: a prop, then a connection point (which selects its prop), then
            // a pipe, then empty space, which clears the selection. Clicking while a player is
            // hovered matches no branch and leaves the selection as it was.
            if (renderPass.lookingAtProp != null)
            {
                renderPass.selectedProp = renderPass.lookingAtProp;
                renderPass.selectedPipe = ConnectionPair.Null;
            }
            else if (renderPass.lookingAtConnectionPoint != null)
            {
                // A connection point's owner is a node, and the node's owner is the prop.
                renderPass.selectedProp = renderPass.lookingAtConnectionPoint.p->owner.p->owner;
                renderPass.selectedPipe = ConnectionPair.Null;
            }
            else if (renderPass.lookingAtPipe.a != null && renderPass.lookingAtPipe.b != null)
            {
                renderPass.selectedProp = PropHandle.Null;
                renderPass.selectedPipe = renderPass.lookingAtPipe;
            }
            else if (renderPass.lookingAtPlayerIndex < 0)
            {
                renderPass.selectedProp = PropHandle.Null;
                renderPass.selectedPipe = ConnectionPair.Null;
            }
        }
        bool hoveringSomething =
            renderPass.lookingAtProp != null ||
            renderPass.lookingAtConnectionPoint != null ||
            renderPass.lookingAtPlayerIndex >= 0 ||
            (renderPass.lookingAtPipe.a != null && renderPass.lookingAtPipe.b != null);

        // A right-click flight starts only when the hovered point is more than 10 units from the
        // camera. The offset is taken from the camera but applied to the body. For example, a
        // distance of 87.78 gives 77.78 units of travel in 1 second.
        if (!zooming && hoveringSomething && InputFixed.GetMouseButtonDown(1))
        {
            FirstPersonController fpc = GetComponent<FirstPersonController>();
            Vector3 toTarget = pipeVision.renderPass.lookingAtWorldPos - fpc.characterCamera.transform.position;
            float distance = toTarget.magnitude;
            if (distance > jumpToPropDistance)
            {
                zoomStart = fpc.transform.position;
                zoomEnd = zoomStart + (toTarget / distance) * (distance - jumpToPropDistance);
                zoomDuration = (distance - jumpToPropDistance) / jumpToPropSpeed;
                zoomElapsed = 0f;
                zooming = true;
                return true;
            }
        }

        return false;
    }

    // ----- Shift+click teleport (Pipe View only) -----

    private static unsafe Prop* getLookedAtPad(PipeVisionRenderPass renderPass)
    {
        // Aiming at a connection point counts as aiming at its owning prop, so a pad's ports also
        // select the pad.
        var handle = renderPass.lookingAtProp;
        if (handle == null && renderPass.lookingAtConnectionPoint != null)
            handle = renderPass.lookingAtConnectionPoint.p->owner.p->owner;

        Prop* prop = PiperMain.p.game.world.tryGet(handle);
        // A zero pointer from `tryGet`, or any prototype other than the two accepted ones, yields
        // null.
        if ((nuint)prop == 0 || (prop->prototypeId != PropPrototypeId.TeleportPad && prop->prototypeId != PropPrototypeId.Cryopod))
            return null;
        return prop;
    }

    /* cryopods are always ready; a teleport pad needs its first node satisfied. */
    private static unsafe bool isTeleportReady(Prop* prop)
    {
        return prop->prototypeId == PropPrototypeId.Cryopod || prop->getNode(0).p->satisfied;
    }

    private static unsafe Vector3 getTeleportTarget(Prop* prop)
    {
        return prop->prototypeId != PropPrototypeId.Cryopod
            ? TeleportPadBehavior.getTargetPoint(prop)
            : CryopodBehaviour.getTargetPoint(prop);
    }

    private unsafe void updatePrompts(PipeVisionRenderPass renderPass, bool shiftHeld)
    {
        // During a flight, the prompt is blanked rather than showing a stale teleport state.
        if (zooming)
        {
            gameHud.ChangePipeViewTeleportPrompt("", true);
            return;
        }
        Prop* pad = getLookedAtPad(renderPass);
        if (pad == null)
        {
            gameHud.ChangePipeViewTeleportPrompt("Teleport", false, "Aim at a teleport pad or cryopod");
        }
        else if (!isTeleportReady(pad))
        {
            gameHud.ChangePipeViewTeleportPrompt("Teleport", false, "Missing fluid input");
        }
        else
        {
            gameHud.ChangePipeViewTeleportPrompt("Teleport", true);
        }
    }

    private unsafe void tryTeleportToPad(PipeVisionRenderPass renderPass)
    {
        Prop* pad = getLookedAtPad(renderPass);
        if (pad == null || !isTeleportReady(pad))
            return;

        Vector3 target = getTeleportTarget(pad);
        FirstPersonController fpc = GetComponent<FirstPersonController>();
        Vector3 start = fpc.transform.position;
        float distance = (target - start).magnitude;

        // On arrival, the callback makes the pad's target the new fake position, so a later
        // `returnToFakePosition` lands there rather than at the mode's entry point.
        zoomOnComplete = delegate ()
        {
            fpc.fakePosition = fpc.transform.position;
            fpc.respawnWithWakeupEffect();
        };

        // never fly nowhere: equal positions would divide by zero and never finish
        if (distance < 0.01f)
        {
            // Run at once and cleared, so that `Update` never sees a callback without a flight.
            zoomOnComplete();
            zoomOnComplete = null;
            return;
        }

        zoomStart = start;
        zoomEnd = target;
        // For example, a distance of 155.56 gives a duration of 2 seconds. The guard above keeps
        // the duration above zero.
        zoomDuration = distance / jumpToPropSpeed;
        zoomElapsed = 0f;
        zooming = true;
    }

    private void Update()
    {
        if (!zooming) return;

        zoomElapsed += Time.deltaTime;
        // Clamping holds `t` at 1 on the frame that overshoots, so the body ends exactly on
        // `zoomEnd`.
        float t = Mathf.Clamp01(zoomElapsed / zoomDuration);

        GetComponent<FirstPersonController>().transform.position = Vector3.Lerp(zoomStart, zoomEnd, Sigmoid(t));
        if (t >= 1f)
        {
            zooming = false;
            // The callback is copied and its field cleared before the call, so it runs once even
            // if it starts another flight.
            System.Action callback = zoomOnComplete;
            zoomOnComplete = null;
            callback?.Invoke();
        }
    }

    /// <summary>
    /// A logistic curve with k = 10, centred on 0.5 and rescaled so that 0 maps to exactly 0 and 1
    /// to exactly 1. Raw(0) ≈ 0.0067 and Raw(1) ≈ 0.9933, so Sigmoid(0.5) = 0.5. Motion starts
    /// slowly, is fastest mid-way and slows at the end.
    /// </summary>
    private static float Sigmoid(float t)
    {
        const float k = 10f;
        float Raw(float x) => 1f / (1f + Mathf.Exp(-k * (x - 0.5f)));
        float r0 = Raw(0f);
        return (Raw(t) - r0) / (Raw(1f) - r0);
    }

    /// <summary>
    /// Always returns true, so this mode supplies the tooltips even when nothing is hovered (then
    /// an empty list).
    /// </summary>
    public override bool TryOverrideTooltips(out List<VisualElement> tooltips)
    {
        // only re-build tooltips when hovered thing changes
        if (previousLookingAtPipe != pipeVision.renderPass.lookingAtPipe ||
            previousLookingAtProp != pipeVision.renderPass.lookingAtProp ||
            previousLookingAtConnectionPoint != pipeVision.renderPass.lookingAtConnectionPoint ||
            previousLookingAtPlayerIndex != pipeVision.renderPass.lookingAtPlayerIndex)
        {
            previousLookingAtPipe = pipeVision.renderPass.lookingAtPipe;
            previousLookingAtProp = pipeVision.renderPass.lookingAtProp;
            previousLookingAtPlayerIndex = pipeVision.renderPass.lookingAtPlayerIndex;
            previousLookingAtConnectionPoint = pipeVision.renderPass.lookingAtConnectionPoint;

            currentProvider = ResolveCurrentProvider();
            // When nothing is hovered, the provider is null and an empty list stands in for its
            // tooltips.
            currentTooltips = currentProvider?.createTooltips(pipeVisionTags) ?? new List<VisualElement>();
        }
        // even when nothing changed, the hovered thing is alive (e.g. a charging drone's
        // battery bar) — UpdateTooltips is a lightweight refresh
        currentProvider?.updateTooltips(pipeVisionTags);

        tooltips = currentTooltips;
        return true;
    }

    /// <summary>
    /// The order differs from the click handling: a pipe wins over a prop here, while a prop wins
    /// there.
    /// </summary>
    private TooltipProvider ResolveCurrentProvider()
    {
        if (previousLookingAtPipe.a != null && previousLookingAtPipe.b != null)
            return new PipeTooltipProvider(previousLookingAtPipe);

        if (previousLookingAtProp != null)
            return PropTooltipProvider.create(previousLookingAtProp);

        if (previousLookingAtConnectionPoint != null)
            return new ConnectionPointTooltipProvider(previousLookingAtConnectionPoint);

        if (previousLookingAtPlayerIndex >= 0)
            return new PlayerTooltipProvider(previousLookingAtPlayerIndex);

        return null;
    }

    /* schematic look: switch each surface to its green skin; skins that fail to load are skipped. */
    private static readonly UiSurface[] pipeViewSurfaces = { UiSurface.Hud, UiSurface.EscapeMenu };
    private readonly Dictionary<UiSurface, UiSkin> previousSkins = new Dictionary<UiSurface, UiSkin>();
    private bool skinsSwapped;

    /// <summary>
    /// The guard makes a repeat activation a no-op, so `previousSkins` is not overwritten with the
    /// green skin.
    /// </summary>
    private void SwapToPipeViewSkins()
    {
        if (skinsSwapped) return;
        skinsSwapped = true;
        foreach (UiSurface surface in pipeViewSurfaces)
        {
            // The chosen skin is saved even when the green one fails to load. A null saved value
            // makes `RestoreSkins` reset the surface.
            previousSkins[surface] = UiSkins.Chosen(surface);
            UiSkin pipeSkin = UiSkins.Load(surface, "HornetGreen");
            if (pipeSkin != null) UiSkins.SetSkin(surface, pipeSkin);
        }
    }

    private void RestoreSkins()
    {
        // The guard keeps a destroy after deactivation from restoring a second time.
        if (!skinsSwapped) return;
        skinsSwapped = false;
        foreach (UiSurface surface in pipeViewSurfaces)
        {
            UiSkin previousSkin = previousSkins[surface];
            if (previousSkin != null) UiSkins.SetSkin(surface, previousSkin);
            else UiSkins.ResetSkin(surface);
        }
    }

    void OnDestroy()
    {
        // this mode is the thing mutating the instance skins — if it dies with the
        // restore still pending, put the theme back ourselves
        RestoreSkins();
    }

    public override void DeactivateMode()
    {
        base.DeactivateMode();
        gameHud.ChangePipeViewTeleportPrompt("", true);
        // Abandons any flight, and drops its callback so a pending teleport respawn cannot fire
        // after leaving the mode.
        zooming = false;
        zoomOnComplete = null;
        pipeVision.renderPass.selectedProp = PropHandle.Null;
        pipeVision.renderPass.selectedPipe = ConnectionPair.Null;

        Shader.SetGlobalFloat("_PipeVisionDim", 0f);

        pipeVision.enabled = false;

        RestoreSkins();

        gameHud.SetPipeViewActive(false);

        // Returns the player to the entry position, or to the last teleport target if one
        // finished.
        GetComponent<FirstPersonController>().returnToFakePosition();
        GetComponent<FirstPersonController>().noclip = noclipWasOn;
    }

    // this is used to identify which connection or prop the other has been pointing at so we know when to re-create the tooltips
    // we can't use index because the underlying list changes all the time, and using a list doesnt work because then ref equality fails (when the elements are moved around the underlying list, they remain value-equal but not reference equal)
    private ConnectionPair previousLookingAtPipe;
    private PropHandle previousLookingAtProp;
    private ConnectionPointHandle previousLookingAtConnectionPoint;
    /// <summary>
    /// A value of -1 means no player is hovered, matching the `&gt;= 0` checks used elsewhere.
    /// </summary>
    private int previousLookingAtPlayerIndex = -1;
    
    
    /// <summary>
    /// Shows only the player's name, and only for requests with the Normal tag. Nothing in it
    /// changes while hovered, so there is nothing to refresh.
    /// </summary>
    private class PlayerTooltipProvider : TooltipProvider
    {
        private readonly int playerIndex;

        public PlayerTooltipProvider(int playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
        {
            if ((requestedTags & TooltipRequestTags.Normal) == 0)
            {
                return new List<VisualElement>();
            }

            TooltipElement player = new TooltipElement();
            Label playerLabel = new Label { text = "PLAYER: " + PiperMain.p.game.world.data.players.get(playerIndex).getName() };
            playerLabel.AddToClassList("hudtext-large");
            player.Add(playerLabel);

            return new List<VisualElement> { player };
        }

        public void updateTooltips(TooltipRequestTags requestedTags)
        {
        }
    }
}
