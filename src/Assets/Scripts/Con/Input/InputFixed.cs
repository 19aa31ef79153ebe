/*
 * Buffers Unity's per-frame keyboard, mouse-button and scroll input so it can be read on a
 * separate, coarser tick. accumulateUpdate polls every valid KeyCode each frame, latching presses,
 * recording the held state and summing the scroll delta. update then snapshots the held state,
 * clears the press latches and publishes the summed scroll. The Get methods read only these
 * arrays, not Unity's Input.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class InputFixed {
    static bool[] validKeyCodes;
    /// <summary>
    /// A press seen in any frame stays set until the next update(), so a press between ticks is not
    /// lost.
    /// </summary>
    static bool[] downLatch;
    static bool[] currentHeld;
    /// <summary>
    /// Held state copied at update(); GetKeyUp compares it with the held state from the latest
    /// polled frame.
    /// </summary>
    static bool[] wasHeldAtTickStart;
    static int maxValue;
    static Vector2 _accumulatedScrollDelta;
    static Vector2 _scrollDelta;
    public static Vector2 mouseScrollDelta {
        get {
            return _scrollDelta;
        }
    }

    static InputFixed() {
        HashSet<int> allKeyCodes = (from int keyCode in System.Enum.GetValues(typeof(KeyCode))
                                    select keyCode).ToHashSet();
        maxValue = allKeyCodes.Max();
        // KeyCode values are sparse, so the arrays are sized by the largest value and
        // validKeyCodes marks which indices are real key codes to poll.
        validKeyCodes = new bool[maxValue + 1];
        downLatch = new bool[maxValue + 1];
        currentHeld = new bool[maxValue + 1];
        wasHeldAtTickStart = new bool[maxValue + 1];
        for (int i = 0; i <= maxValue; i++) {
            validKeyCodes[i] = allKeyCodes.Contains(i);
        }
    }
    public static void accumulateUpdate() {
        for (int i = 0; i <= maxValue; i++) {
            if (validKeyCodes[i]) {
                KeyCode keyCode = (KeyCode)i;
                if (Input.GetKeyDown(keyCode)) {
                    downLatch[i] = true;
                }
                currentHeld[i] = Input.GetKey(keyCode);
            }
        }
        _accumulatedScrollDelta += Input.mouseScrollDelta;
    }
    public static void update() {
        for (int i = 0; i <= maxValue; i++) {
            wasHeldAtTickStart[i] = currentHeld[i];
            downLatch[i] = false;
        }
        // Example: scroll of 1 and then 2 over two frames publishes (0,3) here, and the next
        // tick's sum starts again from zero.
        _scrollDelta = _accumulatedScrollDelta;
        _accumulatedScrollDelta = Vector2.zero;
    }

    public static bool GetKeyDown(KeyCode key) {
        return downLatch[(int)key];
    }

    public static bool GetKey(KeyCode key) {
        return currentHeld[(int)key];
    }

    public static bool GetKeyUp(KeyCode key) {
        // True when the key was held at the last update() but not in the latest polled frame.
        return wasHeldAtTickStart[(int)key] && !currentHeld[(int)key];
    }

    public static bool GetMouseButtonDown(int button) {
        SUtil.ReleaseAssert(button <= 6, "");
        // Button n maps to KeyCode.Mouse0 + n, so 1 gives Mouse1, the right button.
        return GetKeyDown((KeyCode)((int)KeyCode.Mouse0 + button));
    }

    public static bool GetMouseButton(int button) {
        SUtil.ReleaseAssert(button <= 6, "");
        return GetKey((KeyCode)((int)KeyCode.Mouse0 + button));
    }

    public static bool GetMouseButtonUp(int button) {
        SUtil.ReleaseAssert(button <= 6, "");
        return GetKeyUp((KeyCode)((int)KeyCode.Mouse0 + button));
    }
}
