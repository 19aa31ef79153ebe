/*
 * Describes a research entry: its name, description, prerequisite, input fluids, unlocked props
 * and access-level strings.
 */
using System.Collections.Generic;

public class ResearchInfo
{
    public string name;
    public string description;
    public ResearchId requiredResearch = ResearchId.Base;
    /// <summary>
    /// Always has five slots, each starting at the enum's default value.
    /// </summary>
    public FluidPrototypeId[] inputFluids = new FluidPrototypeId[5];
    public List<PropPrototypeId> unlockedProps = new List<PropPrototypeId>();
    public List<string> accessLevels = new List<string>();
}
