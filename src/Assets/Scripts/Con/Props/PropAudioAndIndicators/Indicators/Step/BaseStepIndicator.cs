/*
 * Maps the step state onto a list of on/off indicators.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BaseStepIndicator : BaseStep {
    [Serializable]
    public class IntBaseIndicatorPair {
        public int index;
        public BaseIndicator indicator;
    }
    
    public List<IntBaseIndicatorPair> indicators = new();

    protected override void UpdateSetStates() {
        foreach (IntBaseIndicatorPair pair in indicators) {
            // An indicator is on when its index is at most the state: state 2 turns pairs indexed
            // 1 and 2 on and 3 off.
            pair.indicator.SetState(pair.index <= this.state, false);
        }
    }
}
