/*
 * Ties a scene object to one Node of its owner prop: setup records the owner and index, then
 * numbers each child ConnectionPointBody. getNode reads the node through the owner's prop handle,
 * so it and Update need setup first; Update mirrors the node's satisfied flag onto activeIndicator
 * when one is assigned.
 */
using System.Collections.Generic;
using UnityEngine;

public class NodeBody : MonoBehaviour
{
	PropBehaviour owner;
    int indexInOwner;

    public BaseIndicator activeIndicator;

    public bool editorOnly_dependsOnNode0;

    bool _connectionsInitialized;
    List<ConnectionPointBody> _myConnectionPointBodies;
    public List<ConnectionPointBody> myConnectionPointBodies
    {
        get
        {
            if (!_connectionsInitialized)
            {
                _connectionsInitialized = true;
                // Collected once on first access, disabled children included, so the indices
                // handed out in setup stay stable.
                _myConnectionPointBodies = Utils.getComponentsInChildrenFixedOrderIncludingDisabled<ConnectionPointBody>(gameObject);
            }
            return _myConnectionPointBodies;
        }
    }

    public virtual void Awake() { }

    public unsafe Node* getNode()
    {
        return (*owner.propHandle.p).getNode(indexInOwner).p;
    }

    public void setup(PropBehaviour owner, int indexInOwner)
    {
        this.owner = owner;
        this.indexInOwner = indexInOwner;
        for (int i = 0; i < myConnectionPointBodies.Count; ++i)
        {
            myConnectionPointBodies[i].setup(this, i);
        }
    }

    public virtual unsafe void Update()
    {
        if (activeIndicator == null) return;
        activeIndicator.SetState(getNode()->satisfied, false);
    }
}
