// Pseudo-random numbers that depend only on a position (and a seed), so every machine and every load picks the same.
public static class StableRandom {
    static ulong hash(Vec3f position, ulong seed) {
        ulong h = seed * 0x9E3779B97F4A7C15ul;
        h = mix(h ^ (uint)System.BitConverter.SingleToInt32Bits(position.x));
        h = mix(h ^ (uint)System.BitConverter.SingleToInt32Bits(position.y));
        return mix(h ^ (uint)System.BitConverter.SingleToInt32Bits(position.z));
    }

    static ulong mix(ulong z) {
        z += 0x9E3779B97F4A7C15ul;
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9ul;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EBul;
        return z ^ (z >> 31);
    }

    // count values in 0..99.
    public static int[] GetStableRandom(Vec3f position, int count, int seed = 0) {
        var result = new int[count];
        ulong h = hash(position, (ulong)(uint)seed);
        for (int i = 0; i < count; i++) {
            h = mix(h);
            result[i] = (int)(h % 100);
        }
        return result;
    }

    // A value from min to max (max excluded when not inclusive); min when the range is empty.
    public static int GetStableRange(Vec3f position, int min, int max, bool inclusive = true, uint seed = 0) {
        long span = (long)max - min + (inclusive ? 1 : 0);
        if (span <= 0) return min;
        return min + (int)(mix(hash(position, seed)) % (ulong)span);
    }
}
