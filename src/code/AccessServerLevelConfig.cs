/// <summary>
/// Holds four integers set once by the constructor: a minimum and a cap for effort, and a shortest
/// and a longest time.
/// </summary>
public class AccessServerLevelConfig
{
    public int minEffort;
    public int effortCap;
    public int shortestTime;
    public int longestTime;

    public AccessServerLevelConfig(int minEffort, int effortCap, int shortestTime, int longestTime)
    {
        this.minEffort = minEffort;
        this.effortCap = effortCap;
        this.shortestTime = shortestTime;
        this.longestTime = longestTime;
    }
}
