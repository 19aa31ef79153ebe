// Portable workshop: its far end and which page of machines it shows.
public struct PortableWorkshopExtraData {
    public Vec3f farPos;
    public int index;
}
