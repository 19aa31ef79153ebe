// The crosshair's look, set each frame by the current interaction mode; CrosshairElement maps each look to a sprite.
// The last five are the same looks under the names some modes use.
public enum CrosshairStyle
{
    Default,
    Interact,
    DeconstructHold,
    Collecting,
    PipeStart,
    PipeEdit,
    PipePlace,
    PipeNotAllowed,
    PipeRemove,
    PropPlace,
    PropRemove,
    PlaceNotAllowed,
    AddPart,
    Detailed = Interact,
    Placement = PropPlace,
    PlacementCantPlace = PlaceNotAllowed,
    PropInteractionBlue = Interact,
    PropInteractionRed = PlaceNotAllowed,
}
