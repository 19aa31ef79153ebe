/*
 * Shows a placement hologram for a two-point prop, either a connector rack or a portable workshop.
 * Before the source instance's components are destroyed, OnBeforeComponentsDestroyed keeps the
 * transforms and settings that the layout needs. Configure then lays the prop out between a near
 * and a far point. For a workshop it also adds child slot holograms, which SetState and
 * OnHologramDestroyed keep in step with the main hologram.
 */
using System.Collections.Generic;
using UnityEngine;

public class TwoPointPropHologram : HologramProp
{
    private PropPrototypeId _propId = PropPrototypeId.None;
    private Transform _bar;
    private Transform _end;
    private List<Transform> _connectorNodes = new List<Transform>();

    private Transform _buttons;
    private List<PropPrototypeId> _buildable;
    private Vector3 _slotHologramPosition;  // the inner slot hologram's position, in the template's frame
    private Quaternion _slotHologramRotation = Quaternion.identity;  // in the template's frame
    private float _slotHologramScale = 1f;
    private readonly List<HologramProp> _slotHolograms = new List<HologramProp>();
    private readonly List<Transform> _slots = new List<Transform>();  // every slot of the workshop being placed, the near one first
    /// <summary>
    /// Remembered so that slot holograms spawned later by ConfigureWorkshop take on the current
    /// state.
    /// </summary>
    private bool _state = true;

    /// <summary>
    /// A rack returns early, so a rack never fills the workshop fields, and a workshop never fills
    /// _end or the connector nodes.
    /// </summary>
    protected override void OnBeforeComponentsDestroyed(GameObject instance)
    {
        ConnectorRackBehaviour rack = instance.GetComponent<ConnectorRackBehaviour>();
        if (rack != null)
        {
            _propId = rack.PropPrototypeId;
            _bar = rack.bar;
            _end = rack.end;
            _connectorNodes = rack.connectorNodeTransforms();
            return;
        }
        PortableWorkshopBehaviour workshop = instance.GetComponent<PortableWorkshopBehaviour>();
        if (workshop == null)
        {
            return;
        }
        _propId = workshop.PropPrototypeId;
        _bar = workshop.bar;
        _buttons = workshop.buttons;
        _buildable = new List<PropPrototypeId>(workshop.buildable);
        Transform template = workshop.slotTemplate.transform;
        Transform inner = workshop.slotTemplate.hologram.transform;
        _slotHologramScale = workshop.slotTemplate.hologram.scale;
        // Both the offset and the rotation are made relative to the slot template so that each
        // placed slot's transform can reapply them.
        _slotHologramPosition = template.InverseTransformPoint(inner.position);
        _slotHologramRotation = Quaternion.Inverse(template.rotation) * inner.rotation;
    }

    protected override void OnHologramDestroyed()
    {
        base.OnHologramDestroyed();
        // Entries already destroyed elsewhere compare equal to null in Unity, so they are skipped.
        foreach (HologramProp hologram in _slotHolograms)
        {
            if (hologram == null)
            {
                continue;
            }
            hologram.DestroyHologram();
            Destroy(hologram.gameObject);
        }
        _slotHolograms.Clear();
        _slots.Clear();
        _bar = null;
        _end = null;
        _buttons = null;
        _buildable = null;
        _connectorNodes.Clear();
        _propId = PropPrototypeId.None;
    }

    protected override void OnHologramSpawned()
    {
        base.OnHologramSpawned();
        _state = true;
    }

    public override void SetState(bool newState)
    {
        base.SetState(newState);
        _state = newState;
        foreach (HologramProp hologram in _slotHolograms)
        {
            hologram.SetState(newState);
        }
    }

    // Lands the rack between its two points and, past the first hologram, fans a slot hologram over the rest of the line.
    public void Configure(Vector3 near, Quaternion rotation, Vector3 far, int count)
    {
        // Does nothing until a hologram has spawned and a prop id has been captured.
        if (lastHologram == null || _propId == PropPrototypeId.None)
        {
            return;
        }
        if (PortableWorkshops.isPortableWorkshop(_propId))
        {
            ConfigureWorkshop(near, rotation, far, Mathf.Max(1, count));
            return;
        }

        ConnectorRacks.applyLayout(_propId, _bar, _end, _connectorNodes, near, rotation, far, count);
    }

    private void ConfigureWorkshop(Vector3 near, Quaternion rotation, Vector3 far, int count)
    {
        // The pool only grows. Slot 0 is the workshop's own buttons, so count slots need count - 1
        // extra holograms.
        while (_slotHolograms.Count < count - 1)
        {
            GameObject holder = new GameObject("SlotHologram");
            holder.transform.SetParent(lastHologram.transform, false);
            HologramProp hologram = holder.AddComponent<HologramProp>();
            hologram.correctMaterial = correctMaterial;
            hologram.wrongMaterial = wrongMaterial;
            hologram.arrowMaterial = arrowMaterial;
            hologram.scale = _slotHologramScale;
            _slotHolograms.Add(hologram);
        }

        _slots.Clear();
        // The near slot goes first, and the holograms follow in the order they were added.
        _slots.Add(_buttons);
        foreach (HologramProp hologram in _slotHolograms)
        {
            _slots.Add(hologram.transform);
        }

        PortableWorkshops.applyLayout(_bar, _slots, near, rotation, far, count);

        // Starts at 1 because slot 0 is the buttons, so slot i uses hologram i - 1.
        for (int i = 1; i < count; i++)
        {
            HologramProp hologram = _slotHolograms[i - 1];
            Transform target = hologram.transform;
            // The offset is turned into the slot's frame. For example, with a stored offset of
            // (1,0,0) and a slot turned 90° about Y, the hologram moves by (0,0,-1).
            target.SetPositionAndRotation(target.position + target.rotation * _slotHologramPosition, target.rotation * _slotHologramRotation);
            PropPrototypeId slotId = PortableWorkshops.buildableAt(_buildable, 0, i);
            // Slots with no buildable prop keep an empty holder and show nothing.
            if (slotId != PropPrototypeId.None)
            {
                hologram.SpawnHologram(slotId, 0);
                hologram.SetState(_state);
            }
        }
    }
}
