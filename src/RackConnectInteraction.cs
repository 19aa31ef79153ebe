/*
 * Connects a source rack, set in sourceRack before the mode runs, to another rack of the same type
 * that the player aims at. Each frame, the mode returns to mode 0 if the source is gone or the
 * player presses RMB. Otherwise it builds or reuses a RackBridge plan between the two racks' free
 * connectors, previews it, and checks the plan's error, the number of clear pipes and the
 * Obtainium cost. A left click on a placeable plan dispatches it and also returns to mode 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class RackConnectInteraction : InteractionMode
{
    [NonSerialized]
    public PropHandle sourceRack;

    public GameObject pipeHologramPrefab;
    public float maxPipeLength = 20f;
    public Material goodPlacement;
    public Material badPlacement;

    /// <summary>
    /// Created in SetupMode, so it exists only after the mode has been set up.
    /// </summary>
    public RackBridge.Preview preview { get; private set; }

    // the plan is rebuilt only when the target changes or after a number of frames, not every frame
    private RackBridge.Plan _plan;
    private PropHandle _planTarget = PropHandle.Null;
    /// <summary>
    /// Counts frames since the plan was last built for the same target.
    /// </summary>
    private int _planAge;
    private const int PlanRefreshFrames = 30;

    public override ResearchId requiredResearch => ResearchId.Base;

    public override string GetUIID()
    {
        return "rack-connect-mode";
    }

    public override string GetEnglishName()
    {
        return "Connect Racks";
    }

    public override void SetupMode(VisualElement root)
    {
        base.SetupMode(root);
        SUtil.DebugAssert(pipeHologramPrefab != null, "");
        preview = new RackBridge.Preview(pipeHologramPrefab, goodPlacement, badPlacement, Constants.connectorRackMaxConnectors);
    }

    public override void DeactivateMode()
    {
        preview?.hide(0);
        sourceRack = PropHandle.Null;
        // Clearing the plan and its target forces a fresh build the next time the mode is used.
        _planTarget = PropHandle.Null;
        _plan = null;
        base.DeactivateMode();
    }

    public override bool TryOverrideTooltips(out List<VisualElement> tooltips)
    {
        // Overrides with an empty list, so this mode shows no tooltips.
        tooltips = new List<VisualElement>();
        return true;
    }

    public override unsafe bool ModeUpdate()
    {
        base.ModeUpdate();
        gameHud.ChangeLeftClickPrompt("");
        gameHud.ChangeRightClickPrompt("Cancel");

        World world = PiperMain.p.game.world;
        Prop* source = world.tryGet(sourceRack);
        if (source == null || InputFixed.GetMouseButtonDown(1))
        {
            UnityEngine.Object.FindObjectOfType<InteractionModeSelector>().SkipToMode(0);
            return false;
        }

        Prop* target = FindHoveredRack(world, source);
        if (target == null)
        {
            preview.hide();
            // Forgetting the target makes the next aimed rack trigger a rebuild.
            _planTarget = PropHandle.Null;
            gameHud.ChangeLeftClickPrompt("Connect", false, "Aim at another rack");
            return false;
        }

        // racks of different types use different pipe sizes, so such a pair is never eligible
        if (target->prototypeId != source->prototypeId)
        {
            preview.hide();
            _planTarget = PropHandle.Null;
            gameHud.ChangeLeftClickPrompt("Connect", false, "Racks use different pipe sizes");
            return false;
        }

        PropHandle targetHandle = target->getHandleToSelf();
        // Thanks to short-circuiting, the age only advances while the same target is kept. After a
        // build at age 0, frames 1 to 30 reuse the plan and the 31st rebuilds it.
        if (_plan == null || !_planTarget.Equals(targetHandle) || ++_planAge > PlanRefreshFrames)
        {
            // The plan uses the free connectors of both racks, the source prototype's pipe type
            // and the configured maximum pipe length.
            _plan = RackBridge.build(world, RackBridge.freeConnectors(world, source), RackBridge.freeConnectors(world, target), ConnectorRacks.pipeType(source->prototypeId), maxPipeLength);
            _planTarget = targetHandle;
            _planAge = 0;
        }

        preview.show(_plan, ConnectorRacks.pipeRadius(source->prototypeId));

        int cost = _plan.cost();
        int obtainium = world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);
        string error = _plan.error;
        // Errors are checked in order of precedence: the plan's own error, then no clear pipes,
        // then cost.
        if (error == "" && _plan.clearCount == 0) error = "Every pipe is blocked";
        // For example, a cost of 12 with 5 Obtainium reports "Need 7 more Obtainium".
        if (error == "" && cost > obtainium) error = $"Need {cost - obtainium} more Obtainium";

        bool placeable = error == "";
        gameHud.ChangeLeftClickPrompt(
            $"Connect {_plan.clearCount} of {_plan.pairs.Count} pipes ({cost} Obtainium)",
            placeable,
            error);
        gameHud.SetCrosshairStyle(placeable ? CrosshairStyle.PropInteractionBlue : CrosshairStyle.PropInteractionRed);

        if (placeable && InputFixed.GetMouseButtonDown(0))
        {
            RackBridge.dispatch(world, _plan);
            UnityEngine.Object.FindObjectOfType<InteractionModeSelector>().SkipToMode(0);
            return true;
        }

        return false;
    }

    // uses the player's nearest raycast hit within interaction distance
    private unsafe Prop* FindHoveredRack(World world, Prop* source)
    {
        FirstPersonController playerObject = PiperMain.p.game.playerObject;
        if (playerObject.raycastHitsCount == 0) return null;
        RaycastHit hit = playerObject.raycastHits[0];
        // Uses the interactDistance of the base class.
        if (hit.distance > interactDistance) return null;

        PropBehaviour behaviour = Utils.getPropBehaviour(hit.transform);
        // Only connector rack behaviours count. Any other prop yields null.
        if (behaviour is not ConnectorRackBehaviour) return null;

        Prop* prop = world.tryGet(behaviour.propHandle);
        // Aiming at the source rack itself gives no target.
        if (prop == null || prop == source) return null;
        return prop;
    }
}
