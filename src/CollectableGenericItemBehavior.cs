/// <summary>
/// Generic collectable whose first Update hides child 0 and shows the child named after the prop's
/// given item. visSet then blocks any later pass, even when no child name matched.
/// </summary>
public class CollectableGenericItemBehavior : CollectableItemBehavior
{
	public bool visSet;

	public CollectableGenericItemBehavior()
		: base(PropPrototypeId.CollectableGeneric)
	{
	}

	public unsafe override void Update()
	{
		base.Update();
		if (visSet)
		{
			return;
		}
		InventoryItemPrototypeId givenItem = propHandle.p->data.collectable.givenItem;
		for (int i = 0; i < base.transform.childCount; i++)
		{
			if (base.transform.GetChild(i).gameObject.name == givenItem.ToString())
			{
				base.transform.GetChild(0).gameObject.SetActive(value: false);
				base.transform.GetChild(i).gameObject.SetActive(value: true);
				break;
			}
		}
		visSet = true;
	}
}
