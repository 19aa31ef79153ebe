/*
 * Drives the substrate maker's visuals and its collect interaction from world goal data. Update
 * and resetVisualisation read the available substrates, build progress and effort from PropLogic
 * to set the indicators, the animator's "complete" flag, the workshop model and the upgrade adder.
 * Interact queues a CollectSubstrateData input action and plays a collection effect. Once enough
 * substrates are claimed, the maker switches to shard wording, shard indicators, and a recoloured
 * crystal and lights, applied once per instance.
 */
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class SubstrateMakerBehaviour : PropBehaviour, IInteractable
{
    public SubstrateMakerBehaviour() : base(PropPrototypeId.SubstrateMaker) { }

    public BaseIndicator substrateReadyIndicator;
    [FormerlySerializedAs("substrateReadyIndicator2")] public BaseIndicator normalSubstrateReady;
    public BaseIndicator shardedSubstrateReady;
    public BaseContinuousIndicator substrateProgressIndicator;
    public BaseIndicator particleIndicator;
    public BaseIndicator ringEmitterIndicator;
    public ParticleSystem collectSystem;
    public ParticleSystem shardCollectSystem;
    public GameObject overclockerWorkshop;
    public UpgradeAddPart upgradeAdder;

    /// <summary>
    /// The next collect grants shards once substratesClaimed reaches FINAL_SUBSTRATE, while
    /// HasRevealed needs one more claim. If FINAL_SUBSTRATE were 5, a count of 5 gives a shard
    /// collect with the "Take Tech Substrate" label, and 6 switches to the revealed state.
    /// </summary>
    private static bool WillGrantShards(World world)
    {
        return world.data.goalData.substratesClaimed >= Constants.FINAL_SUBSTRATE;
    }

    // True once this save has already granted shards.
    public static bool HasRevealed(World world)
    {
        return world.data.goalData.substratesClaimed > Constants.FINAL_SUBSTRATE;
    }

    // The late-unlock visuals: the crystal and the accent lights change colour.
    // Applied per-instance (the material/light sit on this prefab instance, so nothing global changes).
    private static readonly Color FinalItemColor = new Color(0.9f, 0.05f, 1.3f);   // crystal _ItemColor
    private static readonly Color FinalEdgeColor = new Color(2.3f, 0.15f, 3f);     // crystal _EdgeColor (glow rim)
    private static readonly Color FinalLightColor = new Color(0.72f, 0.35f, 1f);   // accent lights

    public MeshRenderer crystalMeshRenderer;
    public Light doneLight;
    public Light buildLight;

    /// <summary>
    /// Ensures the colours are set at most once; resetVisualisation clears it before checking
    /// again.
    /// </summary>
    private bool appliedFinalVisuals;

    private void ApplyFinalVisuals()
    {
        if (appliedFinalVisuals) return;
        appliedFinalVisuals = true;
        // A missing renderer or light is skipped, so prefabs without them still take the rest of
        // the recolour.
        if (crystalMeshRenderer != null)
        {
            var material = crystalMeshRenderer.material; // per-instance copy
            material.SetColor("_ItemColor", FinalItemColor);
            material.SetColor("_EdgeColor", FinalEdgeColor);
        }
        if (doneLight != null) doneLight.color = FinalLightColor;
        if (buildLight != null) buildLight.color = FinalLightColor;
    }

    /// <summary>
    /// The action is enabled only while at least one substrate is available; errorMessage is always
    /// empty.
    /// </summary>
    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = HasRevealed(PiperMain.p.game.world) ? "Take Shards" : "Take Tech Substrate";
        actionEnabled = PropLogic.getAvailableSubstrates(PiperMain.p.game.world) > 0;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        // The collect itself goes through the input action queue; this method only picks and plays
        // the local effect.
        PiperMain.p.game.inputActionManager.add(new CollectSubstrateData());
        if (WillGrantShards(PiperMain.p.game.world))
        {
            ApplyFinalVisuals();
            shardCollectSystem.Play();
        }
        else
        {
            collectSystem.Play();
        }
        // Marks the HUD tooltip dirty so the verb and item card refresh; FindAnyObjectByType
        // searches the scene on every call.
        UnityEngine.Object.FindAnyObjectByType<GameHud>().MarkTooltipDirty();
    }

    public bool IsHighlightable(InteractionMode interactionMode)
    {
        var world = PiperMain.p.game.world;
        return PropLogic.getAvailableSubstrates(world) > 0;
    }

    /// <summary>
    /// Always interactable; availability is gated by IsHighlightable and by actionEnabled in
    /// GetPrimaryVerb instead.
    /// </summary>
    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public override unsafe void Update()
    {
        base.Update();
        
        var world = PiperMain.p.game.world;

        // The reveal is checked every frame, so the recolour appears even without Interact on this
        // instance; ApplyFinalVisuals returns early after its first run.
        bool revealed = HasRevealed(world);
        if (revealed)
        {
            ApplyFinalVisuals();
        }

        var available = PropLogic.getAvailableSubstrates(world) > 0;
        // The bar shows full while a substrate is waiting; otherwise it shows the next substrate's
        // completion.
        var substrateCompletion = available ? 1f : PropLogic.GetNextSubstrateCompletion(world);

        substrateReadyIndicator.SetState(available);
        // While a substrate is available, exactly one of the normal and sharded ready indicators
        // is on, chosen by the revealed state.
        normalSubstrateReady.SetState(available && !revealed);
        shardedSubstrateReady.SetState(available && revealed);
        particleIndicator.SetState(!available);
        // The ring emitter is on when the current effort exceeds the current build's minimum
        // effort.
        ringEmitterIndicator.SetState(PropLogic.calculateSubstrateEffort(world) > PropLogic.GetCurrentSubstrateBuildData(world).minEffort);
        substrateProgressIndicator.SetState(available ? 1f : substrateCompletion);

        // The animator treats a halted build the same as a finished one.
        var complete = available || PropLogic.IsSubstrateHalted(world);
        GetComponent<Animator>().SetBool("complete", complete);
        
        // The workshop model shows only when upgrade 0 is installed.
        overclockerWorkshop.SetActive(propHandle.p->getUpgraded(0));
        // The upgrade adder is hidden while a substrate is waiting to be taken.
        upgradeAdder.SetAllowVisibility(!available);
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        
        var world = PiperMain.p.game.world;
        bool revealed = HasRevealed(world);

        // Cleared before the check so a reset reapplies the colours when revealed; when not
        // revealed it stays false, so a later reveal still applies them.
        appliedFinalVisuals = false;
        if (revealed) ApplyFinalVisuals();

        var available = PropLogic.getAvailableSubstrates(world) > 0;
        
        // Reset passes true as the second SetState argument, unlike Update; the progress and
        // particle indicators and the animator are left to the next Update.
        substrateReadyIndicator.SetState(available, true);
        normalSubstrateReady.SetState(available && !revealed, true);
        shardedSubstrateReady.SetState(available && revealed, true);
        ringEmitterIndicator.SetState(PropLogic.calculateSubstrateEffort(world) > PropLogic.GetCurrentSubstrateBuildData(world).minEffort, true);
        overclockerWorkshop.SetActive(propHandle.p->getUpgraded(0));
    }
}
