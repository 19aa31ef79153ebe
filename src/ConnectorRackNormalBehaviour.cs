/// <summary>
/// Connector rack behaviour bound to the ConnectorRackNormal prop prototype.
/// </summary>
public class ConnectorRackNormalBehaviour : ConnectorRackBehaviour
{
	public ConnectorRackNormalBehaviour()
		: base(PropPrototypeId.ConnectorRackNormal)
	{
	}
}
