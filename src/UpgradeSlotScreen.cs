/*
 * Runs a click-driven state machine for one upgrade slot on the owning prop, with one view per
 * state. Left clicks go from Idle through two confirmations to an install request, and a click in
 * Installed requests removal; both requests enter Pending until the slot's upgraded bit matches
 * the request or three seconds pass. The bit is read from the owner's prop through an unsafe
 * pointer and is treated as the truth whenever a state settles. UpdateScreen ties everything to
 * whether the prop's inputs are connected: while they are not, the screen is blacked out and
 * clicks do nothing, and reconnecting resets the state from the slot bit.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

/// Interface for installing or removing an upgrade in a slot, with a two-step confirmation.
public class UpgradeSlotScreen : ScreenController
{
    /// <summary>
    /// Selects which upgraded bit SlotFilled reads and which index the single-argument
    /// SendSlotRequest sends.
    /// </summary>
    public int upgradeIndex = 0;
    private enum State
    {
        Idle,
        ConfirmFirst,
        ConfirmSecond,
        Installed,
        Pending,
    }

    private State state;
    /// <summary>
    /// Seconds Pending waits for the slot bit to change before settling on whatever the bit
    /// currently says.
    /// </summary>
    protected const float PendingTimeout = 3f;
    /// <summary>
    /// Zeroed by every SetState; counts confirmation idle time or Pending time.
    /// </summary>
    protected float timer;
    /// <summary>
    /// The upgraded value most recently requested; Pending ends early once the slot bit equals it.
    /// </summary>
    protected bool pendingTarget;
    protected bool connected;
    /// <summary>
    /// False forces the first UpdateScreen after a build to apply the connection state even if it
    /// equals connected's current value.
    /// </summary>
    private bool connectionApplied;
    private VisualElement idleView;
    private VisualElement confirmFirstView;
    private VisualElement confirmSecondView;
    private VisualElement installedView;
    private VisualElement pendingView;

    /// <summary>
    /// Used in the default screen name and in every view's text.
    /// </summary>
    public string slotName = "implant";

    protected bool SlotFilled => SlotBit(upgradeIndex);

    /// <summary>
    /// Returns false without an owner; otherwise reads the upgraded flag at index from the prop the
    /// handle points to.
    /// </summary>
    unsafe protected bool SlotBit(int index) => owner != null && owner.propHandle.p->getUpgraded(index);

    protected override void BuildScreen(string screenName = "")
    {
        // An empty name becomes slotName + ".status", for example "implant.status".
        screenName = (screenName == "") ? slotName + ".status" : screenName;
        base.BuildScreen(screenName);
        var content = doc.rootVisualElement.Q<VisualElement>("content");
        BuildViews(content);
        connectionApplied = false;
    }

    protected virtual void BuildViews(VisualElement content)
    {
        content.AddToClassList("slot-content");
        idleView = BuildView(
            content,
            $"No {slotName} installed",
            $"Install {slotName}",
            "slot-btn-install"
        );
        confirmFirstView = BuildView(
            content,
            $"Install {slotName}?",
            "Confirm",
            "slot-btn-install"
        );
        confirmSecondView = BuildView(
            content,
            "Are you sure?",
            "Install",
            "slot-btn-danger"
        );
        installedView = BuildView(
            content,
            $"{Capitalise(slotName)} installed",
            "Abort",
            "slot-btn-danger"
        );
        // The empty button text means BuildView adds no button here, which matches clicks being
        // disabled in Pending.
        pendingView = BuildView(
            content,
            "Working...",
            "",
            ""
        );
        // This must come after all five views exist, because SetState sets the display of each
        // one.
        SetState(State.Idle);
    }
    
    /// <summary>
    /// Uppercases only the first character, so "implant" becomes "Implant"; an empty string is
    /// returned unchanged.
    /// </summary>
    protected static string Capitalise(string s) { return s.Length == 0 ? s : char.ToUpper(s[0]) + s.Substring(1); }

    private VisualElement BuildView(
        VisualElement content,
        string message,
        string buttonText,
        string buttonClass)
    {
        var view = new VisualElement();
        view.AddToClassList("slot-view");
        content.Add(view);

        var label = new Label { text = message };
        label.AddToClassList("slot-message");
        view.Add(label);

        // The button is a styled Label, added only when there is text for it.
        if (buttonText != "") {
            var button = new Label { text = buttonText };
            button.AddToClassList("slot-btn");
            button.AddToClassList(buttonClass);
            view.Add(button);
        }

        return view;
    }

    private void SetState(State next)
    {
        state = next;
        timer = 0f;

        idleView.style.display =
            next == State.Idle ? DisplayStyle.Flex : DisplayStyle.None;
        confirmFirstView.style.display =
            next == State.ConfirmFirst ? DisplayStyle.Flex : DisplayStyle.None;
        confirmSecondView.style.display =
            next == State.ConfirmSecond ? DisplayStyle.Flex : DisplayStyle.None;
        installedView.style.display =
            next == State.Installed ? DisplayStyle.Flex : DisplayStyle.None;
        pendingView.style.display =
            next == State.Pending ? DisplayStyle.Flex : DisplayStyle.None;

        // Clicks are disabled only in Pending, and the verb names what the next click will do.
        leftClickEnabled = next != State.Pending;
        leftClickVerb = next switch {
            State.Idle => "Begin",
            State.ConfirmFirst => "Confirm",
            State.ConfirmSecond => "Install",
            State.Installed => "Abort",
            _ => "",
        };
    }

    public override void BasicInteraction(
        InteractionMode mode,
        SCInputButton button)
    {
        // Only left clicks are acted on, and only when there is an owner and the inputs are
        // connected.
        if (button != SCInputButton.LeftClick || owner == null || !connected)
        {
            return;
        }

        // Pending has no case, so clicks there are ignored.
        switch (state) {
        case State.Idle:
            SetState(State.ConfirmFirst);
            return;
        case State.ConfirmFirst:
            SetState(State.ConfirmSecond);
            return;
        case State.ConfirmSecond:
            SendRequest(true);
            return;
        case State.Installed:
            SendRequest(false);
            return;
        }
    }

    protected void SendSlotRequest(bool upgraded) { SendSlotRequest(upgradeIndex, upgraded); }

    protected void SendSlotRequest(int index, bool upgraded)
    {
        PiperMain.p.game.inputActionManager.add(new SetPropUpgradeSlotData {
            prop = new PropNetworkIdentifier(owner),
            index = index,
            upgraded = upgraded,
        });
    }

    /// <summary>
    /// The request is queued as an input action; the screen stays in Pending until TickSlot sees
    /// the bit change or the timeout passes.
    /// </summary>
    private void SendRequest(bool upgraded)
    {
        SendSlotRequest(upgraded);
        pendingTarget = upgraded;
        SetState(State.Pending);
    }

    unsafe protected bool NodesConnected()
    {
        if (owner == null)
            return false;
        var handle = owner.propHandle.p;
        // A null prop pointer counts as not connected before PropLogic is called.
        return (nint)handle != 0 &&
            PropLogic.inputsConnected(PiperMain.p.game.world, handle);
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        ResetSlotState();
    }

    protected virtual void ResetSlotState()
    {
        // The state is taken from the slot bit alone, so any confirmation in progress is dropped.
        SetState(SlotFilled ? State.Installed : State.Idle);
    }

    /// <summary>
    /// In Idle or either confirmation state, a filled slot jumps straight to Installed. The
    /// confirmation states fall back to Idle after Constants.slotConfirmTimeout, while Idle never
    /// times out. Installed returns to Idle if the bit clears. Pending settles on the actual bit,
    /// so an install request with the bit still false after 3 s ends in Idle.
    /// </summary>
    protected virtual void TickSlot(bool filled)
    {
        switch (state) {
        case State.Idle:
        case State.ConfirmFirst:
        case State.ConfirmSecond:
            if (filled) SetState(State.Installed);
            else if (state != State.Idle) {
                timer += Time.deltaTime;
                if (timer >= Constants.slotConfirmTimeout) SetState(State.Idle);
            }

            break;
        case State.Installed:
            if (!filled) SetState(State.Idle);
            break;
        case State.Pending:
            timer += Time.deltaTime;
            if (filled == pendingTarget || timer >= PendingTimeout)
                SetState(filled ? State.Installed : State.Idle);
            break;
        }
    }

    protected override void UpdateScreen()
    {
        base.UpdateScreen();
        if (owner == null) return;

        var nowConnected = NodesConnected();
        // Runs on the first update after a build and again on each change in connection.
        if (!connectionApplied || nowConnected != connected)
        {
            connectionApplied = true;
            connected = nowConnected;
            doc.rootVisualElement.EnableInClassList(
                "slot-blackout",
                !connected
            );
            if (connected) {
                ResetSlotState();
            } else {
                // Reconnecting goes through ResetSlotState, whose SetState turns left clicks back
                // on unless the state is Pending.
                leftClickEnabled = false;
                rightClickEnabled = false;
            }
        }
        // Slot ticking, including confirmation and Pending timers, pauses while the inputs are
        // disconnected.
        if (!connected) return;
        TickSlot(SlotFilled);
    }
}
