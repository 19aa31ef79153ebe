using System;

// Handle to a ConnectionPoint in world.connectionPoints (see RealHandle). .p resolves it in PiperMain.p.game.world (get: a stale handle gives its old slot, Null throws);
// tryGetPointer() gives null when stale or Null. `h == null` is h == Null.
public unsafe struct ConnectionPointHandle : IEquatable<ConnectionPointHandle> {
    public RealHandle real;
    public static readonly ConnectionPointHandle Null = default;

    public ConnectionPoint* p => PiperMain.p.game.world.get(this);
    public ConnectionPoint* tryGetPointer() => PiperMain.p.game.world.tryGet(this);

    public bool Equals(ConnectionPointHandle o) => real.Equals(o.real);
    public override bool Equals(object o) => o is ConnectionPointHandle h && Equals(h);
    public override int GetHashCode() => real.GetHashCode();
    public static bool operator ==(ConnectionPointHandle a, ConnectionPointHandle b) => a.real.Equals(b.real);
    public static bool operator !=(ConnectionPointHandle a, ConnectionPointHandle b) => !a.real.Equals(b.real);
    // `handle == null` asks whether it is Null.
    public static bool operator ==(ConnectionPointHandle a, ConnectionPointHandle? b) => a.real.Equals(b.GetValueOrDefault().real);
    public static bool operator !=(ConnectionPointHandle a, ConnectionPointHandle? b) => !(a == b);
    public override string ToString() => "ConnectionPointHandle(" + real.v + ", player " + real.playerIndex + ", gen " + real.perPlayerGeneration + ")";
}
