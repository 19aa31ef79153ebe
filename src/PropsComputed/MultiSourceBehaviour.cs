/*
 * Base for props with several sources on their first node. After each update, each connection
 * point body's parent object is shown only while the upgrade with the same index is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiSourceBehaviour : PropBehaviour
{
    public bool editorOnly_firstSourceActive;

    public bool editorOnly_secondSourceActive;

    public MultiSourceBehaviour(PropPrototypeId id)
        : base(id)
    {
    }

    public unsafe override void updateVisualisation()
    {
        base.updateVisualisation();
        List<ConnectionPointBody> pointBodies = this.myNodeBodies[0].myConnectionPointBodies;
        for (int i = 0; i < pointBodies.Count; ++i)
        {
            bool upgraded = this.propHandle.p->getUpgraded(i);
            pointBodies[i].transform.parent.gameObject.SetActive(upgraded);
        }
    }
}
