/*
 * Sizes a fridge zone's bounds box and its falling-snow particles from the zone data stored on the
 * prop. resetVisualisation moves the bounds object to the stored center and rotation and gives its
 * BoxCollider a world size of twice the half extents. It then passes that collider to
 * fitSnowToBounds, which derives the particle lifetime, emission rate and emitter shape from the
 * collider's world size.
 */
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
		// Nothing happens when there is no separate bounds object, so the prop's own transform is
		// never moved here.
		if (!(boundsObject == null) && !(boundsObject == base.gameObject))
		{
			FridgeZoneExtraData fridgeZone = propHandle.p->data.fridgeZone;
			Transform boundsTransform = boundsObject.transform;
			boundsTransform.SetPositionAndRotation(fridgeZone.worldCenter, Quaternion.Euler(fridgeZone.boxRotation));
			boundsTransform.localScale = Vector3.one;
			Vector3 lossyScale = boundsTransform.lossyScale;
			Vector3 size = fridgeZone.halfExtents * 2f;
			BoxCollider boxCollider = boundsObject.GetComponent<BoxCollider>();
			boxCollider.center = Vector3.zero;
			// Local scale was reset to one, so lossy scale is the parent's scale. Dividing by it
			// cancels that scale: a world size of 4 under a parent scale of 2 gives a collider
			// size of 2.
			boxCollider.size = new Vector3(size.x / lossyScale.x, size.y / lossyScale.y, size.z / lossyScale.z);
			fitSnowToBounds(boxCollider);
		}
	}

	public void fitSnowToBounds(BoxCollider col)
	{
		if (snow == null)
		{
			return;
		}
		Vector3 v = Vector3.Scale(col.size, col.transform.lossyScale);
		// Lifetime is the time to fall the box height. A 3 m tall box at 0.5 m/s gives 6 s, and
		// the 0.1 s floor covers flat boxes.
		float lifetime = Mathf.Max(v.y / snowFallSpeed, 0.1f);
		float emissionRate = v.x * v.z * snowFlakesPerSquareMetrePerSecond;
		snow.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmittingAndClear);
		ParticleSystem.MainModule main = snow.main;
		main.startLifetime = lifetime;
		// The steady-state particle count is rate times lifetime. The extra 10% plus one leaves
		// headroom and keeps the cap above zero.
		main.maxParticles = Mathf.CeilToInt(emissionRate * lifetime * 1.1f) + 1;
		ParticleSystem.EmissionModule emission = snow.emission;
		emission.rateOverTime = emissionRate;
		ParticleSystem.ShapeModule shape = snow.shape;
		// The emitter is a flat rectangle on the collider's top face, so flakes start at the top
		// and fall through the whole box.
		shape.position = col.center + Vector3.up * (col.size.y * 0.5f);
		shape.scale = new Vector3(col.size.x, 0f, col.size.z);
		Vector3 velocity = Physics.gravity.normalized * snowFallSpeed;
		ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = snow.velocityOverLifetime;
		velocityOverLifetime.space = ParticleSystemSimulationSpace.World;
		velocityOverLifetime.x = velocity.x;
		velocityOverLifetime.y = velocity.y;
		velocityOverLifetime.z = velocity.z;
		snow.Play();
	}
}
