using System;

// Handle to a Prop in world.props (see RealHandle). .p resolves it in PiperMain.p.game.world (get: a stale handle gives its old slot, Null throws);
// tryGetPointer() gives null when stale or Null. `h == null` is h == Null.
public unsafe struct PropHandle : IEquatable<PropHandle> {
    public RealHandle real;
    public static readonly PropHandle Null = default;

    public Prop* p => PiperMain.p.game.world.get(this);
    public Prop* tryGetPointer() => PiperMain.p.game.world.tryGet(this);

    public bool Equals(PropHandle o) => real.Equals(o.real);
    public override bool Equals(object o) => o is PropHandle h && Equals(h);
    public override int GetHashCode() => real.GetHashCode();
    public static bool operator ==(PropHandle a, PropHandle b) => a.real.Equals(b.real);
    public static bool operator !=(PropHandle a, PropHandle b) => !a.real.Equals(b.real);
    // `handle == null` asks whether it is Null.
    public static bool operator ==(PropHandle a, PropHandle? b) => a.real.Equals(b.GetValueOrDefault().real);
    public static bool operator !=(PropHandle a, PropHandle? b) => !(a == b);
    public override string ToString() => "PropHandle(" + real.v + ", player " + real.playerIndex + ", gen " + real.perPlayerGeneration + ")";
}
