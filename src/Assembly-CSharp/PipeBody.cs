/*
 * Draws one placed pipe between the two connection points of a connection pair, reading their
 * positions and contents from the game world. setup must run first: it stores the pair, places the
 * object at point a, builds the mesh and creates the property block that SetMaterial reuses, so an
 * Update before setup would hit a null block. After that, Update refreshes the fluid material on a
 * staggered schedule. Tooltip calls go to a PipeTooltipProvider made on demand.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Renders the actual placed pipe in its final form.
/// </summary>
public class PipeBody : PipeBase, TooltipProvider
{
    // Internal
    public ConnectionPair connection;
    public GameObject RingPrefab = null!;
    public float ringsPerLength;

    private List<Transform> ringTFs = null!;
    private MaterialPropertyBlock contentsBlock = null!;
    private PipeTooltipProvider? _tooltipProvider;

    public void setup(ConnectionPair connection, bool isNewPlacement)
    {
        this.connection = connection;

        unsafe
        {
            var aPoint = PiperMain.p.game.world.get(this.connection.a);
            var bPoint = PiperMain.p.game.world.get(this.connection.b);
            var aPos = aPoint->getPosition(PiperMain.p.game.world);
            var bPos = bPoint->getPosition(PiperMain.p.game.world);

            if (isNewPlacement)
            {
                // The sound plays at the midpoint, e.g. points (0,0,0) and (4,0,0) give (2,0,0).
                var position = (aPos + bPos) / 2;

                PiperMain.p.game.soundEffectManager.playOnce(
                    "PlacePipe",
                    position,
                    128
                );
            }

            transform.position = aPos;
            SetPipeMesh(aPos, bPos);

            contentsBlock = new MaterialPropertyBlock();
        }
    }

    public unsafe void SetMaterial()
    {
        // Only point a is read, for both the scroll speed and the fluid type. The fluid scrolls at
        // -0.2 while a is consuming and stands still otherwise.
        var scrollSpeed = PiperMain.p.game.world.get(connection.a)->consuming
            ? -0.2f
            : 0f;

        var currentItemType = PiperMain.p.game.world.get(connection.a)->currentItemType;
        var emissive =
              (Vector4)FluidPrototypes.instance[currentItemType].color
            * 2f;
        // The RGB is the fluid colour doubled; w is 0 when there is no fluid and 1 otherwise.
        emissive.w = currentItemType == FluidPrototypeId.None ? 0f : 1f;

        foreach (var renderer in GetComponentsInChildren<MeshRenderer>())
        {
            // Reading the renderer's block first keeps any other properties already set on it, so
            // only these two values are overwritten.
            renderer.GetPropertyBlock(contentsBlock);
            contentsBlock.SetFloat("_ScrollSpeed", scrollSpeed);
            contentsBlock.SetVector("_EmissionColor", emissive);
            renderer.SetPropertyBlock(contentsBlock);
        }
    }

    private void OnDisable()
    {
        if (ringTFs != null)
        {
            foreach (var item in ringTFs)
            {
                DestroyImmediate(item.gameObject);
            }

            ringTFs.Clear();
        }
    }

    private void Update()
    {
        var healingDatum = 6ul;

        // The refresh runs only when the entity id and the tick give the same remainder mod 6,
        // which spreads pipes over ticks. For example, id 14 (remainder 2) refreshes on ticks 2, 8
        // and 14.
        if (EntityId.ToULong(gameObject.GetEntityId()) % healingDatum !=
            PiperMain.p.game.world.data.currentTick % healingDatum)
        {
            return;
        }

        SetMaterial();
    }

    public override unsafe float CurrentPipeLength()
    {
        // This is the straight-line distance between the two points, e.g. (0,0,0) to (3,4,0) gives
        // 5.
        var aWorldPos = PiperMain.p.game.world.get(connection.a)->getPosition(PiperMain.p.game.world);
        var bWorldPos = PiperMain.p.game.world.get(connection.b)->getPosition(PiperMain.p.game.world);

        return Vector3.Distance(aWorldPos, bWorldPos);
    }

    /***** <TP> *****/
    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        // A new provider replaces the old one on every call, so updateTooltips does nothing until
        // this has run.
        _tooltipProvider = new PipeTooltipProvider(connection);
        return _tooltipProvider.createTooltips(requestedTags);
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        _tooltipProvider?.updateTooltips(requestedTags);
    }
    /***** </TP> *****/
}
