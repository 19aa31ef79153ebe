using System.Runtime.InteropServices;

// What a client sends the server each tick, as raw bytes (1328, PiperMain asserts it): its tick, the last world packet it
// has, its player data and up to MAX_INPUT_ACTIONS new input actions ([i]; a None type ends the list).
[StructLayout(LayoutKind.Sequential, Size = 1328)]
public unsafe struct ClientToServerPacket {
    public const int MAX_INPUT_ACTIONS = 15;

    public ulong clientCurrentTick;
    public uint lastReceivedWorldPacketIndex;
    public PlayerData playerData;
    fixed byte inputActions[MAX_INPUT_ACTIONS * 80]; // InputAction each

    public InputAction this[int i] {
        get {
            SUtil.ReleaseAssert(i >= 0 && i < MAX_INPUT_ACTIONS, "input action index out of range");
            fixed (byte* p = inputActions) return ((InputAction*)p)[i];
        }
        set {
            SUtil.ReleaseAssert(i >= 0 && i < MAX_INPUT_ACTIONS, "input action index out of range");
            fixed (byte* p = inputActions) ((InputAction*)p)[i] = value;
        }
    }
}
