// Fridge zone: its box in world space and its extra capacity.
public struct FridgeZoneExtraData {
    public Vec3f worldCenter;
    public Vec3f boxRotation;
    public Vec3f halfExtents;
    public int capacityBonus;
}
