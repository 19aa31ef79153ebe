/*
 * Builds and refreshes the hover tooltips for one connection point, reached through its stored
 * handle. createTooltips follows the point to its node and prop, then chooses which tooltips to
 * show from the prop prototype and the point's position. It keeps the main tooltip and any fluid
 * list element in fields. updateTooltips refreshes only those kept elements, so it has no effect
 * before createTooltips runs.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;

public class ConnectionPointTooltipProvider : TooltipProvider
{
    public ConnectionPointHandle pointHandle { get; private set; }
    
    public ConnectionPointTooltipProvider(ConnectionPointHandle pointHandle)
    {
        this.pointHandle = pointHandle;
    }

    private ConnectionPointTooltip _cpTooltip;
    private TooltipElement _fluidListTooltip;

    public unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        // Without the PipeConnection tag, nothing is shown.
        if (!requestedTags.HasFlag(TooltipRequestTags.PipeConnection))
        {
            return new List<VisualElement>();
        }
        
        ConnectionPoint* point = pointHandle.p;
        Node* node = point->owner.p;
        Prop* prop = node->owner.p;

        bool isCannedFoodMachine = prop->prototypeId == PropPrototypeId.EndGoalSink;
        // Only input slot 0 on node 0 of a HabPanel3 counts, whereas the EndGoalSink check covers
        // all of its points.
        bool isHabPanelInput = prop->prototypeId == PropPrototypeId.HabPanel3
                               && node == prop->getNode(0).p
                               && point->indexInOwner == 0;
        bool usePipeTooltip = isCannedFoodMachine || isHabPanelInput;

        // Unpacker lists apply to inputs on any node; Decrypter lists apply only to inputs on node
        // 0.
        bool isUnpackerFluidList = prop->prototypeId == PropPrototypeId.UnpackerBooster
                                   && (point->connectionType == ConnectionPointType.Input);

        bool isDecrypterFluidList = prop->prototypeId == PropPrototypeId.Decrypter
                                    && node == prop->getNode(0).p
                                    && point->connectionType == ConnectionPointType.Input;

        bool useResourceTooltips = usePipeTooltip || isUnpackerFluidList || isDecrypterFluidList;
        _cpTooltip = ConnectionPointTooltip.Create(point->getHandleToSelf(), useResourceTooltips, isCannedFoodMachine, isDecrypterFluidList);

        var tooltipList = new List<VisualElement>() { _cpTooltip };

        // Cleared so that a list from an earlier call is not refreshed against this point.
        _fluidListTooltip = null;
        if (isCannedFoodMachine)
        {
            _fluidListTooltip = EndGoalSinkTooltipProvider.BuildFluidListTooltip();
            tooltipList.Add(_fluidListTooltip);
        }
        else if (isUnpackerFluidList)
        {
            _fluidListTooltip = UnpackerBoosterTooltipProvider.BuildFluidListTooltip();
            tooltipList.Add(_fluidListTooltip);
        }
        else if (isDecrypterFluidList)
        {
            _fluidListTooltip = DecrypterTooltipProvider.BuildFluidListTooltip();
            tooltipList.Add(_fluidListTooltip);
        }
        else if (!useResourceTooltips
                 && prop->prototypeId != PropPrototypeId.HabPanel3
                 && point->connectionType == ConnectionPointType.Input
                 && point->staticItemType != FluidPrototypeId.None)
        {
            // Plain inputs with a fixed fluid get a fluid info tooltip; it is not stored, so
            // updateTooltips leaves it unchanged.
            tooltipList.Add(FluidInfoTooltip.Create(point->staticItemType));
        }

        return tooltipList;
    }

    public unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        if (!requestedTags.HasFlag(TooltipRequestTags.PipeConnection))
        {
            return;
        }
        
        ConnectionPoint* point = pointHandle.p;
        _cpTooltip?.Update(point->getHandleToSelf());

        if (_fluidListTooltip != null)
        {
            Prop* prop = (*point).owner.p->owner.p;
            // Only three cases store a list, so any other prop reaching this point is the
            // EndGoalSink.
            if (prop->prototypeId == PropPrototypeId.UnpackerBooster)
            {
                UnpackerBoosterTooltipProvider.UpdateFluidListTooltip(_fluidListTooltip, point);
            }
            else if (prop->prototypeId == PropPrototypeId.Decrypter)
            {
                DecrypterTooltipProvider.UpdateFluidListTooltip(_fluidListTooltip, point);
            }
            else
            {
                EndGoalSinkTooltipProvider.UpdateFluidListTooltip(_fluidListTooltip, point);
            }
        }
    }
}
