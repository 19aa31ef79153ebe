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
		Prop* ptr = propHandle.tryGetPointer();
		if (ptr != null)
		{
			ConnectorRacks.applyLayout(base.PropPrototypeId, bar, end, connectorNodeTransforms(), (Vector3)ptr->position, Quaternion.Euler((Vector3)ptr->eulerRotation), (Vector3)ptr->data.connectorRack.farPos, ptr->data.connectorRack.activeCount);
		}
		base.resetVisualisation(isNewlyPlacedByPlayer);
		float num = ConnectorRacks.pipeRadius(base.PropPrototypeId);
		foreach (NodeBody myNodeBody in myNodeBodies)
		{
			SphereCollider component = myNodeBody.GetComponent<SphereCollider>();
			if (component != null)
			{
				component.radius = num;
			}
		}
	}
}
