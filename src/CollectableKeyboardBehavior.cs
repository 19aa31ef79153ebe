/// <summary>
/// Deconstructable single-item behaviour bound to the CollectableKeyboard prop prototype.
/// </summary>
public class CollectableKeyboardBehavior : DeconstructableSingleItemBehavior
{
	public CollectableKeyboardBehavior()
		: base(PropPrototypeId.CollectableKeyboard)
	{
	}
}
