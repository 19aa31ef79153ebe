/// <summary>
/// Refundable decrypter prop that exposes its handle and game object through explicit IAmMovable
/// methods; its visual update only defers to the base.
/// </summary>
public class DecrypterBehavior : PropBehaviour, IAmMovable
{
	public DecrypterBehavior()
		: base(PropPrototypeId.Decrypter)
	{
	}

	public override bool IsRefundable => true;

	PropHandle IAmMovable.GetHandle()
	{
		return propHandle;
	}

	UnityEngine.GameObject IAmMovable.GetGameObject()
	{
		return gameObject;
	}

	public override void updateVisualisation()
	{
		base.updateVisualisation();
	}
}
