using UnityEngine;
using UnityEngine.UIElements;

public class FridgeZoneBehavior : PropBehaviour
{
	public GameObject boundsObject;

	public int editorOnly_capacityBonus;

	public ParticleSystem snow;

	public float snowFallSpeed = 0.5f;

	public float snowFlakesPerSquareMetrePerSecond = 0.08f;

	public FridgeZoneBehavior()
		: base(PropPrototypeId.FridgeZone)
	{
	}

	public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		if (!(boundsObject == null) && !(boundsObject == base.gameObject))
		{
			FridgeZoneExtraData fridgeZone = propHandle.p->data.fridgeZone;
			Transform transform = boundsObject.transform;
			transform.SetPositionAndRotation(fridgeZone.worldCenter, Quaternion.Euler(fridgeZone.boxRotation));
			transform.localScale = Vector3.one;
			Vector3 lossyScale = transform.lossyScale;
			Vector3 vector = fridgeZone.halfExtents * 2f;
			BoxCollider component = boundsObject.GetComponent<BoxCollider>();
			component.center = Vector3.zero;
			component.size = new Vector3(vector.x / lossyScale.x, vector.y / lossyScale.y, vector.z / lossyScale.z);
			fitSnowToBounds(component);
		}
	}

	public void fitSnowToBounds(BoxCollider col)
	{
		if (snow == null)
		{
			return;
		}
		Vector3 v = Vector3.Scale(col.size, col.transform.lossyScale);
		float num = Mathf.Max(v.y / snowFallSpeed, 0.1f);
		float num2 = v.x * v.z * snowFlakesPerSquareMetrePerSecond;
		snow.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmittingAndClear);
		ParticleSystem.MainModule main = snow.main;
		main.startLifetime = num;
		main.maxParticles = Mathf.CeilToInt(num2 * num * 1.1f) + 1;
		ParticleSystem.EmissionModule emission = snow.emission;
		emission.rateOverTime = num2;
		ParticleSystem.ShapeModule shape = snow.shape;
		shape.position = col.center + Vector3.up * (col.size.y * 0.5f);
		shape.scale = new Vector3(col.size.x, 0f, col.size.z);
		Vector3 vector = Physics.gravity.normalized * snowFallSpeed;
		ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = snow.velocityOverLifetime;
		velocityOverLifetime.space = ParticleSystemSimulationSpace.World;
		velocityOverLifetime.x = vector.x;
		velocityOverLifetime.y = vector.y;
		velocityOverLifetime.z = vector.z;
		snow.Play();
	}
}
