// Single-bit get/set on int and byte masks (upgrade flags, collected parts, slot states).
public static class Bit {
    public static bool get(int mask, int bit) => ((mask >> bit) & 1) != 0;
    public static bool get(byte mask, int bit) => ((mask >> bit) & 1) != 0;
    public static void set(ref int mask, int bit, bool value) {
        if (value) mask |= 1 << bit; else mask &= ~(1 << bit);
    }
    public static void set(ref byte mask, int bit, bool value) {
        if (value) mask = (byte)(mask | (1 << bit)); else mask = (byte)(mask & ~(1 << bit));
    }
}
