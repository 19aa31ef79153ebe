using UnityEngine;

// The point where two-point props differ from the rest.
public static class TwoPointProps
{
    // The bottom of the obstruction band, just above the floor.
    private const float ObstructionFloor = 0.02f;

    public static bool isTwoPoint(PropPrototypeId id)
    {
        return ConnectorRacks.isRack(id) || PortableWorkshops.isPortableWorkshop(id);
    }

    public static int effectiveCount(PropPrototypeId id, int requested, float length)
    {
        // For workshops the requested count is ignored; the slot count depends only on length.
        return PortableWorkshops.isPortableWorkshop(id)
            ? PortableWorkshops.slotCount(length)
            : ConnectorRacks.effectiveCount(id, requested, length);
    }

    public static float lineOfSightHeight(PropPrototypeId id)
    {
        // Workshops use a fixed height; racks use their connector height.
        return PortableWorkshops.isPortableWorkshop(id)
            ? 0.5f
            : ConnectorRacks.connectorHeight(id);
    }

    // Across the axis, from the centreline to the radius of whatever runs along it.
    public static float obstructionHalfWidth(PropPrototypeId id)
    {
        return PortableWorkshops.isPortableWorkshop(id)
            ? 0.125f
            : ConnectorRacks.pipeRadius(id);
    }

    // The vertical band checked for obstructions: from just above the floor up to a workshop's fixed height,
    // or to just below twice a connector's height.
    public static void obstructionBand(PropPrototypeId id, out float bottom, out float top)
    {
        bottom = ObstructionFloor;
        if (PortableWorkshops.isPortableWorkshop(id))
        {
            top = 0.5f;
            return;
        }
        // For example, a connector height of 0.3 gives top = 0.6 - 0.02 = 0.58.
        top = 2f * ConnectorRacks.connectorHeight(id) - ObstructionFloor;
    }
}
