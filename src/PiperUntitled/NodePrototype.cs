using System.Collections.Generic;

// One node of a prop prototype: its connection points, and whether it works only while node 0's inputs are satisfied.
public class NodePrototype {
    public List<ConnectionPointPrototype> connections = new List<ConnectionPointPrototype>();
    public bool dependsOnNode0;
}
