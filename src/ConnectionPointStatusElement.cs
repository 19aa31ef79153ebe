/*
 * A row of HUD texts for one connection point: a direction label, a fluid name element and a
 * status label. Direction and message are read and written by looking up the named label on each
 * access, and fluid text goes to the FluidNameElement. SetCorrectness sets a correct or incorrect
 * class on the status label, skipping repeats of the same value, and SetNeutral clears it.
 */
using UnityEngine.UIElements;
using UnityEngine;

public class ConnectionPointStatusElement : VisualElement
{
    /// <summary>
    /// The last value applied, meaningful only while initialized is true.
    /// </summary>
    private bool correctness;
    private bool initialized;
    private readonly FluidNameElement fluidElement;

    public string direction
    {
        // Q searches descendants by name on each access and finds the label added in the
        // constructor.
        get { return this.Q<Label>("direction").text; }
        set { this.Q<Label>("direction").text = value; }
    }

    public string fluid
    {
        // Write-only; the text is shown with no icon space reserved.
        set { fluidElement.SetPlaceholder(value, false); }
    }

    public void SetFluidPlaceholder(string text, bool reserveIconSpace)
    {
        fluidElement.SetPlaceholder(text, reserveIconSpace);
    }

    public void SetFluid(FluidPrototypeId fluidId)
    {
        fluidElement.SetFluid(fluidId);
    }

    public string msg
    {
        get { return this.Q<Label>("status").text; }
        set { this.Q<Label>("status").text = value; }
    }

    public ConnectionPointStatusElement()
    {
        Add(new Label() { name = "direction" });
        this.Q<Label>("direction").AddToClassList("hud-text");

        fluidElement = new FluidNameElement();
        fluidElement.AddToClassList("hud-text");
        Add(fluidElement);

        Add(new Label() { name = "status" });
        this.Q<Label>("status").AddToClassList("hud-text");
    }

    public void SetCorrectness(bool correct)
    {
        // Short-circuit if the correctness hasn't changed since last call
        if (correct == correctness && initialized)
            return;

        // Both classes are removed before one is added, so they never coexist.
        this.Q<Label>("status").RemoveFromClassList("incorrect");
        this.Q<Label>("status").RemoveFromClassList("correct");
        this.Q<Label>("status").AddToClassList(correct ? "correct" : "incorrect");

        correctness = correct;
        initialized = true;
    }

    public void SetNeutral()
    {
        this.Q<Label>("status").RemoveFromClassList("incorrect");
        this.Q<Label>("status").RemoveFromClassList("correct");
        // Clearing initialized makes the next SetCorrectness reapply a class even for false.
        correctness = false;
        initialized = false;
    }

    public void SetHighlighted(bool highlighted)
    {
        if (highlighted)
            AddToClassList("fluid-highlighted");
        else
            RemoveFromClassList("fluid-highlighted");
    }

    public new class UxmlFactory : UxmlFactory<ConnectionPointStatusElement, UxmlTraits> { }
}
