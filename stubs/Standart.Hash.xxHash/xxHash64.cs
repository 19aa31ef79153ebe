// Stands in for Standart.Hash.xxHash's xxHash64, handed on to System.IO.Hashing's XxHash64.
using System;
using System.IO.Hashing;

namespace Standart.Hash.xxHash
{
    public static class xxHash64
    {
        public static unsafe ulong ComputeHash(byte* input, int length, ulong seed = 0)
            => XxHash64.HashToUInt64(new ReadOnlySpan<byte>(input, length), unchecked((long)seed));
    }
}
