/*
 * Feeds a prop's state into its Animator. On reset it sets "constructed" to true, and on each
 * update it sets "connected" and "satisfied" from IsConnected and IsSatisfied. Those two default
 * to true, and subclasses override them. A prop without an Animator skips all of these calls.
 */
using UnityEngine;

public class AnimatedMachineBehaviour : PropBehaviour
{
    public AnimatedMachineBehaviour(PropPrototypeId id) : base(id) { }

    public override void updateVisualisation()
    {
        base.updateVisualisation();

        if (GetComponent<Animator>() != null)
        {
            GetComponent<Animator>().SetBool("connected", IsConnected());
            GetComponent<Animator>().SetBool("satisfied", IsSatisfied());
        }
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        if (GetComponent<Animator>() != null)
        {
            GetComponent<Animator>().SetBool("constructed", true); // Always shown as constructed.
        }
    }


    protected virtual bool IsConnected()
    {
        return true;
    }

    protected virtual bool IsSatisfied()
    {
        return true;
    }
}
