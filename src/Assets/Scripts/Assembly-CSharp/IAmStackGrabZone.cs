/// <summary>
/// A movable zone on a stack that also exposes the stack's handle and which position was grabbed,
/// defaulting to one.
/// </summary>
public interface IAmStackGrabZone : IAmMovable
{
    PropHandle GetStackHandle();

    int GetGrabIndex()
    {
        return 1;
    }
}
