/*
 * Holds one action payload at a time by laying every XData struct over the same bytes from offset
 * 0. The struct is therefore as large as its largest member, and writing one member overwrites the
 * rest. InputAction.type says which member to read. The types that carry no data
 * (CollectSubstrate, RequestFish, StartEndSequence) leave it all zero.
 */
using System.Runtime.InteropServices;

// InputAction's payload: one member per action type, all in the same bytes (the type says which is live).
[StructLayout(LayoutKind.Explicit)]
public struct InputActionData {
    [FieldOffset(0)] public PlacePropData placeProp;
    /// <summary>
    /// PlacePropUsingItemData also fills this member, under the PlacePropUsingItem type, so only
    /// the type tells the two apart.
    /// </summary>
    [FieldOffset(0)] public PlacePropWithCostData placePropWithCost;
    [FieldOffset(0)] public PlacePropCopyData placePropCopy;
    [FieldOffset(0)] public PlaceTwoPointPropData placeTwoPointProp;
    [FieldOffset(0)] public PlaceResearchNodeData placeResearchNode;
    [FieldOffset(0)] public RemovePropWithCraftCostRefundData removePropWithCraftCostRefund;
    [FieldOffset(0)] public DeletePropData deleteProp;
    [FieldOffset(0)] public MovePropData moveProp;
    [FieldOffset(0)] public SlotCrafterChangeRecipeData slotCrafterChangeRecipe;
    /// <summary>
    /// SlotCrafterSuperSlotInteractionData also writes here with only prop set, so slotIndex is 0
    /// there and the type tells the two apart.
    /// </summary>
    [FieldOffset(0)] public SlotCrafterSlotInteractionData slotCrafterSlotInteraction;
    [FieldOffset(0)] public PlacePipeData placePipe;
    [FieldOffset(0)] public DisconnectPipeData disconnectPipe;
    [FieldOffset(0)] public SlicePipeData slicePipe;
    [FieldOffset(0)] public DeletePipeRunData deletePipeRun;
    [FieldOffset(0)] public PlacePlatformData placePlatform;
    [FieldOffset(0)] public DeletePlatformData deletePlatform;
    [FieldOffset(0)] public SetPropUpgradeSlotData setPropUpgradeSlot;
    /// <summary>
    /// InsertMakerInputData also lands here, under the CollectMakerOutput type, so once converted
    /// it cannot be told apart from a collect.
    /// </summary>
    [FieldOffset(0)] public CollectMakerOutputData collectMakerOutput;
    [FieldOffset(0)] public BuyItemData buyItem;
    [FieldOffset(0)] public CollectCollectableData collectCollectable;
    [FieldOffset(0)] public CollectPartData collectPart;
    [FieldOffset(0)] public DisintegrateData disintegrate;
    [FieldOffset(0)] public CycleGoalSinkInputData cycleGoalSinkInput;
    [FieldOffset(0)] public OpenDoorData openDoor;
    [FieldOffset(0)] public LockFloatingPlatformData lockFloatingPlatform;
    [FieldOffset(0)] public ActivateLightBridgeData activateLightBridge;
    [FieldOffset(0)] public AdjustPortableWorkshopIndexData adjustPortableWorkshopIndex;
    [FieldOffset(0)] public LockPlatformsInAreaData lockPlatformsInArea;
    [FieldOffset(0)] public LinkCollectorData linkCollector;
    [FieldOffset(0)] public PropToStackData propToStack;
    [FieldOffset(0)] public PropFromStackData propFromStack;
    [FieldOffset(0)] public StackToStackData stackToStack;
    [FieldOffset(0)] public CollectUnpackerOutletData collectUnpackerOutlet;
    [FieldOffset(0)] public RespawnData respawn;
}
