/*
 * Builds a HUD row on IconStatusRowElement that says whether a substrate is ready, or else shows
 * the time until the next one or that it is halted. It starts hidden, with the offscreen class
 * set. SetVisible switches the display and that class together. SetPreview fills the row with
 * fixed values and no world. UpdateElement reads the world on each call and keeps the last ready
 * state so it can flash on a change.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class SubstrateProgressElement : IconStatusRowElement
{
    public new class UxmlFactory : UxmlFactory<SubstrateProgressElement> { }

    private static readonly Color ReadyColor = new Color(0.35f, 0.65f, 0.95f);
    private static readonly Color NotReadyColor = new Color(0.5f, 0.5f, 0.5f, 0.6f);
    private static readonly Color AccentColor = new Color(0.459f, 0.722f, 0.796f);

    public SubstrateProgressElement()
        : base(LoadDiamond(), LoadDiamondOutline(), "substrate-diamond-icon")
    {
        AddToClassList("substrate-progress");
        AddToClassList("offscreen");
        style.display = DisplayStyle.None;

        keyLabel.text = "SUBSTRATE";
        icon.SetTint(NotReadyColor);
        icon.SetRingTint(ReadyColor);
        SetAccentColor(AccentColor);
    }

    private static VectorImage _diamondImage;
    private static VectorImage _diamondOutlineImage;
    /// <summary>
    /// Both icons come from Resources on first use and are cached in static fields that every
    /// instance shares.
    /// </summary>
    private static VectorImage LoadDiamond() =>
        _diamondImage ?? (_diamondImage = Resources.Load<VectorImage>("Icons/substrate_diamond"));
    private static VectorImage LoadDiamondOutline() =>
        _diamondOutlineImage ?? (_diamondOutlineImage = Resources.Load<VectorImage>("Icons/substrate_diamond_outline"));

    public void SetVisible(bool visible)
    {
        bool wasShown = style.display == DisplayStyle.Flex;

        style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;

        // Showing removes offscreen 50 ms later, so that class change lands after display is
        // already Flex. Hiding adds the class back at once.
        if (visible && !wasShown)
        {
            schedule.Execute(() => RemoveFromClassList("offscreen")).StartingIn(50);
        }
        else if (!visible && wasShown)
        {
            AddToClassList("offscreen");
        }

        if (!visible)
        {
            icon.SetPulsing(false);
        }
    }

    public void SetPreview(string value, bool ready)
    {
        SetVisible(true);
        valueLabel.text = value;
        icon.SetTint(ready ? ReadyColor : NotReadyColor);
        icon.SetPulsing(ready);
    }

    private bool _wasReady;

    public void UpdateElement(World world)
    {
        bool ready = PropLogic.getAvailableSubstrates(world) > 0;

        // Once 8 or more substrates are claimed, the key label reads SHARDS instead of SUBSTRATE.
        keyLabel.text = world.data.goalData.substratesClaimed >= 8 ? "SHARDS" : "SUBSTRATE";
        valueLabel.text = ready ? "READY" : (PropLogic.IsSubstrateHalted(world) ? "HALTED" : Utils.formatSecondsAsTimeCompact(PropLogic.GetSecondsUntilNextSubstrate(world)));
        icon.SetTint(ready ? ReadyColor : NotReadyColor);
        icon.SetPulsing(ready);

        // The flash fires only on the not-ready to ready edge. For example, three calls reading
        // not ready, ready, ready flash once.
        if (ready && !_wasReady)
            FlashValue();
        _wasReady = ready;
    }
}
