/*
 * Base for pipes drawn as a mesh stretched from one point to another, aimed along its forward axis
 * with z scale equal to the distance.
 */
using UnityEngine;

public abstract class PipeBase : MonoBehaviour
{
    // Current length of the pipe
    public abstract float CurrentPipeLength();

    [Header("Pipe Mesh")]
    public Transform pipeMesh;

	protected void SetPipeMesh(Vector3 from, Vector3 to)
	{
        pipeMesh.gameObject.SetActive(true);

		pipeMesh.position = from;
		pipeMesh.LookAt(to);
		float dist = Vector3.Distance(from, to);
		Vector3 localScale = pipeMesh.localScale;
		pipeMesh.localScale = new Vector3(localScale.x, localScale.y, dist);
	}
}
