/*
 * Lets a child object of a stackable crate stand in for the crate in IAmMovable, forwarding the
 * handle and game object to the parent StackableCrateBehaviour it finds in Awake.
 */
using UnityEngine;

public class StackableCratePassthrough : MonoBehaviour, IAmMovable
{
    private StackableCrateBehaviour _parent;
    private void Awake()
    {
        _parent = GetComponentInParent<StackableCrateBehaviour>();
    }
    PropHandle IAmMovable.GetHandle()
    {
        return _parent.propHandle;
    }

    GameObject IAmMovable.GetGameObject()
    {
        return _parent.gameObject;
    }

    bool IAmMovable.isStackable => true;
}
