// Stand-in for Unity.Mathematics.Random: the game only names the type (an unused alias).
namespace Unity.Mathematics
{
    /// <summary>
    /// Empty in this stub, while Unity.Mathematics.Random holds a seed state and has Next methods.
    /// </summary>
    public struct Random
    {
    }
}
