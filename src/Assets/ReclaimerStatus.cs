/*
 * Runs a reclaimer's status screen as a small state machine that mirrors two slot bits on its
 * prop. The bits are read through SlotBit and changed through SendSlotRequest. BuildViews stacks
 * one view per state, and SetState shows exactly one of them while resetting the countdown and the
 * click verbs. BasicInteraction either steps between the local confirm screens or sends a slot
 * request and waits in Pending. TickSlot then re-reads the bits to leave Pending, time out
 * confirmations and follow external changes. While running, UpdateRunning shows cycle progress and
 * swaps the crew card whenever the cycle number changes.
 */
using UnityEngine;
using UnityEngine.UIElements;

public unsafe class ReclaimerStatus : UpgradeSlotScreen {
    /*
     * Two digital prop slots drive the head:
     *  slot 0  the chamber is loaded
     *  slot 1  a reclamation is running
     */
    private enum State {
        /// <summary>
        /// Idle, ConfirmBegin and Running are derived from the bits in StateFromSlots. ConfirmSure
        /// is entered only locally from ConfirmBegin, and Pending only through Send.
        /// </summary>
        Idle,
        ConfirmBegin,
        ConfirmSure,
        Pending,
        Running
    }
    State reclaimState = State.Idle;
    /// <summary>
    /// Slot of the last request; Pending compares this slot's bit with pendingTarget to see whether
    /// the request took effect.
    /// </summary>
    int pendingSlot;

    const int LoadedSlot = 0;
    const int RunningSlot = 1;

    //Next cycle crew details (shown during confirm sure screen and at start of running reclaim operation)
    CrewBio nextBio;
    /// <summary>
    /// Set on confirming, so the first cycle shown afterwards displays the previewed nextBio
    /// instead of a derived crew; UpdateRunning clears it after one use.
    /// </summary>
    bool carryNextBio;

    /*
     * State is dictated by the slot bits of the prop head.
     * Views stacked on top of each other; only the current state's view is displayed.
     * Once the machine is running, we display the current cycle's crew details
     */
    VisualElement idleView;
    VisualElement confirmBeginView;
    VisualElement confirmSureView;
    VisualElement pendingView;
    VisualElement runningView;

    BioCard confirmCard;
    BioCard runningCard;
    CircularProgressElement ring;

    //The two view instances share one countDown; each shows its own ring.
    CircularProgressElement confirmBeginRing;
    CircularProgressElement confirmSureRing;

    /// <summary>
    /// The buttons are plain labels with no click handlers, because input arrives through
    /// BasicInteraction.
    /// </summary>
    protected override void BuildViews(VisualElement content) {
        content.AddToClassList("reclaimer-content");

        idleView = NewView(content);
        idleView.AddToClassList("reclaimer-centered");
        idleView.Add(NewButton("Load chamber", "reclaimer-btn-load"));

        confirmBeginView = NewView(content);
        confirmBeginView.Add(NewButton("Begin reclamation", "reclaimer-btn-begin"));
        var beginSpace = NewSpacer();
        beginSpace.AddToClassList("reclaimer-timeout-holder");
        confirmBeginRing = new CircularProgressElement();
        confirmBeginRing.AddToClassList("reclaimer-timeout-ring");
        beginSpace.Add(confirmBeginRing);
        confirmBeginView.Add(beginSpace);
        VisualElement beginWarning = new Label() { text = "Processed humans will become unviable" };
        beginWarning.AddToClassList("reclaimer-warning");
        confirmBeginView.Add(beginWarning);

        confirmSureView = NewView(content);
        confirmCard = new BioCard();
        confirmSureView.Add(confirmCard);
        confirmSureView.Add(NewSpacer());
        VisualElement sureHolder = new VisualElement();
        sureHolder.AddToClassList("reclaimer-sure-row");
        confirmSureView.Add(sureHolder);
        VisualElement sure = new Label() { text = "Are you sure?" };
        sure.AddToClassList("reclaimer-sure");
        sureHolder.Add(sure);
        confirmSureRing = new CircularProgressElement();
        confirmSureRing.AddToClassList("reclaimer-timeout-ring");
        sureHolder.Add(confirmSureRing);
        VisualElement choices = new VisualElement();
        choices.AddToClassList("reclaimer-choices");
        choices.Add(NewButton("Begin", "reclaimer-btn-begin"));
        choices.Add(NewButton("Cancel", "reclaimer-btn-cancel"));
        confirmSureView.Add(choices);

        pendingView = NewView(content);
        pendingView.AddToClassList("reclaimer-centered");
        VisualElement pendingInfo = new Label() { text = "Working..." };
        pendingInfo.AddToClassList("reclaimer-sure");
        pendingView.Add(pendingInfo);

        runningView = NewView(content);
        runningCard = new BioCard();
        runningView.Add(runningCard);
        runningView.Add(NewSpacer());
        VisualElement statusBar = new VisualElement();
        statusBar.AddToClassList("reclaimer-status-bar");
        runningView.Add(statusBar);
        statusBar.Add(NewButton("Abort", "reclaimer-btn-abort"));
        ring = new CircularProgressElement();
        ring.AddToClassList("reclaimer-ring");
        statusBar.Add(ring);

        // Must come last, because SetState writes to every view and ring built above.
        SetState(State.Idle);
    }
    static VisualElement NewView(VisualElement content) {
        VisualElement view = new VisualElement();
        view.AddToClassList("reclaimer-view");
        content.Add(view);
        return view;
    }
    static VisualElement NewSpacer() {
        VisualElement spacer = new VisualElement();
        spacer.AddToClassList("reclaimer-grow");
        return spacer;
    }
    static Label NewButton(string text, string styleClass) {
        var button = new Label(text);
        button.AddToClassList("reclaimer-btn");
        button.AddToClassList(styleClass);
        return button;
    }

