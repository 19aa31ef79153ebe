/*
 * Drives the visuals and player interaction of a door prop from the door record reached through
 * propHandle, and builds its hover tooltips. resetVisualisation snaps every indicator, panel and
 * sector material to the stored state, while Update refreshes the indicators each frame from the
 * same record. Access checks go through hasSufficientAccess against the current world.
 * ErrorMessage is shared by the primary verb and the highlight, so both agree on whether the door
 * can be opened. Opening is requested by queuing an OpenDoorData input action rather than by
 * writing door state here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

[SelectionBase]
public abstract class DoorBehaviour : PropBehaviour, IInteractable, IGetHighlighted
{
    public BaseIndicator doorAnimIndicator;
    public BaseIndicator doorAccessPossibleIndicator;
    public BaseStep accessStateIndicator;
    public Material[] sectorMaterials;
    public GameObject[] panelObjects;
    public HologramObject highlight;
    public BaseIndicator openIndicator;
    public GameObject directOpenObject;
    // ----------------------------------- editor parameters ---------------------------------------
    public SectorId _editorOnlySector = SectorId.None;
    public InventoryItemPrototypeId _editorOnlyRequiredItem = InventoryItemPrototypeId.HackSpike;
    public int _editorOnlyAccessLevel;
    public bool _editorOnlyDoorStartsOpen;

    /// <summary>
    /// Resolves editor-provided access level to canonical (sector, level) form.
    /// </summary>
    public static (SectorId sector, int accessLevel) ResolveEditorAccess(
        ResearchId legacyResearch,
        SectorId editorSector,
        int editorAccessLevel)
    {
        // None and Base keep the editor's own sector and level unchanged.
        if (legacyResearch == ResearchId.None || legacyResearch == ResearchId.Base)
        {
            return (editorSector, editorAccessLevel);
        }

        // TemperatureSplitting is the only research mapped to a fixed pair, (Maintenance, 1). Any
        // other research falls back to the editor values, e.g. a research other than
        // TemperatureSplitting with (sector X, 3) returns (X, 3).
        switch (legacyResearch)
        {
            case ResearchId.TemperatureSplitting:
                return (SectorId.Maintenance, 1);
            default:
                return (editorSector, editorAccessLevel);
        }
    }

    protected DoorBehaviour(PropPrototypeId propPrototypeId) : base(propPrototypeId)
    {
    }


    /// <summary>
    /// Indicators get true as their second argument here, where Update passes false. The highlight
    /// is switched off, so a reset door never starts highlighted.
    /// </summary>
    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        var doorOpen = propHandle.p->data.door.doorOpen;
        doorAnimIndicator.SetState(doorOpen, true);

        var sector = propHandle.p->data.door.sector;
        if (directOpenObject != null)
        {
            directOpenObject.SetActive(propHandle.p->data.door.opensDirectly);

        }
        // The open indicator is forced off on reset; Update later lights it only for an open door
        // that requires an item.
        openIndicator?.SetState(false, true);

        if (doorAccessPossibleIndicator != null)
        {
            var activeAccess = propHandle.p->data.door.hasSufficientAccess(PiperMain.p.game.world);
            doorAccessPossibleIndicator.SetState(activeAccess, true);
        }

        if (accessStateIndicator != null)
        {
            // The state is written directly and Init applied, rather than going through SetState
            // as Update does.
            accessStateIndicator.state = ComputeAccessState();
            accessStateIndicator.Init();
        }

        if (highlight != null)
        {
            highlight.SetState(false);
            highlight.HologramVisibility(false);
        }

        // Control panels
        if (panelObjects != null)
        {
            // Panel 1
            if (panelObjects.Length > 0 && panelObjects[0] != null)
            {
                var p1Active = propHandle.p->data.door.panel1Active;
                panelObjects[0].SetActive(p1Active);
                // Position and rotation come from the door record and are applied only while the
                // panel is shown; a hidden panel keeps whatever transform it had.
                if (p1Active)
                {
                    // Update panel position and rotation from door data
                    panelObjects[0].transform.localPosition = propHandle.p->data.door.panel1Pos;
                    panelObjects[0].transform.localEulerAngles = propHandle.p->data.door.panel1Rot;
                }
            }

            // Panel 2
            if (panelObjects.Length > 1 && panelObjects[1] != null)
            {
                var p2Active = propHandle.p->data.door.panel2Active;
                panelObjects[1].SetActive(p2Active);
                if (p2Active)
                {
                    // Update panel position and rotation from door data
                    panelObjects[1].transform.localPosition = propHandle.p->data.door.panel2Pos;
                    panelObjects[1].transform.localEulerAngles = propHandle.p->data.door.panel2Rot;
                }
            }

            // The sector's enum value indexes sectorMaterials, so a material is used only if the
            // array is long enough: a sector cast to 3 needs at least 4 entries. SectorId.None
            // skips tinting altogether.
            if (sector != SectorId.None && sectorMaterials.Length > (int)sector)
            {
                var material = sectorMaterials[(int)sector];
                if (panelObjects.Length > 0 && panelObjects[0] != null)
                    panelObjects[0].GetComponent<DoorControlPanel>().SetSectorMaterial(material);
                if (panelObjects.Length > 1 && panelObjects[1] != null)
                    panelObjects[1].GetComponent<DoorControlPanel>().SetSectorMaterial(material);
            }
        }

        // The direct-open object is tinted only for doors that open directly, and only if it
        // carries a DoorControlPanel.
        if (propHandle.p->data.door.opensDirectly && directOpenObject != null && sector != SectorId.None && sectorMaterials.Length > (int)sector)
        {
            var panel = directOpenObject.GetComponent<DoorControlPanel>();
            if (panel != null)
            {
                var material = sectorMaterials[(int)sector];
                panel.SetSectorMaterial(material);
            }
        }

        // Every DoorSectorMaterialChanger under the door gets the same sector material, under the
        // same bounds rule.
        if (sector != SectorId.None && sectorMaterials.Length > (int)sector)
        {
            var material = sectorMaterials[(int)sector];
            var changers = GetComponentsInChildren<DoorSectorMaterialChanger>();
            foreach (var changer in changers)
            {
                changer.SetMaterial(material);
            }
        }
    }

    /// <summary>
    /// Runs each frame, passing false as the indicators' second argument, the per-frame counterpart
    /// of the true used in resetVisualisation.
    /// </summary>
    public override unsafe void Update()
    {
        var doorOpen = propHandle.p->data.door.doorOpen;
        doorAnimIndicator.SetState(doorOpen, false);

        // Lit only while a door that requires an item stands open; a door with no required item
        // never lights it.
        if (openIndicator != null)
            openIndicator.SetState(
                propHandle.p->data.door.requiredItem != InventoryItemPrototypeId.None &&
                doorOpen, false);

        if (doorAccessPossibleIndicator != null)
        {
            var activeAccess = propHandle.p->data.door.hasSufficientAccess(PiperMain.p.game.world);
            doorAccessPossibleIndicator.SetState(activeAccess, false);
        }

        accessStateIndicator?.SetState(ComputeAccessState());
    }

    /// <summary>
    /// Open is checked first, so an open door reads 2 whatever the access. A closed door reads 1 if
    /// the world grants access and 0 if not.
    /// </summary>
    private unsafe int ComputeAccessState()
    {
        if (propHandle.p->data.door.doorOpen)
            return 2;
        return propHandle.p->data.door.hasSufficientAccess(PiperMain.p.game.world) ? 1 : 0;
    }

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        // Doors that need an item show "Hack" and all others show "Open". The action is enabled
        // exactly when ErrorMessage returns an empty string.
        text = propHandle.p->data.door.requiredItem == InventoryItemPrototypeId.None ? "Open" : "Hack";
        errorMessage = ErrorMessage();
        actionEnabled = errorMessage == "";
    }

    /// <summary>
    /// Access is checked before items, so a door lacking both reports only "Insufficient access".
    /// An item door passes only while the inventory holds at least one of that item; with zero it
    /// returns "Requires 1x " plus the item's name.
    /// </summary>
    public unsafe string ErrorMessage()
    {
        var hasSufficientAccess = propHandle.p->data.door.hasSufficientAccess(PiperMain.p.game.world);
        if (!hasSufficientAccess)
        {
            return "Insufficient access";
        }

        var requiredItemPrototypeId = propHandle.p->data.door.requiredItem;
        var requiredItemName = "";
        if (requiredItemPrototypeId != InventoryItemPrototypeId.None)
        {
            requiredItemName = InventoryItemPrototypes.instance[requiredItemPrototypeId].name;
        }

        if (requiredItemPrototypeId != InventoryItemPrototypeId.None &&
            PiperMain.p.game.world.data.inventory.getCount(requiredItemPrototypeId) == 0)
        {
            return "Requires 1x " + requiredItemName;
        }

        return "";
    }

    /// <summary>
    /// Queues an OpenDoorData request naming this prop instead of changing the door record here.
    /// The HUD tooltip is then flagged dirty so it is rebuilt.
    /// </summary>
    public void Interact(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new OpenDoorData
        {
            prop = new PropNetworkIdentifier(this)
        });
        Object.FindAnyObjectByType<GameHud>().MarkTooltipDirty();
    }

    /// <summary>
    /// Highlighting needs finger interaction and a closed door that opens directly. IsInteractable
    /// below drops the finger check, so other modes can interact without a highlight.
    /// </summary>
    public unsafe bool IsHighlightable(InteractionMode interactionMode)
    {
        return interactionMode is FingerInteraction &&
            propHandle.p->data.door.opensDirectly &&
            !propHandle.p->data.door.doorOpen;
    }

    public unsafe bool IsInteractable(InteractionMode interactionMode)
    {
        return propHandle.p->data.door.opensDirectly && !propHandle.p->data.door.doorOpen;
    }

    /// <summary>
    /// Repeats the IsHighlightable conditions before touching the hologram. The hologram's state
    /// reflects whether ErrorMessage is empty, and it becomes visible only for doors that require
    /// an item.
    /// </summary>
    public unsafe void HighlightOn()
    {
        if (highlight == null)
        {
            return;
        }

        if (!propHandle.p->data.door.opensDirectly)
        {
            return;
        }
        
        var doorOpen = propHandle.p->data.door.doorOpen;
        if (doorOpen)
        {
            return;
        }
        
        highlight.SetState(ErrorMessage() == "");
        highlight.HologramVisibility(propHandle.p->data.door.requiredItem != InventoryItemPrototypeId.None);
    }

    /// <summary>
    /// Only hides the hologram; its state is set again by the next HighlightOn or
    /// resetVisualisation.
    /// </summary>
    public void HighlightOff()
    {
        if (highlight == null)
        {
            return;
        }
        highlight.HologramVisibility(false);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}

/// <summary>
/// Refund requests take priority. Normal requests list the access and item tooltips, and only for a
/// closed door.
/// </summary>
public class DoorTooltipProvider : PropTooltipProvider
{
    /// <summary>
    /// Cached so updateTooltips can refresh the door tooltip; both caches are cleared on every
    /// normal createTooltips call.
    /// </summary>
    private DoorTooltip _doorTooltip;
    private ItemInfoTooltip _itemTooltip;

    public DoorTooltipProvider(PropHandle propHandle) : base(propHandle)
    {
    }

    public override unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        // A refund request is answered on its own, even if Normal is also set. It yields an empty
        // list for non-refundable props.
        if (requestedTags.HasFlag(TooltipRequestTags.PropRefund))
        {
            if (!isRefundable)
            {
                return new List<VisualElement>();
            }
            return new List<VisualElement>
            {
                PropRefundInfoTooltip.Create(propHandle)
            };
        }

        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
        {
            return new List<VisualElement>();
        }

        _doorTooltip = null;
        _itemTooltip = null;

        var result = new List<VisualElement>();

        // An open door shows nothing and leaves both caches null, so updateTooltips then does
        // nothing.
        var doorOpen = propHandle.p->data.door.doorOpen;
        if (doorOpen)
        {
            return result;
        }

        // Access counts only with a real sector and a level above 0. A door in a sector at level 0
        // with no required item gets no tooltips at all, while a hack door gets the door tooltip
        // followed by the required item's info.
        var requiresAccess = propHandle.p->data.door.sector != SectorId.None && propHandle.p->data.door.accessLevel > 0;
        var requiresHack = propHandle.p->data.door.requiredItem != InventoryItemPrototypeId.None;
        if (requiresAccess || requiresHack)
        {
            _doorTooltip = DoorTooltip.Create(propHandle);
            result.Add(_doorTooltip);
        }

        if (requiresHack)
        {
            _itemTooltip = ItemInfoTooltip.Create(propHandle.p->data.door.requiredItem);
            result.Add(_itemTooltip);
        }

        return result;
    }

    /// <summary>
    /// Only the door tooltip is refreshed; the item tooltip stays as created.
    /// </summary>
    public override unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
        {
            return;
        }

        if (_doorTooltip != null)
        {
            _doorTooltip.Update(propHandle);
        }
    }
}

/// <summary>
/// Each concrete door only binds its prototype id; all visuals and interaction come from
/// DoorBehaviour.
/// </summary>
public class DoorGarageItemBehaviour : DoorBehaviour
{
    public DoorGarageItemBehaviour() : base(PropPrototypeId.DoorGarageItem)
    {
    }
}

public class DoorHatchBehaviour : DoorBehaviour
{
    public DoorHatchBehaviour() : base(PropPrototypeId.DoorHatch)
    {
    }
}

public class DoorMaintBehaviour : DoorBehaviour
{
    public DoorMaintBehaviour() : base(PropPrototypeId.DoorMaint)
    {
    }
}

public class DoorSingleGlassBehaviour : DoorBehaviour
{
    public DoorSingleGlassBehaviour() : base(PropPrototypeId.DoorSingleGlass)
    {
    }
}

public class DoorSingleItemBehaviour : DoorBehaviour
{
    public DoorSingleItemBehaviour() : base(PropPrototypeId.DoorSingleItem)
    {
    }
}

public class DoorTriplePanelBehaviour : DoorBehaviour
{
    public DoorTriplePanelBehaviour() : base(PropPrototypeId.DoorTriplePanel)
    {
    }
}
