using System.Buffers;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keysmith panel that locks every unlocked floating platform inside its area box.
///
/// Every FloatingPlatform prop whose position lies inside the area box is collected at AfterWorldLoad and held as handles; the collection is rebuilt when a handle no longer resolves. The panel reads each platform's lock flag every frame.
///
/// Interaction goes through the input action manager rather than mutating the world directly.
/// </summary>
public class PlatformGroupActivatorPanel : MonoBehaviour, IInteractable, IGetHighlighted, IAfterWorldLoad
{
    public BoxCollider areaBox;

    //Wall lights: on while at least one platform in the area is still locked.
    public BaseIndicator indicators;

    //Hologram shown while the panel is highlighted.
    public HologramObject highlight;

    /// <summary>
    /// Stored as handles and resolved with tryGet every frame. A failed resolve triggers a rescan.
    /// </summary>
    private readonly List<PropHandle> _platforms = new List<PropHandle>();

    //Set once the area's platforms have been collected.
    private bool _acquired;

    //At least one of the area's platforms is currently unlocked - gates the highlight/interact affordance.
    private bool _anyUnlocked;

    private bool _highlighted;

    /// <summary>
    /// Read fresh on every access, so unlocking the research takes effect without a reload.
    /// </summary>
    private bool researched => PiperMain.p.game.world.data.researchData.getUnlocked(Constants.platformGroupActivatorResearch);

    private void Awake()
    {
        // The hologram starts hidden until HighlightOn.
        if (highlight == null) return;
        highlight.SetState(false);
        highlight.HologramVisibility(false);
    }

    /// <summary>
    /// Scans the prop slab array for FloatingPlatform props whose position lies inside the area box.
    /// </summary>
    unsafe public void AfterWorldLoad(World world)
    {
        _platforms.Clear();
        OrientedBox.FromCollider(areaBox, out Vector3 center, out Vector3 u, out Vector3 v);
        for (int i = 0; i < world.props.slabs.size; ++i)
        {
            Prop* prop = world.props.slabs.get(i);
            // The loop covers every slab index, including free slots, which are skipped here.
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId != PropPrototypeId.FloatingPlatform) continue;
            if (OrientedBox.Contains(prop->position, center, u, v))
                _platforms.Add(prop->getHandleToSelf());
        }
        // An empty area still sets _acquired. _anyUnlocked then stays false, so the panel is never
        // interactable or highlightable.
        if (_platforms.Count == 0)
        {
            Debug.LogWarning($"PlatformGroupActivatorPanel on {name}: no FloatingPlatform props inside areaBox.", this);
        }
        _acquired = true;
    }

    unsafe private void Update()
    {
        // Nothing is evaluated before the first AfterWorldLoad.
        if (!_acquired || PiperMain.p.game == null) return;
        World world = PiperMain.p.game.world;
        bool anyLocked = false;
        bool anyUnlocked = false;
        foreach (PropHandle handle in _platforms)
        {
            Prop* prop = world.tryGet(handle, PropPrototypeId.FloatingPlatform);
            if (prop == null)
            {
                // A single stale handle triggers a full rescan and ends this frame early. The
                // flags keep last frame's values.
                AfterWorldLoad(world);
                return;
            }
            bool locked = prop->data.floatingPlatform.platformLocked;
            if (locked) anyLocked = true;
            else anyUnlocked = true;
            // While highlighted, only unlocked platforms show their target preview.
            if (_highlighted)
                (PiperMain.p.game.syncer.propSyncer.tryGet(handle) as FloatingPlatformBehaviour)?.ShowTargetPreview(!locked);
        }
        // With no platforms, both flags stay false: the indicators turn off and the panel cannot
        // be used.
        _anyUnlocked = anyUnlocked;
        if (indicators != null)
            indicators.SetState(anyLocked);
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Activate";
        actionEnabled = researched;
        errorMessage = actionEnabled ? "" : $"Requires research {Constants.platformGroupActivatorResearch}";
    }

    public void Interact(InteractionMode interactionMode)
    {
        // IsInteractable ignores research, so research is checked here as well.
        if (!researched || !_anyUnlocked) return;
        OrientedBox.FromCollider(areaBox, out Vector3 center, out Vector3 u, out Vector3 v);
        // Only the box is sent. The queued action selects platforms by area itself, not from
        // _platforms.
        PiperMain.p.game.inputActionManager.addLockPlatformsInArea(center, u, v);
        // The action state changed, so the tooltip is marked for rebuild.
        UnityEngine.Object.FindAnyObjectByType<GameHud>().MarkTooltipDirty();
    }

    public bool IsHighlightable(InteractionMode interactionMode)
    {
        // Only finger interaction highlights the panel.
        return interactionMode is FingerInteraction && _anyUnlocked;
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return _anyUnlocked;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public void HighlightOn()
    {
        _highlighted = true;
        // The flag is set before the null check, so previews still show without a hologram.
        if (highlight == null) return;
        highlight.SetState(true);
        highlight.HologramVisibility(true);
        //Refresh happens in Update via the shared _highlighted flag - no per-platform loop here.
    }

    public void HighlightOff()
    {
        _highlighted = false;
        if (highlight != null) highlight.HologramVisibility(false);
        // Update only sets previews while highlighted, so they have to be cleared here.
        foreach (PropHandle handle in _platforms)
            (PiperMain.p.game.syncer.propSyncer.tryGet(handle) as FloatingPlatformBehaviour)?.ShowTargetPreview(false);
    }
}
