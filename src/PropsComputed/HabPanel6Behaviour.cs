/// <summary>
/// Binds the HabPanel6 prototype to the base prop behaviour unchanged.
/// </summary>
public class HabPanel6Behaviour : PropBehaviour
{
	public HabPanel6Behaviour()
		: base(PropPrototypeId.HabPanel6)
	{
	}
}
