/*
 * Drives the scene object for one connection point of a node. setup stores the owning NodeBody and
 * slot index, and every other method reaches the simulation's ConnectionPoint by pointer through
 * that pair, so setup must run first. Update runs on one tick in six for each object. It tints the
 * fluid mesh by the point's item type, then plays or stops the input and output particles
 * according to the connection state. The class also answers connection checks and passes tooltip
 * work to a ConnectionPointTooltipProvider that it creates on demand.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UIElements;
using UnityEngine.Serialization;
using Random = Unity.Mathematics.Random;
using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;

public class ConnectionPointBody : MonoBehaviour, TooltipProvider
{
    [FormerlySerializedAs("pipeType")]
    public PipeType editorOnly_pipeType;
    [FormerlySerializedAs("connectionPointType")]
    public ConnectionPointType editorOnly_connectionPointType;
    [FormerlySerializedAs("fluidType")]
    public FluidPrototypeId editorOnly_fluidType;

    [HideInInspector]
    public NodeBody owner;

    [HideInInspector]
    public int indexInOwner;

    public MeshRenderer fluidRenderer;
    public int fluidMatIndex;
    MaterialPropertyBlock contentsBlock;

    public ParticleSystem inputParticles;
    public ParticleSystem outputParticles;
    
    public Transform hologramArrow;
    private ConnectionPointTooltipProvider _tooltipProvider;

    /// <summary>
    /// Looks the point up again on every call through the owner's node, so the result reflects the
    /// current simulation state.
    /// </summary>
    public unsafe ConnectionPoint* getConnectionPoint()
    {
        return owner.getNode()->getConnectionPoint(indexInOwner).p;
    }

    public unsafe void setup(NodeBody owner, int indexInOwner)
    {
        this.owner = owner;
        this.indexInOwner = indexInOwner;

        // Every later SetMaterial call reuses this property block, so SetMaterial depends on setup
        // having created it.
        contentsBlock = new MaterialPropertyBlock();
        SetArrowVisability(false);

        // Scale is four times the pipe radius on every axis; a radius of 0.1 would give a uniform
        // scale of 0.4.
        float radius = Constants.pipeTypeRadii[(*getConnectionPoint()).pipeType] * 4f;
        transform.localScale = new Vector3(radius, radius, radius);
    }

    public bool CanConnectTo(ConnectionPointBody other)
    {
        // Same piper
        if (other == this)
            return false;

        // Both ends must be free: a point that already has a connection refuses a second one.
        return !IsAlreadyConnected() && !other.IsAlreadyConnected();
    }

    public unsafe bool IsAlreadyConnected()
    {
        return (*getConnectionPoint()).connectedTo != null;
    }
    
    public void SetArrowVisability(bool visable)
    {
        if (hologramArrow == null)
            return;
        
        hologramArrow.gameObject.SetActive(visable);
        
    }



    public unsafe void Update()
    {
        //only update every few ticks, staggered per object
        ulong randomDivisor = 6;
        // Objects are spread over six tick phases by entity id: an id of 14 gives 14 % 6 = 2, so
        // that object refreshes on ticks 2, 8, 14 and so on.
        if (EntityId.ToULong(gameObject.GetEntityId()) % randomDivisor != PiperMain.p.game.world.data.currentTick % randomDivisor)
            return;

        ConnectionPoint* connectionPoint = getConnectionPoint();
        // Tinting happens for every type: inputs show the fluid they accept and other points show
        // the fluid currently in them. After that, intermediate points and bodies missing either
        // particle system stop.
        bool isConnected = connectionPoint->connectedTo != null;

        //set the color
        if (connectionPoint->connectionType == ConnectionPointType.Input)
            SetMaterial(connectionPoint->staticItemType);
        else
            SetMaterial(connectionPoint->currentItemType);

        //if this pipepoint is intermediate, we're done
        if (connectionPoint->connectionType == ConnectionPointType.IntermediateConnection)
            return;

        //if there are no particle emitters, we're done
        if (inputParticles == null || outputParticles == null)
            return;

        //set the particles
        if (!isConnected)
        {
            bool satisfied = connectionPoint->satisfied;

            // Unconnected outputs emit only while satisfied, and unconnected inputs always emit;
            // any other type leaves the particles as they are.
            switch (connectionPoint->connectionType)
            {
                case ConnectionPointType.Output:
                    if (satisfied)
                    {
                        SetParticleColor(connectionPoint->staticItemType);
                        outputParticles.Play();
                    }
                    else
                    {
                        outputParticles.Stop();
                    }
                    break;

                case ConnectionPointType.Input:
                    SetParticleColor(connectionPoint->staticItemType);
                    inputParticles.Play();
                    break;
            }
        }
        else
        {
            // Once connected, both systems stop, and Clear removes particles already emitted so
            // none linger.
            inputParticles.Stop();
            inputParticles.Clear();
            outputParticles.Stop();
            outputParticles.Clear();
        }
    }

    //set the emission color on the mesh to match a fluid type
    public void SetMaterial(FluidPrototypeId iType)
    {
        if (fluidRenderer == null)
            return;

        //doubling the emission color helps with bloom
        Vector3 color3 = FluidPrototypes.instance[iType].color;
        // Doubling RGB: a colour of (0.5, 0.2, 0.1) becomes (1, 0.4, 0.2), and w becomes 1 unless
        // the type is None.
        Vector4 color = color3;
        color.x *= 2;
        color.y *= 2;
        color.z *= 2;

        //nothing has no emission
        color.w = iType == FluidPrototypeId.None ? 0 : 1;

        // Reading the existing block first keeps the slot's other properties, so only scroll speed
        // and emission colour are overwritten.
        fluidRenderer.GetPropertyBlock(contentsBlock,fluidMatIndex);
        contentsBlock.SetFloat("_ScrollSpeed", 0f);
        contentsBlock.SetVector("_EmissionColor", color);
        fluidRenderer.SetPropertyBlock(contentsBlock,fluidMatIndex);
    }

    //set the particles to match a fluid type
    public void SetParticleColor(FluidPrototypeId iType)
    {
        // startColor is a value copy, so each edited copy is assigned back to its module at the
        // end.
        ParticleSystem.MainModule outMain = outputParticles.main;
        var outColor = outMain.startColor;
        ParticleSystem.MainModule inMain = inputParticles.main;
        var inColor = inMain.startColor;
        Vector4 color3 = (Vector3)FluidPrototypes.instance[iType].color;
        inColor.color = color3;
        outColor.color = color3;
        outMain.startColor = outColor;
        inMain.startColor = inColor;
    }

    public unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        // Each request replaces any earlier provider with a fresh one, and updateTooltips does
        // nothing until this has run once.
        _tooltipProvider = new ConnectionPointTooltipProvider(getConnectionPoint()->getHandleToSelf());
        return _tooltipProvider.createTooltips(requestedTags);
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        _tooltipProvider?.updateTooltips(requestedTags);
    }
}
