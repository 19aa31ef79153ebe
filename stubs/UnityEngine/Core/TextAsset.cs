// Stands in for UnityEngine.TextAsset: a text resource. Resources.Load gives a blank one named after its path.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text = "";
    }
}
