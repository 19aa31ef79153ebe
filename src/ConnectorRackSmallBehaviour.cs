/// <summary>
/// Connector rack behaviour bound to the ConnectorRackSmall prop prototype.
/// </summary>
public class ConnectorRackSmallBehaviour : ConnectorRackBehaviour
{
	public ConnectorRackSmallBehaviour()
		: base(PropPrototypeId.ConnectorRackSmall)
	{
	}
}
