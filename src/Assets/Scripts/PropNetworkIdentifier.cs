// Names a prop the same way on every machine: by its prototype and position (handles differ between machines).
public unsafe struct PropNetworkIdentifier {
    public PropPrototypeId propPrototypeId;
    public Vec3f position;

    public PropNetworkIdentifier(Prop* prop) {
        propPrototypeId = prop->prototypeId;
        position = prop->position;
    }

    // A behaviour whose prop is gone gives an identifier that finds nothing.
    public PropNetworkIdentifier(PropBehaviour behaviour) {
        this = default;
        Prop* prop = PiperMain.p.game.world.tryGet(behaviour.propHandle);
        if (prop != null) this = new PropNetworkIdentifier(prop);
    }

    // The live prop of that prototype at exactly that position (the lowest slot if several), or null.
    public Prop* tryGet(World world) {
        if (propPrototypeId == PropPrototypeId.None) return null;
        var slabs = world.props.slabs;
        for (int i = 0; i < slabs.size; i++) {
            Prop* prop = slabs.get(i);
            if (prop->slabHeader.allocated && prop->prototypeId == propPrototypeId && prop->position.Equals(position)) return prop;
        }
        return null;
    }
}
