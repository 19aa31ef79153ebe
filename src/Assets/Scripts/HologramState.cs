// What a build hologram shows: the prop can be placed, the player lacks the items, or its research isn't done
public enum HologramState
{
    Available,
    CantAfford,
    Locked,
}
