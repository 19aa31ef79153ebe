using System;

// Handle to a Node in world.nodes (see RealHandle). .p resolves it in PiperMain.p.game.world (get: a stale handle gives its old slot, Null throws);
// tryGetPointer() gives null when stale or Null. `h == null` is h == Null.
public unsafe struct NodeHandle : IEquatable<NodeHandle> {
    public RealHandle real;
    public static readonly NodeHandle Null = default;

    public Node* p => PiperMain.p.game.world.get(this);
    public Node* tryGetPointer() => PiperMain.p.game.world.tryGet(this);

    public bool Equals(NodeHandle o) => real.Equals(o.real);
    public override bool Equals(object o) => o is NodeHandle h && Equals(h);
    public override int GetHashCode() => real.GetHashCode();
    public static bool operator ==(NodeHandle a, NodeHandle b) => a.real.Equals(b.real);
    public static bool operator !=(NodeHandle a, NodeHandle b) => !a.real.Equals(b.real);
    // `handle == null` asks whether it is Null.
    public static bool operator ==(NodeHandle a, NodeHandle? b) => a.real.Equals(b.GetValueOrDefault().real);
    public static bool operator !=(NodeHandle a, NodeHandle? b) => !(a == b);
    public override string ToString() => "NodeHandle(" + real.v + ", player " + real.playerIndex + ", gen " + real.perPlayerGeneration + ")";
}
