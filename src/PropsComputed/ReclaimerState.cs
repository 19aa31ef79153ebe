// What an Implant Reclaimer is doing, as ImplantReclaimerBehaviour works it out from its inputs and upgrade slots.
public enum ReclaimerState
{
    Offline,
    NeedsImplant,
    Working,
    IdleSatisfied,
}
