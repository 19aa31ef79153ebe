/*
 * Delays the on state: switching on schedules a moment minInterval to maxInterval seconds ahead,
 * and Update then switches the children on. Switching off cancels any pending schedule and goes
 * through the base at once.
 */
using UnityEngine;

public class RandomPausePassthroughIndicator : BaseIndicator
{
    public float minInterval = 0.5f;
    public float maxInterval = 0.75f;

    /// <summary>
    /// -1 marks that nothing is scheduled.
    /// </summary>
    private float _nextOnEvent = -1;

    protected override void SetStateOn(bool skip = false)
    {
        _nextOnEvent = Time.time + Random.Range(minInterval, maxInterval);
    }

    protected override void SetStateOff(bool skip = false)
    {
        _nextOnEvent = -1;
        base.SetStateOff(false);
    }

    private void Update()
    {
        if (_nextOnEvent > -1 && _nextOnEvent < Time.time)
        {
            _nextOnEvent = -1;
            SetChildrenState(true, false);
        }
    }
}