    /// <summary>
    /// Gives a repeatable crew number from the owner's x and z (y is ignored), each rounded to
    /// hundredths (x = 1.234 gives 123), mixed with the cycle by multiplying and XORing. The same
    /// position and cycle always give the same crew.
    /// </summary>
    ulong CycleCrewNumber(ulong cycle) {
        /*
        * Seed per reclaimer+cycle, so crew for the same reclaimer, cycle number will be the same, based on reclaimer position and cycle number
        * scambled to get a uniform distribution.
        */
        Vector3 worldPos = owner.transform.position;
        ulong posHash = (ulong)Mathf.RoundToInt(worldPos.x * 100f) * 13787848793156543929UL ^
           (ulong)Mathf.RoundToInt(worldPos.z * 100f) * 10723151780598845931UL;
        ulong serial =
          cycle * 11400714819323198485UL ^
          posHash;
        return CrewGenerator.RandomCrewNumber(serial);
    }
    /// <summary>
    /// Every transition restarts timer and refills both rings, so going from ConfirmBegin to
    /// ConfirmSure starts a fresh timeout. Left click is off only in Pending, whose verb falls to
    /// the empty default; right click works only in ConfirmSure.
    /// </summary>
    void SetState(State next) {
        reclaimState = next;
        timer = 0f;
        confirmBeginRing.progress = 1f;
        confirmSureRing.progress = 1f;
        idleView.style.display = next == State.Idle ? DisplayStyle.Flex : DisplayStyle.None;
        confirmBeginView.style.display = next == State.ConfirmBegin ? DisplayStyle.Flex : DisplayStyle.None;
        confirmSureView.style.display = next == State.ConfirmSure ? DisplayStyle.Flex : DisplayStyle.None;
        pendingView.style.display = next == State.Pending ? DisplayStyle.Flex : DisplayStyle.None;
        runningView.style.display = next == State.Running ? DisplayStyle.Flex : DisplayStyle.None;
        leftClickEnabled = next != State.Pending;
        rightClickEnabled = next == State.ConfirmSure;
        rightClickVerb = "Cancel";
        leftClickVerb = next switch {
            State.Idle => "Load chamber",
            State.ConfirmBegin => "Begin reclamation",
            State.ConfirmSure => "Begin",
            State.Running => "Abort",
            _ => ""
        };
    }

    /// <summary>
    /// Right click in ConfirmSure cancels by clearing the loaded bit. ConfirmBegin sends nothing:
    /// it rolls a random crew for preview and moves to ConfirmSure locally. Abort clears the loaded
    /// bit, not the running one.
    /// </summary>
    public override void BasicInteraction(InteractionMode mode, SCInputButton button) {
        if (owner == null || !connected) return;
        if (button == SCInputButton.Right) {
            if (reclaimState == State.ConfirmSure) Send(LoadedSlot, false);
            return;
        }
        if (button != SCInputButton.Left) return;
        switch (reclaimState) {
            case State.Idle:
                Send(LoadedSlot, true);
                break;
            case State.ConfirmBegin:
                nextBio = CrewGenerator.Generate(CrewGenerator.RandomCrewNumber((ulong)Random.Range(int.MinValue, int.MaxValue)));
                confirmCard.Set(nextBio);
                SetState(State.ConfirmSure);
                break;
            case State.ConfirmSure:
                carryNextBio = true;
                Send(RunningSlot, true);
                break;
            case State.Running:
                Send(LoadedSlot, false);
                break;
        }
    }
    void Send(int slot, bool upgraded) {
        SendSlotRequest(slot, upgraded);
        pendingSlot = slot;
        pendingTarget = upgraded;
        SetState(State.Pending);
    }

