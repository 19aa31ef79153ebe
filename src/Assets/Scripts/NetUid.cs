using System;

// A player's lasting identity (Settings.playerId), kept as raw bytes in PlayerData; Empty marks a free player slot.
public struct NetUid : IEquatable<NetUid> {
    public Guid guid;

    public static readonly NetUid Empty = default;

    public NetUid(Guid guid) { this.guid = guid; }
    public NetUid(string text) { guid = Guid.Parse(text); }

    public bool Equals(NetUid o) => guid == o.guid;
    public override bool Equals(object o) => o is NetUid u && Equals(u);
    public override int GetHashCode() => guid.GetHashCode();
    public static bool operator ==(NetUid a, NetUid b) => a.guid == b.guid;
    public static bool operator !=(NetUid a, NetUid b) => a.guid != b.guid;
    public override string ToString() => guid.ToString();
}
