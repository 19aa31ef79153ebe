/*
 * Shows the step state by switching on only the indicator group at indicatorStack[state].
 */
using System;
using UnityEngine;

public class StackingIndicator : BaseStep {
    [Serializable]
    public class IndicatorCollection {
        public BaseIndicator[] indicators;
    }   
    
    public IndicatorCollection[] indicatorStack;

    protected override void UpdateSetStates() {
        // Everything is switched off first, so an indicator listed in both an earlier group and
        // the current group ends up on.
        foreach (var collection in indicatorStack) {
            foreach (var indicator in collection.indicators) {
                indicator.SetState(false, false);
            }
        }

        foreach (var indicator in indicatorStack[this.state].indicators) {
            indicator.SetState(true, false);
        }
    }
}
