/*
 * Exposes the root of the first GameHud found, looking it up on every access.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class PlayerHudController : MonoBehaviour
{
    public VisualElement rootVisualElement => UnityEngine.Object.FindFirstObjectByType<GameHud>().Root;
}
