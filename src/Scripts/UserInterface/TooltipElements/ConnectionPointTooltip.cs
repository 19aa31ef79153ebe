/*
 * Builds a tooltip for one connection point on a prop. It holds a heading with the fluid and
 * direction, a subtitle naming the owning prop, an optional note for omni inputs, and a status
 * row. Create reads the point through raw pointers into world data, fills the fixed text once
 * through Configure, and then sets the live status through UpdateState. Later refreshes go through
 * Update. CreatePreview builds the same layout from plain values and a fixed status, without
 * reading game state.
 */
using UnityEngine.UIElements;

public class ConnectionPointTooltip : TooltipElement
{
    private readonly Label _nameLabel;
    private readonly Label _dirLabel;
    private readonly Label _subtitleLabel;
    private readonly ConnectionPointStatusElement _statusElement;

    /// <summary>
    /// These flags are fixed at creation. They choose which extra fluid checks UpdateState applies
    /// to omni inputs.
    /// </summary>
    private bool _isOmni;
    private bool _isOverclocker;
    private bool _isDecrypter;

    public ConnectionPointTooltip()
    {
        var headingRow = new VisualElement();
        headingRow.AddToClassList("tooltip-heading-row");

        var nameRow = new VisualElement();
        nameRow.AddToClassList("tooltip-heading-name-row");
        headingRow.Add(nameRow);

        _nameLabel = new Label { name = "heading" };
        _nameLabel.AddToClassList("hudtext-large");
        nameRow.Add(_nameLabel);

        _dirLabel = new Label { name = "heading-suffix" };
        _dirLabel.AddToClassList("hudtext-large");
        nameRow.Add(_dirLabel);

        _subtitleLabel = new Label();
        _subtitleLabel.AddToClassList("tooltip-subtitle");
        headingRow.Add(_subtitleLabel);

        Add(headingRow);

        _statusElement = new ConnectionPointStatusElement();
        _statusElement.AddToClassList("tooltip-cp-status");
        Add(_statusElement);
    }

    public static ConnectionPointTooltip Create(ConnectionPointHandle handle, bool isOmni = false, bool isOverclocker = false, bool isDecrypter = false)
    {
        // The object initializer sets the flags after the constructor runs and before Configure
        // and UpdateState read them.
        var tooltip = new ConnectionPointTooltip { _isOmni = isOmni, _isOverclocker = isOverclocker, _isDecrypter = isDecrypter };
        unsafe
        {
            var cp = handle.p;
            // Two pointer hops lead from the point to its owner, and from that owner to the prop
            // whose prototype name fills the subtitle.
            var prop = cp->owner.p->owner.p;
            tooltip.Configure(cp->staticItemType, cp->connectionType, PropPrototypes.instance[prop->prototypeId].name, isOmni);
        }
        tooltip.UpdateState(handle);
        return tooltip;
    }

    /// <summary>Preview tooltip showing placeholder state (no game state).</summary>
    public static ConnectionPointTooltip CreatePreview(FluidPrototypeId fluid, ConnectionPointType type, string propName, bool isOmni, string status, bool correct)
    {
        var tooltip = new ConnectionPointTooltip { _isOmni = isOmni };
        tooltip.Configure(fluid, type, propName, isOmni);
        tooltip._statusElement.msg = status;
        tooltip._statusElement.SetCorrectness(correct);
        return tooltip;
    }

    private void Configure(FluidPrototypeId fluid, ConnectionPointType type, string propName, bool isOmni)
    {
        string typeString = type.ToString();

        // Hidden intermediate points get a generic heading. Omni comes next. Every other point
        // gets a fluid-styled name followed by the enum name of its type, for example " Output".
        if (type == ConnectionPointType.HiddenIntermediateOuter)
        {
            _nameLabel.text = "Connection Point";
            _dirLabel.text = "";
        }
        else if (isOmni)
        {
            _nameLabel.text = "Omni";
            _dirLabel.text = " Input";
            _statusElement.fluid = "Omni";
        }
        else
        {
            FluidNameStyle.Apply(_nameLabel, fluid);
            _dirLabel.text = " " + typeString;
            _statusElement.SetFluid(fluid);
        }

        _subtitleLabel.text = "CONNECTION POINT ON " + propName.ToUpper();

        if (isOmni)
        {
            var omniNote = new Label { text = "Accepts any type of fluid as input" };
            omniNote.AddToClassList("hudtext");
            omniNote.AddToClassList("tooltip-omni-note");
            // Index 1 places the note between the heading row and the status element.
            Insert(1, omniNote);
        }
    }

    public void Update(ConnectionPointHandle handle)
    {
        UpdateState(handle);
    }

    private unsafe void UpdateState(ConnectionPointHandle handle)
    {
        var cp = handle.p;

        // Each connection type has its own status rule. A type that matches none of the three
        // branches leaves the status as it was.
        if (cp->connectionType == ConnectionPointType.HiddenIntermediateOuter)
        {
            var fluidType = cp->currentItemType;
            if (fluidType == FluidPrototypeId.None)
            {
                _statusElement.fluid = "No fluid";
            }
            else
            {
                _statusElement.SetFluid(fluidType);
            }
            _statusElement.msg = "";
            _statusElement.SetNeutral();
        }
        else if (cp->connectionType == ConnectionPointType.Output)
        {
            bool satisfied = PropLogic.outputPointSatisfied(PiperMain.p.game.world, cp);
            _statusElement.msg = satisfied ? "Active" : "Inactive";
            _statusElement.SetCorrectness(satisfied);
        }
        else if (cp->connectionType == ConnectionPointType.Input)
        {
            // An input counts as connected when connectedTo is non-null. Its fluid is read from
            // the point it connects to, not from this one.
            bool isConnected = cp->connectedTo != null;
            if (_isOmni)
            {
                // The omni checks run in order: not connected, empty pipe, then the overclocker
                // and decrypter fluid sets (the keys of Constants.goalSinkNodeValues and
                // Constants.decrypterNodeValues). Only a fluid that passes every check reads
                // Connected.
                if (!isConnected)
                {
                    _statusElement.msg = "Not Connected";
                    _statusElement.SetCorrectness(false);
                }
                else
                {
                    FluidPrototypeId fluidType = PiperMain.p.game.world.get(cp->connectedTo)->currentItemType;
                    if (fluidType == FluidPrototypeId.None)
                    {
                        _statusElement.msg = "Empty Pipe";
                        _statusElement.SetCorrectness(false);
                    }
                    else if (_isOverclocker && !Constants.goalSinkNodeValues.ContainsKey(fluidType))
                    {
                        _statusElement.msg = "Wrong Fluid";
                        _statusElement.SetCorrectness(false);
                    }
                    else if (_isDecrypter && !Constants.decrypterNodeValues.ContainsKey(fluidType))
                    {
                        _statusElement.msg = "Wrong Fluid";
                        _statusElement.SetCorrectness(false);
                    }
                    else
                    {
                        _statusElement.msg = "Connected";
                        _statusElement.SetCorrectness(true);
                    }
                }
            }
            else
            {
                // A normal input is correct only when the connected point currently carries
                // exactly this point's static fluid. Any mismatch reads Wrong Fluid, such as an
                // empty pipe feeding a point that expects a fluid.
                bool isRight = isConnected && PiperMain.p.game.world.get(cp->connectedTo)->currentItemType == cp->staticItemType;
                _statusElement.msg = !isConnected ? "Not Connected" : isRight ? "Connected" : "Wrong Fluid";
                _statusElement.SetCorrectness(isConnected && isRight);
            }
        }
    }
}
