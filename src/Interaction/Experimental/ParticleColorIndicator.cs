/*
 * Sets the start color of the assigned ParticleSystem to onColor when on, and back to the color
 * read at Initialize when off.
 */
using UnityEngine;

public class ParticleColorIndicator : BaseIndicator
{
    public Color onColor = Color.red;
    public ParticleSystem system;
    private Color _offColor;

    protected override void Initialize()
    {
        _offColor = system.main.startColor.color;
    }

    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(skip);
        var main = system.main;
        // startColor is a MinMaxGradient struct copy, so the edited value must be assigned back to
        // the module to take effect.
        var startColor = main.startColor;
        startColor.color = onColor;
        main.startColor = startColor;
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(skip);
        var main = system.main;
        var startColor = main.startColor;
        startColor.color = _offColor;
        main.startColor = startColor;
    }
}
