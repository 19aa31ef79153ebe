/// <summary>
/// Pairs an integer value with an integer order, both set by the constructor.
/// </summary>
public struct FluidNodeValue
{
    public int value;
    public int order;

    public FluidNodeValue(int value, int order)
    {
        this.value = value;
        this.order = order;
    }
}
