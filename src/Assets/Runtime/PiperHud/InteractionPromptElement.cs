/*
 * Builds a button prompt from an icon with an optional hold hint, an optional modifier icon, and a
 * text column holding the action and an error line. setAction drives all visibility. The whole
 * prompt is hidden while the action text is empty, which is also its state right after
 * construction.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class InteractionPromptElement : VisualElement
{
    private Label actionLabel;
    private Label holdLabel;
    private Label errorLabel;
    private Sprite _icon;
    private VisualElement modifierIcon;

    public Sprite icon
    {
        get => _icon;
        set
        {
            _icon = value;
            // Looks the icon element up by its name on each set, because only the modifier icon is
            // kept in a field.
            this.Q("icon").style.backgroundImage = new StyleBackground(value);
        }
    }

    public Sprite modifierSprite
    {
        set
        {
            modifierIcon.style.backgroundImage = new StyleBackground(value);
            // A null sprite hides the modifier icon so it takes no space.
            modifierIcon.style.display = new StyleEnum<DisplayStyle>(
                value != null ? DisplayStyle.Flex : DisplayStyle.None);
        }
    }

    public void setAction(string text, bool enabled, string errorMessage = "",
        bool isHoldInteraction = false)
    {
        actionLabel.text = text;
        errorLabel.text = errorMessage;
        holdLabel.style.display = new StyleEnum<DisplayStyle>(
            isHoldInteraction ? DisplayStyle.Flex : DisplayStyle.None);
        // The error line shows only for a non-empty message. An empty message is the default, so
        // callers that pass none get no error line.
        errorLabel.style.display = new StyleEnum<DisplayStyle>(
            errorMessage != "" ? DisplayStyle.Flex : DisplayStyle.None);
        style.display = new StyleEnum<DisplayStyle>(
            text != "" ? DisplayStyle.Flex : DisplayStyle.None);
    }

    public InteractionPromptElement()
    {
        var iconContainer = new VisualElement();
        iconContainer.AddToClassList("prompt-icon-container");
        Add(iconContainer);

        holdLabel = new Label { name = "hold", text = "(Hold)" };
        holdLabel.AddToClassList("prompthold");
        iconContainer.Add(holdLabel);

        var iconEl = new VisualElement { name = "icon" };
        iconEl.AddToClassList("icon-32");
        iconEl.AddToClassList("prompt");
        iconContainer.Add(iconEl);

        modifierIcon = new VisualElement { name = "modifier-icon" };
        modifierIcon.AddToClassList("icon-32");
        modifierIcon.AddToClassList("prompt");
        modifierIcon.style.display = new StyleEnum<DisplayStyle>(DisplayStyle.None);
        Add(modifierIcon);

        var textContainer = new VisualElement();
        textContainer.AddToClassList("prompt-text-container");
        Add(textContainer);

        actionLabel = new Label { name = "action" };
        actionLabel.AddToClassList("prompttext");
        textContainer.Add(actionLabel);

        errorLabel = new Label { name = "error" };
        errorLabel.AddToClassList("prompterrortext");
        errorLabel.AddToClassList("button-prompt-disabled");
        textContainer.Add(errorLabel);

        // Starts the prompt hidden, since empty action text turns the element's display off.
        setAction("", true);
    }

    public new class UxmlFactory : UxmlFactory<InteractionPromptElement>
    {
    }
}
