using UnityEngine;

// A door's control panel (the door places and shows it): its sector-coloured parts, shown or not, take the door's sector material.
public class DoorControlPanel : MonoBehaviour
{
    public void SetSectorMaterial(Material material)
    {
        foreach (DoorSectorMaterialChanger changer in GetComponentsInChildren<DoorSectorMaterialChanger>(true))
        {
            changer.SetMaterial(material);
        }
    }
}
