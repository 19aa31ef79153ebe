using UnityEngine;

// How a fluid looks: its name, its colour in pipes (emissive), in pipe vision and on the HUD, and the pipe shader's inputs.
public class FluidPrototype {
    public FluidPrototypeId id;
    public string englishName;
    public Vector3 color;
    public Vector3 pipeViewColor;
    public Color hudColor;
    public Texture2D fluidTexture;
    public float glassWidth = 0.05f;
    public float emissionMod = 1f;
}
