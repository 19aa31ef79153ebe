/// <summary>
/// Plain collectable item behaviour bound to the CollectableHackSpike prop prototype.
/// </summary>
public class CollectableHackSpikeBehavior : CollectableItemBehavior
{
	public CollectableHackSpikeBehavior()
		: base(PropPrototypeId.CollectableHackSpike)
	{
	}
}
