// Data panel: the research its three node triggers place.
public struct DataPanelExtraData {
    public ResearchId researchId1;
    public ResearchId researchId2;
    public ResearchId researchId3;
}
