// Research node: the research it unlocks.
public struct ResearchNodeExtraData {
    public ResearchId researchId;
}
