/*
 * Lists the crew as rows in a vertical scroll view, marking one row as active and the rest as
 * stored. BuildScreen enables scroll input for the screen and builds the rows once from a fixed
 * name list. BasicInteraction then moves the view by a fixed step per unit of mouse wheel delta
 * when the Scroll button arrives.
 */
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Cargo status — a scrollable list of crew names. Scroll to move.
/// </summary>
public class CrewScreen : ScreenController {
    private ScrollView scrollView;
    private const float ScrollStep = 30f;

    protected override void BuildScreen(string screenName = "") {
        base.BuildScreen("cargo.status");

        // These are base-class settings for scroll input on this screen; BasicInteraction handles
        // the resulting Scroll button.
        scrollEnabled = true;
        scrollVerb    = "Scroll";

        VisualElement content = doc.rootVisualElement.Q<VisualElement>("content");
        content.AddToClassList("crewlist");

        Label title = new Label { text = "Cargo status" };
        title.AddToClassList("heading");
        content.Add(title);

        // Both scrollbars are hidden, so the list shows no visible scroller.
        scrollView = new ScrollView(ScrollViewMode.Vertical) {
            verticalScrollerVisibility   = ScrollerVisibility.Hidden,
            horizontalScrollerVisibility = ScrollerVisibility.Hidden
        };
        scrollView.AddToClassList("crew-scroll");
        content.Add(scrollView);

        foreach (string name in new[] {
            "Captain Elena Voss",
            CrewMembers.OzzyMandiaz.fullName,
            "Commander Rajesh Nakamura",
            "Lieutenant Sofia Kowalski",
            "Chief Engineer Marcus Chen",
            "Engineer Amara Okonkwo",
            "Dr. Isaac Brenner",
            "Dr. Yuki Tanaka",
            "Lieutenant Zara Hassan",
            "Security Chief James Park",
            "Operations Officer Lucia Fernández",
            "Ensign Dmitri Volkov",
            "Dr. Kenji Sato",
            "Dr. Nadia Petrov",
            "Lieutenant Kyle Anderson",
            "Dr. Linnea Andersen",
            "Warrant Officer Jamal Williams",
            "Ensign Priya Sharma",
            "Dr. Kwame Mensah",
            "Dr. Erik Johansson"
        }) {
            // The active row is found by string equality with the registry entry's fullName, so
            // any other name with the same text would also be marked active.
            bool isPlayer = name == CrewMembers.OzzyMandiaz.fullName;

            VisualElement row = new VisualElement();
            row.AddToClassList("crewbox");

            Label nameLabel = new Label { text = name };
            nameLabel.AddToClassList("small");
            row.Add(nameLabel);

            Label status = new Label { text = isPlayer ? "[active]" : "[stored]" };
            status.AddToClassList("small");
            status.AddToClassList(isPlayer ? "orange" : "blue");
            status.AddToClassList("right");
            row.Add(status);

            scrollView.Add(row);
        }
    }

    public override void BasicInteraction(InteractionMode mode, SCInputButton button) {
        if (button == SCInputButton.Scroll) {
            // Only the y offset moves, by −delta × 30. A wheel delta of 1 lowers the offset by 30,
            // toward the top, and −2 raises it by 60. Other buttons are ignored.
            scrollView.scrollOffset = new Vector2(0f, scrollView.scrollOffset.y - Input.mouseScrollDelta.y * ScrollStep);
        }
    }
}
