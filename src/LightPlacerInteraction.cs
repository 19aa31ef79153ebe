/*
 * Places lamps on the surface under the cursor and removes lamps the cursor points at. A left
 * click queues a PlacePropWithCostData action for a PlaceableLamp aligned to the surface normal,
 * but only while the inventory holds a LightUnit. A right click disintegrates the lamp hit by the
 * first raycast within reach.
 */
using UnityEngine.UIElements;

public class LightPlacerInteraction : InteractionMode
{
    public override ResearchId requiredResearch => ResearchId.LightPlacement;
    public override string GetUIID() => "light-mode";
    public override string GetEnglishName() => "Spawn Light mode";

    public override bool ModeUpdate()
    {
        var placement = Utils.GetAttachSurfaceAtCursor(interactDistance, null);

        PlaceableLampBehavior lampUnderCursor = null;

        // The place prompt depends only on a valid surface, not on having a LightUnit in stock.
        gameHud.ChangeLeftClickPrompt(placement.valid ? "Place Light": "", true, "", false);
        
        // Detect a lamp under the cursor
        if (PiperMain.p.game.playerObject.raycastHitsCount > 0 && PiperMain.p.game.playerObject.raycastHits[0].distance <= interactDistance)
        {
            lampUnderCursor = Utils.getPropBehaviour<PlaceableLampBehavior>(PiperMain.p.game.playerObject.raycastHits[0].transform);
        }

        gameHud.ChangeRightClickPrompt(lampUnderCursor != null ? "Remove Lamp": "", true, "", false);

        if (InputFixed.GetMouseButtonDown(0) && placement.valid && PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.LightUnit) > 0)
        {
            PiperMain.p.game.inputActionManager.add(new PlacePropWithCostData()
            {
                propPrototypeId = PropPrototypeId.PlaceableLamp,
                position = placement.position,
                eulerRotation = Utils.alignObjectToSurface(placement.normal),
            });
            
            return true;
        }
        
        // This is checked after placement, so a frame with both buttons pressed, a valid surface
        // and stock in hand only places.
        if (InputFixed.GetMouseButtonDown(1) && lampUnderCursor != null)
        {
            lampUnderCursor.GetComponent<IDisintegrate>().Disintegrate(this);
            return true;
        }
        return false;
    }
}
