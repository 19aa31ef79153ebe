// Slab allocator of ConnectionPoint (world.connectionPoints); generations from AllocatorContext.data.nextConnectionPointId.
public unsafe class ConnectionPointAllocator : SlabAllocator<ConnectionPoint> {
    /// <summary>
    /// Passes the context's counter by ref, so allocateReal can advance it on the shared context.
    /// </summary>
    public ConnectionPointHandle allocate(AllocatorContext ctx) => new ConnectionPointHandle { real = allocateReal(ctx, ref ctx.data.nextConnectionPointId) };
    public ConnectionPoint* get(ConnectionPointHandle h) => getReal(h.real);
    /// <summary>
    /// For handles that may be stale or Null; get is for handles known to be live.
    /// </summary>
    public ConnectionPoint* tryGet(ConnectionPointHandle h) => tryGetReal(h.real);
    public void free(ConnectionPointHandle h) => freeReal(h.real);
}
