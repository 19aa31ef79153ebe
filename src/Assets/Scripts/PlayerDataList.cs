// The world's player slots (Constants.MAX_PLAYER_COUNT); a slot whose id is NetUid.Empty is free.
public unsafe struct PlayerDataList {
    public const int COUNT = Constants.MAX_PLAYER_COUNT;

    fixed byte slots[COUNT * 108]; // a PlayerData (108 bytes, PiperMain asserts it) each

    public PlayerData get(int i) {
        SUtil.ReleaseAssert(i >= 0 && i < COUNT, "player index out of range");
        // The cast reads the bytes in place as PlayerData, which holds only while PlayerData stays
        // 108 bytes.
        fixed (byte* p = slots) return ((PlayerData*)p)[i];
    }

    public void set(int i, PlayerData playerData) {
        SUtil.ReleaseAssert(i >= 0 && i < COUNT, "player index out of range");
        fixed (byte* p = slots) ((PlayerData*)p)[i] = playerData;
    }

    // The slot holding this player, or -1.
    public int indexOf(NetUid id) {
        for (int i = 0; i < COUNT; i++) {
            // Free slots have id NetUid.Empty, so indexOf(NetUid.Empty) gives the first free slot,
            // or -1 when all are taken.
            if (get(i).id == id) return i;
        }
        return -1;
    }
}
