/*
 * Holds the settings of a sandbox run and reads and writes its per-prototype toggles and caps by
 * PropPrototypeId. Caps live in two parallel lists, capIds and capValues, which setCap keeps
 * index-aligned.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The user-facing knobs of a sandbox run. Prototype ids are kept as ints in lists so the class
/// stays serializable
/// </summary>
[Serializable]
public class SandboxSettings
{
    public SandboxStrategy strategy;
    public bool onlyFirstGoal;
    public bool faceCenter;
    public float groundY;
    //List toggles and limits
    public List<int> disabledPrototypes = new List<int> { 67 };
    /// <summary>
    /// Parallel to capValues, so the cap for capIds[i] is capValues[i]. An id with no entry reads
    /// as cap 0, which combineCaps in SandboxSetup treats as no user cap.
    /// </summary>
    public List<int> capIds = new List<int>();
    public List<int> capValues = new List<int>();
    public List<int> firstNodeOnly = new List<int> { 16, 15 };
    //Resources
    public int aetherSources = 4;
    public int sparkSources = 2;
    public int fixFoamSources = 6;
    public bool spawnSubstrateMaker = true;
    public int accessServers = 2;
    public int startSubstrates = 14;
    public int accessServerStartLevel = 6;
    public bool crackAccessServers = true;
    //Layout gaps
    public float gap = 1.5f;
    public float sinkGap = 1.0f;
    public float sourceGap = 2.0f;
    public int intermediateMin = 3;
    public int intermediateMax = 3;
    public float propClearance = 0.6f;
    public float portClearance = 0.5f;
    public float pipeMargin = 0.3f;
    public float maxLift = 40.0f;
    public int seed = 1;

    public bool minOneOfEachSink = true;
    public bool allowPartialSinks = true;
    public int machineCap = 20000;

    public bool isFirstNodeOnly(PropPrototypeId id)
    {
        return firstNodeOnly.Contains((int)id);
    }

    public void setFirstNodeOnly(PropPrototypeId id, bool value)
    {
        // Removing before a conditional Add means repeated calls with true leave one entry instead
        // of a growing list.
        firstNodeOnly.Remove((int)id);
        if (value) firstNodeOnly.Add((int)id);
    }

    public bool isEnabled(PropPrototypeId id)
    {
        return !disabledPrototypes.Contains((int)id);
    }

    public void setEnabled(PropPrototypeId id, bool enabled)
    {
        // Same remove-then-add pattern as setFirstNodeOnly: any id missing from the list counts as
        // enabled.
        disabledPrototypes.Remove((int)id);
        if (!enabled) disabledPrototypes.Add((int)id);
    }

    public int getCap(PropPrototypeId id)
    {
        var i = capIds.IndexOf((int)id);
        return i < 0 ? 0 : capValues[i];
    }

    public void setCap(PropPrototypeId id, int cap)
    {
        //Remove first so a cleared cap cannot leave a stale value behind the index
        var i = capIds.IndexOf((int)id);
        if (i >= 0)
        {
            capIds.RemoveAt(i);
            capValues.RemoveAt(i);
        }

        // A cap of zero or below only clears. For example, setCap(id, 0) after setCap(id, 5)
        // leaves no entry, so getCap returns 0.
        if (cap <= 0) return;

        capIds.Add((int)id);
        capValues.Add(cap);
    }
}
