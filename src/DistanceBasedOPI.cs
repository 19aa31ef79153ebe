/// <summary>
/// Places the current prop while PropPlacementDistanceVisuals shows distance feedback at the cursor
/// and decides whether a spot is allowed, using the settings looked up for currentlyPlacing on
/// activation.
/// </summary>
public class DistanceBasedOPI : ObjectPlacerBase
{
    public PropPlacementDistanceVisuals distanceVisuals;
    PropPlacementSettings _settings;

    public override ResearchId requiredResearch => ResearchId.Base;
    public override string GetUIID() => "distance-placer-mode";
    public override string GetEnglishName() => "Distance-Based Placer mode";

    void Awake()
    {
        distanceVisuals.Initialize(transform);
    }

    public override void ActivateMode()
    {
        // Looked up before base.ActivateMode runs; with no entry for currentlyPlacing, _settings
        // is left at its default value.
        Constants.propPlacementSettings.TryGetValue(currentlyPlacing, out _settings);
        base.ActivateMode();
    }

    protected override void OnPlacementUpdate(Utils.PlacementInfo placement)
    {
        // An invalid surface clears the visuals instead of leaving them at the last valid spot.
        if (!placement.valid)
        {
            distanceVisuals.Cleanup();
            return;
        }

        distanceVisuals.Update(placement.position, placement.normal, _settings, null);
    }

    protected override bool IsPlacementAllowed(Utils.PlacementInfo placement, out string reason)
    {
        return distanceVisuals.IsPlacementAllowed(placement.position, _settings, out reason, default(PropHandle));
    }

    protected override void OnDeactivateCleanup()
    {
        distanceVisuals.Cleanup();
    }
}
