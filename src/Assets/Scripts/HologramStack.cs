using UnityEngine;

public class HologramStack : HologramProp
{
    private GameObject[] _stackVisuals;

    protected override void OnBeforeComponentsDestroyed(GameObject instance)
    {
        // Capture stack slot visuals before StackableCrateBehaviour components are destroyed
        var stack = instance.GetComponentInChildren<StackableCrateBehaviour>(true);
        // These GameObject references stay usable after the crate component itself is destroyed.
        _stackVisuals = stack != null ? stack.stackVisuals : null;
    }

    /// <summary>
    /// Shows only the stack slots from startIndex up to (but not including) startIndex + count.
    /// </summary>
    public void SetVisibleRange(int startIndex, int count)
    {
        if (_stackVisuals == null) return;
        // For example, SetVisibleRange(2, 3) shows slots 2, 3 and 4. This does nothing when the
        // prefab had no stack component.
        for (int i = 0; i < _stackVisuals.Length; i++)
        {
            if (_stackVisuals[i] != null)
                _stackVisuals[i].SetActive(i >= startIndex && i < startIndex + count);
        }
    }
}
