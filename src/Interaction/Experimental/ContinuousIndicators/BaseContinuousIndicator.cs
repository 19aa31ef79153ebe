/*
 * Base for indicators driven by a float state from 0 to 1 instead of on and off. The first
 * in-range SetState call runs Initialize and then ApplyState. Once that has happened, a later
 * enable runs Reinitialize and ApplyState again, and a disable or destroy runs Deinitialize.
 */
using UnityEngine;

public class BaseContinuousIndicator : MonoBehaviour
{
    public float state;
    private const float MaxState = 1;

    private bool _initialized;

    protected virtual void Initialize()
    {
    }

    protected virtual void Reinitialize()
    {
        Initialize();
    }

    protected virtual void Deinitialize()
    {
    }

    protected virtual void ApplyState()
    {
    }

    private void OnEnable()
    {
        if (_initialized)
        {
            Reinitialize();
            ApplyState();
        }
    }

    private void OnDisable()
    {
        if (_initialized)
        {
            Deinitialize();
        }
    }

    private void OnDestroy()
    {
        if (_initialized)
        {
            Deinitialize();
        }

        _initialized = false;
    }

    public virtual void SetState(float newState)
    {
        // Out-of-range values such as 1.5 or -0.2 are ignored and leave state unchanged.
        if (newState > MaxState || newState < 0) return;

        if (!_initialized)
        {
            Initialize();
            _initialized = true;
            state = newState;
            ApplyState();
        }
        else
        {
            if (newState == state) return;

            state = newState;
            ApplyState();
        }
    }
}
