/// <summary>
/// Settings for placing a prop: anchor and avoid prototypes with distance and detection-range
/// defaults, boolean requirements, a maximum length, a target surface that defaults to buildings,
/// and minimum, maximum and default counts that each start at 1.
/// </summary>
public class PropPlacementSettings
{
    public PropPrototypeId anchorId;
    public PropPrototypeId avoidId;
    public bool needsCold;
    public bool anchorUsesCapacity;
    public bool twoPoint;
    public bool requireCoplanar;
    public bool requireLineOfSight;
    public float maxLength;
    public float anchorMaxDistance = 15f;
    public float avoidMinDistance = 3f;
    public float avoidDetectionRange = 5f;
    public float anchorDetectionRange = 20f;
    public bool usesColdCapacity = true;
    public PlacementTargetProvider.PlacementTypes placementSurface = PlacementTargetProvider.PlacementTypes.Buildings;
    public bool wheelCount = true;
    public int minCount = 1;
    public int maxCount = 1;
    public int defaultCount = 1;
}
