using System;

// The raw part of every handle: v is the slot's 1-based index (0 = Null); _playerIndexAndGeneration packs the
// allocating player's index (low 5 bits) and that player's allocation counter (high 27 bits) taken from AllocatorContext.
// A handle is valid while its slot is allocated with the same packed value.
public struct RealHandle : IEquatable<RealHandle> {
    public int v;
    public uint _playerIndexAndGeneration;
    public int playerIndex => playerIndexOf(_playerIndexAndGeneration);
    public uint perPlayerGeneration => generationOf(_playerIndexAndGeneration);

    public static uint pack(int playerIndex, uint generation) => ((uint)playerIndex & 31u) | (generation << 5);
    public static int playerIndexOf(uint packed) => (int)(packed & 31u);
    public static uint generationOf(uint packed) => packed >> 5;

    public bool Equals(RealHandle o) => v == o.v && _playerIndexAndGeneration == o._playerIndexAndGeneration;
    public override bool Equals(object o) => o is RealHandle h && Equals(h);
    public override int GetHashCode() => HashCode.Combine(v, _playerIndexAndGeneration);
    public static bool operator ==(RealHandle a, RealHandle b) => a.Equals(b);
    public static bool operator !=(RealHandle a, RealHandle b) => !a.Equals(b);
}
