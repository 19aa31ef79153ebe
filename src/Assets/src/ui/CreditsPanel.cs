using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

// The Credits panel of the main menu: CreditsData's entries in a scroll view, under a search field that shows only the
// entries whose text holds what is typed in it.
public class CreditsPanel : MenuViewPanel {
    public CreditsPanel() {
        AddToClassList("menu-view-panel--credits");

        TextField search = new() { name = "creditsSearch" };
        search.AddToClassList("credits-search");
        Add(search);

        ScrollView scroll = new(ScrollViewMode.Vertical);
        scroll.AddToClassList("credits-scroll");
        Add(scroll);

        List<(VisualElement el, string text)> searchTargets = new();
        CreditsData.Build(scroll, searchTargets);

        search.RegisterValueChangedCallback(evt => {
            foreach (var (el, text) in searchTargets)
                el.style.display = text.Contains(evt.newValue.Trim(), StringComparison.OrdinalIgnoreCase) ? DisplayStyle.Flex : DisplayStyle.None;
        });
    }
}
