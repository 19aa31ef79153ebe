// Slab allocator of Prop (world.props); generations from AllocatorContext.data.nextPropId.
public unsafe class PropAllocator : SlabAllocator<Prop> {
    /// <summary>
    /// The handle's generation is nextPropId's current value, which allocateReal then increments.
    /// </summary>
    public PropHandle allocate(AllocatorContext ctx) => new PropHandle { real = allocateReal(ctx, ref ctx.data.nextPropId) };
    public Prop* get(PropHandle h) => getReal(h.real);
    public Prop* tryGet(PropHandle h) => tryGetReal(h.real);
    /// <summary>
    /// Throws on a stale or Null handle, unlike get.
    /// </summary>
    public void free(PropHandle h) => freeReal(h.real);
}
