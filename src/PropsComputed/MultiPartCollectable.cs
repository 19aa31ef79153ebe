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
		IEnumerable<CollectablePart> enumerable = parts.OfType<CollectablePart>();
		foreach (CollectablePart item in enumerable)
		{
			item.gameObject.SetActive(value: true);
		}
		IEnumerable<CollectablePart> enumerable2 = parts.OfType<CollectablePart>();
		foreach (CollectablePart item2 in enumerable2)
		{
			item2.Init();
		}
		IEnumerable<CollectablePart> enumerable3 = parts.OfType<CollectablePart>();
		foreach (CollectablePart item3 in enumerable3)
		{
			item3.gameObject.SetActive(!propHandle.p->data.multiPart.getCollected(item3.partIndex));
		}
	}

	public string CanCollectPart(CollectablePart part)
	{
		return part.ErrorMessage();
	}

	public void CollectPart(CollectablePart part)
	{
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
		IEnumerable<CollectablePart> enumerable = parts.OfType<CollectablePart>();
		foreach (CollectablePart item in enumerable)
		{
			if (item.gameObject.activeSelf && propHandle.p->data.multiPart.getCollected(item.partIndex))
			{
				item.PlayRemoteTakenEffect();
				item.gameObject.SetActive(value: false);
			}
		}
	}

	protected unsafe void placePartsInRandomSlots(Transform[] slotPool, int groupSize = 1, int partCount = -1)
	{
		CollectablePart[] array = (from p in parts.OfType<CollectablePart>()
			orderby p.partIndex
			select p).ToArray();
		if (partCount >= 0 && partCount < array.Length)
		{
			array = array.Take(partCount).ToArray();
		}
		int[] array2 = Enumerable.Range(0, slotPool.Length).ToArray();
		int num = array.Length / groupSize;
		for (int num2 = slotPool.Length - 1; num2 >= slotPool.Length - num; num2--)
		{
			int stableRange = StableRandom.GetStableRange(propHandle.p->position, 0, num2, true, (uint)num2);
			int num3 = array2[num2];
			array2[num2] = array2[stableRange];
			array2[stableRange] = num3;
		}
		for (int i = 0; i < num; i++)
		{
			Transform transform = slotPool[array2[slotPool.Length - num + i]];
			if (transform != null)
			{
				for (int j = 0; j < groupSize; j++)
				{
					CollectablePart collectablePart = array[i * groupSize + j];
					if (!(collectablePart == null))
					{
						collectablePart.transform.position = transform.position;
						collectablePart.transform.rotation = transform.rotation;
					}
				}
			}
		}
	}
}
