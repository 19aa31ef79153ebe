// Workshop: the machines that can be built at it.
public struct WorkshopExtraData {
    public PropPrototypeId builtHere1;
    public PropPrototypeId builtHere2;
}
