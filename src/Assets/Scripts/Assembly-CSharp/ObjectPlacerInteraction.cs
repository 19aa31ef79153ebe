/*
 * Placer mode for new props that adds a cold-placement rule from the prototype's placement
 * settings. For the Collector prototype, it draws yellow preview lines from the hologram's link
 * point to every unlinked scrubber in line of sight.
 */
using UnityEngine;

public class ObjectPlacerInteraction : ObjectPlacerBase
{
    private LinkLineSet _previewLines;
    private PropPlacementSettings _settings;

    public override ResearchId requiredResearch => ResearchId.Base;

    public override string GetUIID()
    {
        return "placer-mode";
    }

    public override string GetEnglishName()
    {
        return "Object Placer mode";
    }

    public override void ActivateMode()
    {
        // Settings are read before base activation and stay null when the prototype has no entry,
        // which disables the cold check.
        Constants.propPlacementSettings.TryGetValue(currentlyPlacing, out _settings);
        base.ActivateMode();
    }

    protected override unsafe void OnPlacementUpdate(Utils.PlacementInfo placement)
    {
        // For any other prototype, leftover preview lines are cleared.
        if (currentlyPlacing != PropPrototypeId.Collector)
        {
            _previewLines?.Clear();
            return;
        }
        if (_previewLines == null)
        {
            _previewLines = new LinkLineSet(base.transform, 0.08f, null);
        }
        _previewLines.Begin();
        if (placement.valid)
        {
            Vector3 position = placement.position + placement.normal * 0.01f;
            Quaternion quat = Utils.ComputeHologramRotation(placement.normal, rotationAmount);
            // The link point is the collector offset rotated by the hologram's rotation.
            Vector3 a = position + quat * ReactorLinks.collectorLinkPointOffset;
            World world = PiperMain.p.game.world;
            // Scrubbers whose position is in the linked set are skipped, and a line is drawn only
            // when canSee passes.
            var used = ReactorLinks.linkedScrubberPositions(world);
            foreach (PropHandle item in ReactorLinks.allScrubbers(world))
            {
                Prop* prop = world.get(item);
                if (!used.Contains(prop->position))
                {
                    Vector3 b = ReactorLinks.scrubberTargetPoint(prop);
                    if (ReactorLinks.canSee(a, b))
                    {
                        _previewLines.Line(a, b, Color.yellow, 2f);
                    }
                }
            }
        }
        _previewLines.End();
    }

    protected override void OnDeactivateCleanup()
    {
        _previewLines?.Clear();
    }

    protected override bool IsPlacementAllowed(Utils.PlacementInfo placement, out string reason)
    {
        if (_settings != null && _settings.needsCold)
        {
            // Applies the cold rule with no handle to ignore, passing whether the prop uses cold
            // capacity; the helper supplies the reason.
            return PropLogic.CanPlaceNeedsCold(PiperMain.p.game.world, placement.position, PropHandle.Null, _settings.usesColdCapacity, out reason);
        }
        reason = "";
        return true;
    }
}
