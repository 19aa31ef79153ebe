/*
 * Component for the single-source prop: it binds to SourceSingle, exposes its handle, and keeps an
 * editor-set fluid type that defaults to Spark.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Quaternion = UnityEngine.Quaternion;

using Random = UnityEngine.Random;
using UnityEngine.Serialization;

public class SourceSingleBehaviour : PropBehaviour
{
    public SourceSingleBehaviour() : base(PropPrototypeId.SourceSingle) { }

    public FluidPrototypeId editorOnly_fluidType = FluidPrototypeId.Spark;
    
    public PropHandle GetHandle() => propHandle;
}
