/*
 * A UI element showing one sector access requirement: a tinted hex icon holding a monogram of the
 * sector's first letter plus the level, a fixed "Access" name label, and a status label. SetAccess
 * fills in the icon and name, and SetStatus sets the status text and marks the element correct or
 * incorrect.
 */
using System;
using UnityEngine.UIElements;
using UnityEngine;

public class AccessNeedElement : VisualElement
{
    private readonly PulseIcon _hex;
    private readonly Label _monogram;
    private readonly Label _nameLabel;
    private readonly Label _statusLabel;

    public AccessNeedElement()
    {
        AddToClassList("item-need");
        AddToClassList("access-need");

        _hex = new PulseIcon(
            Resources.Load<VectorImage>("Icons/sector_hex"),
            Resources.Load<VectorImage>("Icons/sector_hex_outline"),
            "access-need-hex");
        Add(_hex);

        _monogram = new Label();
        _monogram.AddToClassList("sector-hex-monogram");
        _hex.IconElement.Add(_monogram);

        _nameLabel = new Label { name = "name" };
        Add(_nameLabel);

        _statusLabel = new Label { name = "status" };
        Add(_statusLabel);
    }

    public void SetAccess(SectorId sector, int level)
    {
        // The cast to sbyte makes the enum value index sectorNames directly, and the name must be
        // non-empty or Substring(0, 1) throws.
        string name = Constants.sectorNames[(sbyte)sector];
        _hex.SetTint(Constants.sectorColors.TryGetValue(sector, out Color tint) ? tint : Color.gray);
        // For example, a name "alpha" at level 3 gives the monogram "A3".
        _monogram.text = name.Substring(0, 1).ToUpper() + level;
        _nameLabel.text = "Access";
    }

    public void SetStatus(string status, bool correct)
    {
        _statusLabel.text = status;
        // Both classes are switched on the element and on its status label together, so each ends
        // with exactly one of "correct" or "incorrect".
        foreach (VisualElement element in new VisualElement[] { this, _statusLabel })
        {
            element.EnableInClassList("correct", correct);
            element.EnableInClassList("incorrect", !correct);
        }
    }

    public new class UxmlFactory : UxmlFactory<AccessNeedElement, UxmlTraits> { }
}
