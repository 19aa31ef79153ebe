namespace SandboxGen
{
    // How a branch and bound ended: best whole solution proven, none at all, or cut short by the node or time limit.
    public enum IntStatus
    {
        Optimal,
        Infeasible,
        NodeLimit,
    }
}
