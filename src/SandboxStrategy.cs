// What the sandbox solver maximises (SandboxSetup.applyStrategy turns it into the problem's weights).
public enum SandboxStrategy
{
    /// <summary>
    /// applyStrategy sets no weights for this one.
    /// </summary>
    MaximizeSinkProps,
    MaxSlotCrafters,
    MaxSubstrateEffort,
    MaxAccessServerEffort,
}
