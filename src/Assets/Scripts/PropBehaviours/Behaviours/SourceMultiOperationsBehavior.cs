/*
 * Binds the shared MultiSourceBehaviour logic to the SourceMultiOperations prototype and adds
 * nothing else.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class SourceMultiOperationsBehavior : MultiSourceBehaviour
{
    public SourceMultiOperationsBehavior() : base(PropPrototypeId.SourceMultiOperations) { }
}
