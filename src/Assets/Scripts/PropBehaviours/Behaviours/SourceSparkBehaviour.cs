/*
 * Binds the shared MultiSourceBehaviour logic to the SourceSpark prototype, with no further
 * behaviour.
 */
using UnityEngine;
using UnityEngine.Serialization;

using Random = UnityEngine.Random;

public class SourceSparkBehaviour : MultiSourceBehaviour
{
    public SourceSparkBehaviour() : base(PropPrototypeId.SourceSpark) { }
}
