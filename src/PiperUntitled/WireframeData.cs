using UnityEngine;

// On a prop prefab: the meshes that pipe vision draws the prop's wireframe from (a triangle mesh and the .obj text of
// its polygon outline).
public class WireframeData : MonoBehaviour {
    public Mesh triangleMesh;
    public TextAsset complexMesh;
}
