using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

// The HUD's objectives: the goals reached so far (ticked) and the current one, worked out from the world's goal data.
// It also says when the substrate progress row is worth showing: once the Substrate Maker has been found.
public class QuestLogElement : VisualElement
{
    private const int SubstratesToClaim = Constants.FINAL_SUBSTRATE;
    /// <summary>
    /// Hiding waits this long so the slide can play before the element turns invisible.
    /// </summary>
    private const long SlideMs = 300;

    private readonly Label titleLabel;
    private readonly VisualElement goalList;
    private bool hidden;

    public bool shouldShowSubstrateProgress { get; private set; }

    public QuestLogElement()
    {
        AddToClassList("quest-log");

        titleLabel = new Label { name = "quest-title", text = "OBJECTIVES" };
        titleLabel.AddToClassList("quest-log-title");
        Add(titleLabel);

        goalList = new VisualElement();
        goalList.AddToClassList("quest-log-goals");
        Add(goalList);
    }

    public void update()
    {
        GoalData goals = PiperMain.p.game.world.data.goalData;
        shouldShowSubstrateProgress = goals.hasBeenToSubstrateMaker;
        ShowGoals(CurrentGoals(goals));
    }

    // Each goal opens once the one before it is reached
    private static List<(string title, string detail, bool done)> CurrentGoals(GoalData goals)
    {
        // Clamped so the detail never reads past the target, for example "12 / 10".
        int claimed = Math.Min(goals.substratesClaimed, SubstratesToClaim);
        var all = new (string title, string detail, bool done)[]
        {
            ("Find the Substrate Maker", "", goals.hasBeenToSubstrateMaker),
            ($"Claim {SubstratesToClaim} Substrates", $"{claimed} / {SubstratesToClaim} claimed", claimed >= SubstratesToClaim),
            ("Return to cryosleep", "Once the ship will arrive before cryogenic failure", goals.endSequenceStarted),
        };
        var shown = new List<(string title, string detail, bool done)>();
        // Lists the reached goals plus the first unreached one. When all are reached, all three
        // show.
        foreach (var goal in all)
        {
            shown.Add(goal);
            if (!goal.done) break;
        }
        return shown;
    }

    // Design playground: a fixed title and goals
    public void SetPreview(string title, (string title, string detail, bool done)[] goals)
    {
        titleLabel.text = title;
        ShowGoals(goals);
    }

    /// <summary>
    /// Existing rows are reused; only the surplus is removed and the shortfall added.
    /// </summary>
    private void ShowGoals(IReadOnlyList<(string title, string detail, bool done)> goals)
    {
        while (goalList.childCount > goals.Count) goalList.RemoveAt(goalList.childCount - 1);
        while (goalList.childCount < goals.Count) goalList.Add(NewGoalRow());

        for (int i = 0; i < goals.Count; i++)
        {
            VisualElement row = goalList[i];
            row.Q<Label>("goal-title").text = goals[i].title;
            Label detail = row.Q<Label>("goal-detail");
            detail.text = goals[i].detail;
            // An empty detail hides its label instead of leaving a blank line.
            detail.style.display = string.IsNullOrEmpty(goals[i].detail) ? DisplayStyle.None : DisplayStyle.Flex;
            row.EnableInClassList("done", goals[i].done);
        }
    }

    private static VisualElement NewGoalRow()
    {
        var row = new VisualElement();
        row.AddToClassList("quest-goal");

        var title = new Label { name = "goal-title" };
        title.AddToClassList("quest-goal-title");
        row.Add(title);

        var detail = new Label { name = "goal-detail" };
        detail.AddToClassList("quest-goal-detail");
        row.Add(detail);
        return row;
    }

    // Slides the log off screen or back; skip hides or shows it at once, without the slide
    public void ToggleVisibility(bool skip = false)
    {
        hidden = !hidden;
        EnableInClassList("offscreen", hidden);
        // Showing turns the element visible at once, so the slide back in can be seen.
        if (skip || !hidden)
            visible = !hidden;
        else
            schedule.Execute(() => visible = !hidden).StartingIn(SlideMs);
    }
}
