using UnityEngine;

// One connection point of a node prototype, placed relative to the prop.
public class ConnectionPointPrototype {
    public ConnectionPointType connectionType;
    public FluidPrototypeId staticItemType;
    public PipeType pipeType;
    public Vector3 positionRelativeToProp;
    public Vector3 directionRelativeToProp;
}
