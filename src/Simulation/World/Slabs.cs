using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

// Growable store of T in pinned pages: get(i) (0-based slot) gives a pointer that stays valid for the store's life.
// size is the slot count (a whole number of pages).
public unsafe class Slabs<T> where T : unmanaged {
    public const int PAGE_SIZE = 256;
    readonly List<T[]> pages = new List<T[]>();
    public int size => pages.Count * PAGE_SIZE;

    public T* get(int i) => (T*)Unsafe.AsPointer(ref pages[i / PAGE_SIZE][i % PAGE_SIZE]);

    public void grow() => pages.Add(GC.AllocateArray<T>(PAGE_SIZE, pinned: true));

    public void clear() {
        foreach (var page in pages) Array.Clear(page);
    }
}
