using UnityEngine;

// One end of a pipe to place: an existing connection point, or a free position where a pipe sphere of pipeType is made.
public unsafe struct PipeTargetNetworkIdentifier {
    public bool isExistingPoint;
    public PipeType pipeType;
    public PipeTargetNetworkIdentifierUnion u;

    public static PipeTargetNetworkIdentifier FromPosition(Vector3 position, PipeType pipeType) =>
        new PipeTargetNetworkIdentifier { pipeType = pipeType, u = new PipeTargetNetworkIdentifierUnion { position = position } };

    public static implicit operator PipeTargetNetworkIdentifier(Vector3 position) => FromPosition(position, PipeType.Normal);
    public static implicit operator PipeTargetNetworkIdentifier(Vec3f position) => FromPosition(position, PipeType.Normal);

    // A point of the game's world.
    public static implicit operator PipeTargetNetworkIdentifier(ConnectionPoint* point) => new PipeTargetNetworkIdentifier {
        isExistingPoint = true,
        pipeType = point->pipeType,
        u = new PipeTargetNetworkIdentifierUnion { connectionPoint = new ConnectionPointNetworkIdentifier(PiperMain.p.game.world, point) },
    };
}
