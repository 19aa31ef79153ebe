using System;
using System.IO;

// Allocates T (whose first field is a SlabHeader) in Slabs<T>: allocate takes the lowest free slot, so the same
// world and the same actions give the same slots on every machine; the handle's generation comes from the caller's
// AllocatorContext counter for that kind. Typed wrappers: PropAllocator, NodeAllocator, ConnectionPointAllocator.
public abstract unsafe class SlabAllocator<T> where T : unmanaged {
    public readonly Slabs<T> slabs = new Slabs<T>();
    int firstMaybeFree;

    protected SlabAllocator() { slabs.grow(); }

    static SlabHeader* header(T* t) => (SlabHeader*)t;

    protected RealHandle allocateReal(AllocatorContext ctx, ref uint nextId) {
        int i = firstMaybeFree;
        while (true) {
            if (i >= slabs.size) slabs.grow();
            if (!header(slabs.get(i))->allocated) break;
            i++;
        }
        firstMaybeFree = i + 1;
        var t = slabs.get(i);
        *t = default;
        var h = header(t);
        h->allocated = true;
        h->index = i + 1;
        h->_playerIndexAndGeneration = RealHandle.pack(ctx.data.playerIndex, nextId++);
        return new RealHandle { v = h->index, _playerIndexAndGeneration = h->_playerIndexAndGeneration };
    }

    protected T* tryGetReal(RealHandle r) {
        if (r.v <= 0 || r.v > slabs.size) return null;
        var t = slabs.get(r.v - 1);
        var h = header(t);
        return h->allocated && h->_playerIndexAndGeneration == r._playerIndexAndGeneration ? t : null;
    }

    // A stale handle still gives its slot (freed: zeroed, or reused), as a plain slab access would; only a handle that
    // points at no slot at all (Null, out of range) throws.
    protected T* getReal(RealHandle r) {
        if (r.v <= 0 || r.v > slabs.size) throw new InvalidOperationException("null or invalid handle " + r.v + " into " + typeof(T).Name + " slabs");
        return slabs.get(r.v - 1);
    }

    protected void freeReal(RealHandle r) {
        var t = tryGetReal(r);
        if (t == null) throw new InvalidOperationException("freeing a stale or null " + typeof(T).Name + " handle");
        *t = default;
        firstMaybeFree = Math.Min(firstMaybeFree, r.v - 1);
    }

    public int countAllocated() {
        int n = 0;
        for (int i = 0; i < slabs.size; i++) if (header(slabs.get(i))->allocated) n++;
        return n;
    }

    public void write(BinaryWriter w) {
        int used = 0;
        for (int i = 0; i < slabs.size; i++) if (header(slabs.get(i))->allocated) used = i + 1;
        w.Write(sizeof(T));
        w.Write(used);
        for (int i = 0; i < used; i++) w.Write(new ReadOnlySpan<byte>(slabs.get(i), sizeof(T)));
    }

    public void read(BinaryReader r) {
        if (r.ReadInt32() != sizeof(T)) throw new InvalidDataException(typeof(T).Name + " layout differs from the save's");
        int used = r.ReadInt32();
        slabs.clear();
        while (slabs.size < used) slabs.grow();
        for (int i = 0; i < used; i++) {
            if (r.Read(new Span<byte>(slabs.get(i), sizeof(T))) != sizeof(T)) throw new EndOfStreamException();
        }
        firstMaybeFree = 0;
    }
}