    /// <summary>
    /// The running bit takes priority, so it yields Running whatever the loaded bit says.
    /// </summary>
    State StateFromSlots() {
        if (SlotBit(RunningSlot)) return State.Running;
        if (SlotBit(LoadedSlot)) return State.ConfirmBegin;
        return State.Idle;
    }
    /// <summary>
    /// Drops the cached cycle and any carried preview, then rebuilds the state from the current
    /// bits.
    /// </summary>
    protected override void ResetSlotState() {
        shownCycle = -1;
        carryNextBio = false;
        SetState(StateFromSlots());
    }
    /// <summary>
    /// Each case re-reads the bits first so that external changes override the local state. In the
    /// confirm states, the running bit wins, then a cleared loaded bit falls back to Idle, and only
    /// then does the countdown advance.
    /// </summary>
    protected override void TickSlot(bool filled) {
        switch (reclaimState) {
            case State.Idle:
                if (StateFromSlots() != State.Idle) SetState(StateFromSlots());
                break;
            case State.ConfirmBegin:
            case State.ConfirmSure:
                if (SlotBit(RunningSlot)) {
                    SetState(State.Running);
                    break;
                }
                if (!SlotBit(LoadedSlot)) {
                    SetState(State.Idle);
                    break;
                }
                timer += Time.deltaTime;
                // A timeout unloads the chamber, the same as Cancel.
                if (timer >= Constants.slotConfirmTimeout) {
                    Send(LoadedSlot, false);
                    break;
                }
                // Fraction of the timeout left: with a 10 s timeout and timer at 2.5 s, the rings
                // show 0.75.
                float timeTillRevert = 1f - timer / Constants.slotConfirmTimeout;
                confirmBeginRing.progress = timeTillRevert;
                confirmSureRing.progress = timeTillRevert;
                break;
            case State.Pending:
                timer += Time.deltaTime;
                // Leaves once the requested bit matches or after 3 seconds. Either way the next
                // state comes from the bits, so a refused request lands where the bits say.
                // Resetting shownCycle makes the card refresh on entering Running.
                if (SlotBit(pendingSlot) == pendingTarget || timer >= 3f) {
                    shownCycle = -1;
                    SetState(StateFromSlots());
                }
                break;
            case State.Running:
                // The running bit was cleared, by abort or externally, so return to whatever the
                // bits now describe.
                if (!SlotBit(RunningSlot)) {
                    shownCycle = -1;
                    SetState(StateFromSlots());
                    break;
                }
                UpdateRunning();
                break;
        }
    }

    /*
    * Nexus tells us how far we are through the current cycle, @cycle is the current cycle number.
    */
    void UpdateRunning() {
        World world = PiperMain.p.game.world;
        ulong cycle;
        // Also outputs the current cycle number. The card is rewritten only when that number
        // differs from shownCycle, that is, on entering Running and at each cycle boundary.
        ring.progress = PropLogic.implantReclaimerCycleProgress(world, owner.propHandle.p, out cycle);
        if (shownCycle == (long)cycle) return;
        shownCycle = (long)cycle;
        if (carryNextBio) {
            carryNextBio = false;
            runningCard.Set(nextBio);
        }
        else runningCard.Set(CrewGenerator.Generate(CycleCrewNumber(cycle)));
    }
    /// <summary>
    /// -1 means no cycle shown yet, which forces the next UpdateRunning to fill the card.
    /// </summary>
    long shownCycle = -1;

    class BioCard : VisualElement {
        /// <summary>
        /// Indexed in the same order as heads below, which Set relies on.
        /// </summary>
        readonly Label[] values = new Label[7];
        public BioCard() {
            AddToClassList("reclaimer-bio");
            string[] heads = { "Crew ID", "Name", "Gender", "Born", "Age", "Siblings", "Job" };
            for (int i = 0; i < heads.Length; ++i) {
                VisualElement row = new VisualElement();
                row.AddToClassList("reclaimer-bio-row");
                Add(row);
                Label head = new Label() { text = heads[i] };
                head.AddToClassList("reclaimer-bio-head");
                row.Add(head);
                values[i] = new Label();
                values[i].AddToClassList("reclaimer-bio-value");
                row.Add(values[i]);
            }
        }
        public void Set(CrewBio bio) {
            // N0 adds group separators and no decimals, e.g. 1234567 becomes 1,234,567 in an
            // English culture.
            values[0].text = bio.crewNumber.ToString("N0");
            values[1].text = bio.name;
            values[2].text = bio.gender;
            values[3].text = bio.birthdate;
            values[4].text = bio.age.ToString();
            values[5].text = bio.siblings.ToString();
            values[6].text = bio.job;
        }
    }
}
