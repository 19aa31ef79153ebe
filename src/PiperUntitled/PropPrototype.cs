using System.Collections.Generic;
using UnityEngine;

// What PropPrototypes knows about one kind of prop: its names, costs, upgrade slots, node layout (read from its prefab)
// and the bounds and wireframe used by placement and pipe vision.
public class PropPrototype {
    public PropPrototypeId id;
    public InventoryItemPrototypeId itemId;
    public string name;
    public string description;
    public string descriptiveType = "";
    public bool hideFromProducerList;
    public int tier;
    public int craftCost;
    public InventoryItemPrototypeId craftCostItemId;
    public List<UpgradeSlotPrototype> upgradeSlots = new List<UpgradeSlotPrototype>();
    public List<NodePrototype> nodes = new List<NodePrototype>();
    public PropBehaviour prefab;
    public Mesh wireframeTriangleMesh;
    public ComplexPolygonMesh wireframeComplexMesh;
    public PropBounds bounds;
}
