// Stand-in for UnityEngine.Graphics (drawing does nothing) and GraphicsBuffer (holds the bytes written).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>
        /// The body is empty, so nothing is drawn, unlike Unity, which queues the mesh to be
        /// rendered in the current frame.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
    }

    public class GraphicsBuffer : IDisposable
    {
        [Flags]
        public enum Target
        {
            Vertex = 1, Index = 2, CopySource = 4, CopyDestination = 8, Structured = 16, Raw = 32,
            Append = 64, Counter = 128, IndirectArguments = 256, Constant = 512
        }

        public struct IndirectDrawIndexedArgs
        {
            public const int size = 20;
            public uint indexCountPerInstance;
            public uint instanceCount;
            public uint startIndex;
            public uint baseVertexIndex;
            public uint startInstance;
        }

        byte[] data;

        public Target target { get; }
        public int count { get; }
        public int stride { get; }

        public GraphicsBuffer(Target target, int count, int stride)
        {
            if (count <= 0) throw new ArgumentException("Attempting to create a zero length graphics buffer", nameof(count));
            if (stride <= 0 || (stride & 3) != 0) throw new ArgumentException("Graphics buffer stride must be a positive multiple of 4", nameof(stride));
            this.target = target;
            this.count = count;
            this.stride = stride;
            data = new byte[count * stride];
        }

        public bool IsValid() => data != null;

        void Write<T>(ReadOnlySpan<T> src, int bufferStartIndex) where T : struct
        {
            if (data == null) throw new ObjectDisposedException(nameof(GraphicsBuffer));
            var bytes = MemoryMarshal.AsBytes(src);
            int offset = bufferStartIndex * Marshal.SizeOf<T>();
            if (offset < 0 || offset + bytes.Length > data.Length)
                throw new ArgumentOutOfRangeException(nameof(bufferStartIndex), "GraphicsBuffer.SetData: the data runs past the end of the buffer.");
            bytes.CopyTo(data.AsSpan(offset));
        }

        public void SetData<T>(T[] src) where T : struct => Write<T>(src, 0);
        public void SetData<T>(List<T> src, int managedBufferStartIndex, int graphicsBufferStartIndex, int count) where T : struct =>
            Write<T>(CollectionsMarshal.AsSpan(src).Slice(managedBufferStartIndex, count), graphicsBufferStartIndex);
        public unsafe void SetData<T>(NativeArray<T> src, int nativeBufferStartIndex, int graphicsBufferStartIndex, int count) where T : unmanaged
        {
            if (nativeBufferStartIndex < 0 || count < 0 || nativeBufferStartIndex + count > src.Length)
                throw new ArgumentOutOfRangeException(nameof(count), "GraphicsBuffer.SetData: the range runs past the end of the NativeArray.");
            Write(new ReadOnlySpan<T>(src.m_Buffer + nativeBufferStartIndex, count), graphicsBufferStartIndex);
        }

        public void GetData<T>(T[] dest) where T : struct
        {
            var bytes = MemoryMarshal.AsBytes(dest.AsSpan());
            data.AsSpan(0, Math.Min(bytes.Length, data.Length)).CopyTo(bytes);
        }

        public void Release() => data = null;
        public void Dispose() => data = null;
    }
}
