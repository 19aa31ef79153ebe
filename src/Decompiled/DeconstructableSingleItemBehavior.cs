/*
 * Drives the visuals for a single item that is disassembled by holding an interaction.
 * StartVisuals plays the particle system and tweens progress from 0 to 1 over removeTime.
 * UpdateVisuals maps progress onto emission rate and colour. EndVisuals lets the current system
 * finish on its own, swaps in a fresh copy and resets.
 */
using DG.Tweening;
using UnityEngine;

public class DeconstructableSingleItemBehavior : CollectableItemBehavior
{
	private Tween tween;

	private float progress;

	public ParticleSystem takenSystem;

	public float removeTime = 0.25f;

	public int deconParticles = 1000;

	public DeconstructableSingleItemBehavior(PropPrototypeId propPrototypeId)
		: base(propPrototypeId)
	{
	}

	public override float interactionTime()
	{
		return removeTime;
	}

	public override void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
	{
		base.GetPrimaryVerb(out text, out actionEnabled, out errorMessage);
		text = "Disassemble " + PropPrototypes.instance[this.PropPrototypeId].name;
	}

	public override void StartVisuals()
	{
		takenSystem.Play();
		// Progress rises with an OutQuad ease, so most of it happens early in the hold.
		tween = ((Tweener)DOTween.To(delegate(float x)
		{
			progress = x;
		}, 0f, 1f, interactionTime())).SetEase(Ease.OutQuad);
		tween.Play();
	}

	public override void EndVisuals()
	{
		// A copy is made under the same parent before the original is detached, so the next
		// interaction has a ready system while the old one emits its sub-emitter burst, stops and
		// is left to OneTimeParticle.
		GameObject replacement = Object.Instantiate<GameObject>(takenSystem.gameObject, takenSystem.transform.parent);
		takenSystem.TriggerSubEmitter(0);
		takenSystem.transform.SetParent(null);
		takenSystem.gameObject.AddComponent<OneTimeParticle>();
		takenSystem.Stop(false);
		takenSystem = replacement.GetComponent<ParticleSystem>();
		ResetVisuals();
	}

	public override void ResetVisuals()
	{
		takenSystem.Stop();
		tween.Kill(false);
		progress = 0f;
		UpdateVisuals();
	}

	public override void UpdateVisuals()
	{
		ParticleSystem.EmissionModule emission = takenSystem.emission;
		// Emission scales linearly with progress; for example, progress 0.5 with 1000 particles
		// gives 500 per second.
		emission.rateOverTime = new ParticleSystem.MinMaxCurve(progress * (float)deconParticles);
		ParticleSystem.MainModule main = takenSystem.main;
		// The hue moves from 0 toward 120 as progress rises, and alpha is fixed at half.
		Color color = Utils.HSVToRGB(progress * 120f, 1f, 1f);
		color.a = 0.5f;
		main.startColor = new ParticleSystem.MinMaxGradient(color);
	}

	public override bool IsBeingInteractedWith()
	{
		// Progress above zero means a hold is under way; ResetVisuals puts it back to 0.
		return progress > 0f;
	}
}
