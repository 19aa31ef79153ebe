/// <summary>
/// Hook for MonoBehaviours to run after a world loads: RunAll finds all loaded scripts, inactive
/// ones included, and calls each implementer.
/// </summary>
public interface IAfterWorldLoad
{
    void AfterWorldLoad(World world);

    public static void RunAll(World world)
    {
        var scripts = UnityEngine.Object.FindObjectsByType<UnityEngine.MonoBehaviour>(UnityEngine.FindObjectsInactive.Include, UnityEngine.FindObjectsSortMode.None);
        foreach (var script in scripts)
            if (script is IAfterWorldLoad loadAware)
                loadAware.AfterWorldLoad(world);
    }
}
