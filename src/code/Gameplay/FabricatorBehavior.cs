/// <summary>
/// Refundable, movable slot crafter bound to the Fabricator prototype, exposing its handle and game
/// object for moving.
/// </summary>
public class FabricatorBehavior : SlotCrafterBehavior, IAmMovable
{
    public override bool IsRefundable => true;
    public FabricatorBehavior() : base(PropPrototypeId.Fabricator)
    {
        
    }

    public PropHandle GetHandle()
    {
        return propHandle;
    }

    public UnityEngine.GameObject GetGameObject()
    {
        return gameObject;
    }
}
