/*
 * Shared base for connector rack props. On reset it lays out the bar, the end piece and the node
 * transforms from the prop's position, rotation, far position and active count. It then sets each
 * node's sphere collider radius to the prototype's pipe radius.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ConnectorRackBehaviour : PropBehaviour
{
	public Transform bar;

	public Transform end;

	public override bool IsRefundable => true;

	protected ConnectorRackBehaviour(PropPrototypeId id)
		: base(id)
	{
	}

	public List<Transform> connectorNodeTransforms()
	{
		List<Transform> list = new List<Transform>(myNodeBodies.Count);
		foreach (NodeBody myNodeBody in myNodeBodies)
		{
			list.Add(myNodeBody.transform);
		}
		return list;
	}

	public unsafe override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		Prop* prop = propHandle.tryGetPointer();
		if (prop != null)
		{
			// Layout runs before the base reset and is skipped when the handle no longer resolves
			// to a prop.
			ConnectorRacks.applyLayout(base.PropPrototypeId, bar, end, connectorNodeTransforms(), (Vector3)prop->position, Quaternion.Euler((Vector3)prop->eulerRotation), (Vector3)prop->data.connectorRack.farPos, prop->data.connectorRack.activeCount);
		}
		base.resetVisualisation(isNewlyPlacedByPlayer);
		float radius = ConnectorRacks.pipeRadius(base.PropPrototypeId);
		foreach (NodeBody myNodeBody in myNodeBodies)
		{
			SphereCollider sphereCollider = myNodeBody.GetComponent<SphereCollider>();
			if (sphereCollider != null)
			{
				sphereCollider.radius = radius;
			}
		}
	}
}
