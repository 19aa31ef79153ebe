/*
 * Component for the multi-source prop: it binds to SourceMulti, exposes its handle, and holds an
 * editor fluid choice and two upgrade sockets.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;
using Random = UnityEngine.Random;

public class SourceMultiBehaviour : PropBehaviour
{
    public SourceMultiBehaviour() : base(PropPrototypeId.SourceMulti) { }

    /// <summary>
    /// FormerlySerializedAs keeps values that were saved under the old name "fluidType".
    /// </summary>
    [FormerlySerializedAs("fluidType")] public FluidPrototypeId editorOnly_fluidType = FluidPrototypeId.Spark;
    
    public ItemSocket upgrade0;
    public ItemSocket upgrade1;
    
    public PropHandle GetHandle() => propHandle;
}
