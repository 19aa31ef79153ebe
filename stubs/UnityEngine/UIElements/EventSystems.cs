// Stands in for the UnityEngine.EventSystems namespace, which the game only imports.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The class body is empty here, unlike Unity's EventSystem, which runs the input modules.
    /// </summary>
    public class EventSystem : MonoBehaviour { }
}
