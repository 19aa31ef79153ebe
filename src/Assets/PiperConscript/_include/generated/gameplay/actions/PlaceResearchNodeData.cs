// Place the one research node of a technology, paying its craft cost.
public struct PlaceResearchNodeData {
    public ResearchId researchId;
    public PropPrototypeId propPrototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;

    public static implicit operator InputAction(PlaceResearchNodeData d) => new InputAction { type = InputActionType.PlaceResearchNode, data = { placeResearchNode = d } };
}
