/*
 * Writes a shader float on this object's MeshRenderer each frame, interpolated from minValue to
 * maxValue by the inherited tween progress.
 */
using UnityEngine;

public class MaterialPropertyTweenIndicator : BaseTweenIndicator
{
    public string materialPropertyName;
    public float minValue;
    public float maxValue = 1;

    private MaterialPropertyBlock _block;

    protected override void Initialize()
    {
        Debug.Assert(GetComponent<MeshRenderer>() != null,
            "MaterialPropertyTweenIndicator on " + gameObject.name + " needs a MeshRenderer component", gameObject);
        _block = new MaterialPropertyBlock();
        base.Initialize();
    }

    private void Update()
    {
        if (tween == null) return;
        var meshRenderer = GetComponent<MeshRenderer>();
        // Reading the renderer's current block first keeps other properties already set on it, and
        // the cached block is reused each frame.
        meshRenderer.GetPropertyBlock(_block);
        _block.SetFloat(materialPropertyName, Mathf.Lerp(minValue, maxValue, progress));
        meshRenderer.SetPropertyBlock(_block);
    }
}
