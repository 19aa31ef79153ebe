/*
 * Holds one PanelSettings reference as a public, Inspector-assigned field.
 */
using UnityEngine.UIElements;
using UnityEngine;

public class ScreenUIHolder : MonoBehaviour
{
    public PanelSettings panelSettings;
}
