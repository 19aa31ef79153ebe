// Stand-in for Unity.Collections.NativeArray<T>: a fixed-length array in unmanaged memory.
using System;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp = 2,
        Persistent = 4
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory = 0,
        ClearMemory = 1
    }

    public unsafe struct NativeArray<T> : IDisposable where T : unmanaged
    {
        internal T* m_Buffer;
        int m_Length;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            if (allocator != Allocator.Temp && allocator != Allocator.Persistent) throw new ArgumentException("Allocator must be Temp or Persistent", nameof(allocator));
            nuint bytes = (nuint)length * (nuint)sizeof(T);
            m_Buffer = (T*)(options == NativeArrayOptions.ClearMemory ? NativeMemory.AllocZeroed(bytes) : NativeMemory.Alloc(bytes));
            m_Length = length;
        }

        public int Length => m_Length;

        public T this[int index]
        {
            get => m_Buffer[CheckIndex(index)];
            set => m_Buffer[CheckIndex(index)] = value;
        }

        int CheckIndex(int index)
        {
            if (m_Buffer == null) throw new ObjectDisposedException("The NativeArray has been deallocated.");
            if ((uint)index >= (uint)m_Length)
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
            return index;
        }

        public void Dispose()
        {
            if (m_Buffer == null) throw new ObjectDisposedException("The NativeArray is already disposed.");
            NativeMemory.Free(m_Buffer);
            // Only this struct copy is marked disposed, so other copies keep the freed pointer and
            // pass CheckIndex, whereas Unity, with collection checks on, throws on such use.
            m_Buffer = null;
            m_Length = 0;
        }
    }
}
