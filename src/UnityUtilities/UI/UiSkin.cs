using UnityEngine;
using UnityEngine.UIElements;

// A theme for whatever UI surface it names, replaceable at runtime as a whole. Which surface a skin belongs
// to is what registering it declares; nothing on the asset itself enforces the match.
[CreateAssetMenu(menuName = "UI/Skin")]
public class UiSkin : ScriptableObject
{
    public UiSurface surface;
    /// <summary>
    /// Null entries are dropped when a panel applies this skin.
    /// </summary>
    public StyleSheet[] sheets;
}
