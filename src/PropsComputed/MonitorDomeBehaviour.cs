/// <summary>
/// Multi-part collectable bound to the MonitorDome prototype with no extra visuals.
/// </summary>
public class MonitorDomeBehaviour : MultiPartCollectable
{
	public MonitorDomeBehaviour()
		: base(PropPrototypeId.MonitorDome)
	{
	}
}
