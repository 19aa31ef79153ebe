/// <summary>
/// Refreshable loot prop bound to the LootablePanel prototype, adding nothing.
/// </summary>
public class LootablePanelBehavior : RefreshableLootBehavior
{
	public LootablePanelBehavior()
		: base(PropPrototypeId.LootablePanel)
	{
	}
}
