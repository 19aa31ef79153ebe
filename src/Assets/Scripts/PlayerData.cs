using System;
using System.Text;

// A player's slot in world.data.players: its BasicPlayerData and its name (UTF-8, at most NAME_BYTES). Saved with the world.
public unsafe struct PlayerData {
    public const int NAME_BYTES = 64;

    public BasicPlayerData basicData;
    fixed byte name[NAME_BYTES];

    public NetUid id => basicData.id;
    public Vec3f position => basicData.position;
    public Vec3f rotation => basicData.rotation;
    public bool isCrouching => basicData.isCrouching;
    public bool isGrounded => basicData.isGrounded;

    // The local player as it stands now; a missing controller leaves it at the origin.
    public PlayerData(NetUid id, string name, FirstPersonController controller) {
        basicData = default;
        basicData.id = id;
        if (controller != null) {
            basicData.position = controller.realPosition;
            basicData.rotation = controller.characterCamera.transform.eulerAngles;
            basicData.isCrouching = controller.isCrouching;
            basicData.isGrounded = controller.isGrounded;
        }
        setName(name);
    }

    public string getName() {
        fixed (byte* p = name) {
            int n = 0;
            while (n < NAME_BYTES && p[n] != 0) n++;
            return Encoding.UTF8.GetString(p, n);
        }
    }

    // Cut to whole characters that fit; the rest of the buffer is zeroed.
    public void setName(string value) {
        fixed (byte* p = name) {
            var span = new Span<byte>(p, NAME_BYTES);
            span.Clear();
            if (string.IsNullOrEmpty(value)) return;
            var encoder = Encoding.UTF8.GetEncoder();
            encoder.Convert(value.AsSpan(), span, true, out _, out _, out _);
        }
    }
}
