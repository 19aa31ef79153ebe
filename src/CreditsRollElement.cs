/*
 * A credits screen that scrolls a list upward and supports typed search. CreditsData.Build fills
 * the content and the search target list between two spacers sized to the viewport, so the first
 * and last lines can sit mid-view. After StartRolling, each Tick(deltaTime) scrolls at a fixed
 * speed with no query until the last line is centred, eases toward the selected match when there
 * are matches, or holds still when a query has none. Type, Backspace and ClearSearch rebuild the
 * matches, and Cycle steps the selection with wrap-around.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class CreditsRollElement : VisualElement
{
    /// <summary>
    /// Scroll distance added per second of deltaTime.
    /// </summary>
    private const float ScrollSpeed = 40f;
    /// <summary>
    /// Each tick moves 1 - exp(-8 * dt) of the way to the target: at dt = 1/60 that is about 0.125.
    /// </summary>
    private const float SeekSharpness = 8f;

    private readonly ScrollView scrollView;
    private readonly VisualElement topSpacer;
    private readonly VisualElement bottomSpacer;
    private readonly VisualElement lastLine;
    private readonly Label searchLabel;
    /// <summary>
    /// Filled by CreditsData.Build with the element to highlight and the text searched for it.
    /// </summary>
    private readonly List<(VisualElement element, string text)> searchTargets = new List<(VisualElement, string)>();
    private readonly List<VisualElement> matches = new List<VisualElement>();
    private int matchIndex;

    public string Query { get; private set; } = "";
    public bool IsRolling { get; private set; }

    public CreditsRollElement()
    {
        AddToClassList("credits-roll");
        pickingMode = PickingMode.Ignore;

        scrollView = new ScrollView(ScrollViewMode.Vertical);
        scrollView.AddToClassList("credits-scroll");
        scrollView.verticalScrollerVisibility = ScrollerVisibility.Hidden;
        scrollView.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
        scrollView.pickingMode = PickingMode.Ignore;
        Add(scrollView);

        VisualElement content = scrollView.contentContainer;
        content.AddToClassList("credits-content");

        topSpacer = new VisualElement();
        topSpacer.AddToClassList("credits-spacer");
        content.Add(topSpacer);
        CreditsData.Build(content, searchTargets);
        // Read before bottomSpacer is added, so it is the last element Build appended, or
        // topSpacer if Build added none.
        lastLine = content[content.childCount - 1];
        bottomSpacer = new VisualElement();
        bottomSpacer.AddToClassList("credits-spacer");
        content.Add(bottomSpacer);

        // UpdateSpacerHeights ignores a zero height, so spacers keep their size until the viewport
        // is laid out.
        scrollView.RegisterCallback<GeometryChangedEvent>(_ => UpdateSpacerHeights());

        searchLabel = new Label();
        searchLabel.AddToClassList("credits-roll-search");
        searchLabel.AddToClassList("post-game-fade");
        Add(searchLabel);
        UpdateSearchLabel();
    }

    private float ViewportHeight => scrollView.contentViewport.resolvedStyle.height;

    private void UpdateSpacerHeights()
    {
        float height = ViewportHeight;
        if (height <= 0f) return;
        topSpacer.style.height = height;
        bottomSpacer.style.height = height;
    }

    private float CentredOffset(VisualElement element)
    {
        // For example, a centre at 900 in a 400-high viewport gives an offset of 700.
        return element.layout.center.y - ViewportHeight / 2f;
    }

    public void StartRolling()
    {
        IsRolling = true;
        searchLabel.AddToClassList("visible");
        UpdateSearchLabel();
    }

    public void Tick(float deltaTime)
    {
        // Nothing moves before StartRolling or while the viewport has no height.
        if (!IsRolling || ViewportHeight <= 0f) return;

        float offset = scrollView.scrollOffset.y;
        float endOffset = CentredOffset(lastLine);
        if (matches.Count > 0)
        {
            float target = CentredOffset(matches[matchIndex]);
            // The exponential factor keeps the easing speed the same whatever the frame rate.
            offset = Mathf.Lerp(offset, target, 1f - Mathf.Exp(-SeekSharpness * deltaTime));
        }
        else if (Query.Length == 0)
        {
            offset = Mathf.Min(offset + ScrollSpeed * deltaTime, endOffset);
        }
        // The clamp keeps the offset between the top and the centred last line, including while
        // seeking a match.
        scrollView.scrollOffset = new Vector2(0f, Mathf.Clamp(offset, 0f, endOffset));
    }

    public void Type(char c)
    {
        // A leading space is dropped, so a query cannot start with one.
        if (c == ' ' && Query.Length == 0) return;
        SetQuery(Query + c);
    }

    public void Backspace()
    {
        if (Query.Length > 0) SetQuery(Query.Substring(0, Query.Length - 1));
    }

    public void ClearSearch()
    {
        SetQuery("");
    }

    public void Cycle(int delta)
    {
        if (matches.Count == 0) return;
        // The double modulo handles a negative delta: index 0, delta -1, 3 matches gives ((-1 % 3)
        // + 3) % 3 = 2.
        matchIndex = ((matchIndex + delta) % matches.Count + matches.Count) % matches.Count;
        UpdateHighlights();
        UpdateSearchLabel();
    }

    private void SetQuery(string query)
    {
        Query = query;
        foreach (VisualElement match in matches)
        {
            match.RemoveFromClassList("credits-highlight");
            match.RemoveFromClassList("credits-match");
        }
        matches.Clear();
        matchIndex = 0;

        // Matching is a case-insensitive substring test on the trimmed query; a blank query
        // matches nothing, and matches keep searchTargets order.
        string normalized = query.Trim().ToLowerInvariant();
        if (normalized.Length > 0)
        {
            foreach (var (element, text) in searchTargets)
            {
                if (text.ToLowerInvariant().Contains(normalized))
                    matches.Add(element);
            }
        }
        UpdateHighlights();
        UpdateSearchLabel();
    }

    private void UpdateHighlights()
    {
        for (int i = 0; i < matches.Count; i++)
        {
            // The selected match gets the highlight class and every other match the plain match
            // class.
            matches[i].EnableInClassList("credits-highlight", i == matchIndex);
            matches[i].EnableInClassList("credits-match", i != matchIndex);
        }
    }

    private void UpdateSearchLabel()
    {
        if (Query.Length == 0)
            searchLabel.text = "TYPE TO SEARCH";
        else if (matches.Count == 0)
            searchLabel.text = $"SEARCH  {Query}  NO MATCHES";
        else
            searchLabel.text = $"SEARCH  {Query}  {matchIndex + 1}/{matches.Count}";
    }

    public new class UxmlFactory : UxmlFactory<CreditsRollElement, UxmlTraits> { }
}
