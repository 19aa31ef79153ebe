/// <summary>
/// A named part: the item and amount it gives, the item it needs, and a research requirement that
/// defaults to Base.
/// </summary>
public class CollectablePartData
{
    public string name;
    public InventoryItemPrototypeId obtainedItem;
    public int obtainedAmount;
    public InventoryItemPrototypeId neededItem;
    public ResearchId requiredResearchId = ResearchId.Base;
}
