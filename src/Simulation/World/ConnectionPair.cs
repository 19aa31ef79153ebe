using System;

// One pipe: the two connection points it joins. The constructor puts the upstream end (nearer a producer) in a;
// equality ignores the order, so a pair built from either end finds the same pipe.
public unsafe struct ConnectionPair : IEquatable<ConnectionPair> {
    public ConnectionPointHandle a, b;
    public static readonly ConnectionPair Null = default;

    public ConnectionPair(World world, ConnectionPointHandle x, ConnectionPointHandle y) {
        ConnectionPoint* px = world.tryGet(x);
        ConnectionPoint* py = world.tryGet(y);
        int dx = px != null ? px->distanceFromProducer : -1;
        int dy = py != null ? py->distanceFromProducer : -1;
        bool swap = dx >= 0 && dy >= 0 ? dy < dx : dx < 0 && dy >= 0 || dx < 0 && dy < 0 && y.real.v < x.real.v;
        a = swap ? y : x;
        b = swap ? x : y;
    }

    public bool Equals(ConnectionPair o) => a == o.a && b == o.b || a == o.b && b == o.a;
    public override bool Equals(object o) => o is ConnectionPair p && Equals(p);
    public override int GetHashCode() => a.GetHashCode() ^ b.GetHashCode();
    public static bool operator ==(ConnectionPair x, ConnectionPair y) => x.Equals(y);
    public static bool operator !=(ConnectionPair x, ConnectionPair y) => !x.Equals(y);
}
