/*
 * Gives managed versions of a process exit, a raw block copy and a byte comparison.
 */
using System;

// The few C runtime / Win32 calls the game makes, done with .NET.
public static unsafe class NativeFuncs {
    /// <summary>
    /// -1 is the Win32 pseudo-handle for the current process; TerminateProcess ignores the handle
    /// it is given and exits this process after flushing the console streams.
    /// </summary>
    public static IntPtr GetCurrentProcess() => new IntPtr(-1);

    public static bool TerminateProcess(IntPtr process, uint exitCode) {
        Console.Out.Flush();
        Console.Error.Flush();
        Environment.Exit((int)exitCode);
        return true;
    }

    public static void memcpy(IntPtr dst, IntPtr src, long count) {
        Buffer.MemoryCopy((void*)src, (void*)dst, count, count);
    }

    public static int memcmp(IntPtr a, IntPtr b, UIntPtr count) {
        // The count is cast to int. The sign of the result follows the first differing byte, as
        // with memcmp.
        int n = (int)(ulong)count;
        return new ReadOnlySpan<byte>((void*)a, n).SequenceCompareTo(new ReadOnlySpan<byte>((void*)b, n));
    }
}
