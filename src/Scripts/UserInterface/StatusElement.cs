/*
 * Shows a title label and a status label, and marks the status correct or incorrect by swapping
 * USS classes on both the status label and the element itself. Both labels are found by name on
 * every read or write of title or status.
 */
using UnityEngine.UIElements;

public class StatusElement : VisualElement
{
    public new class UxmlFactory : UxmlFactory<StatusElement> { }

    private bool correctness;
    private bool initialized = false;

    public string title
    {
        get => this.Q<Label>("title").text;
        set => this.Q<Label>("title").text = value;
    }

    public string status
    {
        get => this.Q<Label>("status").text;
        set => this.Q<Label>("status").text = value;
    }

    public StatusElement()
    {
        this.Add(new Label { name = "title" });
        this.Add(new Label { name = "status" });
    }

    public void SetCorrectness(bool state)
    {
        // The first call always applies, because initialized starts false. After that, repeating
        // the current state changes nothing.
        if (state == correctness && initialized)
            return;

        this.Q<Label>("status").RemoveFromClassList("incorrect");
        this.Q<Label>("status").RemoveFromClassList("correct");
        this.Q<Label>("status").AddToClassList(state ? "correct" : "incorrect");

        this.RemoveFromClassList("incorrect");
        this.RemoveFromClassList("correct");

        this.AddToClassList(state ? "correct" : "incorrect");

        correctness = state;
        initialized = true;
    }
}
