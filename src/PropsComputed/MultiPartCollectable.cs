/*
 * Base for props made of separately collectable CollectablePart children, each matched by
 * partIndex to the prop's collected flags. Reset enables every part, initialises them all, then
 * hides the collected ones. Updates hide parts that became collected and play their remote-taken
 * effect. CollectPart queues one input action for each index the part reports.
 * placePartsInRandomSlots moves parts into slots chosen deterministically from the prop's
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MultiPartCollectable : PropBehaviour
{
	public MultiPartCollectable(PropPrototypeId id)
		: base(id)
	{
	}

	public unsafe override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		foreach (CollectablePart part in parts.OfType<CollectablePart>())
		{
			part.gameObject.SetActive(value: true);
		}
		foreach (CollectablePart part in parts.OfType<CollectablePart>())
		{
			part.Init();
		}
		foreach (CollectablePart part in parts.OfType<CollectablePart>())
		{
			part.gameObject.SetActive(!propHandle.p->data.multiPart.getCollected(part.partIndex));
		}
	}

	public string CanCollectPart(CollectablePart part)
	{
		return part.ErrorMessage();
	}

	public void CollectPart(CollectablePart part)
	{
		// An empty error message means the part can be collected; any text blocks the whole
		// request.
		if (!(CanCollectPart(part) != ""))
		{
			int[] collectedIndexes = part.GetCollectedIndexes();
			for (int i = 0; i < collectedIndexes.Length; i++)
			{
				int partIndex = collectedIndexes[i];
				CollectPartData item = new CollectPartData
				{
					prop = new PropNetworkIdentifier(this),
					partIndex = partIndex
				};
				PiperMain.p.game.inputActionManager.add(item);
			}
		}
	}

	public unsafe override void updateVisualisation()
	{
		base.updateVisualisation();
		foreach (CollectablePart part in parts.OfType<CollectablePart>())
		{
			// Only parts still visible are handled, so the effect plays once per part.
			if (part.gameObject.activeSelf && propHandle.p->data.multiPart.getCollected(part.partIndex))
			{
				part.PlayRemoteTakenEffect();
				part.gameObject.SetActive(value: false);
			}
		}
	}

	protected unsafe void placePartsInRandomSlots(Transform[] slotPool, int groupSize = 1, int partCount = -1)
	{
		CollectablePart[] orderedParts = (from p in parts.OfType<CollectablePart>()
			orderby p.partIndex
			select p).ToArray();
		// A negative or over-large partCount keeps every part.
		if (partCount >= 0 && partCount < orderedParts.Length)
		{
			orderedParts = orderedParts.Take(partCount).ToArray();
		}
		int[] slotOrder = Enumerable.Range(0, slotPool.Length).ToArray();
		// Integer division drops leftover parts. For example, 7 parts in groups of 2 give 3
		// groups, and the seventh part is never moved.
		int groupCount = orderedParts.Length / groupSize;
		// This is a partial Fisher–Yates shuffle from the end of the pool, so only the last
		// groupCount slots are drawn. Each swap is seeded by the prop's position and slot index,
		// so the same prop always gets the same slots. groupCount must not exceed the slot count.
		for (int slotIndex = slotPool.Length - 1; slotIndex >= slotPool.Length - groupCount; slotIndex--)
		{
			int swapIndex = StableRandom.GetStableRange(propHandle.p->position, 0, slotIndex, true, (uint)slotIndex);
			int swapped = slotOrder[slotIndex];
			slotOrder[slotIndex] = slotOrder[swapIndex];
			slotOrder[swapIndex] = swapped;
		}
		for (int i = 0; i < groupCount; i++)
		{
			Transform slot = slotPool[slotOrder[slotPool.Length - groupCount + i]];
			// A null slot leaves that group's parts where they are.
			if (slot != null)
			{
				for (int j = 0; j < groupSize; j++)
				{
					CollectablePart collectablePart = orderedParts[i * groupSize + j];
					if (!(collectablePart == null))
					{
						collectablePart.transform.position = slot.position;
						collectablePart.transform.rotation = slot.rotation;
					}
				}
			}
		}
	}
}
