/*
 * Component for the small-source prop: it binds to SourceSmall, exposes its handle, and defaults
 * its editor fluid to FixFoam.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Serialization;

public class SourceSmallBehaviour : PropBehaviour
{
    public SourceSmallBehaviour() : base(PropPrototypeId.SourceSmall) { }

    [FormerlySerializedAs("fluidType")] public FluidPrototypeId editorOnly_fluidType = FluidPrototypeId.FixFoam;
    
    public PropHandle GetHandle() => propHandle;
}
