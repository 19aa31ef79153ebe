// An upgrade a prop can take: the item (and how many) it costs, the research it needs, and its group (slots built
// together by one upgrade() call share a group).
public class UpgradeSlotPrototype {
    public string upgradeName;
    public string desc;
    public InventoryItemPrototypeId itemType;
    public int itemQuantity;
    public ResearchId researchId;
    public int group;
}
