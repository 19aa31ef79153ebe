// Slab allocator of Node (world.nodes); generations from AllocatorContext.data.nextNodeId.
public unsafe class NodeAllocator : SlabAllocator<Node> {
    /// <summary>
    /// Same scheme as the connection point allocator, drawing on ctx.data.nextNodeId by ref.
    /// </summary>
    public NodeHandle allocate(AllocatorContext ctx) => new NodeHandle { real = allocateReal(ctx, ref ctx.data.nextNodeId) };
    public Node* get(NodeHandle h) => getReal(h.real);
    /// <summary>
    /// Gives null for a stale or Null handle.
    /// </summary>
    public Node* tryGet(NodeHandle h) => tryGetReal(h.real);
    public void free(NodeHandle h) => freeReal(h.real);
}
