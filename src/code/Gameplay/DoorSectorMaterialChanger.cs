using UnityEngine;

// A renderer on a door, access server or sector panel that shows its sector's colour: the prop gives it the material.
public class DoorSectorMaterialChanger : MonoBehaviour
{
    public void SetMaterial(Material material)
    {
        GetComponent<Renderer>().sharedMaterial = material;
    }
}
