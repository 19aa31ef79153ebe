using UnityEngine;

/// <summary>
/// A pipe drawn between two positions; hidden until both endpoints are set.
/// </summary>
public class FakePipeBody : PipeBase
{
    [Range(0.25f, 2f)]
    public float pipeScale = 1f;

    public Vector3 fromPos;
    public Vector3 toPos;

    const float MinLength = 0.001f;

    public void Awake()
    {
        // Both endpoints start invalid, so refreshMesh hides the pipe until they are set.
        invalidate();
        refreshMesh();
    }

    public void invalidate()
    {
        fromPos = Utils.INVALID_VECTOR3;
        toPos = Utils.INVALID_VECTOR3;
    }

    /// <summary>
    /// Distance between the two endpoints.
    /// </summary>
    public override float CurrentPipeLength()
    {
        // The result has no meaning while either endpoint is still INVALID_VECTOR3.
        return Vector3.Distance(fromPos, toPos);
    }

    /// <summary>
    /// Shows the pipe mesh between the endpoints, or hides it when either endpoint is unset
    /// or they coincide.
    /// </summary>
    public void refreshMesh()
    {
        if (toPos != Utils.INVALID_VECTOR3 && fromPos != Utils.INVALID_VECTOR3)
        {
            Vector3 pipeVector = toPos - fromPos;
            // Squared comparison: 0.001 m becomes 1e-6. Coincident endpoints give LookAt no
            // direction.
            if (pipeVector.sqrMagnitude > MinLength * MinLength)
            {
                SetPipeMesh(fromPos, toPos);
                Vector3 scale = pipeMesh.localScale;
                // SetPipeMesh sets z to the length; x and y are replaced here by pipeScale.
                pipeMesh.localScale = new Vector3(pipeScale, pipeScale, scale.z);
                pipeMesh.gameObject.SetActive(true);
                return;
            }
        }
        pipeMesh.gameObject.SetActive(false);
    }
}
