/*
 * Overlays every kind's record on the same bytes, so a Prop's extra data takes the room of its
 * largest member, and writing any member overwrites all the others. Props are saved as raw slab
 * bytes, and SlabAllocator.read rejects a save whose sizeof(Prop) differs, so growing the largest
 * member makes load() refuse saves written before the change. A new prop's slot is reset to
 * default, so whichever member is live starts as all zeros.
 */
using System.Runtime.InteropServices;

// A prop's per-prototype data: one member per kind of prop, all in the same bytes (the prototype says which is live).
[StructLayout(LayoutKind.Explicit)]
public struct PropExtraData {
    /// <summary>
    /// Reading a member other than the one the prop's prototype uses reinterprets another kind's
    /// bytes.
    /// </summary>
    [FieldOffset(0)] public AccessServerExtraData accessServer;
    [FieldOffset(0)] public ItemMakerExtraData itemMaker;
    [FieldOffset(0)] public ConnectorRackExtraData connectorRack;
    [FieldOffset(0)] public DataPanelExtraData dataPanel;
    [FieldOffset(0)] public MultiPartExtraData multiPart;
    [FieldOffset(0)] public PassthroughExtraData passthrough;
    [FieldOffset(0)] public FridgeZoneExtraData fridgeZone;
    [FieldOffset(0)] public AreaFluidSourceExtraData areaFluidSource;
    [FieldOffset(0)] public DoorExtraData door;
    [FieldOffset(0)] public FloatingPlatformExtraData floatingPlatform;
    [FieldOffset(0)] public LightBridgeControllerExtraData lightBridgeController;
    [FieldOffset(0)] public WorkshopExtraData workshop;
    [FieldOffset(0)] public StackableExtraData stackable;
    [FieldOffset(0)] public JunkExtraData junk;
    [FieldOffset(0)] public RefreshableExtraData refreshable;
    [FieldOffset(0)] public CollectableExtraData collectable;
    [FieldOffset(0)] public ResearchNodeExtraData researchNode;
    [FieldOffset(0)] public SlotCrafterExtraData slotCrafter;
    [FieldOffset(0)] public UnpackerPlatformExtraData unpackerPlatform;
    [FieldOffset(0)] public UnpackerOutletExtraData unpackerOutlet;
    [FieldOffset(0)] public ImplantReclaimerExtraData implantReclaimer;
    [FieldOffset(0)] public PortableWorkshopExtraData portableWorkshop;
    [FieldOffset(0)] public PlatformExtraData platform;
}
