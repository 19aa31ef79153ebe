using UnityEngine;

public class BaseIndicator : MonoBehaviour
{
    //useful for instantiating the correct states
    private bool _state = false;
    private bool _initialized = false;
    public BaseIndicator[] childIndicators;
    public bool latching;
    public bool inverted;

    protected virtual void Initialize()
    {

    }

    // Called every time the indicator transitions from inactive to active in the hierarchy.
    // Subclasses whose tween state lives on the GameObject (e.g. RectTransform position from DOMove)
    // should snap back to their authored initial pose here, otherwise a tween left paused at
    // its mid-animation state will render that state on re-activation.
    protected virtual void Reinitialize()
    {
        Initialize();
    }

    // Called when the indicator transitions from active to inactive (e.g. its parent panel was hidden).
    // Subclasses holding long-lived resources (DOTween sequences, etc.) should release them here
    // so the next activation gets a clean slate.
    protected virtual void Deinitialize()
    {

    }

    void OnEnable()
    {
        // Before the first SetState nothing has been initialized, so activation does nothing until
        // then.
        if (_initialized)
        {
            Reinitialize();
            // Re-applies the current state with skip so a re-activated indicator shows its state
            // without animating towards it.
            OnStateChanged(skip: true);
        }
    }

    void OnDisable()
    {
        if (_initialized)
            Deinitialize();
    }

    void OnDestroy()
    {
        if (_initialized)
            Deinitialize();
        _initialized = false;
    }

    public void SetState(bool inState, bool instant = false)
    {
        if (!_initialized)
        {
            // The first call only initializes and snaps to inState without animation. The latching
            // and equality checks do not apply to it.
            Initialize();
            _initialized = true;
            _state = inState;
            OnStateChanged(skip: true);
            return;
        }

        // Once on, a latching indicator ignores every off request, so it stays on until destroyed.
        if (!inState && latching) return;
        // Repeated requests for the current state are no-ops and do not restart animations.
        if (inState == _state) return;
        _state = inState;
        OnStateChanged(instant);
    }

    void OnStateChanged(bool skip = false)
    {
        if (_state)
        {
          // inverted only swaps which visual is shown. _state still records the requested value.
          if (inverted) SetStateOff(skip);
          else SetStateOn(skip);
        }
        else
        {
          if (inverted) SetStateOn(skip);
          else SetStateOff(skip);
        }
    }

    protected virtual void SetStateOn(bool skip = false) 
    {
        SetChildrenState(true, skip);
    }
    protected virtual void SetStateOff(bool skip = false)
    {
        SetChildrenState(false, skip);
    }

    //recursively set all the children
    protected virtual void SetChildrenState(bool state, bool skip = false)
    {
        // Children receive the shown state after inversion, and each applies its own latching and
        // inverted flags. The parent's skip becomes the child's instant.
        foreach (BaseIndicator childIndicator in childIndicators)
            childIndicator.SetState(state, skip);
    }
}
