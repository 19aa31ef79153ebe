using UnityEngine;

// A socket on a prop for the item that one of its upgrade slots takes: shows `item` once that slot is filled.
public class ItemSocket : MachinePart
{
    public int upgradeIndex;
    public GameObject item;

    public override void resetVisualization()
    {
        base.resetVisualization();
        updateVisualization();
    }

    public override unsafe void updateVisualization()
    {
        base.updateVisualization();
        item.SetActive(owner.GetComponent<PropBehaviour>().propHandle.p->getUpgraded(upgradeIndex));
    }
}
