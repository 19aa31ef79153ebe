// Single salvage item: what it gives, how many, the research it needs and (for panels) its sector.
public struct CollectableExtraData {
    public InventoryItemPrototypeId givenItem;
    public ResearchId requiredId;
    public SectorId sector;
    public int amount;
}
