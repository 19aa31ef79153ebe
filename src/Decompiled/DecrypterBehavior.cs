public class DecrypterBehavior : PropBehaviour, IAmMovable
{
	public DecrypterBehavior()
		: base(PropPrototypeId.Decrypter)
	{
	}

	public override bool IsRefundable => true;

	PropHandle IAmMovable.GetHandle()
	{
		return ((PropBehaviour)this).propHandle;
	}

	UnityEngine.GameObject IAmMovable.GetGameObject()
	{
		return ((PropBehaviour)this).gameObject;
	}

	public override void updateVisualisation()
	{
		base.updateVisualisation();
	}
}
