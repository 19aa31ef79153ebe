/*
 * Shows on every indicator under indicatorTransform whether the puzzle's first node is satisfied,
 * snapping on reset and animating on later visual updates.
 */
using UnityEngine;


public class PipePuzzleBehaviour : PropBehaviour {


    public Transform indicatorTransform;
    BaseIndicator[] indicators;
    public PipePuzzleBehaviour() : base(PropPrototypeId.PipePuzzle) { }

    public unsafe override void resetVisualisation(bool isNewlyPlacedByPlayer) {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        // Indicators are gathered again on every reset, and updateVisualisation expects this to
        // have run first.
        indicators = indicatorTransform.GetComponentsInChildren<BaseIndicator>();

        foreach(BaseIndicator indicator in indicators) {
            indicator.SetState(myNodeBodies[0].getNode()->satisfied, instant:true);
        }
    }

    public unsafe override void updateVisualisation() {
        base.updateVisualisation();

        foreach(BaseIndicator indicator in indicators) {
            indicator.SetState(myNodeBodies[0].getNode()->satisfied, instant:false);
        }
    }

}
