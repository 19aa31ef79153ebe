/*
 * Multi-part collectable for the deck lathe prototype, with no behaviour beyond the base.
 */
using UnityEngine;

public class DeckLatheBehaviour : MultiPartCollectable
{
	public DeckLatheBehaviour()
		: base(PropPrototypeId.DeckLathe)
	{
	}
}
