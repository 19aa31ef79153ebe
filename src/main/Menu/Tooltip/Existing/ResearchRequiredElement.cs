/*
 * Builds a fixed header and a name label once; SetResearch fills in the name and SetVisible shows
 * or hides the whole element.
 */
using UnityEngine.UIElements;

// "Requires research: <technology>", shown while the research that unlocks something isn't done
public class ResearchRequiredElement : VisualElement
{
    private readonly Label researchLabel;

    public ResearchRequiredElement()
    {
        AddToClassList("research-required");

        var header = new Label { text = "Requires research:" };
        header.AddToClassList("research-required-header");
        Add(header);

        researchLabel = new Label { name = "research" };
        researchLabel.AddToClassList("research-required-name");
        Add(researchLabel);
    }

    public void SetResearch(ResearchId researchId)
    {
        Constants.researchDescriptions.TryGetValue(researchId, out ResearchInfo info);
        // A research with no entry in researchDescriptions, or a null entry, shows its enum name
        // instead.
        researchLabel.text = info?.name ?? researchId.ToString();
    }

    public void SetVisible(bool visible)
    {
        // None takes the element out of the layout instead of leaving a gap.
        style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;
    }
}
