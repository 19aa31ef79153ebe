/*
 * Base for each prop's scene object. It holds the handle to the simulation prop and lazily
 * collects the node bodies, machine parts and screens below it. It relays reset, per-physics-step
 * update and pooling calls to those children. Tooltips are built by a fresh provider on each
 * create call and refreshed through that same provider.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

[SelectionBase]
public abstract class PropBehaviour : MonoBehaviour, TooltipProvider {

    // behaviours access data from their underlying prop, so by encapsulating it, they can look at it easier
    [System.NonSerialized] public PropHandle propHandle;
    [System.NonSerialized] public readonly PropPrototypeId PropPrototypeId;

    /// <summary>
    /// Returns 0 when the handle no longer resolves to a prop.
    /// </summary>
    public unsafe byte UpgradeFlags {
        get {
            Prop* this_prop = PiperMain.p.game.world.tryGet(propHandle);
            if(this_prop != null) {
                return this_prop->upgradeFlags;
            }
            return 0;
        }
    }

    /// <summary>
    /// A flag rather than a null check marks each lookup as done, so each list is gathered once per
    /// instance, disabled children included.
    /// </summary>
    bool _myNodeBodiesInitialized;
    List<NodeBody> _myNodeBodies;
    public List<NodeBody> myNodeBodies {
        get {
            if(!_myNodeBodiesInitialized) {
                _myNodeBodiesInitialized = true;
                // Because the list is cached, the index each body receives in setup stays the same
                // on every reset.
                _myNodeBodies = Utils.getComponentsInChildrenFixedOrderIncludingDisabled<NodeBody>(gameObject);
            }
            return _myNodeBodies;
        }
    }

    bool _myMachinePartsInitialized;
    List<MachinePart> _myMachineParts;
    public List<MachinePart> parts {
        get {
            if(!_myMachinePartsInitialized) {
                _myMachinePartsInitialized = true;
                _myMachineParts = Utils.getComponentsInChildrenFixedOrderIncludingDisabled<MachinePart>(gameObject);
                foreach(MachinePart machinePart in _myMachineParts) {
                    // Parts get this GameObject as owner, while screens below get this behaviour
                    // itself.
                    machinePart.owner = gameObject;
                }
            }
            return _myMachineParts;
        }
    }
    bool _myScreenControllersInitialized;
    List<ScreenController> _myScreenControllers;
    public List<ScreenController> screens {
        get {
            if(!_myScreenControllersInitialized) {
                _myScreenControllersInitialized = true;
                _myScreenControllers = Utils.getComponentsInChildrenFixedOrderIncludingDisabled<ScreenController>(gameObject);
                foreach(ScreenController screenController in _myScreenControllers) {
                    screenController.owner = this;
                }
            }
            return _myScreenControllers;
        }
    }
    public string debugText;

    protected PropBehaviour(PropPrototypeId propPrototypeId) {
        this.PropPrototypeId = propPrototypeId;
    }

    public virtual void resetVisualisation(bool isNewlyPlacedByPlayer) {
        debugText = string.Format("PropHandle\n  index={0}\n  playerIndex={1}\n  uid={2}",
            this.propHandle.real.v, this.propHandle.real.playerIndex, this.propHandle.real.perPlayerGeneration);

        // Node bodies are set up before parts and screens are reset.
        for(int i = 0; i < myNodeBodies.Count; i++) {
            myNodeBodies[i].setup(this, i);
        }
        foreach(MachinePart machinePart in parts) {
            machinePart.resetVisualization();
        }
        foreach(var screen in screens) {
            screen.resetVisualisation(isNewlyPlacedByPlayer);
        }
    }

    /// <summary>
    /// Visuals refresh on Unity's fixed step rather than once per rendered frame.
    /// </summary>
    public void FixedUpdate() {
        updateVisualisation();
    }

    public virtual void updateVisualisation() {
        foreach(MachinePart machinePart in parts) {
            machinePart.updateVisualization();
        }
    }

    public virtual void PrepareForPool() {
        foreach(MachinePart machinePart in parts) {
            machinePart.PrepareForPool();
        }
        foreach(ScreenController screen in screens) {
            screen.PrepareForPool();
        }
    }
    public virtual void Update() { }

    public virtual bool IsRefundable => false;

    #nullable enable

     PropTooltipProvider? _tooltipProvider;
     public List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
        // Each create call builds a new provider, which replaces the stored one.
        _tooltipProvider = PropTooltipProvider.create(propHandle);  
        return _tooltipProvider.createTooltips(requestedTags);
    }
    public void updateTooltips(TooltipRequestTags requestedTags) {
        // Does nothing until createTooltips has stored a provider.
        _tooltipProvider?.updateTooltips(requestedTags);
    }
}
