/*
 * Sets this object's Light intensity between offIntensity and onIntensity from the inherited tween
 * progress each frame; with off 0, on 2 and progress 0.25, the intensity is 0.5.
 */
using UnityEngine;

public class LightFadeIndicator : BaseTweenIndicator
{
    public float offIntensity;
    public float onIntensity = 1;

    protected override void Initialize()
    {
        Debug.Assert(GetComponent<Light>() != null,
            "LightFadeIndicator on " + gameObject.name + " needs a Light component", gameObject);
        base.Initialize();
    }

    private void Update()
    {
        if (tween != null) GetComponent<Light>().intensity = (onIntensity - offIntensity) * progress + offIntensity;
    }
}
