// Stand-in for Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility.
namespace Unity.Collections.LowLevel.Unsafe
{
    public static class NativeArrayUnsafeUtility
    {
        /// <summary>
        /// Unlike Unity, no write-access safety check is made.
        /// </summary>
        public static unsafe void* GetUnsafePtr<T>(this NativeArray<T> nativeArray) where T : unmanaged => nativeArray.m_Buffer;
    }
}
