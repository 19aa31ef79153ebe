/// <summary>
/// Multi-part collectable behaviour bound to the CollectableWorkshopTable prop prototype.
/// </summary>
public class CollectableWorkshopTableBehaviour : MultiPartCollectable
{
	public CollectableWorkshopTableBehaviour()
		: base(PropPrototypeId.CollectableWorkshopTable)
	{
	}
}
