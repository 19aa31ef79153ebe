/*
 * Holds an integer step state capped at maxState and lets subclasses display it through
 * UpdateSetStates.
 */
using System;
using UnityEngine;

public class BaseStep : MonoBehaviour {
    public int state;
	public int maxState = 1;
	public bool startsFull;

	public void Init() {
		if (startsFull) {
			state = maxState;
		}
        UpdateSetStates();
	}

    public virtual void SetState(int newState) {
        if (state != newState) {
            // Example: with maxState 3, SetState(5) stores 3.
            state = Math.Min(newState, maxState);
            UpdateSetStates();
        }
    }
    protected virtual void UpdateSetStates() {
    }
}
